/*
 * Splits its space into equal cells, Rows by Columns, each counted as at least one, and places
 * every child over the cells its Row, Column and spans cover. Measure finds the largest per-cell
 * size any child asks for and multiplies it back up, so all cells stay equal; Arrange divides the
 * final size evenly. Changes to Rows or Columns reach the layout through the property-changed
 * subscriptions added in Awake.
 */
using UnityEngine;

/// <summary>
/// A panel of equal rows and columns; each child sits in the cells given by its Row, Column, RowSpan and
/// ColumnSpan. With one row and one column (the default) the children are laid over each other.
/// </summary>
public class UIGrid : UIPanel
{
	[SerializeField]
	protected int rows = 1;

	[SerializeField]
	protected int columns = 1;

	public int Rows
	{
		get { return rows; }
		set
		{
			if (rows != value)
			{
				rows = value;
				NotifyPropertyChanged("Rows");
			}
		}
	}

	public int Columns
	{
		get { return columns; }
		set
		{
			if (columns != value)
			{
				columns = value;
				NotifyPropertyChanged("Columns");
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The flag bit keeps the subscriptions from being added again while it is set.
		if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UIGrid) == 0)
		{
			new ZALVATIA.PropertyChangedSubscriber<UIGrid>("Rows").Do(x => x.Invalidate(InvalidateFlags.Measure));
			new ZALVATIA.PropertyChangedSubscriber<UIGrid>("Columns").Do(x => x.Invalidate(InvalidateFlags.Measure));
			propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UIGrid;
		}
	}

	protected override Size MeasureOverride(Size constraint)
	{
		int rowCount = Mathf.Max(1, rows);
		int columnCount = Mathf.Max(1, columns);
		Size cell = new Size(constraint.width / columnCount, constraint.height / rowCount);
		float maxCellWidth = 0.0f;
		float maxCellHeight = 0.0f;

		for (int i = 0; i < children.Length; i++)
		{
			UIElement child = children[i];
			if (child == null)
			{
				continue;
			}
			int rowSpanCount = SpanOf(child.Row, child.RowSpan, rowCount);
			int columnSpanCount = SpanOf(child.Column, child.ColumnSpan, columnCount);
			child.Measure(new Size(cell.width * columnSpanCount, cell.height * rowSpanCount));
			// A child's wish is shared across its span: 120 wide over two columns counts as 60 per
			// cell, so a one-column child wanting 80 wins and two columns measure 160.
			maxCellWidth = Mathf.Max(maxCellWidth, child.DesiredSize.width / columnSpanCount);
			maxCellHeight = Mathf.Max(maxCellHeight, child.DesiredSize.height / rowSpanCount);
		}

		return new Size(maxCellWidth * columnCount, maxCellHeight * rowCount);
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		int rowCount = Mathf.Max(1, rows);
		int columnCount = Mathf.Max(1, columns);
		float cellWidth = arrangeSize.width / columnCount;
		float cellHeight = arrangeSize.height / rowCount;

		for (int i = 0; i < children.Length; i++)
		{
			UIElement child = children[i];
			if (child == null)
			{
				continue;
			}
			// Out-of-range positions are pulled to the nearest edge cell rather than dropped.
			int r = Mathf.Clamp(child.Row, 0, rowCount - 1);
			int c = Mathf.Clamp(child.Column, 0, columnCount - 1);
			int rowSpanCount = SpanOf(child.Row, child.RowSpan, rowCount);
			int columnSpanCount = SpanOf(child.Column, child.ColumnSpan, columnCount);
			child.Arrange(new Rect(c * cellWidth, r * cellHeight, columnSpanCount * cellWidth, rowSpanCount * cellHeight));
		}

		return arrangeSize;
	}

	private static int SpanOf(int start, int span, int count)
	{
		// Keeps the span inside the grid: with 3 cells, start 5 clamps to 2 and span 4 to 1, while
		// start 0 with span 0 becomes 1.
		start = Mathf.Clamp(start, 0, count - 1);
		return Mathf.Clamp(span, 1, count - start);
	}
}
