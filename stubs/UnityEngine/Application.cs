// Stand-in for UnityEngine.Application (with RuntimePlatform, SystemLanguage, NetworkReachability): the player's
// facts and paths. persistentDataPath is $ZEUS_DATA_DIR, else ./.zeus under the working directory (the Player may set
// it before first use); dataPath is the repository's data/ folder. Not the editor, always playing; OpenURL logs
// the link and keeps it (LastURL); Quit runs OnApplicationQuit, saves PlayerPrefs and tells the Player to stop (PlayerLoop.QuitRequested).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
        WSAPlayerX86 = 18,
        WSAPlayerX64 = 19,
        WSAPlayerARM = 20,
        PS4 = 25,
        XboxOne = 27,
        tvOS = 31,
        Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        private static string persistentPath;

        /// <summary>Where PlayerPrefs and the game's saved files go: $ZEUS_DATA_DIR, else ./.zeus (settable: stand-in only).</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("ZEUS_DATA_DIR");
                    persistentPath = Path.GetFullPath(!string.IsNullOrEmpty(env) ? env : Path.Combine(Directory.GetCurrentDirectory(), ".zeus"));
                }
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            set
            {
                persistentPath = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value);
                PlayerPrefs.Reset();
            }
        }

        /// <summary>The repository's data/ folder (the player's data folder).</summary>
        public static string dataPath => Path.Combine(Engine.RepositoryRoot, "data").Replace('\\', '/');

        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        /// <summary>The platform the player runs on (this machine's desktop player; settable: stand-in only).</summary>
        public static RuntimePlatform platform { get; set; } =
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        public static bool isEditor => false;
        public static bool isPlaying => true;

        /// <summary>The app version: $ZEUS_APP_VERSION, else "1.0.0" (settable: stand-in only).</summary>
        public static string version { get; set; } = Environment.GetEnvironmentVariable("ZEUS_APP_VERSION") is string v && v.Length > 0 ? v : "1.0.0";

        public static string identifier { get; set; } = "com.zeus.game";

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The link OpenURL was last given.</summary>
        public static string LastURL { get; private set; }

        public static void OpenURL(string url)
        {
            LastURL = url;
            Debug.Log("[Application] OpenURL " + url);
        }

        public static void Quit()
        {
            if (PlayerLoop.QuitRequested) return;
            PlayerLoop.QuitRequested = true;
            Engine.BroadcastToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
    }
}
