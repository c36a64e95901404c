/*
 * Serializable data for one link: when the named event fires, call the named function on the
 * target component.
 */
using UnityEngine;


[System.Serializable] public sealed class TriggerLink
{
	public GameObject targetObject;

	public Component targetComponent;

	public bool foldoutState = true;

	public string triggerEvent = string.Empty;

	public string targetFunction = string.Empty;
}
