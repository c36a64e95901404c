// Stand-in for the OneSignal push SDK (class OneSignal) as RemoteNotificationsManager calls it. This machine gets no
// pushes: the stand-in keeps what it is given (app id, handlers, display option, subscription wish) for a test to
// read and logs its start and the subscription wish, reports push permission NotDetermined with no user id or push
// token, and never calls the handlers itself.
// OSNotificationPermission is not here: the first commit holds it (src/OSNotificationPermission.cs).
using System;
using System.Collections.Generic;

public class OneSignal
{
    public enum OSInFocusDisplayOption
    {
        None,
        InAppAlert,
        Notification
    }

    public delegate void NotificationReceived(OSNotification notification);
    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void SubscriptionObserver(OSSubscriptionStateChanges stateChanges);

    public sealed class UnityBuilder
    {
        public string AppId { get; internal set; }
        public string GoogleProjectNumber { get; internal set; }
        public NotificationReceived ReceivedHandler { get; private set; }
        public NotificationOpened OpenedHandler { get; private set; }

        public UnityBuilder HandleNotificationReceived(NotificationReceived handler)
        {
            ReceivedHandler = handler;
            return this;
        }

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            OpenedHandler = handler;
            return this;
        }

        public void EndInit()
        {
            Console.WriteLine("[OneSignal] init " + AppId);
            Initialised = this;
        }
    }

    /// <summary>The builder whose EndInit ran (null before), with the handlers it holds.</summary>
    public static UnityBuilder Initialised { get; private set; }

    /// <summary>The last SetSubscription value (null if never called).</summary>
    public static bool? Subscription { get; private set; }

    public static int ClearCount { get; private set; }

    public static OSInFocusDisplayOption inFocusDisplayType { get; set; }

    public static event SubscriptionObserver subscriptionObserver;

    public static UnityBuilder StartInit(string appId, string googleProjectNumber)
    {
        return new UnityBuilder { AppId = appId, GoogleProjectNumber = googleProjectNumber };
    }

    public static void ClearOneSignalNotifications()
    {
        ClearCount++;
    }

    public static OSPermissionSubscriptionState GetPermissionSubscriptionState()
    {
        return new OSPermissionSubscriptionState
        {
            permissionStatus = new OSPermissionState { status = new OSPermissionState.PermissionValue("NotDetermined") },
            subscriptionStatus = new OSSubscriptionState { userId = null, pushToken = null }
        };
    }

    public static void SetSubscription(bool enable)
    {
        Console.WriteLine("[OneSignal] subscription " + enable);
        Subscription = enable;
    }

    /// <summary>Forgets all that was kept (for tests).</summary>
    public static void ResetKept()
    {
        Initialised = null;
        Subscription = null;
        ClearCount = 0;
        inFocusDisplayType = OSInFocusDisplayOption.None;
        subscriptionObserver = null;
    }
}

public class OSPermissionState
{
    /// <summary>
    /// The permission status. Its enum, OSNotificationPermission, is a first-commit file of the game
    /// (src/OSNotificationPermission.cs) that this assembly cannot name, so the status is kept by the enum member's
    /// name and compares equal to the member of that name (state.permissionStatus.status == OSNotificationPermission.X).
    /// </summary>
    public PermissionValue status;

    public sealed class PermissionValue
    {
        public PermissionValue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public static bool operator ==(PermissionValue value, Enum permission)
        {
            return value is null ? permission is null : !(permission is null) && value.Name == permission.ToString();
        }

        public static bool operator !=(PermissionValue value, Enum permission)
        {
            return !(value == permission);
        }

        public override bool Equals(object obj)
        {
            var other = obj as PermissionValue;
            return other != null ? other.Name == Name : obj is Enum && Name == obj.ToString();
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

public class OSSubscriptionState
{
    public string userId;
    public string pushToken;
}

public class OSPermissionSubscriptionState
{
    public OSPermissionState permissionStatus;
    public OSSubscriptionState subscriptionStatus;
}

public class OSSubscriptionStateChanges
{
    public OSSubscriptionState to;
}

public class OSNotificationPayload
{
    public string body;
    public Dictionary<string, object> additionalData;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationAction
{
    public string actionID;
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
    public OSNotificationAction action;
}
