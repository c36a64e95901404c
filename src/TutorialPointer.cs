/*
 * Moves an on-screen hand pointer that points, taps or drags to guide the player. The facing State
 * is mapped to four Animator bools. Update applies outside edits to stateChange, and LateUpdate
 * copies the state into AnimatorState so the setter can tell whether the animator already shows a
 * facing. Tap and drag sequences run as coroutines that set Animator triggers, then wait on flags
 * that animation events set through TutorialPointerAnimationEvents. Starting either sequence stops
 * all running coroutines first, so only one runs at a time.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Inspector-editable placement for a pointer: facing, target rect and offset.
/// </summary>
[System.Serializable]
public class TutorialPointerDesc
{
    public TutorialPointer.States state;
    public RectTransform pointAt;
    public Vector3 offset;
}
 
 
public class TutorialPointer : MonoBehaviour 
{
    public enum States
    {
        /// <summary>
        /// None clears all four facing bools and hides DraggedCard.
        /// </summary>
        None = 0,
        DownLeft = 1,
        DownRight = 2,
        UpLeft = 3,
        UpRight = 4
    }
    /// <summary>
    /// The state as of the last LateUpdate, compared in the State setter.
    /// </summary>
    TutorialPointer.States AnimatorState;
    /// <summary>
    /// Public mirror of state; Update pushes any outside change through the State setter.
    /// </summary>
    public States stateChange;

    private States state;
    public States State
    {
        get { return state;  }
        set
        {
            // Acts only on a change. idlePrimed becomes true when the new facing equals last
            // frame's, which lets TapAnimation skip waiting for the idle event.
            if( state != value )
            {
                idlePrimed = (AnimatorState == value);
                stateChange = value;
                state = value;

                // Without an Animator, the value is stored but the bools, animation reset and card
                // visibility are left alone.
                if( PointerAnimator == null )
                    return;

                PointerAnimator.SetBool("DownLeft", state == States.DownLeft);
                PointerAnimator.SetBool("DownRight", state == States.DownRight);
                PointerAnimator.SetBool("UpLeft", state == States.UpLeft);
                PointerAnimator.SetBool("UpRight", state == States.UpRight);

                // Switching to None stops a running animation; other facings keep it running. When
                // nothing is animating, the drag restarts from its press.
                isAnimating = (state != States.None) && isAnimating ;

                if(!isAnimating) {
                    firstFrame = true;
                    currentAnimationTime = 0;
                }

                if(DraggedCard != null)
                    DraggedCard.SetActive(value != States.None);
            }
        }
    }

    public GameObject DraggedCard { get; set; }


    public Animator PointerAnimator;
    /// <summary>
    /// Pause after the first press of a drag; separate from animationDuration, the drag length.
    /// </summary>
    [SerializeField] private float AnimationDuration = 0.5f;

    [SerializeField] private ParticleSystem tapParticle;

    /// <summary>
    /// Wait between tap cycles in TapAnimation.
    /// </summary>
    [SerializeField] private float delayBetweenTaps = 2.5f;
    [SerializeField] private float delayBetweenDrags = 1.0f;

    [SerializeField] public UnityEngine.Transform ScalerTransform;
    [SerializeField] public UnityEngine.Transform FXScalerTransform;

    public enum CommonScales { Frontend, Gameplay };
    /// <summary>
    /// Indexed by CommonScales, so the order must match: Frontend 1, Gameplay 20.
    /// </summary>
    private readonly float[] commonScaleVals = { 1.00f, 20.00f };

    public void SetToMarker(TutorialPointerMarker marker)
    {
        if(marker == null)
        {
            State = States.None;
            return;
        }
        this.transform.position = marker.transform.position;
        State = marker.PointerState;
    }
    public void ScaleTo(CommonScales scale)
    {
        this.ScaleTo(commonScaleVals[(int)scale]);
    }
    public void ScaleTo(float scale)
    {
        // Only ScalerTransform is null-checked. The pointer keeps Z at 1, while effects scale 3x
        // on all axes; e.g. Gameplay 20 gives effects a scale of 60.
        if( ScalerTransform != null )
        {
            ScalerTransform.localScale = new Vector3(scale, scale, 1.0f);
            FXScalerTransform.localScale = new Vector3(scale * 3, scale * 3, scale * 3);
        }
    }

    void LateUpdate()
    {
        // Runs after Update, so AnimatorState lags one frame behind any change made this frame.
        AnimatorState = state;
    }

    public void SetToTransform( Transform targetTransform, States pointerState )
    {
        transform.position = targetTransform.position;
        State = pointerState;
    }

    void Start()
    {
        // Set it initially so animators start right.
        State = state;
    }

    /// <summary>
    /// When true, the drag coroutines press and snap to the start point before moving.
    /// </summary>
    private bool firstFrame = true;
    private Vector3 animateFrom;
    private Vector3 animateTo;
    private bool repeatAnimation;
    private bool pressed = false;
    private bool released = false;
    private bool idlePrimed = false;

    private float animationDuration;
    private float currentAnimationTime;
    private bool isAnimating;

    /// <summary>
    /// After the press and the AnimationDuration pause, time grows by deltaTime each frame; e.g.
    /// lerpTime 2 and 0.5 s elapsed gives lerp 0.25. At the end time is clamped. With repeat the
    /// pointer releases and holds at the end until FinishedFadeOut resets firstFrame; without
    /// repeat the loop ends.
    /// </summary>
    private IEnumerator LerpAnimation()
    {
        var reachedEndOfDrag = false;

        PointerAnimator.SetBool("Dragging", true);
        yield return new WaitForEndOfFrame();

        while (isAnimating)
        {
            if (firstFrame)
            {
                Press();
                firstFrame = false;
                reachedEndOfDrag = false;

                transform.position = Vector3.Lerp(animateFrom, animateTo, 0);
                if (DraggedCard != null)
                    DraggedCard.transform.position = Vector3.Lerp(animateFrom, animateTo, 0);

                yield return new WaitForSeconds(AnimationDuration);
            }

            if(!reachedEndOfDrag)
            {
                currentAnimationTime += Time.deltaTime;
                if (currentAnimationTime > animationDuration)
                {
                    reachedEndOfDrag = true;
                    currentAnimationTime = animationDuration;
                    if (repeatAnimation)
                    {
                        Release();
                    }
                    else
                    {
                        isAnimating = false;
                    }
                }
            }
            // A zero duration uses 0 instead of dividing by zero.
            var lerpValue = Mathf.Approximately(0, animationDuration) ? 0 : currentAnimationTime / animationDuration;
            transform.position = Vector3.Lerp(animateFrom, animateTo, lerpValue);
            if (DraggedCard != null)
                DraggedCard.transform.position = Vector3.Lerp(animateFrom, animateTo, lerpValue);

            yield return new WaitForEndOfFrame();
        }
        PointerAnimator.SetBool("Dragging", false);
    }

    /// <summary>
    /// Same as the linear drag, but the time fraction is remapped through curve before positions
    /// are interpolated.
    /// </summary>
    private IEnumerator LerpAnimation(AnimationCurve curve)
    {
        var reachedEndOfDrag = false;

        PointerAnimator.SetBool("Dragging", true);
        yield return new WaitForEndOfFrame();

        while (isAnimating)
        {
            if (firstFrame)
            {
                Press();
                firstFrame = false;
                reachedEndOfDrag = false;

                transform.position = Vector3.Lerp(animateFrom, animateTo, 0);
                if (DraggedCard != null)
                    DraggedCard.transform.position = Vector3.Lerp(animateFrom, animateTo, 0);

                yield return new WaitForSeconds(AnimationDuration);
            }

            if (!reachedEndOfDrag)
            {
                currentAnimationTime += Time.deltaTime;
                if (currentAnimationTime > animationDuration)
                {
                    reachedEndOfDrag = true;
                    currentAnimationTime = animationDuration;
                    if (repeatAnimation)
                    {
                        Release();
                    }
                    else
                    {
                        isAnimating = false;
                    }
                }
            }

            var lerpValue = Mathf.Approximately(0, animationDuration) ? 0 : currentAnimationTime / animationDuration;
            lerpValue = curve.Evaluate(lerpValue);
            transform.position = Vector3.Lerp(animateFrom, animateTo, lerpValue);
            if (DraggedCard != null)
                DraggedCard.transform.position = Vector3.Lerp(animateFrom, animateTo, lerpValue);

            yield return new WaitForEndOfFrame();
        }
        PointerAnimator.SetBool("Dragging", false);
    }

    public void onTap()
    {
        if( tapParticle != null )
        {
            tapParticle.Play();
        }
    }

    /// <summary>
    /// Animation event that rewinds the drag to its start and sets firstFrame, so a repeating drag
    /// presses and runs again.
    /// </summary>
    public void FinishedFadeOut()
    {
        currentAnimationTime = 0;
        transform.position = Vector3.Lerp(animateFrom, animateTo, 0);
        firstFrame = true;
    }

    /// <summary>
    /// Sets the flag polled by TapAnimation after Press.
    /// </summary>
    public void FinishedPress()
    {
        pressed = true;
    }

    public void FinishedRelease()
    {
        released = true;
    }

    /// <summary>
    /// Lets TapAnimation leave its wait-for-idle loop.
    /// </summary>
    public void FinishedIdle()
    {
        idlePrimed = true;

    }

    /// <summary>
    /// The Animator is disabled for one frame while the pointer moves, then re-enabled. The pointer
    /// follows the point until idle is reached, then repeats press, wait, release, wait and delay
    /// while isAnimating holds.
    /// </summary>
    private IEnumerator TapAnimation(Transform point, Vector3 position = new Vector3())
    {
        PointerAnimator.enabled = false;
        yield return new WaitForEndOfFrame();

        transform.localPosition = point.position + position;

        PointerAnimator.enabled = true;

        while(!idlePrimed && transform != null && point != null)
        {
            if(transform == null || point == null)
            {
                yield break;
            }
            transform.localPosition = point.position + position;
            yield return new WaitForEndOfFrame();
        }

        while(isAnimating && transform != null && point != null)
        {
            transform.localPosition = point.position + position;
            Press();
            while (!pressed)
            {
                yield return new WaitForEndOfFrame();
            }

            Release();
            while (!released)
            {
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForSeconds(delayBetweenTaps);
        }
    }

    public void Press()
    {
        // The opposite trigger is reset so only one is pending; pressed is cleared so waiters
        // block until the FinishedPress event.
        PointerAnimator.ResetTrigger("Release");
        PointerAnimator.SetTrigger("Press");
        pressed = false;

        if ( DraggedCard != null )
            DraggedCard.SetActive(true);
    }

    public void Release()
    {
        PointerAnimator.ResetTrigger("Press");
        PointerAnimator.SetTrigger("Release");
        released = false;

        if ( DraggedCard != null )
            DraggedCard.SetActive(true);
    }

    /// <summary>
    /// firstFrame is not set here; it is true at start, after State changes while idle, or after
    /// FinishedFadeOut.
    /// </summary>
    public void StartLerpAnimation(Vector3 from, Vector3 to, float lerpTime, bool repeat)
    {
        currentAnimationTime = 0;
        animateFrom = from;
        animateTo = to;
        repeatAnimation = repeat;
        animationDuration = lerpTime;

        isAnimating = true;

        StopAllCoroutines();
        PointerAnimator.ResetTrigger("Press");
        PointerAnimator.ResetTrigger("Release");
        StartCoroutine(LerpAnimation());
    }

    public void StartTapAnimation( Transform point, States facing, Vector3 position = new Vector3())
    {
        // Logs and does nothing when a required reference is missing.
        if (point == null || transform == null || gameObject == null || PointerAnimator == null)
        {
            Debug.LogErrorFormat("TutorialPointer failed with {0}, {1}, {2}, {3} and {4}", point, facing, position, PointerAnimator, position);
            CrashLog.Instance.LogHandledError("TutorialPointer failed with {0}, {1}, {2} and {3}", "TutorialPointer", point, facing, position, PointerAnimator);
            return;
        }
        gameObject.SetActive(true);
        // State is set before isAnimating becomes true, so the setter treats this as a fresh
        // start.
        State = facing;
        transform.localPosition = point.position + position;

        isAnimating = true;

        pressed = false;
        released = false;

        StopAllCoroutines();
        PointerAnimator.ResetTrigger("Press");
        PointerAnimator.ResetTrigger("Release");
        // Turns off any drag pose left by an interrupted drag.
        PointerAnimator.SetBool("Dragging", false);
        StartCoroutine(TapAnimation(point, position));
    }

    public void StopAllAnimations()
    {
        // Stops coroutines only; isAnimating and Animator parameters keep their values.
        StopAllCoroutines();
    }

    void Update()
    {
        if(state != stateChange)
        {
            State = stateChange;
        }
    }

    public void OnDestroy()
    {
        // The pointer owns DraggedCard and destroys it along with itself.
        if (DraggedCard != null)
            Destroy(DraggedCard);
    }

    /// <summary>
    /// Same setup as the linear overload, but it starts the curve-driven drag.
    /// </summary>
    public void StartLerpAnimation(Vector3 from, Vector3 to, float lerpTime, bool repeat, AnimationCurve dragCurve)
    {
        currentAnimationTime = 0;
        animateFrom = from;
        animateTo = to;
        repeatAnimation = repeat;
        animationDuration = lerpTime;

        isAnimating = true;

        StopAllCoroutines();
        PointerAnimator.ResetTrigger("Press");
        PointerAnimator.ResetTrigger("Release");
        StartCoroutine(LerpAnimation(dragCurve));
    }
}
