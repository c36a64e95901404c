/*
 * Describes one serializable asset bundle entry: its name, CRC, hash text, byte size and asset
 * paths, with a download URL built from one of two AssetBundleManager base URLs.
 */
using System;
using System.IO;
using UnityEngine;

namespace Dravetor.AssetManagement
{
    [Serializable]
    public class AssetBundleItem
    {
        [SerializeField] public string assetBundle;
        [SerializeField] public uint crc;
        [SerializeField] public string[] assetPaths;
        [SerializeField] public string hash;
        [SerializeField] public int size;

        /// <summary>
        /// Not marked SerializeField, so it stays false after the four-argument constructor, and
        /// URL then uses cdnBaseURL.
        /// </summary>
        private bool local;

        public AssetBundleItem(string bundleName, uint crc, string hash, int bytes, bool local)
        {
            this.assetBundle = bundleName;
            this.crc = crc;
            this.hash = hash;
            this.size = bytes;
            this.local = local;
        }
        public AssetBundleItem(string bundleName, uint crc, string hash, int bytes)
        {
            this.assetBundle = bundleName;
            this.crc = crc;
            this.hash = hash;
            this.size = bytes;
        }
        public string URL { get { return Path.Combine(this.local ? AssetBundleManager.cdnLocalURL : AssetBundleManager.cdnBaseURL, this.assetBundle); } }

        public Hash128 GetHash()
        {
            return Hash128.Parse(hash);
        }
    }
}
