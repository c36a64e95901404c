/*
 * Exposes a bundle's load state, error text and file list, plus unload and logging.
 */
using UnityEngine;

public interface IAssetBundleRef
{
    bool Loaded { get; }

    string Error { get; }

    ZALVATIA.AssetList FileList { get; }

    bool UserUnload();

    void Log();
}
