/*
 * Keeps this RectTransform's world position at a normalized point inside anchorTo, which falls
 * back to the parent when unset. The position is recomputed on enable and on each canvas,
 * dimension, hierarchy or animation callback, and ExecuteInEditMode makes it follow in the editor
 * too.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class AnchorUI : UIBehaviour
{
	[SerializeField]
	private RectTransform anchorTo;

	private RectTransform rectTransform;

	[SerializeField]
	private Vector2 anchorNormPosition = Vector2.one * 0.5f;

	protected override void OnEnable()
	{
		base.OnEnable();
		this.updateTransform();
	}

	protected override void OnCanvasGroupChanged()
	{
		this.updateTransform();
	}

	protected override void OnRectTransformDimensionsChange()
	{
		this.updateTransform();
	}

	protected override void OnCanvasHierarchyChanged()
	{
		this.updateTransform();
	}

	protected override void OnDidApplyAnimationProperties()
	{
		this.updateTransform();
	}

	private void updateTransform()
	{
		this.rectTransform = (base.transform as RectTransform);
		if (this.anchorTo == null)
		{
			this.anchorTo = (base.transform.parent as RectTransform);
		}
		Vector3 position = this.rectTransform.position;
		Vector3[] corners = new Vector3[4];
		this.anchorTo.GetWorldCorners(corners);
		// With world corners from (100, 50) to (300, 150) and the default (0.5, 0.5), this gives
		// (200, 100); z is kept unchanged.
		float width = corners[2].x - corners[0].x;
		float height = corners[2].y - corners[0].y;
		position.x = corners[0].x + width * this.anchorNormPosition.x;
		position.y = corners[0].y + height * this.anchorNormPosition.y;
		this.rectTransform.position = position;
	}
}
