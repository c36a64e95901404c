/*
 * Drives a hero model on the versus screen. NotifyMatchStart hides the offset object and detaches
 * the hero to the scene root so it survives scene loads. NotifyMatchEnd shows the hero again at
 * unit scale, and NotifyReturnToFrontend destroys it. Play maps a State to an Animator trigger
 * and, for Taunt, Win and Lost, posts a Fabric sound event. The Animator is found in the children
 * when first needed and then cached.
 */
using UnityEngine;
using Fabric;

public class VSScreenHeroController : MonoBehaviour
{
    public enum State
    {
        // Do not change this order, or change index for all scripts
        Taunt,
        TauntIdle,
        Win,
        WinIdle,
        Lost,
        LostIdle,
        Draw,
        DrawIdle
    }

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(VSScreenHeroController));

    public static readonly string hero1Tag = "vs_screen_hero_1";
    public static readonly string hero2Tag = "vs_screen_hero_2";

    private Animator animator;

    [SerializeField] public GameObject OffsetObject;
    [SerializeField] private string tauntSFX = string.Empty;
    [SerializeField] private string winSFX = string.Empty;
    [SerializeField] private string lostSFX = string.Empty;

    /// <summary>
    /// This array is indexed by the State value, so its entries must keep the enum's order.
    /// Example: Draw (6) maps to "Draw" and DrawIdle (7) maps to "Draw_Start".
    /// </summary>
    private string[] animationTriggers = { "Taunt", "Taunt_Start", "Win", "Win_Start", "Lose", "Lose_Start", "Draw", "Draw_Start" };

    private void Start()
    {

    }

    public void NotifyMatchStart()
    {
        OffsetObject.SetActive(false);
        // DontDestroyOnLoad only applies to root objects, so the hero is unparented first.
        transform.SetParent(null, false);
        DontDestroyOnLoad(gameObject);
    }

    public void NotifyMatchEnd()
    {
        // Triggers are reset only when the Animator is first found here. If PlayAnimation has
        // already cached it, this reset is skipped.
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
            if (animator != null)
            {
                foreach (AnimatorControllerParameter parameter in animator.parameters)
                {
                    if (parameter.type == AnimatorControllerParameterType.Trigger)
                    {
                        animator.ResetTrigger(parameter.name);
                    }
                }
            }
        }

        OffsetObject.SetActive(true);
        transform.localScale = Vector3.one;
    }

    public void NotifyReturnToFrontend()
    {
        Destroy(gameObject);
    }

    public void Play(State state)
    {
        string animationTrigger = animationTriggers[(int)state];
        string sfx = string.Empty;
        switch (state)
        {
            case State.Lost:
                sfx = lostSFX;
                break;
            case State.Taunt:
                sfx = tauntSFX;
                break;
            case State.Win:
                sfx = winSFX;
                break;
        }

        PlayAnimation(animationTrigger);

        if (!string.IsNullOrEmpty(sfx))
        {
            EventManager.Instance.PostEvent(sfx);
        }
    }

    public void PlayAnimation(string trigger)
    {
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
            if (animator == null)
            {
                logger.Error("Failed to get Animator for " + gameObject);
                return;
            }
        }

        animator.SetTrigger(trigger);
    }
}
