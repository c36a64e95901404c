/*
 * While running, moves currentValue toward targetValue by frame time in either direction, reports
 * each new value, and fires OnTimeUp on arrival. After that it either restarts from initialValue
 * or stops. Link functions start, stop and reset the timer, and StartTimer resets it only when
 * resetOnStart is set.
 */
using UnityEngine;
using ZALVATIA;

[TriggerEvent("OnTimeUp", null)]
[TriggerEvent("OnNotifyTime(float)", typeof(float))]
public sealed class TriggerTimer : Trigger
{
	public enum Mode
	{
		Stopped,
		Running
	}

	public float targetValue = 1.0f;

	public float initialValue = 0.0f;

	public bool resetOnStart = true;

	public bool loop = false;

	public Mode state = Mode.Stopped;

	private float currentValue;

	protected override void Awake()
	{
		base.Awake();

		currentValue = initialValue;
	}

	protected void Update()
	{
		// The inequality check keeps a finished timer quiet. Min and Max snap the last step
		// exactly onto targetValue, so the equality test below can succeed: 0.95 plus a 0.1 step
		// gives 1.0, not 1.05.
		if (state == Mode.Running && currentValue != targetValue)
		{
			if (currentValue < targetValue)
			{
				currentValue = Mathf.Min(currentValue + Time.deltaTime , targetValue);
			}
			else
			{
				currentValue = Mathf.Max(currentValue - Time.deltaTime , targetValue);
			}

			triggerLinksComponent.TriggerEvent("OnNotifyTime(float)",  currentValue);
			
			if (currentValue == targetValue)
			{
				triggerLinksComponent.TriggerEvent("OnTimeUp");

				if (loop)
				{
					ResetTimer();
				}
				else
				{
					state = Mode.Stopped;
				}
			}
		}
	}

	[TriggerFunction]
	public void StartTimer()
	{
		state = Mode.Running;
		if (resetOnStart)
		{
			ResetTimer();
		}
	}

	[TriggerFunction]
	public void StopTimer()
	{
		state = Mode.Stopped;
	}

	[TriggerFunction]
	public void ResetTimer()
	{
		currentValue = initialValue;
	}
}
