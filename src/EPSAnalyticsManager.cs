/*
 * Gathers device, build and timing values for analytics on Android. Version fields are fetched
 * once from the package manager through the Java bridge and cached in static fields behind lazy
 * getters. Helpers convert epoch times, time spans and ISO 8601 strings. Per-frame FPS samples are
 * counted into a shared dictionary, and the AverageFPS getter reduces them to a weighted mean and
 * then empties it. All state is static and shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class EPSAnalyticsManager : MonoSingletonAuto<EPSAnalyticsManager>
{
    /// <summary>
    /// Maps a whole FPS value from 0 to 99 to the number of samples that fell on it since
    /// AverageFPS last read it.
    /// </summary>
    private static Dictionary<int, int> fpsDictionary = new Dictionary<int, int>();
    /// <summary>
    /// Last computed average, starting at 0; AverageFPS returns it unchanged when no samples
    /// arrived since the previous read.
    /// </summary>
    private static float fpsAverage = 0.0f;

    private static string m_bundleVersion = null;
    public static string BundleVersion { get { if (m_bundleVersion == null) GetVersionInfo(); return m_bundleVersion; } }

    private static string m_bundleIdentifier = null;
    public static string BundleIdentifier { get { if (m_bundleIdentifier == null) GetVersionInfo(); return m_bundleIdentifier; } }

    /// <summary>
    /// Zero marks the value as not yet fetched; the first read of either time getter loads all four
    /// version fields in one pass.
    /// </summary>
    private static long m_firstInstallTime = 0;
    public static long FirstInstallTime { get { if (m_firstInstallTime == 0) GetVersionInfo(); return m_firstInstallTime; } }

    private static long m_lastUpdateTime = 0;
    public static long LastUpdateTime { get { if (m_lastUpdateTime == 0) GetVersionInfo(); return m_lastUpdateTime; } }

    /// <summary>
    /// Android reports install and update times as milliseconds since the Unix epoch, which this
    /// turns into a UTC DateTime.
    /// </summary>
    public static DateTime FromEpochTime(long epochTime)
    {
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(epochTime);
    }

    /// <summary>
    /// Rounds to two decimals, e.g. 90.456 seconds gives 90.46.
    /// </summary>
    public static float TimeSpanAsSecs(TimeSpan ts)
    {
        return (float)Math.Round(ts.TotalSeconds, 2);
    }

    public static float TimeSpanAsMins(TimeSpan ts)
    {
        return (float)Math.Round(ts.TotalMinutes, 2);
    }

    public static DateTime SetTimeZero(DateTime dt)
    {
        return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, dt.Kind);
    }

    /// <summary>
    /// The trailing Z is literal text, not a conversion, so the value passed in should already be
    /// UTC.
    /// </summary>
    public static string ToISO8601(DateTime dateTime)
    {
        return dateTime.ToString("yyyy-MM-dd'T'HH':'mm':'ss.fff'Z'");
    }

    /// <summary>
    /// AdjustToUniversal gives a UTC result; if parsing fails the default DateTime, year 1, comes
    /// back instead of an error.
    /// </summary>
    public static DateTime FromISO8601(string dateTime)
    {
        DateTime dt;
        DateTime.TryParse(dateTime, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out dt);
        return dt;
    }

    public static string GetOsType()
    {
        return "Android";
    }

    public static string GetDeviceModel()
    {
        return SystemInfo.deviceModel;
    }

    #pragma warning disable 0618
    public static string GetSystemDevice()
    {
        return AndroidSystemInfo.Device;
    }

    public static string GetSystemHardware()
    {
        return AndroidSystemInfo.Hardware;
    }

    public static string GetCountry()
    {
        return LanguageManager.Instance.SystemCountryCode;
    }
    #pragma warning restore 0618

    public static string GetSysLanguage()
    {
        return LanguageManager.Instance.SystemLanguage;
    }

    // https://developer.android.com/reference/android/content/pm/PackageInfo.html
    private static void GetVersionInfo()
    {
        // Reads the current activity's package name, then that package's PackageInfo with flags 0,
        // taking the version name and both timestamps from the same object.
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
            var activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            m_bundleIdentifier = activity.Call<string>("getPackageName");
            var pacName = activity.Call<AndroidJavaObject>("getPackageManager").Call<AndroidJavaObject>("getPackageInfo", m_bundleIdentifier, 0);
            m_bundleVersion = pacName.Get<string>("versionName");
            m_firstInstallTime = pacName.Get<long>("firstInstallTime");
            m_lastUpdateTime = pacName.Get<long> ("lastUpdateTime");
        }

        // Substituting "0" for a missing name makes the field non-null, so the lazy getters stop
        // re-querying the platform.
        if (m_bundleIdentifier == null)
            m_bundleIdentifier = "0";
        if (m_bundleVersion == null)
            m_bundleVersion = "0";
    }

    public static string FixNull(string str)
    {
        return str != null ? str : string.Empty;
    }

    public static void LogEvent(string eventId, Dictionary<string, object> common, Dictionary<string, object> parameters, DateTime eventTimestamp)
    {
    }

    public static void UpdateAverageFPS()
    {
        // Truncates the instant rate, e.g. a deltaTime of 0.016 seconds gives 62; rates of 100 or
        // more are not counted.
        int fps = (int)(1.0f / Time.deltaTime);

        if (fps >= 0 && fps < 100)
        {
            int count;
            if (fpsDictionary.TryGetValue(fps, out count))
                fpsDictionary[fps] = count + 1;
            else
                fpsDictionary.Add(fps, 1);
        }
    }

    public static float AverageFPS
    {
        get
        {
            if (fpsDictionary.Count > 0)
            {
                // Buckets are ranked by sample count, most frequent first.
                var sorted = fpsDictionary.OrderBy(x => -x.Value).ToArray();

                int maxIndex = Math.Max(1, sorted.Length);

                float sum = 0.0f;
                float scoreTotal = 0.0f;

                int usedCount = 0;
                // The top bucket is always used; later ones are kept only while they hold at least
                // four samples, stopping at the first that has fewer.
                for (; usedCount < maxIndex; ++usedCount)
                {
                    int score = sorted[usedCount].Value;

                    // Discard small buckets after the first one.
                    if (usedCount > 0 && score < 4)
                        break;

                    scoreTotal += score;
                }

                // Weighted mean of the kept FPS values, e.g. {60:10, 30:6, 45:2} keeps 60 and 30
                // with total 16, giving 10/16*60 + 6/16*30 = 48.75.
                for (int i = 0; i < usedCount; ++i)
                    sum += (float)sorted[i].Value / scoreTotal * sorted[i].Key;

                // Reading the property empties the samples, so each read averages only what
                // arrived since the previous read.
                fpsDictionary.Clear();

                // Adds 0.5 before rounding, so 48.75 becomes 49.25 and then 49.
                fpsAverage = Mathf.RoundToInt(sum + 0.5f);
            }

            return fpsAverage;
        }
    }

    void Start()
    {
    }
}
