/*
 * Fetches a version and base URL from the server's DLC file, builds a platform-specific CDN
 * address, downloads a JSON manifest and turns it into lookup tables from bundle names and asset
 * paths to bundle records. The manifest step must finish first: the bundle download coroutine
 * waits on IsManifestFinished, then fetches every listed bundle into Unity's cache while
 * publishing progress and a localisation key for the bundle being handled. Later calls load prefab
 * assets out of those bundles, serialised through a single in-progress flag, and report to a
 * status object. Separate helpers load assets from the Resources folder and hand them back through
 * promises.
 */
using System;
using FlatBuffers;
using Dravetor.AssetManagement;
using Dravetor.Patterns;
using Dravetor.Patterns.Promises;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Dravetor;
using UnityEngine;
using UnityEngine.Networking;
using static Zeus.AssetLoader;

/// <summary>
/// Callers poll the public Is*Finished, DownloadError, CurrentProgress and CurrentItem properties,
/// since the coroutines report back only through them.
/// </summary>
public class AssetBundleManager : UnitySingleton<AssetBundleManager>
{
    /// <summary>
    /// Shape of the server's DLC file: a base URL and a version number that are joined to form
    /// cdnBaseURL.
    /// </summary>
    private class DLCInfo
    {
        public string Url;
        public int Version;
    }

    public bool IsBundlesFinished { get; private set; }
    public bool IsManifestFinished { get; private set; }
    public string DownloadError { get; private set; }
    public float CurrentProgress { get; private set; }
    public string CurrentItem { get; private set; }

    private static readonly WaitForEndOfFrame WaitForEndOfFrame = new WaitForEndOfFrame();
    private static readonly ILog logger = LogManager.GetLogger(typeof(AssetBundleManager));
    public static string cdnBaseURL = string.Empty; // from the DLC file (ServerDataManager.GetDLCFile)
    public static string cdnLocalURL = string.Empty;

    private DLCInfo dlcData;

    /// <summary>
    /// Filled by the DLC request's error callback and read only after the wait loop, whereas the
    /// public DownloadError holds the message shown to callers.
    /// </summary>
    private bool downloadError = false;

    /// <summary>
    /// Gate shared by every LoadAssetsFromBundle run, so only one batch loads at a time and the
    /// rest wait a frame at a time.
    /// </summary>
    private bool loadingInProgress = false;
    private int cdnVersion = 12;

    /// <summary>
    /// Keyed by bundle name, one entry per manifest bundle; a repeated name keeps the last record.
    /// </summary>
    private readonly Dictionary<string, AssetBundleItem> allBundles = new Dictionary<string, AssetBundleItem>();
    /// <summary>
    /// Keyed by asset path; if two bundles list the same path, the later bundle in the manifest
    /// wins.
    /// </summary>
    private readonly Dictionary<string, AssetBundleItem> allAssets = new Dictionary<string, AssetBundleItem>();
    private UnityEngine.Object[] VFXAssets = null;

    public void StartDownloadingManifest()
    {
        DownloadError = null;
        StartCoroutine(DownloadAssetManifestAsync());
    }

    public void StartDownloadingAssets()
    {
        DownloadError = null;
        StartCoroutine(DownloadAssetBundlesAsync());
    }

