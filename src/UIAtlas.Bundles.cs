using UnityEngine;

/// <summary>
/// The asset-bundle half of UIAtlas: an atlas deployed as an asset bundle finds its LOD material among the loaded bundles.
/// </summary>
public sealed partial class UIAtlas
{
	/// <summary>
	/// The material at the asset path from the first loaded asset bundle that holds it, or null.
	/// </summary>
	private static Material LoadAtlasFromAssetBundle(string materialAssetPath)
	{
		if (string.IsNullOrEmpty(materialAssetPath))
		{
			return null;
		}
		foreach (AssetBundle bundle in AssetBundle.GetAllLoadedAssetBundles())
		{
			if (bundle != null && bundle.Contains(materialAssetPath))
			{
				Material material = bundle.LoadAsset<Material>(materialAssetPath);
				if (material != null)
				{
					return material;
				}
			}
		}
		DebugLog.Warning("UIAtlas: no loaded asset bundle holds " + materialAssetPath);
		return null;
	}
}
