/*
 * Keeps an integer counter clamped between minimum and maximum that links can step up or down.
 * Every step raises OnIncrement or OnDecrement through the inherited triggerLinksComponent, while
 * the boundary and value-changed events fire only when the value really changes.
 */
using System;
using ZALVATIA;
using UnityEngine;
using Random = UnityEngine.Random;


[TriggerEvent("OnIncrement", null)]
[TriggerEvent("OnDecrement", null)]
[TriggerEvent("OnMaximum", null)]
[TriggerEvent("OnMinimum", null)]
[TriggerEvent("OnValueChanged(int)", typeof(int))]
public sealed class TriggerCounter : Trigger
{
	public int maximum = 10;

	public int value;

	public int minimum = 0;

	[TriggerFunction]
	public void Increment()
	{
		UpdateValue(value + 1);

		triggerLinksComponent.TriggerEvent("OnIncrement");
	}

	[TriggerFunction]
	public void Decrement()
	{
		UpdateValue(value - 1);

		triggerLinksComponent.TriggerEvent("OnDecrement");
	}

	public void UpdateValue(int newValue)
	{
		// Clamping absorbs steps past a bound. With maximum 10 and value 10, Increment passes 11,
		// which clamps back to 10 and equals value, so no change events fire, though OnIncrement
		// still does.
		newValue = Mathf.Clamp(newValue, minimum, maximum);

		if (newValue != value)
		{
			if (newValue == maximum)
			{
				triggerLinksComponent.TriggerEvent("OnMaximum");
			}

			if (newValue == minimum)
			{
				triggerLinksComponent.TriggerEvent("OnMinimum");
			}

			// These events fire before value is stored, so a listener that calls GetValue while
			// handling them still reads the old value.
			triggerLinksComponent.TriggerEvent("OnValueChanged(int)", newValue);

			value = newValue;
		}
	}

	public int GetValue()
	{
		return value;
	}
}
