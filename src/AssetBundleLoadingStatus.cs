using System;
using System.Collections.Generic;
using log4net;
using PreloadReference = Zeus.AssetLoader.PreloadReference;
using PreloadType = Zeus.AssetLoader.PreloadType;

/// <summary>
/// The progress of one preload of battle assets (AssetLoader.Preload through AssetBundleManager.LoadAssets): who waits
/// for it registers with RegisterOnSuccess; the loader reports the start, each asset and the end with the prefabs it
/// loaded. At the end the callbacks run, the last registered first; one registered after the end runs at once.
/// </summary>
public class AssetBundleLoadingStatus
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(AssetBundleLoadingStatus));

    private readonly List<Action<Dictionary<string, PreloadReference>>> onSuccess = new List<Action<Dictionary<string, PreloadReference>>>();
    private Dictionary<string, PreloadReference> loaded;

    public bool IsStarted { get; private set; }
    public bool IsFinished { get; private set; }
    public float Progress { get; private set; }
    public string CurrentAsset { get; private set; }
    public PreloadType CurrentPreloadType { get; private set; }

    public event Action<string, float> OnUpdate;

    public void RegisterOnSuccess(Action<Dictionary<string, PreloadReference>> callback)
    {
        if (callback == null)
        {
            return;
        }
        if (IsFinished)
        {
            callback(loaded);
            return;
        }
        onSuccess.Add(callback);
    }

    public void NotifyOnStart(PreloadType preloadType)
    {
        IsStarted = true;
        IsFinished = false;
        Progress = 0f;
        CurrentPreloadType = preloadType;
    }

    public void NotifyUpdate(string assetPath, float progress)
    {
        CurrentAsset = assetPath;
        Progress = progress;
        if (OnUpdate != null)
        {
            OnUpdate(assetPath, progress);
        }
    }

    public void NotifyOnSuccess(Dictionary<string, PreloadReference> loadedAssets)
    {
        loaded = loadedAssets ?? new Dictionary<string, PreloadReference>();
        IsFinished = true;
        Progress = 1f;
        logger.DebugFormat("Preload finished: {0} assets", loaded.Count);

        // callbacks may register more callbacks: run a copy. The last registered runs first: the loader registers
        // when it starts loading, after those that wait for the load (the GameManager), which then find its assets.
        var callbacks = onSuccess.ToArray();
        onSuccess.Clear();
        for (int i = callbacks.Length - 1; i >= 0; i--)
        {
            callbacks[i](loaded);
        }
    }
}
