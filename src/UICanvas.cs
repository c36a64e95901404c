/*
 * Lays out children by absolute offsets from a chosen edge instead of flowing them. Each child is
 * measured with unlimited space to get its natural size and is then placed at that size.
 */
using UnityEngine;

public sealed class UICanvas : UIPanel
{
	/// <summary>
	/// In Canvas we don't care UIAnchor 
	/// </summary>
	protected override Size MeasureOverride(Size constraint)
	{
		Size infinity = new Size(float.PositiveInfinity, float.PositiveInfinity);
		for (int i = 0; i < children.Length; i++)
		{
			if (children[i] != null)
			{
				// An infinite constraint lets each child report its natural size, while the canvas
				// itself reports zero size.
				children[i].Measure(infinity);
			}
		}
		return new Size();
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		foreach (UIElement element in children)
		{
			if (element == null)
			{
				continue;
			}

			float finalX = 0f;
			float finalY = 0f;
			if (element.HorizontalOffset == UIElement.OffsetType.Left)
			{
				finalX = UIUtility.AdjustForDefinition(element.OffsetX);
			}
			else
			{
				// For a right-aligned child, a width of 800, a child width of 100 and an adjusted
				// offset of 20 give x = 680.
				finalX = arrangeSize.width - element.DesiredSize.width - UIUtility.AdjustForDefinition(element.OffsetX);
			}
			if (element.VerticalOffset == UIElement.OffsetType.Top)
			{
				finalY = UIUtility.AdjustForDefinition(element.OffsetY);
			}
			else
			{
				finalY = arrangeSize.height - element.DesiredSize.height - UIUtility.AdjustForDefinition(element.OffsetY);
			}

			// A full Arrange runs only on a child's first layout; later passes just move it
			// through RenderOffset and FinalRect.
			if (element.ReadFlag(UIElement.CoreFlags.NeverArranged))
			{
				element.Arrange(new Rect(finalX, finalY, element.DesiredSize.width, element.DesiredSize.height));
			}

			element.RenderOffset = new Vector2(finalX, finalY);
			element.FinalRect = new Rect(finalX, finalY, element.DesiredSize.width, element.DesiredSize.height);
			element.InvalidateRender();
		}

		return arrangeSize;
	}
}
