// Stand-in for UnityEngine asset bundles (AssetBundle, AssetBundleRequest, AssetBundleCreateRequest, Caching,
// Hash128): there is no bundle content, so a bundle lists nothing; loading an asset by its path gives what
// Resources.Load gives for that path without its extension (a blank placeholder for a GameObject, component or
// sprite: art is blank); requests are done at once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        private readonly string hex;

        private Hash128(string hex) { this.hex = hex; }

        public bool isValid => !string.IsNullOrEmpty(hex) && hex.Trim('0').Length > 0;

        public static Hash128 Parse(string hashString)
        {
            string s = (hashString ?? "").Trim().ToLowerInvariant();
            if (s.Length > 32) s = s.Substring(0, 32);
            return new Hash128(s.PadRight(32, '0'));
        }

        public bool Equals(Hash128 other) { return ToString() == other.ToString(); }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return ToString().GetHashCode(); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
        public override string ToString() { return hex ?? new string('0', 32); }
    }

    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();

        public AssetBundle() { }

        /// <summary>
        /// Contains always gives false in this stub, unlike Unity, which reports whether the bundle
        /// holds an asset of that name.
        /// </summary>
        public bool Contains(string name) { return false; }

        public Object LoadAsset(string name) { return Resources.LoadAssetPath(name, typeof(Object)); }
        public Object LoadAsset(string name, Type type) { return Resources.LoadAssetPath(name, type); }
        public T LoadAsset<T>(string name) where T : Object { return Resources.LoadAssetPath(name, typeof(T)) as T; }
        /// <summary>
        /// LoadAllAssets and its async forms always give an empty array here, unlike Unity, which
        /// gives every asset in the bundle.
        /// </summary>
        public Object[] LoadAllAssets() { return new Object[0]; }
        public Object[] LoadAllAssets(Type type) { return new Object[0]; }
        public T[] LoadAllAssets<T>() where T : Object { return new T[0]; }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return AssetBundleRequest.Of(LoadAsset(name, type)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest(new Object[0]); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { return new AssetBundleRequest(new Object[0]); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object { return new AssetBundleRequest(new Object[0]); }

        public void Unload(bool unloadAllLoadedObjects) { loaded.Remove(this); }
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { return loaded.ToArray(); }

        private static AssetBundle Load() { AssetBundle b = new AssetBundle(); loaded.Add(b); return b; }
        /// <summary>
        /// Any file that exists becomes an empty bundle whatever it holds, and the CRC overload
        /// ignores its crc; Unity reads the file and gives null when it is not a valid bundle.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) { return System.IO.File.Exists(path) ? Load() : null; }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path); }
        public static AssetBundle LoadFromMemory(byte[] binary) { return binary != null ? Load() : null; }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest(LoadFromFile(path)); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return new AssetBundleCreateRequest(LoadFromFile(path)); }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        private readonly Object[] assets;

        public AssetBundleRequest(Object[] assets) { this.assets = assets ?? new Object[0]; }

        internal static AssetBundleRequest Of(Object asset) { return new AssetBundleRequest(asset != null ? new[] { asset } : new Object[0]); }

        public Object asset => assets.Length > 0 ? assets[0] : null;
        public Object[] allAssets => assets;
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }

        public AssetBundle assetBundle { get; }
    }

    // Nothing is cached.
    public static class Caching
    {
        public static bool ready => true;

        /// <summary>
        /// IsVersionCached always gives false here, unlike Unity, which checks its cache.
        /// </summary>
        public static bool IsVersionCached(string url, Hash128 hash) { return false; }
        public static bool IsVersionCached(string url, int version) { return false; }
    }
}
