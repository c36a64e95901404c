/*
 * Lays out child elements in lines, rows when horizontal and columns when vertical, starting a new
 * line when the next child would pass the available length. UVSize maps width and height onto u
 * along a line and v across lines, so one algorithm serves both orientations. MeasureOverride sums
 * the line extents to report a desired size, and ArrangeOverride repeats the same line breaking
 * and hands each line to ArrangeLine. A non-NaN ItemWidth or ItemHeight forces that size on every
 * item.
 */
using ZALVATIA;
using System;
using Math = System.Math;
using UnityEngine;

public sealed class UIWrapPanel : UIPanel
{
	public enum OrientationType
	{
		Horizontal,
		Vertical
	}

	/// <summary>
	/// When horizontal, u is width and v is height; when vertical they swap. For example, a
	/// vertical Width 30 and Height 10 store u = 10 and v = 30.
	/// </summary>
	private struct UVSize
	{
		public float u;

		public float v;

		public OrientationType orientation;

		public float Width
		{
			get
			{
				return (orientation == OrientationType.Horizontal) ? u : v;
			}
			set
			{
				if (orientation == OrientationType.Horizontal)
				{
					u = value;
				}
				else
				{
					v = value;
				}
			}
		}

		public float Height
		{
			get
			{
				return (orientation == OrientationType.Horizontal) ? v : u;
			}
			set
			{
				if (orientation == OrientationType.Horizontal)
				{
					v = value;
				}
				else
				{
					u = value;
				}
			}
		}

		public UVSize(OrientationType _orientation, float width, float height)
		{
			u = 0f;
			v = 0f;
			orientation = _orientation;
			Width = width;
			Height = height;
		}

		public UVSize(OrientationType _orientation)
		{
			u = 0f;
			v = 0f;
			orientation = _orientation;
		}
	}

	[SerializeField]
	protected OrientationType orientation;

	/// <summary>
	/// NaN means no fixed item size, so each child's desired size is used.
	/// </summary>
	[SerializeField]
	protected float itemWidth = float.NaN;

	[SerializeField]
	protected float itemHeight = float.NaN;

	public OrientationType Orientation
	{
		get
		{
			return orientation;
		}
		set
		{
			if (orientation != value)
			{
				orientation = value;
				NotifyPropertyChanged("Orientation");
			}
		}
	}

	public float ItemWidth
	{
		get
		{
			return itemWidth;
		}
		set
		{
			if (itemWidth != value)
			{
				itemWidth = value;
				NotifyPropertyChanged("ItemWidth");
			}
		}
	}

