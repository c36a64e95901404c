using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Content the game shows but does not ship (offer images): each asset is registered under an id with the address
/// it is fetched from, fetched once (at once when asked to preload), and is available when fetched.
/// </summary>
public class RemoteContentManager : MonoSingletonAuto<RemoteContentManager>
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(RemoteContentManager));

    public enum ContentType
    {
        texture
    }

    private class RemoteAsset
    {
        public string ID;
        public ContentType Type;
        public string Version;
        public string Url;
        public bool Downloading;
        public byte[] Data;
    }

    private readonly Dictionary<string, RemoteAsset> remoteAssets = new Dictionary<string, RemoteAsset>();

    /// <summary>
    /// Registers an asset. A new address or version replaces what was fetched before; with preload it is fetched now.
    /// </summary>
    public void RegisterRemoteAsset(string id, ContentType type, string version, string url, bool preload)
    {
        RemoteAsset asset;
        if (!remoteAssets.TryGetValue(id, out asset) || asset.Url != url || asset.Version != version)
        {
            asset = new RemoteAsset { ID = id, Type = type, Version = version, Url = url };
            remoteAssets[id] = asset;
        }

        if (preload)
        {
            Fetch(asset);
        }
    }

    /// <summary>The asset was fetched and can be shown.</summary>
    public bool HasRemoteAsset(string id)
    {
        RemoteAsset asset;
        return remoteAssets.TryGetValue(id, out asset) && asset.Data != null;
    }

    private void Fetch(RemoteAsset asset)
    {
        if (asset.Data != null || asset.Downloading)
        {
            return;
        }

        if (string.IsNullOrEmpty(asset.Url) || !(asset.Url.StartsWith("http://") || asset.Url.StartsWith("https://")))
        {
            Logger.WarnFormat("Remote asset {0} has no address to fetch it from: '{1}'", asset.ID, asset.Url);
            return;
        }

        asset.Downloading = true;
        StartCoroutine(FetchAsync(asset));
    }

    private IEnumerator FetchAsync(RemoteAsset asset)
    {
        UnityWebRequest request = UnityWebRequest.Get(asset.Url);
        yield return request.SendWebRequest();

        asset.Downloading = false;
        if (request.isNetworkError || request.isHttpError)
        {
            Logger.WarnFormat("Failed to fetch remote asset {0} from {1}: {2}", asset.ID, asset.Url,
                request.isNetworkError ? request.error : request.responseCode.ToString());
            yield break;
        }

        // A newer registration replaced this one while it was fetched.
        RemoteAsset current;
        if (remoteAssets.TryGetValue(asset.ID, out current) && current == asset)
        {
            asset.Data = request.downloadHandler.data;
        }
    }
}
