/*
 * Stacks children along one axis in the order of the children array, skipping null entries.
 * Measure gives each child unbounded room along the stack axis and the panel's own limit across
 * it, summing lengths along the axis and taking the largest across it. Arrange then places each
 * child at the running sum of the preceding desired lengths, sized to its own desired length.
 * Changing Orientation invalidates measure through the subscription added in Awake.
 */
using UnityEngine;

/// <summary>
/// A panel that lines its children up one after another, top to bottom or left to right.
/// </summary>
public class UIStackPanel : UIPanel
{
	public enum OrientationType
	{
		Vertical,
		Horizontal
	}

	[SerializeField]
	protected OrientationType orientation = OrientationType.Vertical;

	/// <summary>
	/// Whether a scroll viewer around this panel pages from child to child.
	/// </summary>
	[SerializeField]
	protected bool paginate = false;

	public OrientationType Orientation
	{
		get { return orientation; }
		set
		{
			if (orientation != value)
			{
				orientation = value;
				NotifyPropertyChanged("Orientation");
			}
		}
	}

	public bool Paginate
	{
		get { return paginate; }
		set { paginate = value; }
	}

	protected override void Awake()
	{
		base.Awake();
		if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UIStackPanel) == 0)
		{
			new ZALVATIA.PropertyChangedSubscriber<UIStackPanel>("Orientation").Do(x => x.Invalidate(InvalidateFlags.Measure));
			propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UIStackPanel;
		}
	}

	protected override Size MeasureOverride(Size constraint)
	{
		bool horizontal = orientation == OrientationType.Horizontal;
		// Infinity along the stack axis lets each child report its natural length instead of a
		// share of the panel.
		Size childConstraint = horizontal ? new Size(float.PositiveInfinity, constraint.height) : new Size(constraint.width, float.PositiveInfinity);
		Size stack = new Size();

		for (int i = 0; i < children.Length; i++)
		{
			UIElement child = children[i];
			if (child == null)
			{
				continue;
			}
			child.Measure(childConstraint);
			Size childDesired = child.DesiredSize;
			if (horizontal)
			{
				stack.width += childDesired.width;
				stack.height = Mathf.Max(stack.height, childDesired.height);
			}
			else
			{
				stack.width = Mathf.Max(stack.width, childDesired.width);
				stack.height += childDesired.height;
			}
		}
		return stack;
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		bool horizontal = orientation == OrientationType.Horizontal;
		Rect childRect = new Rect(0, 0, arrangeSize.width, arrangeSize.height);
		// Holds the previous child's length, so each child's offset advances before its own length
		// is read: vertical heights 30 and 50 place the children at y 0 and y 30.
		float previousChildSize = 0.0f;

		for (int i = 0; i < children.Length; i++)
		{
			UIElement child = children[i];
			if (child == null)
			{
				continue;
			}
			if (horizontal)
			{
				childRect.x += previousChildSize;
				previousChildSize = child.DesiredSize.width;
				childRect.width = previousChildSize;
				childRect.height = Mathf.Max(arrangeSize.height, child.DesiredSize.height);
			}
			else
			{
				childRect.y += previousChildSize;
				previousChildSize = child.DesiredSize.height;
				childRect.height = previousChildSize;
				// Across the axis the child fills the panel, or keeps its desired width if that is
				// larger.
				childRect.width = Mathf.Max(arrangeSize.width, child.DesiredSize.width);
			}
			child.Arrange(childRect);
		}
		return arrangeSize;
	}
}
