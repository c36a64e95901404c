// Stand-in for UnityEngine.Assertions (Assert, Must) and UnityEngine.Analytics (AnalyticsResult): the game's files
// import these namespaces but call nothing in them, so each only needs to exist.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.Assertions.Must
{
    public static class MustExtensions
    {
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }
}
