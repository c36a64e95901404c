/*
 * Extends AspectRatioFitter with optional maximum width and height; a limit at or below
 * float.Epsilon, such as the default -1, switches that axis off. When a layout pass finds the rect
 * larger than a limit, it sets that axis to the limit instead of letting the base fitter size it,
 * and it raises constraintApplied. That flag makes the next dimension-change callback clear the
 * flag and skip any further work. Otherwise, dimension changes first test the limits and queue a
 * rebuild when one is exceeded, falling back to the base fitter only when none is.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomAspectRatioFilter : AspectRatioFitter
{
    // ========================================================================

    [SerializeField]
    private float maxWidth = -1.0f;
    [SerializeField]
    private float maxHeight = -1.0f;

    // ========================================================================

    private bool constraintApplied = false;

    // ========================================================================
    private bool checkConstraints()
    {
        RectTransform rectTransform = transform as RectTransform;
        if ((maxWidth > float.Epsilon && maxWidth < rectTransform.rect.width) ||
            (maxHeight > float.Epsilon && maxHeight < rectTransform.rect.height))
        {
            // Queues a layout rebuild, whose layout pass reaches the SetLayoutHorizontal and
            // SetLayoutVertical overrides below, where the limit is applied.
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            return true;
        }

        return false;
    }

    // ========================================================================
    #region protected, callbacks
    // ========================================================================
    protected override void OnEnable()
    {
        base.OnEnable();

        checkConstraints();
    }

    // ========================================================================
    protected override void OnDisable()
    {
        checkConstraints();

        base.OnDisable();
    }

    // ========================================================================
    protected override void OnRectTransformDimensionsChange()
    {
        // check constraints only if they were not applied during the last call of
        //  IConstraintReceiver.SetLayoutHorizontal or IConstraintReceiver.SetLayoutVertical.
        if (constraintApplied == false)
        {
            if (checkConstraints() == false)
            {
                // The base refit runs only when both axes are within their limits.
                base.OnRectTransformDimensionsChange();
            }
        }
        else
        {
            // This change came from the limit just applied, so it is consumed once rather than
            // refit. For example, with maxHeight 300 and height 400, the height is set to 300 and
            // this branch absorbs the resulting callback.
            constraintApplied = false;
        }
    }
    #endregion
    // ========================================================================

    #region public IConstraintReceiver implementation
    // ========================================================================
    public override void SetLayoutVertical()
    {
        RectTransform rectTransform = transform as RectTransform;
        // constraint the height if exceed a threshold
        if (maxHeight > float.Epsilon && maxHeight < rectTransform.rect.height)
        {
            constraintApplied = true;
            // Sets the height directly to the limit, and the base vertical fitting is skipped for
            // this pass.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, maxHeight);
        }
        else
        {
            base.SetLayoutVertical();
        }
    }

    // ========================================================================
    public override void SetLayoutHorizontal()
    {
        RectTransform rectTransform = transform as RectTransform;
        // constraint the width if exceed a threshold
        if (maxWidth > float.Epsilon && maxWidth < rectTransform.rect.width)
        {
            constraintApplied = true;
            // Same as the vertical case, but for width against maxWidth.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxWidth);
        }
        else
        {
            base.SetLayoutHorizontal();
        }
    }
    #endregion
}
