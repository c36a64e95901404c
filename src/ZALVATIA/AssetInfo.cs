using System;
using System.Collections.Generic;

using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// this class encapsulates the information required to load an asset from an assetbundle.
    /// multiple assets can exist in an assetbundle. Assetbundles also bring along any dependencybundles.
    /// </summary>
    [Serializable]
    public sealed class AssetInfo : ISerializationCallbackReceiver
    {
        public string   bundlePath;     //the path from the root for a given bundle.  bundle sub-folders are based on the structure of an asset in the project folder
        public string   packageRoot;    //assets are packaged in AssetInfos with a common root (i.e. project/{meta|env|shared|vo|game_core}/bundles
        public string   sourcePath;     //the path in the Unity project to the asset we wish to package
        public string   destinationPath;//use for packaging a generated asset (i.e. pathFinding data is written to disk and needs to be included in the bundle)
        public string   guid;           //the unity guid
        public List<string> dependencyBundles;   // a list of bundles that should be loaded along side this one      
        public bool deployedAsset;      // is the asset deployable?  if not we skip the package phase

        public AssetInfo(string bundle,
                         string srcPath,
                         string dstPath,
                         string pkgRoot,
                         string strguid,
                         string[] dependencies,
                         bool deployed,
                         bool _runtimeCreated)
        {
            this.bundlePath = bundle;
            this.packageRoot = pkgRoot;
            this.sourcePath = srcPath;
            this.destinationPath = dstPath;
            this.guid = strguid;
            this.deployedAsset = deployed;
            // dependencies must not be null; the List constructor throws on null.
            this.dependencyBundles = new List<string>(dependencies);
        }

        public AssetInfo()
        {
        }

        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Unity calls this after filling the serialized fields, so the cache sees the loaded
        /// strings; guid is left as loaded.
        /// </summary>
        public void OnAfterDeserialize()
        {
            bundlePath = GlobalStringCache.String(bundlePath, this.GetType(), "bundlePath");
            packageRoot = GlobalStringCache.String(packageRoot, this.GetType(), "packageRoot");
            sourcePath = GlobalStringCache.String(sourcePath, this.GetType(), "sourcePath");
            destinationPath = GlobalStringCache.String(destinationPath, this.GetType(), "destinationPath");
            GlobalStringCache.Strings(dependencyBundles, this.GetType(), "dependencyBundles");
        }

        public string BundleFolder()
        {
            // e.g. "ui/icons/hud" gives "ui/icons"; a path with no '/' throws.
            return this.bundlePath.Substring(0, this.bundlePath.LastIndexOf("/"));
        }

        public string BundleName()
        {
            // keeps the leading slash, e.g. "ui/icons/hud" gives "/hud"; a path with no '/'
            // throws.
            return this.bundlePath.Substring(this.bundlePath.LastIndexOf("/"), this.bundlePath.Length - this.bundlePath.LastIndexOf("/"));
        }

        public string BundlePath()
        {
            return this.bundlePath;
        }

        /// <summary>
        /// e.g. packageRoot "meta/bundles" and bundlePath "ui/hud" give "meta/bundles/ui/hud".
        /// </summary>
        public string NormalisedBundlePath()
        {
            return (this.packageRoot + "/" + this.bundlePath);
        }

        public void Log()
        {
            DebugLog.Info("Asset : {0} {1} {2}", this.sourcePath, this.destinationPath, this.guid);
        }
    }
}