    /// <summary>
    /// Sets IsManifestFinished on every exit path, success or failure, so DownloadAssetBundlesAsync
    /// never waits forever; callers must check DownloadError to tell the cases apart.
    /// </summary>
    private IEnumerator DownloadAssetManifestAsync()
    {
        UpdateDownloadMessage("manifest");
        bool finished = false;

        MonoSingletonAuto<ServerDataManager>.Instance.GetDLCFile(
            delegate (bool error)
            {
                downloadError = error;
                // OR-ing in the flag means an error callback carrying false does not end the wait;
                // only a real error or the data callback does.
                finished |= error;
            },
            delegate (string data)
            {
                dlcData = EPSJson.ToObject<DLCInfo>(data, EPSJson.JsonLib.LitJson);
                finished = true;
            }
        );

        while (!finished)
        {
            yield return new WaitForEndOfFrame();
        }

        if (downloadError)
        {
            DownloadError = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString();
            IsManifestFinished = true;
            yield break;
        }

        // Bundles flagged local in the manifest are expected under StreamingAssets/AssetBundles.
        cdnLocalURL = Path.Combine(Application.streamingAssetsPath, "AssetBundles");

        cdnVersion = dlcData.Version;
        cdnBaseURL = dlcData.Url;
        // The version is appended straight onto the URL with no separator, so the URL must already
        // end in a slash; for example a URL ending "cdn/", version 12 on Android gives
        // "cdn/12/Android".
        cdnBaseURL += cdnVersion;
        cdnBaseURL += "/" + GetPlatformPath();

        string manifestUrl = Path.Combine(cdnBaseURL, "manifest.json");

        UnityWebRequest manifest = UnityWebRequest.Get(manifestUrl);
        yield return manifest.SendWebRequest();

        // A network failure reports Unity's error text; an HTTP failure reports only the status
        // code, such as "404".
        if (manifest.isNetworkError || manifest.isHttpError)
        {
            DownloadError = manifest.isNetworkError ? manifest.error : manifest.responseCode.ToString();
            IsManifestFinished = true;
            yield break;
        }

        // The manifest must have an "assetBundles" array; each of its entries is parsed by
        // InitWithAssetBundlesJSON.
        Dictionary<string, object> manifestData = EPSJson.ToObject<Dictionary<string, object>>(manifest.downloadHandler.text, EPSJson.JsonLib.MiniJson);

        IList<object> bundles = manifestData["assetBundles"] as IList<object>;
        InitWithAssetBundlesJSON(bundles);

        IsManifestFinished = true;
    }

    /// <summary>
    /// Runs the manifest's bundles in dictionary order, caching each one so later loads can be
    /// served from Unity's cache by the same hash.
    /// </summary>
    private IEnumerator DownloadAssetBundlesAsync()
    {
        // StartDownloadingAssets may be called before the manifest arrives; this loop holds the
        // download until the manifest step has ended, even if it failed.
        while (!IsManifestFinished)
        {
            yield return new WaitForEndOfFrame();
        }

        float index = 0;

        // Copied to an array so the progress helper and the loop see one fixed list even if the
        // dictionaries are rebuilt during the yields.
        AssetBundleItem[] bundles = allBundles.Values.ToArray<AssetBundleItem>();

        AssetBundleDownloadProgress progress = new AssetBundleDownloadProgress(bundles);

        foreach (AssetBundleItem bundle in bundles)
        {
            string URL = bundle.URL;

            UpdateDownloadMessage(bundle.assetBundle);

            CurrentProgress = progress.CalcProgress(0.0f);

            // Skips the network when this URL and hash pair is already in Unity's cache, yet it
            // still advances the progress count below.
            if (!Caching.IsVersionCached(URL, bundle.GetHash()))
            {
                logger.Warn("Trying to download: " + URL);

                UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(URL, bundle.GetHash(), bundle.crc);
                UnityWebRequestAsyncOperation requestOp = www.SendWebRequest();

                while (!requestOp.isDone)
                {
                    CurrentProgress = progress.CalcProgress(requestOp.progress);
                    yield return WaitForEndOfFrame;
                }

                // A second wait after the operation reports done, ending at once if an error has
                // been set.
                while (!www.isDone && www.error == null)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (www.error != null)
                {
                    logger.FatalFormat("Failed to download: {0} for url {1}", www.error, URL);
                    MonoSingletonAuto<Analytics>.Instance.Send(
                        AnalyticsEvents.Technical.Dlc(bundle.assetBundle, www.error), null);
                    // A failed bundle marks the whole step finished with its error, while the loop
                    // goes on to the next bundle; the continue also skips NotifyNextBundle for
                    // this one.
                    IsBundlesFinished = true;
                    DownloadError = www.error;
                    continue;
                }

                logger.Debug("Successfully downloaded: " + URL);
                MonoSingletonAuto<Analytics>.Instance.Send(
                    AnalyticsEvents.Technical.Dlc(bundle.assetBundle, null), null);
            }
            else
            {
                logger.Warn("Already downloaded: " + URL);
            }

            // Moves the progress helper to the next bundle so that CalcProgress(0) at the top of
            // the loop starts from the right offset.
            progress.NotifyNextBundle();
        }

        IsBundlesFinished = true;
    }

