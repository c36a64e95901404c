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
