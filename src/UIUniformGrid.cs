/*
 * Lays children out in equal-sized cells. Rows and columns can be fixed, or left at zero so that
 * UpdateComputedValues derives them from the number of non-collapsed children at the start of
 * every measure. MeasureOverride offers each child one cell and sizes the grid as its largest
 * child times the cell counts. ArrangeOverride reuses the counts from the last measure, so a
 * measure must run before each arrange. Changing Rows, Columns or FirstColumn invalidates measure
 * through subscribers registered in Awake.
 */
using ZALVATIA;
using System;
using Math = System.Math;
using UnityEngine;

//---------------------------------------------------------------------------------
public sealed class UIUniformGrid : UIPanel
{
    /// <summary>
    /// Zero means the row count is derived from the children in UpdateComputedValues.
    /// </summary>
    [SerializeField]
    protected int rows;

    /// <summary>
    /// Zero means the column count is derived from the children in UpdateComputedValues.
    /// </summary>
    [SerializeField]
    protected int columns;

    /// <summary>
    /// Cell index in the first row where the first child is placed; it is reset to zero during
    /// measure whenever it is not below columns.
    /// </summary>
    [SerializeField]
    protected int firstColumn;

    /// <summary>
    /// Counts actually used by measure and arrange, recomputed from rows, columns and the children
    /// on every measure.
    /// </summary>
    private int computedRows;

    private int computedColumns;

    //---------------------------------------------------------------------------------
    public int Rows
    {
        get
        {
            return rows;
        }

        set
        {
            if (rows != value)
            {
                rows = value;
                NotifyPropertyChanged("Rows");
            }
        }
    }

    //---------------------------------------------------------------------------------
    public int Columns
    {
        get
        {
            return columns;
        }

        set
        {
            if (columns != value)
            {
                columns = value;
                NotifyPropertyChanged("Columns");
            }
        }
    }

    //---------------------------------------------------------------------------------
    public int FirstColumn
    {
        get
        {
            return firstColumn;
        }

        set
        {
            if (firstColumn != value)
            {
                firstColumn = value;
                NotifyPropertyChanged("FirstColumn");
            }
        }
    }

    //---------------------------------------------------------------------------------
    protected override void Awake()
    {
        base.Awake();

        // Once this flag bit is set, the subscriptions below are not registered again.
        if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UIUniformGrid) == 0)
        {
            // Each of these property changes forces a new measure, which recomputes the cell
            // counts.
            new PropertyChangedSubscriber<UIUniformGrid>("Rows")
            .Do(x => { x.Invalidate(InvalidateFlags.Measure); });

            new PropertyChangedSubscriber<UIUniformGrid>("Columns")
            .Do(x => { x.Invalidate(InvalidateFlags.Measure); });

            new PropertyChangedSubscriber<UIUniformGrid>("FirstColumn")
            .Do(x => { x.Invalidate(InvalidateFlags.Measure); });

            propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UIUniformGrid;
        }
    }

    //---------------------------------------------------------------------------------
    protected override Size MeasureOverride(Size constraint)
    {
        // In the automatic cases the derived counts are at least one, so the divisions below have
        // a non-zero divisor.
        UpdateComputedValues();

        // Each child is offered exactly one cell of the available space.
        Size childConstraint = new Size(constraint.width / computedColumns, constraint.height / computedRows);
        Size childDesiredSize = default(Size);
        float maxWidth = 0.0f;
        float maxHeight = 0.0f;

        // Collapsed children are measured too, although they neither count toward the automatic
        // sizes nor advance a cell in arrange.
        for (int i = 0, c = children.Length; i < c; ++i)
        {
            UIElement childElement = children[i];

            childElement.Measure(childConstraint);

            childDesiredSize = childElement.DesiredSize;

            if (maxWidth < childDesiredSize.width)
            {
                maxWidth = childDesiredSize.width;
            }

            if (maxHeight < childDesiredSize.height)
            {
                maxHeight = childDesiredSize.height;
            }
        }

        // For example, a largest child of 80x30 in 3 columns and 2 rows gives a desired size of
        // 240x60.
        return new Size(maxWidth * computedColumns, maxHeight * computedRows);
    }

    //---------------------------------------------------------------------------------
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        // Cell size comes from the final arrange size, using the counts computed during the last
        // measure.
        Rect childRect = new Rect(0.0f, 0.0f, arrangeSize.width / computedColumns, arrangeSize.height / computedRows);
        float x = childRect.width;
        // The wrap test is one unit short of the full width, so accumulated float error still
        // wraps. With width 300 and 3 columns, x reaches 300 after the third visible child, and
        // 300 >= 299 moves the next child to row two.
        float right = arrangeSize.width - 1.0f;
        // The FirstColumn shift applies only to the first row, because a wrap resets x to zero.
        childRect.x += childRect.width * FirstColumn;

        for (int i = 0; i < children.Length; ++i)
        {
            // A collapsed child is still arranged in the current cell but does not advance the
            // position, so the next visible child lands in the same cell.
            children[i].Arrange(childRect);

            if (children[i].Visibility != VisibilityType.Collapsed)
            {
                childRect.x += x;

                if (childRect.x >= right)
                {
                    childRect.y += childRect.height;
                    childRect.x = 0.0f;
                }
            }
        }

        return arrangeSize;
    }

    //---------------------------------------------------------------------------------
    private void UpdateComputedValues()
    {
        // This assignment goes through the property setter, which raises the FirstColumn change
        // notification. With columns at zero (automatic), any positive FirstColumn is reset here.
        if (FirstColumn >= columns)
        {
            FirstColumn = 0;
        }

        computedRows = rows;
        computedColumns = columns;

        if (rows == 0 || columns == 0)
        {
            int numVisibleElem = 0;

            for (int i = 0, c = children.Length; i < c; ++i)
            {
                UIElement childElement = children[i];

                if (childElement.Visibility != VisibilityType.Collapsed)
                {
                    ++numVisibleElem;
                }
            }

            // An empty grid is still treated as one element, so the derived counts stay at least
            // one.
            if (numVisibleElem == 0)
            {
                numVisibleElem = 1;
            }

            if (rows == 0)
            {
                if (columns > 0)
                {
                    // Ceiling division that also counts the cells skipped by FirstColumn: 5
                    // children, 3 columns and FirstColumn 1 give (5+1+2)/3 = 2 rows.
                    computedRows = (numVisibleElem + FirstColumn + (columns - 1)) / columns;
                }
                else
                {
                    // With both counts automatic, the smallest square that fits is used: 5
                    // children give floor(sqrt 5) = 2, 2*2 < 5 raises it to 3, so the grid is 3x3.
                    computedRows = (int)(Math.Sqrt((double)numVisibleElem));

                    if (computedRows * computedRows < numVisibleElem)
                    {
                        ++computedRows;
                    }

                    computedColumns = computedRows;
                }
            }
            else if (columns == 0)
            {
                // Ceiling division without a FirstColumn offset: 5 children in 2 rows give (5+1)/2
                // = 3 columns.
                computedColumns = (numVisibleElem + (rows - 1)) / rows;
            }
        }
    }
}
