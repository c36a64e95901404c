// Stand-in for the Adjust attribution SDK (com.adjust.sdk.Adjust) as UserAcquisition calls it. Nothing leaves the
// machine: the stand-in keeps what it is sent (the config it was started with, tracked events, enabled/offline
// flags, session parameters, device token, referrer) for a test to read, and logs the start and each event. There is no attribution server: adid,
// attribution and IDFA are null, and the Google ad id callback is not called (it answers only on Android devices).
// AdjustEnvironment and AdjustLogLevel are the game's own (src/com/adjust/sdk/IAdjust.cs).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
    public class Adjust : MonoBehaviour
    {
        /// <summary>Set by UserAcquisition on the component it adds: the SDK then waits for Adjust.start.</summary>
        public bool startManually;

        private static readonly object Gate = new object();
        private static readonly List<AdjustEvent> trackedEvents = new List<AdjustEvent>();
        private static readonly Dictionary<string, string> sessionPartnerParameters = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> sessionCallbackParameters = new Dictionary<string, string>();
        private static bool enabled = true;

        public static AdjustConfig StartedConfig { get; private set; }
        public static bool OfflineMode { get; private set; }
        public static int FirstPackagesSent { get; private set; }
        public static string DeviceToken { get; private set; }
        public static string Referrer { get; private set; }

        /// <summary>Forgets all that was kept (for tests).</summary>
        public static void ResetKept()
        {
            lock (Gate)
            {
                trackedEvents.Clear();
                sessionPartnerParameters.Clear();
                sessionCallbackParameters.Clear();
            }
            enabled = true;
            StartedConfig = null;
            OfflineMode = false;
            FirstPackagesSent = 0;
            DeviceToken = null;
            Referrer = null;
        }

        public static void start(AdjustConfig adjustConfig)
        {
            Console.WriteLine("[Adjust] start " + adjustConfig.AppToken + " " + adjustConfig.Environment);
            StartedConfig = adjustConfig;
        }

        /// <summary>Kept while the SDK is enabled, as the SDK drops events when disabled.</summary>
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            if (adjustEvent == null || !enabled)
            {
                return;
            }
            Console.WriteLine("[Adjust] event " + adjustEvent.EventToken + (adjustEvent.Revenue.HasValue ? " " + adjustEvent.Revenue + " " + adjustEvent.Currency : ""));
            lock (Gate)
            {
                trackedEvents.Add(adjustEvent);
            }
        }

        public static void setEnabled(bool value)
        {
            enabled = value;
        }

        public static bool isEnabled()
        {
            return enabled;
        }

        public static void setOfflineMode(bool value)
        {
            OfflineMode = value;
        }

        public static void sendFirstPackages()
        {
            FirstPackagesSent++;
        }

        public static void addSessionPartnerParameter(string key, string value)
        {
            lock (Gate)
            {
                sessionPartnerParameters[key] = value;
            }
        }

        public static void addSessionCallbackParameter(string key, string value)
        {
            lock (Gate)
            {
                sessionCallbackParameters[key] = value;
            }
        }

        public static void removeSessionPartnerParameter(string key)
        {
            lock (Gate)
            {
                sessionPartnerParameters.Remove(key);
            }
        }

        public static void removeSessionCallbackParameter(string key)
        {
            lock (Gate)
            {
                sessionCallbackParameters.Remove(key);
            }
        }

        public static void resetSessionPartnerParameters()
        {
            lock (Gate)
            {
                sessionPartnerParameters.Clear();
            }
        }

        public static void resetSessionCallbackParameters()
        {
            lock (Gate)
            {
                sessionCallbackParameters.Clear();
            }
        }

        public static string getAdid()
        {
            return null;
        }

        public static AdjustAttribution getAttribution()
        {
            return null;
        }

        public static void setDeviceToken(string deviceToken)
        {
            DeviceToken = deviceToken;
        }

        public static string getIdfa()
        {
            return null;
        }

        public static void setReferrer(string referrer)
        {
            Referrer = referrer;
        }

        public static void getGoogleAdId(Action<string> onDeviceIdsRead)
        {
        }
    }
}
