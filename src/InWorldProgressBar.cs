/*
 * Draws a world-space fill bar from left cap, stretched middle and right cap transforms, with a
 * matching three-piece background. Init stores the curve-mapped maximum units, resets the bar to
 * full, lays it out and makes it opaque. After that, SetFill clamps the fill and relays it out.
 * Each layout pass applies the visibility rules, then the sizes and positions, then the counter
 * colour. The Alpha setter fades every renderer, and Hit fires an animator trigger.
 */
using DG.Tweening;
using UnityEngine;

[ExecuteInEditMode]
public class InWorldProgressBar : ProgressBar
{
    [Header("In World Progress Bar"), Space(20f)]
    [SerializeField]
    Transform leftProgress;

    [SerializeField]
    Transform middleProgress;

    [SerializeField]
    Transform rightProgress;

    [SerializeField]
    SpriteRenderer[] progressBarRenderers;

    [SerializeField]
    SpriteRenderer[] backgroundRenderers;

    [Header("Background")]
    [SerializeField]
    Transform leftBackground;

    [SerializeField]
    Transform middleBackground;

    [SerializeField]
    Transform rightBackground;

    [SerializeField]
    Transform bar;

    [Header("LevelStats")]
    [SerializeField]
    Transform badgeContainer;

    [SerializeField]
    Transform levelBackground;

    [SerializeField]
    Transform levelNumber;

    [SerializeField]
    Sprite[] levelImages;

    [SerializeField]
    Sprite shieldImage;

    [Header("Optional Counter Text"), Space(10f)]
    [SerializeField]
    TMPro.TextMeshPro textMeshProCounter;

    /// <summary>
    /// Full bar width in pixels. The default layout uses it directly; the unit-based layout treats
    /// it as the width that matches sizeAsUnits.
    /// </summary>
    [SerializeField]
    float sizeInPixels = 30f;

    [SerializeField]
    Color barTint = Color.white;

    /// <summary>
    /// Set only by Init from the curve output, and read only by the unit-based layout.
    /// </summary>
    float maxUnits;

    /// <summary>
    /// Fill fraction, where 1 is full; Init and SetFill keep it between 0 and 1.
    /// </summary>
    [SerializeField, Range(0f, 1f)]
    float progress = 1f;

    [SerializeField]
    bool isFriendly = true;

    [SerializeField]
    bool makeVisibleOnFill = true;

    [SerializeField]
    float visibleTime = 3f;

    [Header("Overall Presentation"), Space(10f)]
    [SerializeField, Tooltip("If enabled: The hitpoints of the combatant modifies the size of this bar.")]
    bool useSizeToUnits;

    [SerializeField, Tooltip("The associated units at the given size in pixels. NOTE: Only used if \"Use Size To Units\" is enabled.")]
    int sizeAsUnits;

    [SerializeField, Tooltip("Curve for modifying the health bar size id the \"Use Size To Units\" is enabled.")] 
    AnimationCurve sizeAssociationCurve;

    [SerializeField]
    bool playScaleAnimationOnEmpty;

    /// <summary>
    /// Turns pixel widths into local offsets, so 100 pixels make one unit.
    /// </summary>
    const float PIXEL_TO_WORLD_UNIT = 0.01f;

    Tween visibilityTween;

    Tween emptyTween;

    Vector3 originalScale;

    Animator animator;

    float alpha = 1f;

    public bool MakeVisibleOnFill { set { makeVisibleOnFill = value; } }

    public float Alpha
    {
        get { return alpha; }
        // Bar renderers take barTint's colour with the new alpha, which replaces any colour set on
        // them elsewhere. Background renderers and the counter keep their own colour and change
        // only alpha. The background loop runs only when the bar renderer array is non-null.
        set
        {
            alpha = value;
            if (progressBarRenderers != null)
            {
                for (int i = 0; i < progressBarRenderers.Length; i++)
                {
                    progressBarRenderers[i].color = new Color(barTint.r, barTint.g, barTint.b, alpha);
                }
                for (int i = 0; i < backgroundRenderers.Length; i++)
                {
                    backgroundRenderers[i].color = new Color(backgroundRenderers[i].color.r, backgroundRenderers[i].color.g, backgroundRenderers[i].color.b, alpha);
                }
            }

            if (textMeshProCounter != null)
            {
                textMeshProCounter.color = new Color(textMeshProCounter.color.r, textMeshProCounter.color.g, textMeshProCounter.color.b, alpha);
            }
        }
    }

    public void Init(int level, bool shielded, float maxUnits)
    {
        // The raw maximum passes through sizeAssociationCurve first, so bar width follows the
        // curve output rather than the raw value.
        this.maxUnits = sizeAssociationCurve.Evaluate(maxUnits);
        progress = 1f;
        DoLayout();
        Alpha = 1f;

        // The level sprite changes only for an index from 0 to levelImages.Length - 1, and only
        // when both renderer and sprite exist; otherwise the current sprite stays.
        if (level > -1 && level < levelImages.Length)
        {
            SpriteRenderer spr = levelNumber.gameObject.GetComponent<SpriteRenderer>();
            Sprite sprite = levelImages[level];
            if (spr != null && sprite != null)
            {
                spr.sprite = sprite;
            }
        }
        if (shielded && shieldImage != null)
        {
            var spr = levelBackground.gameObject.GetComponent<SpriteRenderer>();
            if (spr)
            {
                spr.sprite = shieldImage;
            }
        }

        // The animator is cached only here, so Hit does nothing before Init.
        animator = this.GetComponent<Animator>();
    }