    /// <summary>
    /// Rebuilds both lookup tables from scratch; an entry that is not an object, or that lacks a
    /// key or has a value that won't parse, is logged and left out while the rest still load.
    /// </summary>
    private void InitWithAssetBundlesJSON(IList<object> bundles)
    {
        allBundles.Clear();
        allAssets.Clear();

        foreach (var item in bundles)
        {
            IDictionary<string, object> dict = item as IDictionary<string, object>;
            if (dict == null)
            {
                logger.ErrorFormat("Error parsing json. {0}", Convert.ToString(item));
                continue;
            }

            try
            {
                // All of assetBundle, crc, hash, size, assetPaths and local are required; a
                // missing key throws inside the try, so that bundle is skipped.
                String _assetBundle = dict["assetBundle"].ToString();
                uint _crc = uint.Parse(dict["crc"].ToString());
                String _hash = dict["hash"].ToString();
                int _size = int.Parse(dict["size"].ToString());
                IList _assetPaths = dict["assetPaths"] as IList;
                String[] _resultAssetPaths = new String[_assetPaths.Count];

                int assetIndex = 0;

                // This direct cast needs a JSON boolean; a string "true" would throw and drop the
                // bundle.
                bool _isStreamingAsset = (bool) dict["local"];

                AssetBundleItem bundle = new AssetBundleItem(
                    _assetBundle, _crc, _hash, _size, _isStreamingAsset);

                // Paths are written into allAssets as they are read, so an exception partway
                // through can leave some paths pointing at a bundle that never reaches allBundles.
                foreach (object o in _assetPaths)
                {
                    String assetPath = o.ToString();

                    _resultAssetPaths[assetIndex++] = assetPath;

                    allAssets[assetPath] = bundle;
                }

                bundle.assetPaths = _resultAssetPaths;

                allBundles[_assetBundle] = bundle;
            }
            catch (Exception e)
            {
                logger.Error("Failed to parse bundle", e);
            }
        }
    }



    /// <summary>
    /// Loads every asset in the bundle that holds a fixed VFX material and keeps them in VFXAssets;
    /// the results argument is not touched by this code.
    /// </summary>
    public IEnumerator LoadVFXBundle(LoadingStep results)
    {
        logger.Info("Loading VFX");
        string assetPath = "Assets/Art/Particles/Materials/AtlasSpriteSheetVFX_A.mat";

        AssetBundleItem bundleItem;
        bool bundleFound = allAssets.TryGetValue(assetPath, out bundleItem);
        if (!bundleFound)
        {
            logger.FatalFormat(
                "Failed to find assigned bundle for asset " + assetPath,
                new Exception("Failed to find assigned bundle for asset " + assetPath));
            yield break;
        }

        AssetBundle bundle = null;
        // Uses the same URL, hash and crc as the bulk download, so a bundle cached earlier is
        // served from Unity's cache.
        string URL = cdnBaseURL + "/" + bundleItem.assetBundle;
        UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(URL, bundleItem.GetHash(), bundleItem.crc);
        yield return www.SendWebRequest();

        bundle = DownloadHandlerAssetBundle.GetContent(www);
        if (bundle == null)
        {
            logger.FatalFormat(
                "Failed to find asset bundle for asset " + assetPath);
            yield break;
        }

        AssetBundleRequest aop = bundle.LoadAllAssetsAsync();
        yield return aop;

        VFXAssets = aop.allAssets;
        logger.InfoFormat("VFX Loading: {0}, {1}, {2}", VFXAssets[0], VFXAssets[1], VFXAssets[2]);
    }

