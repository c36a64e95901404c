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
		Vector3[] array = new Vector3[4];
		this.anchorTo.GetWorldCorners(array);
		float num = array[2].x - array[0].x;
		float num2 = array[2].y - array[0].y;
		position.x = array[0].x + num * this.anchorNormPosition.x;
		position.y = array[0].y + num2 * this.anchorNormPosition.y;
		this.rectTransform.position = position;
	}
}
