/*
 * Sets up OneSignal remote push for the app and keeps the player's notification setting in the
 * profile in step with it. Init picks a OneSignal app id and Google project number by the build
 * type index, registers receive and open handlers and a subscription observer, then clears shown
 * notifications, which is repeated each time the app regains focus. Enabling or disabling, whether
 * requested by the game or triggered by a OneSignal subscription change, saves the choice and the
 * OneSignal user id to the profile. Notifications whose additional data has origin "helpshift" are
 * passed to the handler on BootManager.help.
 */
using System;
using System.Collections.Generic;
using Boot;
using ZALVATIA;
using OneSignalPush.MiniJSON;
using UnityEngine;

internal class RemoteNotificationsManager : MonoSingleton<RemoteNotificationsManager>
{
    /// <summary>
    /// Set at the end of Init, so focus events before initialisation do not call into OneSignal.
    /// </summary>
    private bool OneSignalInitialized;

    /// <summary>
    /// Keyed by EPSBuildSettings.BuildTypeIndex; indexes 1 and 2 share one config and 3 and 4
    /// another, and an index outside 0 to 4 makes the dictionary indexer in Init throw
    /// KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<int, OneSignalConfig> OneSignalConfigMap = new Dictionary<int, OneSignalConfig>
    {
        {0, new OneSignalConfig(string.Empty, string.Empty)},
        {
            1,
            new OneSignalConfig("ONESIGNAL_APP_ID_TEST", string.Empty)
        },
        {
            2,
            new OneSignalConfig("ONESIGNAL_APP_ID_TEST", string.Empty)
        },
        {
            3,
            new OneSignalConfig("ONESIGNAL_APP_ID_GOOGLE", "GOOGLE_PROJECT_NUMBER")
        },
        {
            4,
            new OneSignalConfig("ONESIGNAL_APP_ID_GOOGLE", "GOOGLE_PROJECT_NUMBER")
        },
    };

    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(RemoteNotificationsManager));

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void Init(Action onRemoteNotificationsInitialized)
    {
        var config = OneSignalConfigMap[EPSBuildSettings.BuildTypeIndex];
        OneSignal.StartInit(config.OneSignalAppId, config.GoogleProjectNumber)
            .HandleNotificationReceived(HandleNotificationReceived)
            .HandleNotificationOpened(HandleNotificationOpened)
            .EndInit();

        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
        OneSignal.subscriptionObserver += OneSignalSubscriptionObserver;

        // The callback runs before OneSignalInitialized is set, so an exception from it leaves the
        // flag false and skips the initial clear.
        onRemoteNotificationsInitialized();
        OneSignalInitialized = true;
        ClearAllNotifications();
    }

    private void OnApplicationFocus(bool focused)
    {
        if (focused && OneSignalInitialized)
        {
            Logger.Debug($"[RemoteNotificationManager] Clearing one signal notifications on app focus...");
            ClearAllNotifications();
        }
    }

    private void ClearAllNotifications()
    {
        OneSignal.ClearOneSignalNotifications();
    }

    public void EnableNotifications(bool valueToSet, Action<bool> enableNotificationsCallback)
    {
        // The state is read once and supplies both the push token for Helpshift and the OneSignal
        // user id passed on.
        var state = OneSignal.GetPermissionSubscriptionState();

        //this is needed to send the notificationa token to helpshift in case a crash happens while they have no permission, or we do not receive a resonse from OneSignal
        if (valueToSet && state.permissionStatus.status == OSNotificationPermission.Authorized)
        {
            // A token is registered only for an enable request with an Authorized permission
            // status; disabling never registers one.
            UnityEngine.Debug.Log("Attempting register push with Helpshift");
            UnityEngine.Debug.Log(state.subscriptionStatus.pushToken);
            BootManager.help.registerDeviceToken(state.subscriptionStatus.pushToken);
        }
        
        EnableNotifications(valueToSet, enableNotificationsCallback, state.subscriptionStatus.userId);
    }

    private void EnableNotifications(bool valueToSet, Action<bool> enableNotificationsCallback, string oneSignalUID)
    {
        Logger.DebugFormat(
            "[RemoteNotificationManager] saving notification state to the profile: enabled={0}, oneSignalUID={1}",
            valueToSet, oneSignalUID);

        // The bool is stored as 1 or 0. Only when the save reports no error and a callback was
        // given does this call the callback and then OneSignal.SetSubscription; the observer
        // passes null, so that path saves the profile without changing the subscription.
        MonoSingletonAuto<ProfileManager>.Instance.RequestRegisterNotifications(Convert.ToInt32(valueToSet),
            oneSignalUID,
            profileSaveError =>
            {
                if (!profileSaveError && enableNotificationsCallback != null)
                {
                    enableNotificationsCallback(valueToSet);
                    OneSignal.SetSubscription(valueToSet);
                }
            });
    }

    private class OneSignalConfig
    {
        public string OneSignalAppId;
        public string GoogleProjectNumber;

        public OneSignalConfig(string a, string b)
        {
            OneSignalAppId = a;
            GoogleProjectNumber = b;
        }
    }

    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        var payload = result.notification.payload;
        string msg = payload.body;
        string actionId = result.action.actionID;
        var additionalData = payload.additionalData;

        if (additionalData != null)
        {
            Logger.DebugFormat("[RemoteNotificationManager] notification opened with message: {0} and additionalData: {1}", msg,
                Json.Serialize(additionalData));
        }
        else
        {
            Logger.DebugFormat("[RemoteNotificationManager] notification opened with message: {0}", msg);
        }

        if (actionId != null)
        {
            Logger.DebugFormat("[RemoteNotificationManager] Pressed ButtonId: {0}", actionId);
        }

        // Forwarded only while BootManager.help is set and the payload's origin value equals
        // helpshift; other opened notifications are just logged.
        if (BootManager.help != null && additionalData != null && additionalData.ContainsKey("origin") &&
            (string) additionalData["origin"] == "helpshift")
        {
            BootManager.help.handlePushNotification(additionalData);
        }
    }

    private static void HandleNotificationReceived(OSNotification notification)
    {
        Logger.DebugFormat("[RemoteNotificationManager] notification received with message: {0}", notification.payload.body);

        if (BootManager.help != null && notification != null && notification.payload != null &&
            notification.payload.additionalData != null &&
            notification.payload.additionalData.ContainsKey("origin") &&
            (string) notification.payload.additionalData["origin"] == "helpshift")
        {
            BootManager.help.handlePushNotification(notification.payload.additionalData);
        }
    }

    private void OneSignalSubscriptionObserver(OSSubscriptionStateChanges stateChanges)
    {
        var profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();

        // With no profile loaded the default is subscribed; otherwise it follows PushNotifs > 0
        // rather than the new OneSignal state, and that value is saved with the new user id.
        bool shouldBeSubscribed = true;
        if (profile != null)
        {
            shouldBeSubscribed = profile.PushNotifs > 0;
        }

        Logger.DebugFormat(
          "[RemoteNotificationManager] subscription state changed: userid={0}, subcribed={1}", 
                stateChanges.to.userId, shouldBeSubscribed
          );

        EnableNotifications(shouldBeSubscribed, null, stateChanges.to.userId);
    }
}
