using System;
using System.Collections.Generic;
using Unity.Notifications.Android;

/// <summary>
/// Holds the tasks that schedule the device's local notifications and runs them while scheduling is enabled: when
/// the game goes to the background or quits, the device's notifications are scheduled anew from the tasks.
/// </summary>
public sealed class EPSNotificationManager : MonoSingletonAuto<EPSNotificationManager>
{
	public interface INotificationTask
	{
		void OnTaskAdded(EPSNotificationManager mgr);

		bool CanBeScheduled();

		void Schedule(EPSNotificationManager mgr);
	}

	private readonly List<INotificationTask> tasks = new List<INotificationTask>();

	private bool schedulingEnabled = true;

	private bool dispatchStopped;

	private int lastNotificationID;

	public void AddTask(INotificationTask task)
	{
		if (!tasks.Contains(task))
		{
			tasks.Add(task);
			task.OnTaskAdded(this);
		}
	}

	public bool HasUserPermission()
	{
		return AndroidNotificationCenter.UserPermissionToPost == PermissionStatus.Allowed;
	}

	/// <summary>
	/// Asks the device to show a local notification after the given time; returns its id, or -1 when the device
	/// will not show it (dispatch stopped, or the player has not allowed notifications).
	/// </summary>
	public int ScheduleLocalNotification(string userID, double secondsFromNow, string title, string body, string action, Dictionary<string, string> userInfo, int badgeCount, bool textAlreadyLocalised)
	{
		if (dispatchStopped || !HasUserPermission())
		{
			return -1;
		}
		var notification = new AndroidNotification { Title = title, Text = body, FireTime = DateTime.Now.AddSeconds(secondsFromNow), Number = badgeCount };
		return lastNotificationID = AndroidNotificationCenter.SendNotification(notification, "default");
	}

	public void EnableScheduling(bool enable)
	{
		schedulingEnabled = enable;
		if (enable)
		{
			ScheduleTasks();
		}
	}

	public void StopNotificationDispatch(bool clearScheduled)
	{
		dispatchStopped = true;
		if (clearScheduled)
		{
			AndroidNotificationCenter.CancelAllScheduledNotifications();
		}
	}

	public void ResumeNotificationDispatch()
	{
		dispatchStopped = false;
	}

	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			ScheduleTasks();
		}
	}

	private void OnApplicationQuit()
	{
		ScheduleTasks();
	}

	private void ScheduleTasks()
	{
		AndroidNotificationCenter.CancelAllScheduledNotifications();
		foreach (INotificationTask task in tasks)
		{
			if (schedulingEnabled && task.CanBeScheduled())
			{
				task.Schedule(this);
			}
		}
	}
}
