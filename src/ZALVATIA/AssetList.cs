using System;
using System.Collections.Generic;


namespace ZALVATIA
{
	/**
	*
	* AssetList class represents the (de)serializable list of assets in the build
	* It contains a list of the AssetInfo objects.
	*
	*/
	public sealed class AssetList
	{
        // the properties that NEED to be serialised
		public List<AssetInfo> assetInfo = new List<AssetInfo>();

        public int dataVersion = -1;

        // the properties that do not get serialised / computed on load
        Dictionary<string, AssetInfo> assetNameToAssetMap;
        /// <summary>
        /// Keyed by guid as stored, while FindAsset looks up the lowercased input, so only guids
        /// stored in lowercase can match.
        /// </summary>
        Dictionary<string, AssetInfo> assetGUIDToAssetMap;
        Dictionary<string, List<AssetInfo>> assetBundleNameToAssetsMap;
        Dictionary<string, List<AssetInfo>> assetBundleNormalisedNameToAssetsMap;
        List<AssetFallbackSet> assetFallbacks;

		public AssetList()
		{
		}

		public void Log()
		{
			foreach(AssetInfo ai in assetInfo)
			{
				ai.Log();
			}
		}

        /**
         *
         *   Method that finds an asset in the assetsList and returns its AssetInfo object
         * 
         * 
         */
		public AssetInfo FindAsset(string asset)
		{
			// The lookup maps stay null until BuildAssetMaps runs, so calling this earlier throws.
			if(string.IsNullOrEmpty(asset))
			{
				DebugLog.Error("Trying to FindAsset will null name");
				return null;
			}

			AssetInfo ai = null;
            string normalisedName = asset.ToLower();

            if( assetNameToAssetMap.TryGetValue(normalisedName, out ai) == false)
            {
				assetGUIDToAssetMap.TryGetValue(normalisedName, out ai);
            }

			// Only the first rule that matches is used, and its asset is resolved again through
			// FindAsset, so a fallback may itself fall back.
			if(ai == null && assetFallbacks != null)
			{
				foreach(AssetFallbackSet rule in assetFallbacks)
				{
					string fallbackAsset = rule.TryGetAssetName(asset);
					// TryGetAssetName returns an empty string when the rule does not match.
					if(fallbackAsset != string.Empty)
					{
						return FindAsset(fallbackAsset);
					}
				}
			}
			return ai;
		}

        /*
         * @ brief Method that finds an asset in the assetsList based on the name of the assetbundle
         *         the asset belongs to as specified in the given asset string.
         *          Only the first matching AssetInfo object is returned. There may be multiple asset
         *          objects because they may have the same assetbundle name.
         */
		public AssetInfo FindAssetInfoByBundle(string asset)
		{
            List<AssetInfo> aiList = null;
            // The given spelling is tried in both maps before the lowercased spelling.
            if (assetBundleNameToAssetsMap.TryGetValue(asset, out aiList) == false)
            {
                assetBundleNormalisedNameToAssetsMap.TryGetValue(asset, out aiList);
            }

			if (aiList != null)
			{
				// A list exists only once an entry was added, so it is never empty; index 0 is the
				// earliest entry in assetInfo order.
				return aiList[0];
			}

			string normalisedName = asset.ToLower();
			if(assetBundleNameToAssetsMap.TryGetValue(normalisedName, out aiList) == false)
			{
				assetBundleNormalisedNameToAssetsMap.TryGetValue(normalisedName, out aiList);
			}

			return aiList != null ? aiList[0] : null;
		}

		/*
		 * @ brief Method that finds an asset in the assetsList based on the name of the assetbundle
		 *         the asset belongs to as specified in the given asset string
		 *         and returns the list of assetinfo objects that are in the assetbundle.
		 *         Fastest way to handle redunant assetbundles.
		 */
		public List<AssetInfo> FindAllAssetInfoByBundle(string asset)
		{
            List<AssetInfo> aiList = null;
            // Returns the list held in the map, so changes to it alter later lookups; null when
            // nothing matches.
            if (assetBundleNameToAssetsMap.TryGetValue(asset, out aiList) == false)
            {
                assetBundleNormalisedNameToAssetsMap.TryGetValue(asset, out aiList);
            }

			if (aiList != null)
			{
				return aiList;
			}

			string normalisedName = asset.ToLower();
			if(assetBundleNameToAssetsMap.TryGetValue(normalisedName, out aiList) == false)
			{
				assetBundleNormalisedNameToAssetsMap.TryGetValue(normalisedName, out aiList);
			}

			return aiList;
		}

        /**
         *
         * Method that serialises the given AssetList object into a json string
         * 
         */
        public static string Serialize(AssetList assetList)
		{
			return EPSJson.ToJson(assetList, EPSJson.JsonLib.LitJson);
		}

