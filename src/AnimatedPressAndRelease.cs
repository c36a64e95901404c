/*
 * Fires an Animator trigger on pointer down and another on pointer up, and isPressed limits each
 * press to one of each. If a Button on the same object is not interactable, the press is still
 * recorded and the pressed trigger is skipped, but the release trigger still fires.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class AnimatedPressAndRelease : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IEventSystemHandler
{
	private Animator animator;

	[SerializeField]
	private string pressedTrigger = "Pressed";

	[SerializeField]
	private string releasedTrigger = "Normal";

	private bool isPressed;

	private Button button;

	private void Start()
	{
		this.animator = base.GetComponent<Animator>();
		this.button = base.GetComponent<Button>();
	}

	private void Animate(string triggerName)
	{
		if (this.animator != null)
		{
			this.animator.SetTrigger(triggerName);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (this.isPressed)
		{
			this.isPressed = false;
			this.Animate(this.releasedTrigger);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!this.isPressed)
		{
			this.isPressed = true;
			if (this.button != null && !this.button.IsInteractable())
			{
				return;
			}
			this.Animate(this.pressedTrigger);
		}
	}
}
