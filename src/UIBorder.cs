/*
 * Draws a rectangular border or background for a single child element: it lays the child out
 * inside the border and padding, then builds a mesh and material for one of four border styles.
 * Property setters raise change notifications, and the subscribers registered in Awake turn each
 * one into layout or mesh invalidation, a call to Initialise, or a batching or shadow update.
 * Initialise resolves which atlas and sprite to use, decides whether the current material can be
 * kept, and otherwise releases it and obtains a new one, either shared through UIMaterialManager
 * for batching groups or as a private copy. BuildMesh then fills the static drawer input, lets
 * UIBorderDrawer produce the geometry, and copies the result into this element's mesh. CleanUp
 * undoes Initialise when the element is disabled, hidden or loses its atlas.
 */
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;
using UnityEngine.Rendering;

public sealed class UIBorder : UIDecorator, IAtlas
{
	/// <summary>
	/// None builds no mesh; Solid picks a flat shader by alpha; Material copies imageMaterial;
	/// NineSlice uses the resolved atlas's material and can take border sizes and child margins
	/// from the sprite.
	/// </summary>
	public enum BorderType
	{
		None,
		Solid,
		Material,
		NineSlice
	}

	public enum BorderSpriteType
	{
		Atlas,
		Sprite
	}

	[SerializeField]
	protected BorderType type = BorderType.Solid;

	[SerializeField]
	protected BorderSpriteType spriteType;

	[SerializeField]
	protected bool fill;

	[SerializeField]
	protected Material imageMaterial;

	[SerializeField]
	protected UIAtlas atlas;

	[SerializeField]
	protected Material atlasOverrideMaterial;

	[SerializeField]
	protected bool setBorderFromSprite;

	[SerializeField]
	protected bool setInnerMarginFromSprite;

	[SerializeField]
	protected bool generateUV2;

	[SerializeField]
	protected bool castShadows;

	[SerializeField]
	protected bool receiveShadows;

	[SerializeField]
	protected int batchingGroup;

	[SerializeField]
	protected Color colour = Color.white;

	[SerializeField]
	protected Color vertexColour = Color.white;

	[SerializeField]
	protected string atlasSprite = string.Empty;

	/// <summary>
	/// When set and it has an atlas, this sprite takes precedence over the atlas and atlasSprite
	/// fields during resolution in Initialise.
	/// </summary>
	[SerializeField]
	protected UIAtlasSprite sprite;

	/// <summary>
	/// Shared by every UIBorder, so each BuildMesh call overwrites the input and output left by the
	/// previous element.
	/// </summary>
	private static UIBorderDrawer.DataIN dataIN = new UIBorderDrawer.DataIN();

	private static UIBorderDrawer.DataOUT dataOUT = new UIBorderDrawer.DataOUT();

	private static UIBorderDrawer borderDrawer = new UIBorderDrawer();

	private Mesh sharedMesh;

	/// <summary>
	/// Either a material owned by UIMaterialManager for a batching group, or a private copy that
	/// this element destroys itself; CleanUp and Initialise choose the release path by the same
	/// ShouldBatch test.
	/// </summary>
	private Material sharedMaterial;

	private MeshFilter meshFilter;

	private MeshRenderer meshRenderer;

	/// <summary>
	/// Float shader values set while no material exists; they are applied and cleared by
	/// SetMaterialValues when Initialise runs.
	/// </summary>
	private Dictionary<string, float> materialFloatValues = new Dictionary<string, float>();

	/// <summary>
	/// Group the current material was retained under, so a change of BatchingGroup can release it
	/// from the old group.
	/// </summary>
	private int prevBatchingGroup;

	/// <summary>
	/// Set at the end of Initialise; CleanUp only releases the material and mesh while this is
	/// true.
	/// </summary>
	private bool initialised;

	/// <summary>
	/// Atlas and sprite name actually drawn, taken from sprite when it has an atlas, otherwise from
	/// atlas and AtlasSprite.
	/// </summary>
	private UIAtlas resolvedAtlas;

	private string resolvedAtlasSprite = string.Empty;

	public BorderType Type
	{
		get
		{
			return this.type;
		}
		set
		{
			if (this.type != value)
			{
				this.type = value;
				base.NotifyPropertyChanged("Type");
			}
		}
	}

	public BorderSpriteType SpriteType
	{
		get
		{
			return this.spriteType;
		}
		set
		{
			if (this.spriteType != value)
			{
				this.spriteType = value;
				base.NotifyPropertyChanged("SpriteType");
			}
		}
	}

	public bool Fill
	{
		get
		{
			return this.fill;
		}
		set
		{
			if (this.fill != value)
			{
				this.fill = value;
				base.NotifyPropertyChanged("Fill");
			}
		}
	}

