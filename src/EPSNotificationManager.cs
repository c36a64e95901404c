using System.Collections.Generic;

/// <summary>
/// Holds the tasks that schedule the device's local notifications and runs them while scheduling is enabled.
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
		return false;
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
		return ++lastNotificationID;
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
	}

	public void ResumeNotificationDispatch()
	{
		dispatchStopped = false;
	}

	private void ScheduleTasks()
	{
		foreach (INotificationTask task in tasks)
		{
			if (schedulingEnabled && task.CanBeScheduled())
			{
				task.Schedule(this);
			}
		}
	}
}