    public void SetCounter(int counter)
    {
        if (textMeshProCounter != null)
        {
            textMeshProCounter.SetText(counter.ToString());
        }
    }

    public void SetCounterColour(Color colour)
    {
        if (textMeshProCounter != null)
        {
            textMeshProCounter.color = new Color(colour.r, colour.g, colour.b, textMeshProCounter.color.a);
        }
    }

    public override void SetFill(float fillAmount)
    {
        // Out-of-range input is clamped, for example 1.4 becomes 1 and -0.2 becomes 0, before a
        // full relayout.
        progress = Mathf.Clamp01(fillAmount);
        DoLayout();
    }

    void ShowAndHideParts()
    {
        // True only while progress is below 1.
        bool progressFilled = progress < 1f;

        // Friendly bars show the level background and bar only while below full, and hide both at
        // full.
        if (isFriendly)
        {         
            if (progress >= 1f)
            {
                if (levelBackground != null)
                {
                    levelBackground.gameObject.SetActive(false);
                }

                if (bar != null)
                {
                    bar.gameObject.SetActive(false);
                }
            }
            else
            {
                if (levelBackground != null)
                {
                    levelBackground.gameObject.SetActive(true);
                }

                if (bar != null)
                {
                    bar.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            // Non-friendly bars show the bar only below full and toggle it only when its active
            // state differs; the level background stays visible.
            if (bar != null && progressFilled != bar.gameObject.activeSelf)
            {
                bar.gameObject.SetActive(progressFilled);
            }

            if (levelBackground != null)
            {
                levelBackground.gameObject.SetActive(true);
            }
        }
    }

    void SetSizesAndPositions()
    {
        if(useSizeToUnits)
        {
            SetSizesBasedOnUnits();
        }
        else
        {
            SetDefaultSizesAndPositions();
        }

    }

    void SetSizesBasedOnUnits()
    {
        // At full, only the badge container returns to its parent's origin; the bar pieces keep
        // their last layout.
        if (progress >= 1f)
        {
            if (badgeContainer != null)
            {
                badgeContainer.localPosition = Vector3.zero;
            }
        }
        else
        {
            // Example: sizeInPixels 30, sizeAsUnits 100, maxUnits 200 gives ratio 0.3, width 60
            // pixels and bgOffsetX 60 × 0.5 × 0.01 = 0.3.
            float sizeToPixelRatio = sizeInPixels/sizeAsUnits;
            float barScaleXByUnits = sizeToPixelRatio* maxUnits;
            middleBackground.localScale = new Vector3(barScaleXByUnits, 1, 1);
            float bgOffsetX = barScaleXByUnits * 0.5f * PIXEL_TO_WORLD_UNIT;
            leftBackground.localPosition = new Vector3(-bgOffsetX, 0, 0);
            rightBackground.localPosition = new Vector3(bgOffsetX, 0, 0);

            middleProgress.localScale = new Vector3(barScaleXByUnits * progress, 1, 1);
            // Keeps the middle centred on the filled span: at progress 0.5 and offset 0.3 it sits
            // at 0.15 - 0.3 = -0.15, halfway between -0.3 and 0.
            middleProgress.localPosition = new Vector3((bgOffsetX * progress) - bgOffsetX, 0, 0);
            leftProgress.localPosition = new Vector3(-bgOffsetX, 0, 0);

            if (badgeContainer != null)
            {
                // The badge follows the left cap in world space, not local space.
                badgeContainer.position = leftProgress.position;
            }

            // Places the right cap at the fill's end: offset 0.3 and progress 0.5 give h 0.3, so
            // the cap sits at 0.
            float h = bgOffsetX * 2f * progress;
            rightProgress.localPosition = new Vector3(-bgOffsetX+h, 0, 0);
        }
    
    }

    /// <summary>
    /// Uses sizeInPixels directly and runs at every progress, including full, with no badge
    /// handling.
    /// </summary>
    void SetDefaultSizesAndPositions()
    {
        middleBackground.localScale = new Vector3(sizeInPixels, 1, 1);
        float bgOffsetX = sizeInPixels * 0.5f * PIXEL_TO_WORLD_UNIT;
        leftBackground.localPosition = new Vector3(-bgOffsetX, 0, 0);
        rightBackground.localPosition = new Vector3(bgOffsetX, 0, 0);

        middleProgress.localScale = new Vector3(sizeInPixels * progress, 1, 1);
        middleProgress.localPosition = new Vector3((bgOffsetX * progress) - bgOffsetX, 0, 0);
        leftProgress.localPosition = new Vector3(-bgOffsetX, 0, 0);

        float h = bgOffsetX * 2f * progress;
        rightProgress.localPosition = new Vector3(-bgOffsetX + h, 0, 0);
    }

    void SetColours()
    {
        if (textMeshProCounter != null)
        {
            // Counter alpha is forced to 1 on every layout, so a lower Alpha on the counter lasts
            // only until the next SetFill or Init.
            textMeshProCounter.color = new Color(textMeshProCounter.color.r, textMeshProCounter.color.g, textMeshProCounter.color.b, 1f);
        }
    }

    void DoLayout()
    {
        // check for a scene that is no longer loaded and the object components have been released
        if (leftProgress.gameObject == null || middleProgress.gameObject == null || rightProgress.gameObject == null)
        {
            return;
        }

        // Visibility comes first, then geometry, then counter colour.
        ShowAndHideParts();
        SetSizesAndPositions();
        SetColours();
    }

    public void Hit()
    {
        if(animator != null)
        {
            // Fires the "Hit" trigger on the animator cached by Init, if one was found.
            animator.SetTrigger("Hit");
        }
    }
}
