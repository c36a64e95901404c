/*
 * Downloads the offer content definitions as JSON, keeps them in a list and in a map keyed by uid,
 * and registers every image each offer names with the remote content manager. LoadData's callback
 * parses the list, then rebuilds the map, then registers the images, so the map and the registered
 * assets follow the latest download. Each OfferContent parses its own text and panel mappings into
 * dictionaries the first time they are asked for. GetPanelItemMapping reads the panel dictionary
 * without building it, so ResolvedPanelItemMapping must run first; RegisterRemoteContent does that
 * for every loaded offer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OfferContentManager : MonoSingletonAuto<OfferContentManager>
{
	public class ListOfferContent
	{
		public List<OfferContent> data;
	}

	[Serializable]
	public class OfferContent
	{
		public string friendlyID;
		public string contentID;
		public string uid;
		public string dialogID;
		public string[] contentImages;
		public string[] textMapping;
		public string[] panelItemMapping;
		public string languageID;

		Dictionary<string, string> resolvedTextMapping;
		Dictionary<string, Dictionary<string,string>> resolvedPanelItemMapping;

		/// <summary>
		/// Two-part entries such as "StoreDesc:-StoreDesc" are stored under "TextBlock:StoreDesc".
		/// Three-part entries such as "Main:StoreDesc:-StoreDesc" are stored under
		/// "Main_TextBlock:StoreDesc". Entries with any other part count are ignored, and a later
		/// duplicate key overwrites an earlier one.
		/// </summary>
		public string GetTextKey(string controlKey)
		{
			if(resolvedTextMapping == null)
			{
				resolvedTextMapping = new Dictionary<string,string>();
				foreach(var item in textMapping)
				{
					string[] parts = item.Split(':');
					if(parts.Length == 2)
					{
						string key = "TextBlock:"+parts[0]; // TextBlock:StoreDesc
						string value = parts[1]; //-StoreDesc

						resolvedTextMapping[key] = value;
					}
					if(parts.Length == 3)
					{
						string key = parts[0] + "_TextBlock:"+parts[1]; // Main_TextBlock:StoreDesc";
						string value = parts[2]; //-StoreDesc
						resolvedTextMapping[key] = value;
					}
				} 
			}

			//if it doesn't get mapped, default to original string
			if(resolvedTextMapping.ContainsKey(controlKey) == false) return controlKey;
			return resolvedTextMapping[controlKey];
		}

		/// <summary>
		/// Tries longer and longer colon-joined prefixes and returns the first, which is the
		/// shortest, that is a panel name. For "A:B:C" it tries "A", then "A:B", then "A:B:C".
		/// </summary>
		public Dictionary<string,string> GetPanelItemMapping(string panelItem)
		{
			//given UI_DailyRewarded:ButtonPanel:RewardButton
			// we only want UI_DailyRewarded:ButtonPanel.
			string[] keys = panelItem.Split(':');

			string key = string.Empty;
			foreach(var item in keys)
			{	
				key += item;

				if(resolvedPanelItemMapping.ContainsKey(key))
				{
					return resolvedPanelItemMapping[key];
				}
				
				key += ":";
			}
			// If no prefix matches, callers get an empty dictionary rather than null.
			Debug.LogError("Panel item not found - " + panelItem);
			return new Dictionary<string,string>();
		}

		public Dictionary<string,Dictionary<string,string>> ResolvedPanelItemMapping()
		{
			if(resolvedPanelItemMapping == null)
			{
				resolvedPanelItemMapping = new Dictionary<string, Dictionary<string,string>>();
				if(panelItemMapping != null)
				{
					// Each line is split on '|'. The first segment is the panel name, and the rest
					// are "Control:Value" pairs, so "UI_X:Panel|BgImage:bg.png" maps the panel
					// "UI_X:Panel" to BgImage → bg.png. A repeated panel name replaces the earlier
					// entry.
					foreach(var line in panelItemMapping)
					{
						var controlMap = new Dictionary<string, string>();
						string[] controls = line.Split('|');
						for(int count = 0; count < controls.Length; count++)
						{
							var control = controls[count];
							if(count == 0)
							{
								resolvedPanelItemMapping[control] = controlMap;
								continue;
							}
							

							var parts = control.Split(':');
							controlMap[parts[0]] = parts[1];
						}
					}
				}
			}

			return resolvedPanelItemMapping;
		}
	}

    string[] activeContentIDs;
    List<OfferContent> offerContentList = new List<OfferContent>();
    Dictionary<string,OfferContent> offerContentMap = new Dictionary<string, OfferContent>();

	public int EnumerateData()
	{
		return 2; // List, Map
	}

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("OfferContent.JSON", new ServerDataManager.ServerResponseDataFile((string data) =>
		{
            // Any exception from parsing or registration is logged instead of being thrown back
            // into the server callback.
            try
            {
				offerContentList = EPSJson.ToObject<List<OfferContent>, ListOfferContent>(data, EPSJson.JsonLib.UnityJson);
                BuildContentMap();
                RegisterRemoteContent();
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.ToString());
            }
		}));
	}

    void BuildContentMap()
    {
        offerContentMap.Clear();

        foreach(var content in offerContentList)
        {
            // If two offers share a uid, the later one in the list is kept.
            offerContentMap[content.uid] = content;
        }
    }

    void RegisterRemoteContent()
    {
        string url = MetaConstsManager.metaConsts.offerContentURL;
       
        foreach (var content in offerContentList)
        {
            RemoteContentManager rcm = MonoSingletonAuto<RemoteContentManager>.Instance;

            foreach (var image in content.contentImages)
            {
                // Each entry is "name:path". With friendlyID "Sale1" and contentID "c9",
                // "Hero:hero.png" is registered as "Sale1:Hero" at offerContentURL +
                // "/c9/hero.png".
                string[] parts = image.Split(':');
                string img = parts[0];
                string imgPath = parts[1];

               string img_id = CreateContentID(content.friendlyID, img);
               string img_url = url + "/" + content.contentID + "/" + imgPath;

               rcm.RegisterRemoteAsset(img_id, RemoteContentManager.ContentType.texture, string.Empty, img_url, true);
            }

            foreach(var mapping in content.ResolvedPanelItemMapping() )
            {
                string panelItem = mapping.Key;
                foreach(var kv in mapping.Value)
                {
                     // Only controls whose key contains "Image" are registered. Their ID appends
                     // the panel name with no separator, for example "Sale1:BgImageUI_X:Panel".
                     if(kv.Key.Contains("Image"))
                     {
                        string img = kv.Key;
                        string imgPath = kv.Value;

                        string img_id = CreateContentID(content.friendlyID, img + panelItem);
                        string img_url = url + "/" + content.contentID + "/" + imgPath;

                        rcm.RegisterRemoteAsset(img_id, RemoteContentManager.ContentType.texture, string.Empty, img_url, true);
                     }
                }
            }
        }
    }

    public string CreateContentID(string friendlyID, string key)
    {
        string contentID = friendlyID + ":" + key;
        return contentID;
    }

    /// <summary>
    /// Returns true only when an asset was registered under the combined ID.
    /// </summary>
    public bool ValidateContentID(string friendlyID, string key)
    {
        string contentID = CreateContentID(friendlyID, key);
        return MonoSingletonAuto<RemoteContentManager>.Instance.HasRemoteAsset(contentID);
    }

	public OfferContentManager.OfferContent GetOfferContentByFriendlyID(string id)
	{
		// Returns the first offer with that friendly ID, or null if none matches.
		return offerContentList.Find(x=> x.friendlyID==id);
	}
}
