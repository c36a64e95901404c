/*
 * Relays Unity's trigger-collider callbacks as link events. Each enter, stay and exit raises a
 * plain event and then a second event that carries the other collider, so a link can subscribe to
 * either form. The handlers are protected and virtual, so a subclass can override them.
 */
using UnityEngine;

[TriggerEvent("OnShapeEnter", null)]
[TriggerEvent("OnShapeStay", null)]
[TriggerEvent("OnShapeExit", null)]
[TriggerEvent("OnShapeEnter(Collider)", typeof(Collider))]
[TriggerEvent("OnShapeStay(Collider)", typeof(Collider))]
[TriggerEvent("OnShapeExit(Collider)", typeof(Collider))]
public class TriggerShape : Trigger
{
	protected virtual void OnTriggerEnter(Collider other)
	{
		triggerLinksComponent.TriggerEvent("OnShapeEnter");
		triggerLinksComponent.TriggerEvent("OnShapeEnter(Collider)", other);
	}

	protected virtual void OnTriggerStay(Collider other)
	{
		triggerLinksComponent.TriggerEvent("OnShapeStay");
		triggerLinksComponent.TriggerEvent("OnShapeStay(Collider)", other);
	}

	protected virtual void OnTriggerExit(Collider other)
	{
		triggerLinksComponent.TriggerEvent("OnShapeExit");
		triggerLinksComponent.TriggerEvent("OnShapeExit(Collider)", other);
	}
}