	public Color Colour
	{
		get
		{
			return this.colour;
		}
		set
		{
			if (this.colour != value)
			{
				this.colour = value;
				// Uses the renderer on this GameObject directly, not the cached meshRenderer
				// field.
				MeshRenderer component = base.GetComponent<MeshRenderer>();
				if (this.sharedMaterial != null && component && component.sharedMaterial)
				{
					// A batched material is keyed by colour, so a new colour means swapping to a
					// different shared material; the texture ID stays 0 for Solid borders and for
					// materials without a main texture.
					if (UIMaterialManager.ShouldBatch(this.batchingGroup))
					{
						int textureResourceID = 0;
						switch (this.type)
						{
						case BorderType.NineSlice:
						case BorderType.Material:
							textureResourceID = ((!this.sharedMaterial.mainTexture) ? 0 : this.sharedMaterial.mainTexture.GetInstanceID());
							break;
						}
						this.sharedMaterial = MonoSingletonAuto<UIMaterialManager>.Instance.ModifySharedMaterial(this.sharedMaterial, this.batchingGroup, this.colour, this, textureResourceID);
						component.sharedMaterial = this.sharedMaterial;
					}
					component.sharedMaterial.color = this.colour;
				}
				// The Colour subscriber then runs Initialise, which writes _TintColor again.
				base.NotifyPropertyChanged("Colour");
			}
		}
	}

	public Color VertexColour
	{
		get
		{
			return this.vertexColour;
		}
		set
		{
			if (this.vertexColour != value)
			{
				this.vertexColour = value;
				base.NotifyPropertyChanged("VertexColour");
			}
		}
	}

	public UIAtlas Atlas
	{
		get
		{
			return this.atlas;
		}
		set
		{
			if (this.atlas != value)
			{
				this.atlas = value;
				base.NotifyPropertyChanged("Atlas");
			}
		}
	}

	public string AtlasSprite
	{
		get
		{
			return this.atlasSprite;
		}
		set
		{
			if (this.atlasSprite != value)
			{
				this.atlasSprite = value;
				base.NotifyPropertyChanged("AtlasSprite");
			}
		}
	}

	public Material AtlasOverrideMaterial
	{
		get
		{
			return this.atlasOverrideMaterial;
		}
		set
		{
			if (this.atlasOverrideMaterial != value)
			{
				this.atlasOverrideMaterial = value;
				base.NotifyPropertyChanged("AtlasOverrideMaterial");
			}
		}
	}

	public Material ImageMaterial
	{
		get
		{
			return this.imageMaterial;
		}
		set
		{
			if (this.imageMaterial != value)
			{
				this.imageMaterial = value;
				base.NotifyPropertyChanged("ImageMaterial");
			}
		}
	}

	public bool SetBorderFromSprite
	{
		get
		{
			return this.setBorderFromSprite;
		}
		set
		{
			if (this.setBorderFromSprite != value)
			{
				this.setBorderFromSprite = value;
				// Runs on every change, whether the flag is turned on or off;
				// SetBorderFromAtlasSprite itself does not check the flag.
				this.SetBorderFromAtlasSprite();
				base.NotifyPropertyChanged("SetBorderFromSprite");
			}
		}
	}

	public bool SetInnerMarginFromSprite
	{
		get
		{
			return this.setInnerMarginFromSprite;
		}
		set
		{
			if (this.setInnerMarginFromSprite != value)
			{
				this.setInnerMarginFromSprite = value;
				this.SetInnerMarginFromAtlasSprite();
				base.NotifyPropertyChanged("SetInnerMarginFromSprite");
			}
		}
	}

	public bool GenerateUV2
	{
		get
		{
			return this.generateUV2;
		}
		set
		{
			if (this.generateUV2 != value)
			{
				this.generateUV2 = value;
				base.NotifyPropertyChanged("GenerateUV2");
			}
		}
	}

	public bool CastShadows
	{
		get
		{
			return this.castShadows;
		}
		set
		{
			if (this.castShadows != value)
			{
				this.castShadows = value;
				base.NotifyPropertyChanged("CastShadows");
			}
		}
	}

	public bool ReceiveShadows
	{
		get
		{
			return this.receiveShadows;
		}
		set
		{
			if (this.receiveShadows != value)
			{
				this.receiveShadows = value;
				base.NotifyPropertyChanged("ReceiveShadows");
			}
		}
	}

	public int BatchingGroup
	{
		get
		{
			return this.batchingGroup;
		}
		set
		{
			if (this.batchingGroup != value)
			{
				// Recorded before the change notification so OnBatchingGroupChanged can release
				// the material from the group it was retained under.
				this.prevBatchingGroup = this.batchingGroup;
				this.batchingGroup = value;
				base.NotifyPropertyChanged("BatchingGroup");
			}
		}
	}

