// Stand-in for the Helpshift support SDK (Helpshift.HelpshiftSdk), the type of Boot.BootManager.help, as
// RemoteNotificationsManager, ReportMessagePopup and TellUsWhyPopup call it. No support desk is reached: the calls
// do nothing beyond keeping what they were given (conversation configs, device token, push payloads) for a test, and
// logging a conversation's config.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static HelpshiftSdk instance;

        private readonly object gate = new object();
        private readonly List<Dictionary<string, object>> conversations = new List<Dictionary<string, object>>();
        private readonly List<Dictionary<string, object>> pushNotifications = new List<Dictionary<string, object>>();

        public static HelpshiftSdk getInstance()
        {
            return instance ?? (instance = new HelpshiftSdk());
        }

        public string DeviceToken { get; private set; }

        public void showConversation(Dictionary<string, object> configMap)
        {
            lock (gate)
            {
                conversations.Add(configMap == null ? new Dictionary<string, object>() : new Dictionary<string, object>(configMap));
            }
            Console.WriteLine("[Helpshift] conversation " + JsonSerializer.Serialize(configMap));
        }

        public void registerDeviceToken(string deviceToken)
        {
            DeviceToken = deviceToken;
        }

        public void handlePushNotification(Dictionary<string, object> pushNotificationData)
        {
            lock (gate)
            {
                pushNotifications.Add(pushNotificationData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(pushNotificationData));
            }
        }
    }
}
