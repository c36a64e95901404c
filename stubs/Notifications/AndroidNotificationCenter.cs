// Stand-in for the device's local notifications (Unity Mobile Notifications, Unity.Notifications.Android) as
// EPSNotificationManager hands them on. Nothing is shown: the stand-in keeps each scheduled notification with its
// fire time for a test to read, and logs it. Posting is allowed, as on an Android device of the game's time.
using System;
using System.Collections.Generic;

namespace Unity.Notifications.Android
{
    public enum PermissionStatus
    {
        NotRequested,
        Allowed,
        Denied
    }

    public class AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public DateTime FireTime { get; set; }
        public int Number { get; set; }
    }

    public static class AndroidNotificationCenter
    {
        private static readonly object Gate = new object();
        private static readonly List<AndroidNotification> scheduled = new List<AndroidNotification>();
        private static int lastID;

        public static PermissionStatus UserPermissionToPost
        {
            get { return PermissionStatus.Allowed; }
        }

        /// <summary>The notifications scheduled and not cancelled, in order.</summary>
        public static List<AndroidNotification> Scheduled
        {
            get { lock (Gate) { return new List<AndroidNotification>(scheduled); } }
        }

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            lock (Gate)
            {
                scheduled.Add(notification);
                lastID++;
                Console.WriteLine("[Notifications] #" + lastID + " at " + notification.FireTime.ToString("yyyy-MM-dd HH:mm:ss") + ": "
                    + notification.Title + " / " + notification.Text);
                return lastID;
            }
        }

        public static void CancelAllScheduledNotifications()
        {
            lock (Gate)
            {
                scheduled.Clear();
            }
        }
    }
}