	public UIAtlasSprite Sprite
	{
		get
		{
			return this.sprite;
		}
		set
		{
			if (this.sprite != value)
			{
				this.sprite = value;
				base.NotifyPropertyChanged("Sprite");
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Subscribers are registered for the whole type, not per instance: a static flag bit
		// ensures only the first Awake registers them, and each handler acts on the instance
		// passed in.
		if ((UIElement.propertyChangedSubscriberFlags & UIElement.PropertyChangedSubscriberFlags.UIBorder) == UIElement.PropertyChangedSubscriberFlags.None)
		{
			// Layout-affecting properties invalidate arrange and mesh; those that change the
			// texture source also invalidate Render.
			new PropertyChangedSubscriber<UIBorder>("Type").Do(delegate(UIBorder x)
			{
				x.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh);
			});
			new PropertyChangedSubscriber<UIBorder>("Fill").Do(delegate(UIBorder x)
			{
				x.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh);
			});
			new PropertyChangedSubscriber<UIBorder>("VertexColour").Do(delegate(UIBorder x)
			{
				x.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh);
			});
			new PropertyChangedSubscriber<UIBorder>("GenerateUV2").Do(delegate(UIBorder x)
			{
				x.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh);
			});
			new PropertyChangedSubscriber<UIBorder>("Atlas").Do(delegate(UIBorder x)
			{
				x.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh | UIElement.InvalidateFlags.Render);
			});
			new PropertyChangedSubscriber<UIBorder>("AtlasSprite").Do(delegate(UIBorder x)
			{
				x.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh | UIElement.InvalidateFlags.Render);
			});
			new PropertyChangedSubscriber<UIBorder>("AtlasOverrideMaterial").Do(delegate(UIBorder x)
			{
				x.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh | UIElement.InvalidateFlags.Render);
			});
			new PropertyChangedSubscriber<UIBorder>("ImageMaterial").Do(delegate(UIBorder x)
			{
				x.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh | UIElement.InvalidateFlags.Render);
			});
			new PropertyChangedSubscriber<UIBorder>("SetBorderFromSprite").Do(delegate(UIBorder x)
			{
				x.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh | UIElement.InvalidateFlags.Render);
			});
			// Type, Colour, Atlas and the sprite properties also need a material rebuild, so a
			// second subscriber on the same name calls Initialise.
			new PropertyChangedSubscriber<UIBorder>("Type").Do(delegate(UIBorder x)
			{
				x.Initialise();
			});
			new PropertyChangedSubscriber<UIBorder>("Colour").Do(delegate(UIBorder x)
			{
				x.Initialise();
			});
			new PropertyChangedSubscriber<UIBorder>("Atlas").Do(delegate(UIBorder x)
			{
				x.Initialise();
			});
			new PropertyChangedSubscriber<UIBorder>("AtlasSprite").Do(delegate(UIBorder x)
			{
				x.Initialise();
			});
			new PropertyChangedSubscriber<UIBorder>("Sprite").Do(delegate(UIBorder x)
			{
				x.Initialise();
			});
			new PropertyChangedSubscriber<UIBorder>("AtlasOverrideMaterial").Do(delegate(UIBorder x)
			{
				x.Initialise();
			});
			new PropertyChangedSubscriber<UIBorder>("BatchingGroup").Do(delegate(UIBorder x)
			{
				x.OnBatchingGroupChanged(x.prevBatchingGroup);
			});
			new PropertyChangedSubscriber<UIBorder>("CastShadows").Do(delegate(UIBorder x)
			{
				x.OnCastShadowsChanged(x.CastShadows);
			});
			new PropertyChangedSubscriber<UIBorder>("ReceiveShadows").Do(delegate(UIBorder x)
			{
				x.OnReceiveShadowsChanged(x.ReceiveShadows);
			});
			UIElement.propertyChangedSubscriberFlags |= UIElement.PropertyChangedSubscriberFlags.UIBorder;
		}
		// Applied here as well so values serialised with the flag on take effect without going
		// through the setters.
		if (this.setBorderFromSprite)
		{
			this.SetBorderFromAtlasSprite();
		}
		if (this.setInnerMarginFromSprite)
		{
			this.SetInnerMarginFromAtlasSprite();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Cancels a pending destruction of the mesh components that a previous disable may have
		// queued.
		UIManager.CancelMeshComponentDestruction(this);
		// Resynchronises the previous group so a later change releases from the right group.
		this.prevBatchingGroup = this.batchingGroup;
		this.InvalidateRender();
		this.InvalidateMesh();
	}

	protected override void OnDisable()
	{
		// Releases the mesh filter and renderer as well as the material and mesh, so OnEnable and
		// Initialise must obtain them again.
		this.CleanUp(true, false);
		base.OnDisable();
	}

	protected override void OnDestroy()
	{
		this.imageMaterial = null;
		this.atlas = null;
		this.atlasOverrideMaterial = null;
		this.meshFilter = null;
		this.meshRenderer = null;
		this.materialFloatValues = null;
		this.sprite = null;
		base.OnDestroy();
	}

	/// <summary>
	/// releaseComponents also hands the mesh filter and renderer back to UIManager; BuildMesh and
	/// ReleaseAtlasReferences pass false to keep them while dropping only the material and mesh.
	/// </summary>
	private void CleanUp(bool releaseComponents, bool immediate = false)
	{
		if (releaseComponents)
		{
			UIManager.ReleaseMeshInfo(this, immediate);
			this.meshFilter = null;
			this.meshRenderer = null;
		}
		if (this.initialised)
		{
			if (this.sharedMaterial)
			{
				if (UIMaterialManager.ShouldBatch(this.batchingGroup))
				{
					// Guards against the manager singleton having been destroyed already, so no
					// new instance is requested.
					if (MonoSingletonAuto<UIMaterialManager>.ValidInstance())
					{
						MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(this.sharedMaterial, this);
					}
				}
				else
				{
					UnityEngine.Object.Destroy(this.sharedMaterial);
				}
				this.sharedMaterial = null;
			}
			if (this.sharedMesh)
			{
				UnityEngine.Object.Destroy(this.sharedMesh);
				this.sharedMesh = null;
			}
			this.initialised = false;
		}
	}

	protected void SetMaterialColour()
	{
		if (this.sharedMaterial)
		{
			// The tint is written at half the chosen colour; BuildMesh halves the vertex colour in
			// the same way.
			this.sharedMaterial.SetColor("_TintColor", this.colour * 0.5f);
		}
	}

	protected void SetMaterialValues()
	{
		if (this.sharedMaterial && this.materialFloatValues != null)
		{
			foreach (KeyValuePair<string, float> keyValuePair in this.materialFloatValues)
			{
				this.sharedMaterial.SetFloat(keyValuePair.Key, keyValuePair.Value);
			}
			// Cleared once applied, so later values are written straight to the material rather
			// than queued.
			this.materialFloatValues.Clear();
		}
	}

	public bool SetMaterialPressed(bool pressed)
	{
		if (this.sharedMaterial)
		{
			this.sharedMaterial.SetFloat("_Pressed", (!pressed) ? 0f : 1f);
			return true;
		}
		// With no material yet the value is queued and false returned; Initialise applies it
		// later.
		this.materialFloatValues["_Pressed"] = ((!pressed) ? 0f : 1f);
		return false;
	}

	public bool SetMaterialScale(Vector2 scale)
	{
		if (this.sharedMaterial)
		{
			this.sharedMaterial.mainTextureScale = scale;
			return true;
		}
		// Unlike SetMaterialValue, the scale is not queued, so a false return means the value was
		// dropped.
		return false;
	}

	public bool SetMaterialValue(string name, float value)
	{
		if (this.sharedMaterial)
		{
			this.sharedMaterial.SetFloat(name, value);
			return true;
		}
		this.materialFloatValues[name] = value;
		return false;
	}

	public bool SetMaterialColour(string name, Color colour)
	{
		if (this.sharedMaterial)
		{
			this.sharedMaterial.SetColor(name, colour);
			return true;
		}
		// Not queued either; a false return means no material received the colour.
		return false;
	}

	public void SetBorderFromAtlasSprite()
	{
		// Only nine-slice borders take their sizes from the sprite.
		if (this.type != BorderType.NineSlice)
		{
			return;
		}
		if (this.resolvedAtlas)
		{
			UIAtlas.SpriteInfo spriteInfo;
			UIAtlas.SpriteUVs namedSpriteUVs;
			if (this.sprite != null)
			{
				// The sprite's name is looked up in resolvedAtlas, which Initialise set from
				// sprite.atlas when that existed.
				spriteInfo = this.resolvedAtlas.GetNamedSpriteInfo(this.sprite.spriteName);
				namedSpriteUVs = this.resolvedAtlas.GetNamedSpriteUVs(this.sprite.spriteName);
			}
			else
			{
				spriteInfo = this.resolvedAtlas.GetNamedSpriteInfo(this.atlasSprite);
				namedSpriteUVs = this.resolvedAtlas.GetNamedSpriteUVs(this.atlasSprite);
			}
			if (namedSpriteUVs != null)
			{
				// Pixel sizes are divided by the definition scalar and truncated: with a scalar of
				// 2, a 15 pixel left border becomes 7.
				RectOffset borderSizeInPixels = this.resolvedAtlas.GetBorderSizeInPixels(spriteInfo, namedSpriteUVs);
				borderSizeInPixels.left = (int)((float)borderSizeInPixels.left / UIManager.DefinitionScalar);
				borderSizeInPixels.right = (int)((float)borderSizeInPixels.right / UIManager.DefinitionScalar);
				borderSizeInPixels.top = (int)((float)borderSizeInPixels.top / UIManager.DefinitionScalar);
				borderSizeInPixels.bottom = (int)((float)borderSizeInPixels.bottom / UIManager.DefinitionScalar);
				this.border.left = borderSizeInPixels.left;
				this.border.right = borderSizeInPixels.right;
				this.border.top = borderSizeInPixels.top;
				this.border.bottom = borderSizeInPixels.bottom;
			}
		}
		// Measure is invalidated even when no sprite UVs were found, so the layout still reruns.
		this.InvalidateMeasure();
	}

	public void SetInnerMarginFromAtlasSprite()
	{
		if (!this.setInnerMarginFromSprite)
		{
			return;
		}
		if (this.type != BorderType.NineSlice)
		{
			return;
		}
		// With no child there is nothing to set a margin on; the margin is reapplied in AddChild
		// when one arrives.
		if (this.resolvedAtlas && this.Child)
		{
			UIAtlas.SpriteInfo spriteInfo;
			UIAtlas.SpriteUVs namedSpriteUVs;
			if (this.sprite != null)
			{
				spriteInfo = this.resolvedAtlas.GetNamedSpriteInfo(this.sprite.spriteName);
				namedSpriteUVs = this.resolvedAtlas.GetNamedSpriteUVs(this.sprite.spriteName);
			}
			else
			{
				spriteInfo = this.resolvedAtlas.GetNamedSpriteInfo(this.atlasSprite);
				namedSpriteUVs = this.resolvedAtlas.GetNamedSpriteUVs(this.atlasSprite);
			}
			if (namedSpriteUVs != null)
			{
				RectOffset innerMarginSizeInPixels = this.resolvedAtlas.GetInnerMarginSizeInPixels(spriteInfo, namedSpriteUVs);
				innerMarginSizeInPixels.left = (int)((float)innerMarginSizeInPixels.left / UIManager.DefinitionScalar);
				innerMarginSizeInPixels.right = (int)((float)innerMarginSizeInPixels.right / UIManager.DefinitionScalar);
				innerMarginSizeInPixels.top = (int)((float)innerMarginSizeInPixels.top / UIManager.DefinitionScalar);
				innerMarginSizeInPixels.bottom = (int)((float)innerMarginSizeInPixels.bottom / UIManager.DefinitionScalar);
				// Scaled like the border sizes, so a 9 pixel margin at scalar 2 becomes 4.
				this.Child.Margin = innerMarginSizeInPixels;
			}
		}
	}

	public override void AddChild(UIElement childToAdd)
	{
		base.AddChild(childToAdd);
		// A new child receives the sprite's inner margin immediately.
		this.SetInnerMarginFromAtlasSprite();
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		// Border and padding are adjusted for the definition scale before being added to the
		// child's desired size.
		Size size = UIUtility.AdjustForDefinition(UIElement.RectOffsetToSize(this.border));
		Size size2 = UIUtility.AdjustForDefinition(UIElement.RectOffsetToSize(this.padding));
		Size a = default(Size);
		Size b = new Size(size.width + size2.width, size.height + size2.height);
		if (this.Child)
		{
			// The child is offered what remains after border and padding, clamped at zero: a 100
			// by 50 constraint with 20 by 10 of border and padding gives 80 by 40, and a child
			// wanting 60 by 30 makes this element want 80 by 40.
			Size constraintSize2 = new Size(Math.Max(0f, constraintSize.width - b.width), Math.Max(0f, constraintSize.height - b.height));
			this.Child.Measure(constraintSize2);
			a.width = this.Child.DesiredSize.width + b.width;
			a.height = this.Child.DesiredSize.height + b.height;
		}
		else
		{
			// Without a child the element still needs room for its border and padding.
			a = b;
		}
		return a;
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		// The border is removed first, then padding inside it, so the child sits within both.
		Rect rt = new Rect(0f, 0f, finalSize.width, finalSize.height);
		Rect rt2 = DeflateRect(rt, UIUtility.AdjustForDefinition(this.border));
		if (this.Child)
		{
			Rect rt3 = UIBorder.DeflateRect(rt2, UIUtility.AdjustForDefinition(this.padding));
			this.Child.Arrange(rt3);
		}
		return finalSize;
	}

	/// <summary>
	/// Shrinks a rect by the offsets, clamping size at zero: (0,0,100,50) with left 5, right 5, top
	/// 2, bottom 3 gives (5,2,90,45).
	/// </summary>
	private static Rect DeflateRect(Rect rt, RectOffset thick)
	{
		return new Rect(rt.xMin + (float)thick.left, rt.yMin + (float)thick.top, Math.Max(0f, rt.width - (float)thick.left - (float)thick.right), Math.Max(0f, rt.height - (float)thick.top - (float)thick.bottom));
	}

	/// <summary>
	/// Builds or reuses the mesh, renderer and material; does nothing while the element is inactive
	/// in the hierarchy.
	/// </summary>
	public void Initialise()
	{
		if (!this.ReadFlag(UIElement.CoreFlags.ActiveInHierarchy))
		{
			return;
		}
		if (this.sharedMesh == null)
		{
			this.sharedMesh = new Mesh();
			this.sharedMesh.MarkDynamic();
		}
		if (this.meshFilter == null)
		{
			this.meshFilter = UIManager.ObtainMeshFilter(this);
		}
		if (this.meshRenderer == null)
		{
			// The renderer is obtained for the current batching group.
			this.meshRenderer = UIManager.ObtainMeshRenderer(this, this.batchingGroup);
		}
		if (this.meshRenderer)
		{
			this.meshRenderer.shadowCastingMode = ((!this.castShadows) ? ShadowCastingMode.Off : ShadowCastingMode.On);
			this.meshRenderer.receiveShadows = this.receiveShadows;
			this.meshRenderer.lightProbeUsage = LightProbeUsage.Off;
			this.meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
		}
		bool replaceMaterial = true;
		// Atlas resolution here happens only on the first call; later calls re-resolve only when
		// the material is replaced.
		if (this.resolvedAtlas == null)
		{
			if (this.sprite != null && this.sprite.atlas != null)
			{
				this.resolvedAtlas = this.sprite.atlas;
				this.resolvedAtlasSprite = this.sprite.spriteName;
			}
			else
			{
				this.resolvedAtlas = this.atlas;
				this.resolvedAtlasSprite = this.AtlasSprite;
			}
		}
		if (this.sharedMaterial)
		{
			// For non-batched materials, each case checks whether the existing material already
			// matches the inputs; batched groups always get a fresh shared material.
			switch (this.type)
			{
			case BorderType.Solid:
				if (!UIMaterialManager.ShouldBatch(this.batchingGroup))
				{
					// The shader depends on opacity: both alphas at 1 keeps DiffuseSolid, an alpha
					// of 0.5 in either colour keeps TransparentSolid.
					bool isOpaque = this.colour.a == 1f && this.vertexColour.a == 1f;
					if (isOpaque)
					{
						if (this.sharedMaterial.shader.name == "EPS/GUI/DiffuseSolid")
						{
							replaceMaterial = false;
						}
					}
					else if (this.sharedMaterial.shader.name == "EPS/GUI/TransparentSolid")
					{
						replaceMaterial = false;
					}
				}
				break;
			case BorderType.NineSlice:
				if (!UIMaterialManager.ShouldBatch(this.batchingGroup) && this.resolvedAtlas != null)
				{
					Material activeMaterial = this.resolvedAtlas.GetActiveMaterial(true);
					if (activeMaterial)
					{
						int textureResourceID = (!this.sharedMaterial.mainTexture) ? 0 : this.sharedMaterial.mainTexture.GetInstanceID();
						int textureResourceID2 = (!activeMaterial.mainTexture) ? 0 : activeMaterial.mainTexture.GetInstanceID();
						// Keeps the material when the cache IDs built from material, group, colour
						// and texture match for the current and atlas materials.
						if (UIMaterialManager.GetCachedMaterialID(this.sharedMaterial, this.batchingGroup, this.colour, textureResourceID) == UIMaterialManager.GetCachedMaterialID(activeMaterial, this.batchingGroup, this.colour, textureResourceID2))
						{
							replaceMaterial = false;
						}
					}
				}
				break;
			case BorderType.Material:
				if (!UIMaterialManager.ShouldBatch(this.batchingGroup) && this.imageMaterial)
				{
					int textureResourceID3 = (!this.sharedMaterial.mainTexture) ? 0 : this.sharedMaterial.mainTexture.GetInstanceID();
					int textureResourceID4 = (!this.imageMaterial.mainTexture) ? 0 : this.imageMaterial.mainTexture.GetInstanceID();
					if (UIMaterialManager.GetCachedMaterialID(this.sharedMaterial, this.batchingGroup, this.colour, textureResourceID3) == UIMaterialManager.GetCachedMaterialID(this.imageMaterial, this.batchingGroup, this.colour, textureResourceID4))
					{
						replaceMaterial = false;
					}
				}
				break;
			}
			if (replaceMaterial)
			{
				// The material is returned the same way it was obtained; outside play mode a
				// private copy is destroyed immediately.
				if (UIMaterialManager.ShouldBatch(this.batchingGroup))
				{
					MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(this.sharedMaterial, this);
				}
				else if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(this.sharedMaterial);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(this.sharedMaterial);
				}
				this.sharedMaterial = null;
			}
		}
		if (replaceMaterial)
		{
			// Re-resolved here so changes to sprite, atlas or AtlasSprite take effect whenever a
			// new material is built.
			if (this.sprite != null && this.sprite.atlas != null)
			{
				this.resolvedAtlas = this.sprite.atlas;
				this.resolvedAtlasSprite = this.sprite.spriteName;
			}
			else
			{
				this.resolvedAtlas = this.atlas;
				this.resolvedAtlasSprite = this.AtlasSprite;
			}
			switch (this.type)
			{
			case BorderType.Solid:
			{
				Shader shader;
				if (this.colour.a != 1f || this.vertexColour.a != 1f)
				{
					shader = Shader.Find("EPS/GUI/TransparentSolid");
				}
				else
				{
					shader = Shader.Find("EPS/GUI/DiffuseSolid");
				}
				if (shader)
				{
					if (UIMaterialManager.ShouldBatch(this.batchingGroup))
					{
						this.sharedMaterial = UIMaterialManager.RetainSharedMaterial(shader, this.batchingGroup, this.colour, this, 0);
					}
					else
					{
						this.sharedMaterial = new Material(shader);
					}
				}
				break;
			}
			case BorderType.NineSlice:
				// No material is created without an atlas or an active atlas material, so
				// sharedMaterial stays null and BuildMesh will retry Initialise.
				if (this.resolvedAtlas != null)
				{
					Material activeMaterial2 = this.resolvedAtlas.GetActiveMaterial(true);
					if (activeMaterial2)
					{
						if (UIMaterialManager.ShouldBatch(this.batchingGroup))
						{
							int textureResourceID5 = (!activeMaterial2.mainTexture) ? 0 : activeMaterial2.mainTexture.GetInstanceID();
							this.sharedMaterial = UIMaterialManager.RetainSharedMaterial(activeMaterial2, this.batchingGroup, this.colour, this, textureResourceID5);
						}
						else
						{
							this.sharedMaterial = new Material(activeMaterial2);
						}
						// An override material replaces the atlas material but keeps the atlas
						// texture: the texture is read from the material just obtained, that
						// material is released or destroyed, and the override is retained or
						// copied with the texture put back.
						if (this.sharedMaterial && this.atlasOverrideMaterial != null)
						{
							if (UIMaterialManager.ShouldBatch(this.batchingGroup))
							{
								MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(this.sharedMaterial, this);
							}
							Texture mainTexture = this.sharedMaterial.mainTexture;
							if (UIMaterialManager.ShouldBatch(this.batchingGroup))
							{
								int textureResourceID6 = (!mainTexture) ? 0 : mainTexture.GetInstanceID();
								this.sharedMaterial = UIMaterialManager.RetainSharedMaterial(this.atlasOverrideMaterial, this.batchingGroup, this.colour, this, textureResourceID6);
							}
							else
							{
								if (Application.isPlaying)
								{
									UnityEngine.Object.Destroy(this.sharedMaterial);
								}
								else
								{
									UnityEngine.Object.DestroyImmediate(this.sharedMaterial);
								}
								this.sharedMaterial = new Material(this.atlasOverrideMaterial);
							}
							this.sharedMaterial.mainTexture = mainTexture;
						}
					}
				}
				break;
			case BorderType.Material:
				if (this.imageMaterial)
				{
					int textureResourceID7 = (!this.imageMaterial.mainTexture) ? 0 : this.imageMaterial.mainTexture.GetInstanceID();
					if (UIMaterialManager.ShouldBatch(this.batchingGroup))
					{
						this.sharedMaterial = UIMaterialManager.RetainSharedMaterial(this.imageMaterial, this.batchingGroup, this.colour, this, textureResourceID7);
					}
					else
					{
						this.sharedMaterial = new Material(this.imageMaterial);
					}
				}
				break;
			}
			// Assigned even when no material was created, which leaves the renderer without one.
			if (this.meshRenderer)
			{
				this.meshRenderer.sharedMaterial = sharedMaterial;
			}
			if (this.sharedMaterial != null)
			{
				// Every new material gets VERTEX_COLOUR_OFF removed and VERTEX_COLOUR_ON added via
				// AddUnique.
				List<string> list = new List<string>(this.sharedMaterial.shaderKeywords);
				list.Remove("VERTEX_COLOUR_OFF");
				list.AddUnique("VERTEX_COLOUR_ON");
				this.sharedMaterial.shaderKeywords = list.ToArray();
			}
		}
		// Runs whether or not the material was replaced, so colour and queued values reach a kept
		// material too.
		this.SetMaterialColour();
		this.SetMaterialValues();
		this.Invalidate(UIElement.InvalidateFlags.ArrangeSelf | UIElement.InvalidateFlags.Mesh);
		this.initialised = true;
	}

	private void OnBatchingGroupChanged(int prevBatchingGroup)
	{
		// Reads the field rather than the parameter; release happens only if the old group was
		// batching and the manager still exists, and a private material is set to null without
		// being destroyed here.
		if (UIMaterialManager.ShouldBatch(this.prevBatchingGroup) && MonoSingletonAuto<UIMaterialManager>.ValidInstance())
		{
			MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(this.sharedMaterial, this);
		}
		this.sharedMaterial = null;
		this.Initialise();
		// Synchronised after Initialise has retained the material under the new group.
		this.prevBatchingGroup = this.batchingGroup;
	}

	protected override bool HasMesh()
	{
		return this.type != BorderType.None;
	}

	protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
		// Hidden, fully clipped, inactive or None borders draw nothing; their material and mesh
		// are released but the mesh components are kept.
		if (this.type == BorderType.None || clipStatus == UIClipper.ClipStatus.Total || !this.ReadFlag(UIElement.CoreFlags.ActiveInHierarchy) || !this.GetIsVisibleInHierarchy())
		{
			if (this.sharedMaterial != null)
			{
				this.CleanUp(false, false);
			}
			return;
		}
		// Material is null on first draw or after CleanUp, so the material and mesh are rebuilt
		// lazily here.
		if (this.sharedMaterial == null)
		{
			this.Initialise();
		}
		// The outer rect starts at minus pivot times size: pivot (0.5,0.5) on 200 by 100 gives
		// (-100,-50,200,100), centred on the transform.
		float x = -base.RenderTransform.pivot.x * base.RenderSize.width;
		float y = -base.RenderTransform.pivot.y * base.RenderSize.height;
		float width = base.RenderSize.width;
		float height = base.RenderSize.height;
		UIBorder.dataIN.atlas = this.resolvedAtlas;
		UIBorder.dataIN.atlasSprite = this.resolvedAtlasSprite;
		UIBorder.dataIN.border = UIUtility.AdjustForDefinition(this.border);
		// Vertex colour is halved to match the halved tint in SetMaterialColour.
		UIBorder.dataIN.colour = this.vertexColour * 0.5f;
		UIBorder.dataIN.fill = this.fill;
		UIBorder.dataIN.generateUV2 = this.generateUV2;
		UIBorder.dataIN.material = this.sharedMaterial;
		UIBorder.dataIN.outer = new Rect(x, y, width, height);
		UIBorder.dataIN.type = this.type;
		UIBorder.borderDrawer.BuildMesh(this, clipStatus, UIBorder.dataIN, ref UIBorder.dataOUT);
		// Skew is applied to the drawer's output vertices before they are copied into the mesh.
		if (base.RenderTransform.skew != Vector2.zero)
		{
			this.SkewVertices(base.RenderTransform.skew, UIBorder.dataOUT.meshVertices);
		}
		// Cleared every time, so when the drawer returns no vertices the mesh stays empty but is
		// still assigned to the filter.
		this.sharedMesh.Clear();
		if (UIBorder.dataOUT.meshVertices.Count > 0)
		{
			this.sharedMesh.SetVertices(UIBorder.dataOUT.meshVertices);
			this.sharedMesh.SetColors(UIBorder.dataOUT.meshColours);
			this.sharedMesh.SetUVs(0, UIBorder.dataOUT.meshUVs);
			// UV2 is set only when requested, leaving channel 1 empty otherwise.
			if (UIBorder.dataIN.generateUV2)
			{
				this.sharedMesh.SetUVs(1, UIBorder.dataOUT.meshUV2s);
			}
			this.sharedMesh.SetTriangles(UIBorder.dataOUT.meshTriangles, 0);
			if (this.meshRenderer)
			{
				this.meshRenderer.sharedMaterial = this.sharedMaterial;
			}
		}
		if (this.meshFilter)
		{
			this.meshFilter.sharedMesh = this.sharedMesh;
		}
	}

	public void ReleaseAtlasReferences()
	{
		// Only nine-slice borders hold atlas materials; the mesh components are kept, and the next
		// BuildMesh reinitialises because the material is now null.
		if (this.Type == BorderType.NineSlice)
		{
			this.CleanUp(false, false);
		}
	}
}