    /// <summary>
    /// Folder name under the versioned CDN path; every platform other than Android and iPhone, the
    /// editor included, falls back to the Windows folder.
    /// </summary>
    private string GetPlatformPath()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return "Android";
            case RuntimePlatform.IPhonePlayer:
                return "iOS";
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.WindowsPlayer:
            default:
                return "StandaloneWindows";
        }
    }


    /// <summary>
    /// With blocking set, the promise is settled before it is returned; otherwise it settles on a
    /// later frame once the coroutine finishes.
    /// </summary>
    public IPromise<T> GetAssetFromResources<T>(String assetPath, bool blocking = false) where T : UnityEngine.Object
    {
        Promise<T> promise = new Promise<T>();

        if (blocking)
        {
            LoadAssetFromResourceFolderSync(assetPath, promise);
        }
        else
        {
            StartCoroutine(LoadAssetFromResourceFolderAsync(assetPath, promise));
        }

        return promise;
    }

    /// <summary>
    /// A missing asset, or one that does not cast to T, rejects the promise with
    /// AssetMissingException instead of resolving it with null.
    /// </summary>
    private IEnumerator LoadAssetFromResourceFolderAsync<T>(string assetPath, Promise<T> promise) where T : UnityEngine.Object
    {
        ResourceRequest request = Resources.LoadAsync<T>(GetResourceAssetPath(assetPath));
        yield return request;

        if (request.asset == null)
        {
            promise.Reject(new AssetMissingException("LoadAssetFromResourceFolderAsync(): Asset does not Exist: " + assetPath));
            yield break;
        }

        promise.Resolve(request.asset as T);
    }

    private void LoadAssetFromResourceFolderSync<T>(string assetPath, Promise<T> promise) where T : UnityEngine.Object
    {
        T asset = Resources.Load<T>(GetResourceAssetPath(assetPath));

        if (asset == null)
        {
            promise.Reject(new AssetMissingException("LoadAssetFromResourceFolderSync(): Asset does not Exist: " + assetPath));
            return;
        }

        promise.Resolve(asset);
    }

    /// <summary>
    /// Turns a project path into a Resources.Load path by removing the first ten characters (the
    /// length of "Resources/") and the extension; for example "Resources/UI/Icon.png" (21 chars,
    /// ".png" is 4) gives Substring(10, 7), which is "UI/Icon".
    /// </summary>
    private string GetResourceAssetPath(string assetPath)
    {
        var extension = Path.GetExtension(assetPath);
        const string folderPath = "Resources/";
        var folderLength = folderPath.Length;
        if (assetPath.Length >= folderLength)
        {
            // The first ten characters are removed whether or not the path really begins with
            // "Resources/"; paths shorter than ten characters come back unchanged.
            return assetPath.Substring(folderLength, assetPath.Length - extension.Length - folderLength);
        }

        return assetPath;
    }

    public void LoadAssets(string[] assetPaths, PreloadType preloadType, AssetBundleLoadingStatus status)
    {
        StartCoroutine(LoadAssetsAsync(assetPaths, preloadType, status));
    }

    public IEnumerator LoadAssetsAsync(String[] assetPaths, PreloadType preloadType, AssetBundleLoadingStatus status)
    {
        yield return StartCoroutine(LoadAssetsFromBundle(assetPaths, preloadType, status));
    }

    /// <summary>
    /// Starts all asset requests first and then waits on them one after another, so several bundle
    /// loads can overlap; bundles are released only after every request has completed.
    /// </summary>
    private IEnumerator LoadAssetsFromBundle(String[] assetPaths, PreloadType preloadType, AssetBundleLoadingStatus status)
    {
        // Waits for any earlier batch to release the shared flag; this coroutine clears it again
        // only when it runs to its last line.
        while (loadingInProgress)
        {
            yield return new WaitForEndOfFrame();
        }

        loadingInProgress = true;

        if (status != null)
        {
            status.NotifyOnStart(preloadType);
        }

        Dictionary<string, PreloadReference> loadedAssets = new Dictionary<string, PreloadReference>();
        Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

        for (int i = 0; i < assetPaths.Length; i++)
        {
            string assetPath = assetPaths[i];
            if (string.IsNullOrEmpty(assetPath))
            {
                logger.Error("Asset path index " + i + " contained null entry.");
                continue;
            }

            AssetBundleItem bundleItem;
            bool bundleFound = allAssets.TryGetValue(assetPath, out bundleItem);
            if (!bundleFound)
            {
                logger.FatalFormat(
                    "Failed to find assigned bundle for asset " + assetPath,
                    new Exception("Failed to find assigned bundle for asset " + assetPath));

                continue;
            }

            AssetBundle bundle;
            // Each bundle is fetched once per batch, and assets from the same bundle reuse the
            // handle kept in loadedBundles.
            bool alreadyLoaded = loadedBundles.TryGetValue(bundleItem.assetBundle, out bundle);
            if (!alreadyLoaded)
            {
                string URL = cdnBaseURL + "/" + bundleItem.assetBundle;

                UnityWebRequest
                    www = UnityWebRequestAssetBundle.GetAssetBundle(URL, bundleItem.GetHash(), bundleItem.crc);

                yield return www.SendWebRequest();

                // A failed request becomes null, and the null is still stored below so later
                // assets in this bundle skip without trying the request again.
                bundle = (www.isNetworkError || www.isHttpError) ? null : DownloadHandlerAssetBundle.GetContent(www);

                loadedBundles[bundleItem.assetBundle] = bundle;
            }

            if (bundle == null)
            {
                logger.FatalFormat(
                    "Failed to find asset bundle for asset " + assetPath);
                continue;
            }

            // Only GameObject assets are requested; an asset of any other type under this path
            // will not be found by this call.
            AssetBundleRequest request = bundle.LoadAssetAsync<GameObject>(assetPath);

            PreloadReference preloaderRef = new PreloadReference(preloadType, request);

            loadedAssets[assetPath] = preloaderRef;
        }

        // Post-increment makes the first report 0; with 4 paths it reports 0, 0.25, 0.5 and 0.75,
        // and skipped paths still count in the divisor.
        int progressIndex = 0;
        foreach (KeyValuePair<string, PreloadReference> entry in loadedAssets)
        {
            yield return entry.Value.Request;
            entry.Value.NotifyRequestFinished();

            if (status != null)
            {
                status.NotifyUpdate(entry.Key, (float) progressIndex++ / assetPaths.Length);
            }

            // Gives up the rest of the frame between assets so status listeners can react before
            // the next request is handled.
            yield return new WaitForSeconds(0);
        }

        // Unload(false) frees the bundle data but keeps the assets already loaded, so the
        // PreloadReferences handed to the status object stay valid.
        foreach (KeyValuePair<string, AssetBundle> entry in loadedBundles)
        {
            if (entry.Value != null)
            {
                entry.Value.Unload(false);
            }
        }

        if (status != null)
        {
            status.NotifyOnSuccess(loadedAssets);
        }


        logger.Debug("Finished to load " + assetPaths.Length + " assets from bundles");

        loadingInProgress = false;
    }

    public bool IsHD
    {
        get { return true; }
    }

    

    /// <summary>
    /// Maps a bundle name to a localisation key for the UI by case-insensitive substring checks,
    /// taken in order, so a name holding both "audio" and "units" gets the audio key.
    /// </summary>
    private void UpdateDownloadMessage(string assetBundlePath)
    {
        if (assetBundlePath.ToLower().Contains("audio"))
        {
            CurrentItem = "assetbundle.download.audio";
        }
        else if (assetBundlePath.ToLower().Contains("heroes"))
        {
            CurrentItem = "assetbundle.download.heroes";
        }
        else if (assetBundlePath.ToLower().Contains("mainui"))
        {
            CurrentItem = "assetbundle.download.mainui";
        }
        else if (assetBundlePath.ToLower().Contains("towers"))
        {
            CurrentItem = "assetbundle.download.towers";
        }
        else if (assetBundlePath.ToLower().Contains("units"))
        {
            CurrentItem = "assetbundle.download.units";
        }
        else
        {
            CurrentItem = "assetbundle.download.misc";
        }
    }

    /// <summary>
    /// Clears only the manifest flag; the bundle flag, the error and the lookup tables keep their
    /// values until the next manifest download replaces them.
    /// </summary>
    public void Reset()
    {
        IsManifestFinished = false;
    }
}
