/*
 * Sizes and places a single child element inside the combined border and padding. The Child getter
 * caches the first element RefreshChildren finds, and looks again once the cached one is destroyed
 * or no longer under this transform. Measure shrinks the constraint by the inset, measures the
 * child and adds the inset back; Arrange then offsets the child by the left and top insets.
 * Setting Border or Padding notifies listeners and invalidates measure, so layout runs again.
 */
using UnityEngine;

/// <summary>
/// An element with at most one child element, laid out inside the decorator's border and padding
/// (reference units). UIBorder, UIRoot, UIControl and the 3D hosts derive from it.
/// </summary>
public class UIDecorator : UIElement
{
	[SerializeField] protected RectOffset border = new RectOffset();
	[SerializeField] protected RectOffset padding = new RectOffset();

	private UIElement child;

	/// <summary>
	/// The single child element (the first UIElement below this one), or null.
	/// </summary>
	public UIElement Child
	{
		get
		{
			// A destroyed child reports a null transform, and one moved elsewhere fails the
			// ancestor walk; either case triggers a rescan.
			if (child == null || child.CachedTransform == null || !IsBelowThis(child))
			{
				RefreshChildren();
			}
			return child;
		}
	}

	public RectOffset Border
	{
		get { return border; }
		set
		{
			border = value ?? new RectOffset();
			NotifyPropertyChanged("Border");
			InvalidateMeasure();
		}
	}

	public RectOffset Padding
	{
		get { return padding; }
		set
		{
			padding = value ?? new RectOffset();
			NotifyPropertyChanged("Padding");
			InvalidateMeasure();
		}
	}

	public override UIElement[] Children
	{
		get
		{
			UIElement c = Child;
			return c != null ? new UIElement[] { c } : new UIElement[0];
		}
	}

	protected override void RefreshChildren()
	{
		UIElement[] elements = base.Children;
		child = elements.Length > 0 ? elements[0] : null;
	}

	protected override Size MeasureOverride(Size constraint)
	{
		Size inset = InsetSize();
		UIElement c = Child;
		if (c == null)
		{
			return inset;
		}
		// Example: a constraint of 100 by 50 with a 10 by 6 inset gives the child 90 by 44, and a
		// child wanting 40 by 20 makes this element 50 by 26. The clamp keeps an inset larger than
		// the constraint from passing a negative size.
		c.Measure(new Size(Mathf.Max(0.0f, constraint.width - inset.width), Mathf.Max(0.0f, constraint.height - inset.height)));
		return new Size(c.DesiredSize.width + inset.width, c.DesiredSize.height + inset.height);
	}

	protected override Size ArrangeOverride(Size finalSize)
	{
		UIElement c = Child;
		if (c != null)
		{
			RectOffset b = UIUtility.AdjustForDefinition(border ?? new RectOffset());
			RectOffset p = UIUtility.AdjustForDefinition(padding ?? new RectOffset());
			float left = b.left + p.left;
			float top = b.top + p.top;
			float w = Mathf.Max(0.0f, finalSize.width - left - b.right - p.right);
			float h = Mathf.Max(0.0f, finalSize.height - top - b.bottom - p.bottom);
			c.Arrange(new Rect(left, top, w, h));
		}
		return finalSize;
	}

	private Size InsetSize()
	{
		Size b = UIUtility.AdjustForDefinition(RectOffsetToSize(border));
		Size p = UIUtility.AdjustForDefinition(RectOffsetToSize(padding));
		return new Size(b.width + p.width, b.height + p.height);
	}

	private bool IsBelowThis(UIElement element)
	{
		for (Transform t = element.CachedTransform.parent; t != null; t = t.parent)
		{
			if (t == CachedTransform)
			{
				return true;
			}
		}
		return false;
	}
}
