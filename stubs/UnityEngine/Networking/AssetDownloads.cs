// Stand-in for UnityEngine.Networking's asset downloads (UnityWebRequestAssetBundle, DownloadHandlerAssetBundle,
// UnityWebRequestTexture, DownloadHandlerTexture): the request is a real HTTP GET; the body becomes a stand-in
// AssetBundle (which holds no assets) or a Texture2D given the downloaded image bytes.
namespace UnityEngine.Networking
{
    /// <summary>
    /// The hash and crc arguments are ignored, so no cache lookup or CRC check happens. Unity uses
    /// the hash to cache bundles and fails a download whose CRC does not match.
    /// </summary>
    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle bundle;

        public DownloadHandlerAssetBundle(string url, uint crc) { }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && data != null) bundle = AssetBundle.LoadFromMemory(data);
                return bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return (www?.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Texture2D tex;

        public DownloadHandlerTexture() { }

        public Texture2D texture
        {
            get
            {
                if (tex == null && data != null)
                {
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(data);
                }
                return tex;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            return (www?.downloadHandler as DownloadHandlerTexture)?.texture;
        }
    }
}
