using System;
using UnityEngine;

/// <summary>
/// A panel that positions its child elements around its edges
/// </summary>
public sealed class UIDockPanel : UIPanel
{
	/// <summary>
	/// The types of docking
	/// </summary>
	public enum DockType
	{
		/// <summary>
		/// Dock an element to the left
		/// </summary>
		Left,
		/// <summary>
		/// Dock an element to the top
		/// </summary>
		Top,
		/// <summary>
		/// Dock an element to the right
		/// </summary>
		Right,
		/// <summary>
		/// Dock an element to the bottom
		/// </summary>
		Bottom
	};

	/// <summary>
	/// Whether the last child element will fill any remaining space
	/// </summary>
	[SerializeField]
	protected bool lastChildFill = true;

	/// <summary>
	/// Gets or sets whether the last child element will fill any remaining space
	/// </summary>
	/// <value><c>true</c> if last child fill; otherwise, <c>false</c>.</value>
	public bool LastChildFill
	{
		get { return lastChildFill; }
		set
		{
			if (lastChildFill != value)
			{
				lastChildFill = value;
				NotifyPropertyChanged("LastChildFill");
			}
		}
	}

	/// <summary>
	/// Registers the property changed subscribers once for all dock panels
	/// </summary>
	protected override void Awake()
	{
		// register the subscribers if we haven't already done so
		base.Awake();
		// The flag is shared by every dock panel, so the LastChildFill subscriber is registered
		// only once no matter how many panels wake. Without the check, each Awake would add
		// another subscriber.
		if ((UIElement.propertyChangedSubscriberFlags & UIElement.PropertyChangedSubscriberFlags.UIDockPanel) == 0)
		{
			new ZALVATIA.PropertyChangedSubscriber<UIDockPanel>("LastChildFill").Do((UIDockPanel x) => { x.Invalidate(UIElement.InvalidateFlags.Arrange); });
			UIElement.propertyChangedSubscriberFlags |= UIElement.PropertyChangedSubscriberFlags.UIDockPanel;
		}
	}

	/// <summary>
	/// Measure the size the UIElement should be when arranged
	/// </summary>
	/// <param name="constraintSize">The constraint size</param>
	/// <returns>The size the UIElement should be when arranged</returns>
	protected override Size MeasureOverride(Size constraintSize)
	{
		// cache the max width and height as we go
		float maxWidth	= 0;
		float maxHeight	= 0;
		float totalWidth  = 0;
		float totalHeight = 0;
		// loop through each child measuring its desired size
		for (int i = 0; i < children.Length; ++i)
		{
			UIElement child = children[i];
			
			if (child == null)
				continue;

			// Each child is offered only the space left over after the children before it. The
			// Max(0) keeps the constraint from going negative once earlier children overflow it.
			Size itemSize = new Size(Math.Max(0, constraintSize.width - totalWidth), Math.Max(0, constraintSize.height - totalHeight));

			child.Measure(itemSize);
			Size childDesiredSize = child.DesiredSize;
			switch (child.Dock)
			{
				case DockType.Left:
				case DockType.Right:
					// A side-docked child sits beside the Top/Bottom children before it, so its
					// height adds to theirs. For example, a Top child 20 high followed by a Left
					// child 50 high needs 70.
					maxHeight   = Math.Max(maxHeight, totalHeight + childDesiredSize.height);
					totalWidth += childDesiredSize.width;
					break;
				case DockType.Top:
				case DockType.Bottom:
					maxWidth	= Math.Max(maxWidth, totalWidth + childDesiredSize.width);
					totalHeight += childDesiredSize.height;
					break;
			}
		}
		// return the size required to accommodate all the child elements laid out by their dock type
		maxWidth  = Math.Max(maxWidth,  totalWidth);
		maxHeight = Math.Max(maxHeight, totalHeight);
		return new Size(maxWidth, maxHeight);
	}

	/// <summary>
	/// Arrange the UIElement within the given size
	/// </summary>
	/// <param name="arrangeSize">The arrange size</param>
	/// <returns>The final arranged size</returns>
	protected override Size ArrangeOverride(Size arrangeSize)
	{
		int numChildren = children.Length;
		// Children from lastIndex onward skip the docking switch and get the whole remaining
		// rectangle. This counts null slots, so if the last slot is null, no child fills.
		int lastIndex = numChildren - (lastChildFill ? 1 : 0);
		// cache our offset as we lay out each child
		float offsetL = 0;
		float offsetT = 0;
		float offsetR = 0;
		float offsetB = 0;
		for (int i = 0; i < numChildren; ++i)
		{
			UIElement child = children[i];
			
			if (child == null)
				continue;
			
			// how much room does this child require?
			Size childDesiredSize = child.DesiredSize;
			
			// create the arranged size of the child by its dock state and the remaining space.
			// start with the remaining space
			Rect arrangeRect = new Rect(offsetL, offsetT, Math.Max(0, arrangeSize.width - (offsetL + offsetR)), Math.Max(0, arrangeSize.height - (offsetT + offsetB)));

			// update the arranged size using the dock type and put this child immediately next to those that have preceeded it
			if (i < lastIndex)
			{
				switch (child.Dock)
				{
					case DockType.Left:
						offsetL += childDesiredSize.width;
						arrangeRect.width  = childDesiredSize.width;
						break;
					case DockType.Right:
						offsetR += childDesiredSize.width;
						// Right children are placed from the right edge after their width is
						// added. In a panel 100 wide, two Right children 20 wide land at x 80,
						// then 60.
						arrangeRect.x	   = Math.Max(0, arrangeSize.width - offsetR);
						arrangeRect.width  = childDesiredSize.width;
						break;
					case DockType.Top:
						offsetT += childDesiredSize.height;
						arrangeRect.height = childDesiredSize.height;
						break;
					case DockType.Bottom:
						offsetB += childDesiredSize.height;
						arrangeRect.y	    = Math.Max(0, arrangeSize.height - offsetB);
						arrangeRect.height = childDesiredSize.height;
						break;
				}
			}

			// arrange the child using the calculated rectangle size
			child.Arrange(arrangeRect);
		}
		// all the children have been arranged so just return the full arranged size we have been given
		return arrangeSize;
	}
}
