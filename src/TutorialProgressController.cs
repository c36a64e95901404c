/*
 * Shows tutorial win progress as a bar fill and a step label, both derived from
 * TutorialController.Instance.GamesWon and maxGamesToWin. StartEntry or StartFullScreenEntry calls
 * Initialise, which fetches the Animator and sets the bar, then fires a Popup or FullScreen
 * animator trigger. StartAnimation runs Animate, which grows the fill by the latest win and
 * launches fireworks on a full bar. Animate then shrinks the bar, exits full screen early or marks
 * it resting. The static PlayedAnimation flag is shared by every instance, so later setups fill
 * the bar to the current count at once.
 */
using System.Collections;
using JetBrains.Annotations;
using TMPro;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// To controll the tutorial progress bar on postmatch screen
/// </summary>
public class TutorialProgressController : MonoBehaviour
{
    //references
    public Image              ProgressFill;
    public TextMeshProUGUI    StepIndicator;
    public TextMeshProUGUI    Title;
    public float              PreAnimateTime;

    public float ProgressAnimateTime = 1f;
    public float PostAnimateTime     = 1f;
    /// <summary>
    /// Taken from StepIndicator's text on the first Initialise and reused after that, because the
    /// label's text is overwritten with the formatted result.
    /// </summary>
    private string IndicatorFormat = string.Empty;

    /// <summary>
    /// Fill per won game is 1 / maxGamesToWin, for example 0.25 when four wins are needed.
    /// </summary>
    float ProgressDelta;
    float Progress;
    bool  fullScreen;
    bool  exitFullScreenEarly;
    public bool resting;
    
    public AnimationCurve curve ;
    /// <summary>
    /// Static, so it outlives any one instance. It is set after PreAnimateTime in Animate and
    /// nothing in this class resets it. While it is true, every fill update uses the full current
    /// win count.
    /// </summary>
    public static bool PlayedAnimation = false ;

	Animator animator;
	
	/// <summary>
	/// When true, Initialise shows one win fewer and StartAnimation runs Animate to grow the last
	/// segment. When false, the full count is shown at once.
	/// </summary>
	bool animatedProgress;
	
	[Header("Firework")]
	[SerializeField] FireworksController fireworksPrefab;
	[SerializeField] RectTransform FireworksContainer;

	
	[SerializeField] float fireworksDelay = 1;

	[Header("Bar Spark")]
	public Transform barStart;
	public Transform barEnd;
	public GameObject SparkEffect;

	/// <summary>
	/// Reads the win counts on each call, so it must run after GamesWon is updated. With
	/// maxGamesToWin 4 and GamesWon 3 the delta is 0.25. An animated entry shows 2 (fill 0.5), and
	/// an unanimated one shows 3 (fill 0.75).
	/// </summary>
	void Initialise()
    {
		gameObject.SetActive(true);
		
        animator = GetComponent<Animator>();
        
        Progress      = (float)TutorialController.Instance.GamesWon / (float)TutorialController.Instance.maxGamesToWin;
        ProgressDelta = 1f / TutorialController.Instance.maxGamesToWin;

        SparkEffect.SetActive(false) ;

        // For GamesWon of one or more, the animated case clamps to GamesWon-1, leaving the last
        // segment for Animate.
        int progress = animatedProgress ? Mathf.Clamp(TutorialController.Instance.GamesWon, 0, TutorialController.Instance.GamesWon-1) : TutorialController.Instance.GamesWon;
        
        if (ProgressFill != null)
        {
            ProgressFill.fillAmount = (ProgressDelta * progress);
        }

        if (StepIndicator != null)
        {
            if (IndicatorFormat == string.Empty)
            {
                IndicatorFormat = StepIndicator.text;
            }

            StepIndicator.text = string.Format(IndicatorFormat, progress, TutorialController.Instance.maxGamesToWin);
        }
        
        if (PlayedAnimation)
        {
            //at the point where a battle is won the current rule is only one battle left but if this script is called when the animation has already comlpeted then the ui needs to reflect the current state of the tutorial process
            ProgressFill.fillAmount = (ProgressDelta * TutorialController.Instance.GamesWon);
        }

	}

    public void StartFullScreenEntry()
    {
        Initialise();

        EnterFullScreen();
    }

    void EnterFullScreen()
    {
        animatedProgress = true ;
        gameObject.SetActive(true);
        resting       = false;
        fullScreen    = true;
        animator.SetTrigger("FullScreen");
        animator.enabled = true;
    }


    /// <summary>
    /// animate is stored before Initialise because Initialise reads animatedProgress to choose the
    /// starting fill.
    /// </summary>
    public void StartEntry(bool animate)
    {
        animatedProgress = animate;

		gameObject.SetActive(true);

        Initialise();
        
        Enter();
    }

