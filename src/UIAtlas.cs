/*
 * Holds a texture atlas as a Unity asset: a list of per-sprite settings plus two levels of detail,
 * SD and HD, each with its own material paths and a UV list kept index-aligned with the sprite
 * list. The active level is chosen from UIManager.Definition on every call, so material and UV
 * lookups follow the current definition. Names resolve to indices through a lazily rebuilt ordinal
 * dictionary, and an index then selects both the SpriteInfo and the active level's SpriteUVs.
 * Pixel sizes come from scaling UV extents by the active material's main texture, which is loaded
 * on demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Atlases are used to combine multiple textures into one.
/// </summary>
public sealed partial class UIAtlas : ScriptableObject
{
    /// <summary>
    /// Selects where a level's material comes from: Resource uses Resources.Load with
    /// materialResourcePath, AssetBundle uses materialAssetPath. Only Resource materials are passed
    /// to Resources.UnloadAsset on a forced unload.
    /// </summary>
    public enum DeployType
    {
        Resource,
        AssetBundle
    }

    public DeployType assetDeployType = DeployType.Resource;

    public bool autoRebuildOnChange = true;
    public bool ensureAtlasIsSquare = true;

    /// <summary>
    /// Kept in the same order as spriteUVs in both lodInfoSD and lodInfoHD; AddNewSprite and
    /// DeleteSprite change all three together so one index addresses the same sprite in each.
    /// </summary>
    [SerializeField]
    protected List<SpriteInfo> sprites = new List<SpriteInfo>();

    [SerializeField]
    protected UILOD lodInfoSD = new UILOD();

    [SerializeField]
    protected UILOD lodInfoHD = new UILOD();

    /// <summary>
    /// Rebuilt only when its count differs from sprites.Count, so renaming a sprite in place leaves
    /// it stale until ClearNameLookup is called; with duplicate names the later index wins.
    /// </summary>
    private Dictionary<string, int> lookupNameToIndex = new Dictionary<string, int>(StringComparer.Ordinal);

    [Serializable]
    public sealed class SpriteInfo
    {
        public string name = string.Empty;
        public bool mirrorHorizontally;
        public bool mirrorVertically;
        public float borderLeft;
        public float borderRight;
        public float borderTop;
        public float borderBottom;
        public float innerMarginLeft;
        public float innerMarginRight;
        public float innerMarginTop;
        public float innerMarginBottom;
        public int version;
        public string textureGUID = string.Empty;
    }

    /// <summary>
    /// Sprite rectangle as fractions of the atlas texture, defaulting to the whole 0..1 range. The
    /// width and height setters move right or bottom and keep left and top, e.g. left 0.25 with
    /// width set to 0.5 gives right 0.75.
    /// </summary>
    [Serializable]
    public sealed class SpriteUVs
    {
        public float left;
        public float top;
        public float right = 1f;
        public float bottom = 1f;
        public int sourceWidth;
        public int sourceHeight;

        public float width
        {
            get
            {
                return (this.right - this.left);
            }
            set
            {
                this.right = (this.left + value);
            }
        }

        public float height
        {
            get
            {
                return (this.bottom - this.top);
            }
            set
            {
                this.bottom = (this.top + value);
            }
        }
    }

    [Serializable]
    public sealed partial class UILOD
    {
        public string materialResourcePath = string.Empty;
        public string materialAssetPath = string.Empty;
        public int maxTextureSize = 2048;
        public int texturePadding = 2;

        private Material lodMaterial;

        /// <summary>
        /// Set by ForceUnloadMaterial; while true and no material is held, GetMaterial returns null
        /// instead of loading, until ForceLoadMaterial clears it.
        /// </summary>
        private bool lodMaterialLocked;

        public List<SpriteUVs> spriteUVs = new List<SpriteUVs>();

        /// <summary>
        /// Loads only when no material is held and ignores the lock flag; it registers the atlas
        /// and this level with UIManager after each load attempt, even if the load yields null.
        /// </summary>
        public void LoadMaterial(UIAtlas atlas)
        {
            DeployType deploy = atlas.assetDeployType;
            if (lodMaterial == null)
            {
                if (deploy == DeployType.Resource)
                {
                    lodMaterial = Resources.Load(materialResourcePath, typeof(Material)) as Material;
                }
                else
                {
                    lodMaterial = LoadAtlasFromAssetBundle(materialAssetPath);
                }
                MonoSingletonAuto<UIManager>.Instance.RegisterAtlasAsset(atlas, this);
            }
        }

        public void DestroyMaterial()
        {
            lodMaterial = null;
        }

        /// <summary>
        /// When nothing is loaded, the lock flag is left unchanged, so a later GetMaterial can
        /// still load.
        /// </summary>
        public void ForceUnloadMaterial(DeployType deploy, bool lockMaterial = true)
        {
            // only unload material if the lodMaterial is actually loaded, material properties wont be cleared if it isnt
            if (lodMaterial != null)
            {
                lodMaterialLocked = lockMaterial;
                // force unload material property count for memory
                if (deploy == DeployType.Resource)
                {
                    Resources.UnloadAsset(lodMaterial);
                }
                lodMaterial = null;
                lodMaterialLocked = lockMaterial;
            }

        }

        public void ForceLoadMaterial(UIAtlas atlas)
        {
            lodMaterialLocked = false;
            LoadMaterial(atlas);
        }

        /// <summary>
        /// A locked, unloaded level gives null without loading; otherwise loadMaterial decides
        /// whether a missing material is loaded first.
        /// </summary>
        public Material GetMaterial(UIAtlas atlas, bool loadMaterial = true)
        {
            if (lodMaterial == null && lodMaterialLocked == true)
            {
                // the atlas has been forced unloaded and we are in a state of "locked" from loading again
                // return null off this call to get a fast exit before going down the std load material path
                return null;
            }

            // no auto loading for build stages that don't require materials to be loaded
            if (lodMaterial == null && loadMaterial)
            {
                LoadMaterial(atlas);
            }
            return lodMaterial;
        }

        /// <summary>
        /// Out-of-range indices, including -1 from a failed name lookup, give null.
        /// </summary>
        public SpriteUVs GetSpriteUVs(int index)
        {
            if (index >= 0 && index < spriteUVs.Count)
                return spriteUVs[index];
            return null;
        }
    }

    /// <summary>
    /// These wrappers act on whichever level GetActiveLOD picks at call time, so a definition
    /// change between a load and an unload makes them touch different levels.
    /// </summary>
    public void LoadMaterial()
    {
        DebugLog.Info("Atlas " + name + "loading material");
        GetActiveLOD().LoadMaterial(this);
    }

    public void DestroyMaterial()
    {
        DebugLog.Info("Atlas " + name + "loading material");
        GetActiveLOD().DestroyMaterial();
    }

    public void ForceUnloadMaterial()
    {
        GetActiveLOD().ForceUnloadMaterial(assetDeployType, lockMaterial: true);
    }

    public void ForceLoadMaterial()
    {
        GetActiveLOD().ForceLoadMaterial(this);
    }

    public Material GetActiveMaterial(bool panicLoad = true)
    {
        return GetActiveLOD().GetMaterial(this, panicLoad);
    }

    /// <summary>
    /// SD when UIManager.Definition is SD, HD for any other value.
    /// </summary>
    public UILOD GetActiveLOD()
    {
        return (UIManager.Definition == UIDefinition.SD) ? GetLODInfoSD() : GetLODInfoHD();
    }

    public UILOD GetLODInfoSD()
    {
        return lodInfoSD;
    }

    public UILOD GetLODInfoHD()
    {
        return lodInfoHD;
    }

    public int GetSpriteCount()
    {
        return sprites.Count;
    }

    /// <summary>
    /// Skips null entries and returns a new sorted list, so changing it does not change the atlas.
    /// </summary>
    public List<string> GetSpriteNames()
    {
        List<string> en = new List<string>(sprites.Count);
        foreach (SpriteInfo si in sprites)
        {
            if (si != null) en.Add(si.name);
        }
        en.Sort();
        return en;
    }

    /// <summary>
    /// Null or empty names give -1 without touching the cache; otherwise the cache is refilled when
    /// out of step, then queried, with -1 for unknown names.
    /// </summary>
    public int GetSpriteIndex(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            if (lookupNameToIndex.Count != sprites.Count)
            {
                lookupNameToIndex.Clear();

                for (int i = 0; i < sprites.Count; ++i)
                {
                    lookupNameToIndex[sprites[i].name] = i;
                }
            }

            int index;

            if (lookupNameToIndex.TryGetValue(name, out index))
            {
                return index;
            }
        }
        return -1;
    }

    public SpriteInfo GetSpriteInfo(int index)
    {
        if (0 <= index && index < sprites.Count)
            return sprites[index];
        return null;
    }

    public void SetSpriteInfo(int index, SpriteInfo info)
    {
        sprites[index] = info;
    }

    public SpriteInfo GetNamedSpriteInfo(string name)
    {
        int index = GetSpriteIndex(name);
        return GetSpriteInfo(index);
    }

    public void SetNamedSpriteInfo(string name, SpriteInfo info)
    {
        int index = GetSpriteIndex(name);
        SetSpriteInfo(index, info);
    }

    /// <summary>
    /// Reads from the active level only, so the same index can give different rectangles under SD
    /// and HD.
    /// </summary>
    public SpriteUVs GetSpriteUVs(int index)
    {
        if (index >= 0)
        {

            UILOD lodInfo = GetActiveLOD();
            if (lodInfo != null)
            {
                return lodInfo.GetSpriteUVs(index);
            }
        }
        return null;
    }

    public SpriteUVs GetNamedSpriteUVs(string name)
    {
        int index = GetSpriteIndex(name);
        return GetSpriteUVs(index);
    }

    /// <summary>
    /// Appends default full-texture UVs to both levels to keep indices aligned, and clears the
    /// cache so the next lookup rebuilds it.
    /// </summary>
    public void AddNewSprite(string name)
    {
        SpriteInfo si = new SpriteInfo();
        sprites.Add(si);
        si.name = name;
        GetLODInfoSD().spriteUVs.Add(new SpriteUVs());
        GetLODInfoHD().spriteUVs.Add(new SpriteUVs());
        lookupNameToIndex.Clear();
    }

    /// <summary>
    /// Removes only the first sprite with this name, together with the entry at the same index in
    /// both UV lists; unknown names change nothing.
    /// </summary>
    public void DeleteSprite(string name)
    {
        int index = sprites.FindIndex(x => x.name == name);
        if (index >= 0)
        {
            sprites.RemoveAt(index);
            GetLODInfoSD().spriteUVs.RemoveAt(index);
            GetLODInfoHD().spriteUVs.RemoveAt(index);
            lookupNameToIndex.Clear();
        }
    }

    public void ClearNameLookup()
    {
        lookupNameToIndex.Clear();
    }

    /// <summary>
    /// Border fields are fractions of the sprite's pixel size: a 512-wide texture and UV width 0.25
    /// give 128 pixels, so borderLeft 0.1 gives 12.8, rounded to 13; with mirrorHorizontally the
    /// width doubles to 1024 and the result is 26. Without a material or a Texture2D main texture,
    /// all sides stay 0; GetActiveMaterial may load the material as a side effect.
    /// </summary>
    public RectOffset GetBorderSizeInPixels(SpriteInfo info, SpriteUVs uvs)
    {
        RectOffset ro = new RectOffset();
        Material mat = GetActiveMaterial();
        if (mat != null)
        {
            Texture2D tex = mat.mainTexture as Texture2D;
            if (tex != null)
            {
                float wide = (float)tex.width;
                float high = (float)tex.height;

                if(info.mirrorHorizontally)
                {
                    wide *= 2f;
                }
                if(info.mirrorVertically)
                {
                    high *= 2f;
                }

                float wideUv = uvs.width * wide;
                float highUv = uvs.height * high;

                ro.left = Mathf.RoundToInt(info.borderLeft * wideUv);
                ro.top = Mathf.RoundToInt(info.borderTop * highUv);
                ro.right = Mathf.RoundToInt(info.borderRight * wideUv);
                ro.bottom = Mathf.RoundToInt(info.borderBottom * highUv);
            }
        }
        return ro;
    }

    /// <summary>
    /// Same scaling as GetBorderSizeInPixels, but with no doubling for mirrored sprites.
    /// </summary>
    public RectOffset GetInnerMarginSizeInPixels(SpriteInfo info, SpriteUVs uvs)
    {
        RectOffset ro = new RectOffset();
        Material mat = GetActiveMaterial();
        if (mat != null)
        {
            Texture2D tex = mat.mainTexture as Texture2D;
            if (tex != null)
            {
                float wide = (float)tex.width;
                float high = (float)tex.height;

                float wideUv = uvs.width * wide;
                float highUv = uvs.height * high;

                ro.left = Mathf.RoundToInt(info.innerMarginLeft * wideUv);
                ro.top = Mathf.RoundToInt(info.innerMarginTop * highUv);
                ro.right = Mathf.RoundToInt(info.innerMarginRight * wideUv);
                ro.bottom = Mathf.RoundToInt(info.innerMarginBottom * highUv);
            }
        }
        return ro;
    }

    /// <summary>
    /// UV width 0.25 on a 512-wide texture gives 128; both sides stay 0 when no Texture2D is
    /// available.
    /// </summary>
    public Size GetSizeInPixels(SpriteUVs uvs)
    {
        Size s = new Size() { width = 0, height = 0 };
        Material mat = GetActiveMaterial();
        if (mat != null)
        {
            Texture2D tex = mat.mainTexture as Texture2D;
            if (tex != null)
            {
                s.width = Mathf.RoundToInt(uvs.width * tex.width);
                s.height = Mathf.RoundToInt(uvs.height * tex.height);
            }
        }
        return s;
    }
}
