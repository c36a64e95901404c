/*
 * Shows or hides every Renderer under a UI decorator according to its visibility, and scales the
 * object for the current screen definition when it starts.
 */
using UnityEngine;
using UnityEngine.Events;


public class UIMesh : UIDecorator
{
	// UNITY INTERFACE.

	protected override void Awake()
	{
		base.Awake ();

		if((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UITextBlock) == 0)
		{
			// The Visibility handler is registered only when the UITextBlock subscriber flag is
			// clear.
			new ZALVATIA.PropertyChangedSubscriber<UIMesh>("Visibility").Do(x => { x.UpdateVisibility(); });
		}
	}

	// METHODS.

	private void UpdateVisibility()
	{
		// Any visibility other than Visible disables the renderers, including this object's own.
		bool visible = false;

		if (visibility == VisibilityType.Visible)
		{
			visible = true;
		}

		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		for(int i = 0; i < renderers.Length; ++i)
		{
			renderers[i].enabled = visible;
		}
	}

	private void Start()
	{
		float definitionScalar = ZALVATIA.UIManager.DefinitionScalar;

		// Width and height combine the render scale with the definition scalar; depth uses the
		// scalar alone.
		this.transform.localScale = new Vector3(RenderTransform.scale.x * definitionScalar, RenderTransform.scale.y * definitionScalar, definitionScalar);

		UpdateVisibility();
	}
}