	public float ItemHeight
	{
		get
		{
			return itemHeight;
		}
		set
		{
			if (itemHeight != value)
			{
				itemHeight = value;
				NotifyPropertyChanged("ItemHeight");
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// A static flag registers these handlers once for all panels. Each handler invalidates
		// measurement when its property changes.
		if ((UIElement.propertyChangedSubscriberFlags & UIElement.PropertyChangedSubscriberFlags.UIWrapPanel) == 0)
		{
			new PropertyChangedSubscriber<UIWrapPanel>("Orientation").Do(delegate(UIWrapPanel x)
			{
				x.Invalidate(InvalidateFlags.Measure);
			});
			new PropertyChangedSubscriber<UIWrapPanel>("ItemWidth").Do(delegate(UIWrapPanel x)
			{
				x.Invalidate(InvalidateFlags.Measure);
			});
			new PropertyChangedSubscriber<UIWrapPanel>("ItemHeight").Do(delegate(UIWrapPanel x)
			{
				x.Invalidate(InvalidateFlags.Measure);
			});
			UIElement.propertyChangedSubscriberFlags |= UIElement.PropertyChangedSubscriberFlags.UIWrapPanel;
		}
	}

	protected override Size MeasureOverride(Size constraintSize)
	{
		UVSize u = new UVSize(orientation, 0f, 0f);
		UVSize panelSize = new UVSize(orientation, 0f, 0f);
		UVSize vSize = new UVSize(orientation, constraintSize.width, constraintSize.height);
		bool isItemWidthNaN = float.IsNaN(itemWidth);
		bool isItemHeightNaN = float.IsNaN(itemHeight);
		// Each child is measured against the fixed item size where one is set, otherwise against
		// the full constraint.
		Size measureSize = new Size((!isItemWidthNaN) ? UIUtility.AdjustForDefinition(itemWidth) : constraintSize.width, (!isItemHeightNaN) ? UIUtility.AdjustForDefinition(itemHeight) : constraintSize.height);
		for (int i = 0; i < children.Length; i++)
		{
			UIElement child = children[i];
			child.Measure(measureSize);
			UVSize rv = new UVSize(orientation, (!isItemWidthNaN) ? UIUtility.AdjustForDefinition(itemWidth) : child.DesiredSize.width, (!isItemHeightNaN) ? UIUtility.AdjustForDefinition(itemHeight) : child.DesiredSize.height);
			// With 100 available, children 40, 40 and 30 put the first two on one line (80), and
			// the third starts a new line. A child wider than 100 alone takes a whole line, and
			// the next child starts fresh.
			if (u.u + rv.u > vSize.u)
			{
				panelSize.u = ZALVATIA.Math.Max(u.u, panelSize.u);
				panelSize.v += u.v;
				u = rv;
				if (rv.u > vSize.u)
				{
					panelSize.u = ZALVATIA.Math.Max(rv.u, panelSize.u);
					panelSize.v += rv.v;
					u = new UVSize(orientation);
				}
			}
			else
			{
				u.u += rv.u;
				u.v = ZALVATIA.Math.Max(rv.v, u.v);
			}
		}
		// The last, unfinished line is folded in after the loop.
		panelSize.u = ZALVATIA.Math.Max(u.u, panelSize.u);
		panelSize.v += u.v;
		return new Size(panelSize.Width, panelSize.Height);
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		int startIndex = 0;
		float v = 0f;
		// Item size along the line, used only when useItemU shows a fixed size in that direction.
		float itemU = (orientation != OrientationType.Horizontal) ? UIUtility.AdjustForDefinition(itemHeight) : UIUtility.AdjustForDefinition(itemWidth);
		UVSize u = new UVSize(orientation, 0f, 0f);
		UVSize vSize = new UVSize(orientation, arrangeSize.width, arrangeSize.height);
		bool isItemWidthNaN = float.IsNaN(itemWidth);
		bool isItemHeightNaN = float.IsNaN(itemHeight);
		bool useItemU = (orientation != OrientationType.Horizontal) ? !isItemHeightNaN : !isItemWidthNaN;
		for (int i = 0; i < children.Length; i++)
		{
			UIElement child = children[i];
			UVSize rv = new UVSize(orientation, (!isItemWidthNaN) ? UIUtility.AdjustForDefinition(itemWidth) : child.DesiredSize.width, (!isItemHeightNaN) ? UIUtility.AdjustForDefinition(itemHeight) : child.DesiredSize.height);
			if (u.u + rv.u > vSize.u)
			{
				// The finished line covers children from startIndex up to, but not including, i.
				ArrangeLine(v, u.v, startIndex, i, useItemU, itemU);
				v += u.v;
				u = rv;
				if (rv.u > vSize.u)
				{
					// The ++i makes the oversized child a line on its own, since end is exclusive,
					// and moves startIndex past it.
					ArrangeLine(v, rv.v, i, ++i, useItemU, itemU);
					v += rv.v;
					u = new UVSize(orientation);
				}
				startIndex = i;
			}
			else
			{
				u.u += rv.u;
				u.v = ZALVATIA.Math.Max(rv.v, u.v);
			}
		}
		// Arranges whatever line is still open when the loop ends.
		if (startIndex < children.Length)
		{
			ArrangeLine(v, u.v, startIndex, children.Length, useItemU, itemU);
		}
		return arrangeSize;
	}

	/// <summary>
	/// Places children from start up to, but not including, end, one after another along u from 0.
	/// Each sits at line offset v with cross size lineV. Null children are skipped and take no
	/// space.
	/// </summary>
	private void ArrangeLine(float v, float lineV, int start, int end, bool useItemU, float itemU)
	{
		float u = 0f;
		bool isHorizontal = orientation == OrientationType.Horizontal;
		for (int i = start; i < end; i++)
		{
			UIElement child = children[i];
			if (child != null)
			{
				UVSize childSize = new UVSize(orientation, child.DesiredSize.width, child.DesiredSize.height);
				float childU = useItemU ? itemU : childSize.u;
				// Maps u and v back to x and y for the current orientation.
				child.Arrange(new Rect(isHorizontal ? u : v, isHorizontal ? v : u, isHorizontal ? childU : lineV, isHorizontal ? lineV : childU));
				u += childU;
			}
		}
	}
}
