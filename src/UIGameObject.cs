/*
 * Copies the render transform's scale, adjusted for UI definition, onto the local scale whenever
 * rendering is flagged dirty.
 */
using UnityEngine;

[ExecuteAlways]
public sealed class UIGameObject : UIDecorator
{
	#region Public Methods (2)

	protected override void RenderOverride()
	{
		base.RenderOverride();

		if (ReadFlag(CoreFlags.RenderDirty))
		{
			Vector3 temp = Vector3.one;
			temp.x = UIUtility.AdjustForDefinition(renderTransform.scale.x);
			temp.y = UIUtility.AdjustForDefinition(renderTransform.scale.y);
			// Z reuses the adjusted x.
			temp.z = temp.x;
			this.transform.localScale = temp;
		}
	}
	#endregion
}