        /**
         *
         * Method that deserialises the given json string into an AssetList object
         * 
         */
        public static AssetList DeSerialize(string jsonString)
		{

			// Lookup maps and fallbacks are not part of the JSON, so BuildAssetMaps (and
			// BuildAssetFallbacks if wanted) must run before any Find method.
			AssetList ret =  EPSJson.ToObject<AssetList>(jsonString, EPSJson.JsonLib.FastJson);
			return ret;
		}

		public void BuildAssetMaps()
		{
			assetNameToAssetMap = new Dictionary<string, AssetInfo>();
			assetGUIDToAssetMap = new Dictionary<string, AssetInfo>();
            assetBundleNameToAssetsMap = new Dictionary<string, List<AssetInfo>>();
            assetBundleNormalisedNameToAssetsMap = new Dictionary<string, List<AssetInfo>>();       

            foreach (AssetInfo ai in assetInfo)
            {             
                // build the asset name lookup
                string nameLower = ai.sourcePath.ToLower();
                // A later entry with the same lowercased path or guid replaces the earlier one.
                assetNameToAssetMap[nameLower] = ai;

                // build the asset guid lookup
                assetGUIDToAssetMap[ai.guid] = ai;

                // we can have the same assetbundle multiple times in the assetlist. This means multiple
                // assets have the same assetbundle name. We merge these into a list for efficient lookup
                if (!assetBundleNameToAssetsMap.ContainsKey(ai.bundlePath))
				{
					assetBundleNameToAssetsMap[ai.bundlePath] = new List<AssetInfo>();
				}
				assetBundleNameToAssetsMap[ai.bundlePath].Add(ai);

                // for the assetbundle path, we add an assetinfo to a normalized assetbundle path name. This is needed when other tools like FireBase
                // remote config service runs everything the developer uses as a key on the code through a key name normalizer. This normalizer
                // replaces slashes and dots in a path with dashes. We replicate that behavior here
                if (!assetBundleNormalisedNameToAssetsMap.ContainsKey(ai.NormalisedBundlePath()))
                {
                    assetBundleNormalisedNameToAssetsMap[ai.NormalisedBundlePath()] = new List<AssetInfo>();
                }
                assetBundleNormalisedNameToAssetsMap[ai.NormalisedBundlePath()].Add(ai);
            }
		}

		private List<AssetFallbackSet> BuildAssetFallbackList(string[] rawFallbacks)
		{
			List<AssetFallbackSet> fallbacks = new List<AssetFallbackSet>();

			if(rawFallbacks == null)
			{
				return fallbacks;
			}

			// i jumps to the index Parse returns, either the next "fallback:" line or the array
			// length; lines before the first "fallback:" line are skipped.
			for(int i=0; i<rawFallbacks.Length; )
			{
				string input = rawFallbacks[i];
				if(input.Contains("fallback:"))
				{
					AssetFallbackSet fallback = new AssetFallbackSet();
					i = fallback.Parse(rawFallbacks, i);
					fallbacks.Add(fallback);
				}
				else
				{
					i++;
				}
			}

			return fallbacks;
		}

		public void BuildAssetFallbacks(string[] rawFallbacks)
		{
			assetFallbacks = BuildAssetFallbackList(rawFallbacks);
		}



		/// <summary>
		/// A rule is a "fallback:&lt;asset&gt;" line, a "&lt;key&gt;:&lt;root&gt;" line, then
		/// pattern lines. For example, with root "ui/" and pattern "icon", "UI/Icon_A" yields the
		/// fallback asset.
		/// </summary>
		public class AssetFallbackSet
		{
			string fallbackAsset;
			string rootPattern;
			List<string> matchingPatterns = new List<string>();

			public string TryGetAssetName(string asset)
			{
				string assetLower = asset.ToLower();
				// Both tests are substring matches on the lowercased name.
				if(assetLower.Contains(rootPattern) == false)
				{
					return string.Empty;
				}
				foreach(string matchingPattern in matchingPatterns)
				{
					if(assetLower.Contains(matchingPattern))
					{
						return fallbackAsset;
					}
				}

				return string.Empty;
			}

			public int Parse(string[] rawFallbacks, int index)
			{
				// Needs two lines from index, each containing ':'; only the text between the first
				// and second colon is kept.
				string input = rawFallbacks[index++];
				string[] splitStrings = input.Split(':');
				fallbackAsset = splitStrings[1].ToLower();

				input = rawFallbacks[index++];
				splitStrings = input.Split(':');
				rootPattern = splitStrings[1].ToLower();

				for(int i=index; i<rawFallbacks.Length; i++)
				{
					string fallbackInput = rawFallbacks[i];

					if(fallbackInput.Contains("fallback:"))
					{
						// we've hit the next fallback entry
						return i;
					}
					// Pattern lines are kept whole, so an empty line matches every asset that
					// passes the root test.
					matchingPatterns.Add(fallbackInput.ToLower());
				}

				// we've hit the end of the file
 				return rawFallbacks.Length;
			}
		}
	}
}
