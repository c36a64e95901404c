/*
 * Declares the platform-neutral surface of the Adjust SDK: log levels, environment choice, and
 * calls to start, track events, toggle enabled and offline mode, handle pause and resume, and read
 * attribution and device ids, with a few iOS and Android specific calls.
 */
using System;

namespace com.adjust.sdk
{
    /// <summary>
    /// Values run from 1 to 7 with none at 0, so default(AdjustLogLevel) matches no member.
    /// </summary>
    public enum AdjustLogLevel
    {
        Verbose = 1,
        Debug = 2,
        Info = 3,
        Warn = 4,
        Error = 5,
        Assert = 6,
        Suppress = 7,
    }

    /// <summary>
    /// Sandbox is 0, so an unset AdjustEnvironment value means Sandbox.
    /// </summary>
    public enum AdjustEnvironment 
    {
        Sandbox = 0,
        Production = 1,
    }

    public interface IAdjust
    {
        bool isEnabled();
        string getAdid();
        AdjustAttribution getAttribution();

        void onPause();
        void onResume();
        void sendFirstPackages();

        void setEnabled(bool enabled);
        void setOfflineMode(bool enabled);
        void setDeviceToken(string deviceToken);

        void start(AdjustConfig adjustConfig);
        void trackEvent(AdjustEvent adjustEvent);

        // iOS specific methods.
        string getIdfa();
        void setReferrer(string referrer);

        // Android specific methods.
        void getGoogleAdId(Action<string> onDeviceIdsRead);
    }
}