    /// <summary>
    /// Without setImidiate this only records the request. Animate checks the flag after its post
    /// delay and fires ExitEarly instead of shrinking.
    /// </summary>
    public void ExitFullscreenEarly(bool setImidiate=false)
    {
        exitFullScreenEarly = true;
        
        if (setImidiate)
        {
            animator.SetTrigger("ExitEarly");
        }
    }

    void Enter()
    {
        resting       = false;
        fullScreen    = false;
        animator.enabled = true;
        animator.SetTrigger("Popup");
    }

    public void ShrinkFromFullScreen()
    {
        resting    = false ;
        fullScreen = false;
        animator.SetTrigger("FSShrink");
    }

    public void Close()
    {
        animator = GetComponent<Animator>();

        if (animator.gameObject.activeInHierarchy)
        {
            animator.SetTrigger("Exit");
        }
    }

    [PublicAPI]
    public void StartAnimation()
    {
        if (animatedProgress)
        {
            StartCoroutine(Animate());
        }
    }

    [PublicAPI]
    public void SetToResting()
    {
        resting = true;
    }

    [PublicAPI]
    public void SetBarValues()
    {
        int progress = animatedProgress ? Mathf.Clamp(TutorialController.Instance.GamesWon, 0, TutorialController.Instance.GamesWon-1) : TutorialController.Instance.GamesWon;
        float endPoint = ProgressDelta * progress;

        ProgressFill.fillAmount = endPoint ;

        if (PlayedAnimation)
        {
            //at the point where a battle is won the current rule is only one battle left but if this script is called when the animation has already comlpeted then the ui needs to reflect the current state of the tutorial process
            ProgressFill.fillAmount = (ProgressDelta * TutorialController.Instance.GamesWon);
        }

        if (StepIndicator != null)
        {
            StepIndicator.text = string.Format(IndicatorFormat, TutorialController.Instance.GamesWon, TutorialController.Instance.maxGamesToWin);
        }
    }




    IEnumerator Animate()
    {
        if (PlayedAnimation)
        {
            ProgressFill.fillAmount = (ProgressDelta * TutorialController.Instance.GamesWon);
            yield break;
        }

        yield return new WaitForSeconds(PreAnimateTime);
        
        // Set before the bar moves, so any setup or SetBarValues call from here on shows the full
        // count.
        PlayedAnimation = true;

        float endPoint     = ProgressDelta * TutorialController.Instance.GamesWon;
        // The start is one win back. For example, 2 of 4 wins gives start 0.25 and end 0.5, a
        // travel of 0.25.
        float startPoint   = ProgressDelta * Mathf.Clamp(TutorialController.Instance.GamesWon, 0, TutorialController.Instance.GamesWon-1);
        float distanceToTravel = endPoint - startPoint;

        float time = 0f;
        
        SparkEffect.SetActive(true);

        // time/ProgressAnimateTime runs from near 0 to just past 1. The curve maps it to a share
        // of the travel, and the spark follows the same fill fraction between barStart and barEnd.
        while (time <= ProgressAnimateTime)
        {
            time += Time.deltaTime;

            if (ProgressFill != null)
            {
                var progress = startPoint + (distanceToTravel * curve.Evaluate(time/ProgressAnimateTime));
                ProgressFill.fillAmount = progress;
                SparkEffect.transform.position = Vector3.Lerp(barStart.position, barEnd.position, progress) ;
            }

            yield return new WaitForEndOfFrame();
        }

        if (endPoint >= 1)
        {
			LaunchFireworks(fireworksDelay);
        }

        if (StepIndicator != null)
        {
            StepIndicator.text = string.Format(IndicatorFormat, TutorialController.Instance.GamesWon, TutorialController.Instance.maxGamesToWin);
        }
        
        SparkEffect.SetActive(false) ;

        yield return new WaitForSeconds(PostAnimateTime);

        // Full-screen entries leave by ExitEarly or by shrinking, while popup entries just settle
        // as resting.
        if (fullScreen)
        {
            if (exitFullScreenEarly)
            {
                animator.SetTrigger("ExitEarly");
            }
            else
            {
                ShrinkFromFullScreen();
            }
        }
        else
        {
            resting = true;
        }
    }

    /// <summary>
    /// Instantiates a new prefab copy on each call, sizes it to FireworksContainer and starts it
    /// after delay seconds.
    /// </summary>
    public void LaunchFireworks(float delay)
    {
		var newFireworks = Instantiate(fireworksPrefab);
		newFireworks.SetAndStretchToParentSize(FireworksContainer);
		newFireworks.LaunchFireworks(delay);
	}
}
