/*
 * Forwards a trigger name to the Animator that must sit on the same GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimationTriggerer:MonoBehaviour
{
	public void SetTrigger (string triggerName)
	{
		GetComponent<Animator>().SetTrigger(triggerName);
	}
}
