using UnityEngine;

/// <summary>
/// This script is a utility focused on taking care of platform nuances for a request to see the store review
/// </summary>
public class RatingFilter : MonoBehaviour
{
    private const string GOOGLE_STORE_URL = "https://play.google.com/store/apps/details?id=YOUR_GOOGLE_PLAY_APP_ID";

    /// <summary>
    /// Always opens the Google Play page on every platform. The iOS method is never called.
    /// </summary>
    public static void RequestReview()
    {
        _googleRequestReview();
    }

    private static void _iosRequestReview()
    {
    }

    private static void _googleRequestReview()
    {
        Application.OpenURL(GOOGLE_STORE_URL);
    }

    // Returns operating system version as string
    // Returns null if the operating system is not iOS
    static string getIOSVersion(string requiredDevice = "")
    {
        string res = null;

        string os = SystemInfo.operatingSystem;
        if (os.Contains(requiredDevice + " OS"))
        {
            string version = os.Split(new string[] { "OS " }, System.StringSplitOptions.None)[1];
            res = version;
        }

        return res;
    }

}
