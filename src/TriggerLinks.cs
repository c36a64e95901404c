/*
 * Stores the list of links from event names to target functions and dispatches events along them.
 * TriggerEvent walks every link that has a target component and a matching event name, then calls
 * the target function by name through SendMessage, so a receiver without that method is skipped
 * silently. Enabling and disabling the object raise their own events, and three callable functions
 * set the object's own active state.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

[TriggerEvent("OnTriggerEnable", null)]
[TriggerEvent("OnTriggerDisable", null)]
public sealed class TriggerLinks : MonoBehaviour
{
	[HideInInspector]
	public List<TriggerLink> links = new List<TriggerLink>();

	public void OnEnable()
	{
		TriggerEvent("OnTriggerEnable");
	}

	public void OnDisable()
	{
		TriggerEvent("OnTriggerDisable");
	}

	[TriggerFunction]
	public void ActivateGameObject()
	{
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
	}

	[TriggerFunction]
	public void ActivateGameObjectUpdateTimelines()
	{
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
	}

	[TriggerFunction]
	public void DeactivateGameObject()
	{
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}

	public void TriggerEvent(string name)
	{
		foreach (TriggerLink link in links)
		{
			if (link.targetComponent && link.triggerEvent == name)
			{
				// The two activation names are handled here instead of through SendMessage,
				// because Unity does not deliver SendMessage calls to inactive objects, so an
				// inactive target could not activate itself.
				if (link.targetFunction == "ActivateGameObject")
				{
					link.targetComponent.gameObject.SetActive(true);
				}
				else if (link.targetFunction == "ActivateGameObjectUpdateTimelines")
				{
					link.targetComponent.gameObject.SetActive(true);
					TimelineController timelineController = link.targetComponent.gameObject.GetComponentInChildren<TimelineController>();

					if (timelineController)
					{
						timelineController.Update();
					}
				}
				else
				{
					link.targetComponent.SendMessage(link.targetFunction, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	public void TriggerEvent(string name, object param)
	{
		foreach (TriggerLink link in links)
		{
			if (link.targetComponent && link.triggerEvent == name)
			{
				// The one-argument form always uses SendMessage, so the activation names get no
				// special handling here.
				link.targetComponent.SendMessage(link.targetFunction, param, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
