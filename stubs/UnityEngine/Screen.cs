// Stand-in for UnityEngine.Screen (with ScreenOrientation): a fixed portrait phone screen, 1080 x 1920 at 420 dpi;
// orientation and sleepTimeout hold what they are set to.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        /// <summary>-2: the system's setting (the engine's SleepTimeout.SystemSetting).</summary>
        public static int sleepTimeout { get; set; } = -2;
    }
}
