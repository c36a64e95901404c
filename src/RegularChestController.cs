/*
 * Drives one chest slot in the inventory. UpdateSubView shows the empty or filled template. For a
 * filled slot, it sets the background, labels, top bar and animators for the Locked, Unlocking or
 * Unlocked state. It first moves an Unlocking chest to Unlocked once server time leaves a second
 * or less. UpdateTime copies the timer text into the top bar while unlocking. OnPressed raises
 * OnChestOpen or OnChestUnlock depending on State and CanUnlock.
 */
using System;
using UnityEngine;
using TMPro;

/// ----------------------------------------------------------------------------
/// <summary>
/// Chest Controller for 'Regular Chests': shown in the player's inventory and
/// can be unlocked.
/// </summary>
public class RegularChestController : ChestController
{
    public TextMeshProUGUI ArenaLabel;
    public LocalisedTextMeshPro OpenText;
    public LocalisedTextMeshPro SkipText;
    public GameObject EarlyUnlockLabel;
    public GameObject LockLabel;
    public TextMeshProUGUI EarlyUnlockCost;
    public Sprite ChestSlotUnlock;
    public GameObject FilledTemplate;
    public GameObject EmptyTemplate;

    [HeaderAttribute("Top Bar")]
    public GameObject TopBarTimerImage;
    public GameObject TopBarUnlockImage;
    public TextMeshProUGUI TopTimerLabel;
    public Animator ChestAnimator;

    /// <summary>
    /// Not serialized, so it must be set from code; otherwise a Locked slot shows a zero duration.
    /// </summary>
    [NonSerialized]
    public TimeSpan UnlockDuration;

    public GameObject ReadyParticles;

    private Animator tapAnimator;
    private Animator chestAnimator;

    public event Action OnOpen;
    /// <summary>
    /// Cleared after it fires, so each subscription is notified at most once.
    /// </summary>
    public event Action onTimerReachedZero;
    public event ChestUnlockAction OnChestUnlock;

    public event ChestUnlockAction OnChestOpen;

    protected override ChestType GetChestType()
    {
        return ChestType.RegularChest;
    }

    private void Awake()
    {
        // Requires TopBarUnlockImage and ChestIconAttachPoint to be assigned. Either animator
        // lookup may return null, which the animator check in UpdateSubView allows for.
        tapAnimator = TopBarUnlockImage.GetComponent<Animator>();
        chestAnimator = ChestIconAttachPoint.gameObject.GetComponent<Animator>();
    }

    protected override void UpdateTime()
    {
        base.UpdateTime();

        // The top bar label mirrors timeString only while the chest is unlocking.
        if (State == ChestState.Unlocking)
        {
            TopTimerLabel.text = timeString;
        }
    }

    protected override void UpdateSubView()
    {
        if (State == ChestState.Empty)
        {
            EmptyTemplate.SetActive(true);
            FilledTemplate.SetActive(false);
            // An empty slot shows the unlock slot sprite, and the chest-specific setup below is
            // skipped.
            Background.sprite = ChestSlotUnlock;
        }
        else
        {
            if (ReadyParticles != null)
            {
                ReadyParticles.SetActive(false);
            }

            FilledTemplate.SetActive(true);
            EmptyTemplate.SetActive(false);

            ChestCardDefinition chest = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(Chest.FID);
            ChestIconAttachPoint.AttachChest(chest, false);

            // The remaining time is measured against server time, not the device clock.
            System.TimeSpan remainingTime = UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

            // At 1.0 second or less left, for example 0.8 seconds, the state changes here, so the
            // switch below draws the Unlocked layout in this same call.
            if (State == ChestState.Unlocking && remainingTime.TotalSeconds <= 1.0)
            {
                // Unity crashes if new UI elements are created from a background thread, so detect unlocking
                // here and notify the Inventory Screen to update the view.
                State = ChestState.Unlocked;
                if (onTimerReachedZero != null)
                {
                    onTimerReachedZero();
                    onTimerReachedZero = null;
                }
            }

            switch (State)
            {
                case ChestState.Locked:
                    Background.sprite = ChestSlotNormal;
                    UsesTime = false;

                    // The tap prompt appears only when the chest can be unlocked now; otherwise
                    // both top bar images are hidden.
                    if (CanUnlock)
                    {
                        TopBarUnlockImage.SetActive(true);
                        TopBarTimerImage.SetActive(false);
                    }
                    else
                    {
                        TopBarUnlockImage.SetActive(false);
                        TopBarTimerImage.SetActive(false);
                    }
                    // The unlock duration is hidden while the tutorial is incomplete.
                    Constraints.gameObject.SetActive(!Tutorial.TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile()));
                    ArenaLabel.gameObject.SetActive(true);
                    OpenText.gameObject.SetActive(false);
                    SkipText.gameObject.SetActive(false);
                    // Only a positive arena number produces a label; arena 0 leaves it empty.
                    ArenaLabel.text = chest.arena > 0 ? LocalisationManager.Instance.LookupString("home.chest.arena", chest.arena) : string.Empty;
                    Constraints.text = LocalisationManager.Instance.MakeTime(UnlockDuration, false);
                    EarlyUnlockLabel.SetActive(false);
                    LockLabel.SetActive(true);

                    break;
                case ChestState.Unlocking:

                    Background.sprite = ChestSlotProgress;
                    UsesTime = true;
                    ConstraintText = "{0}";
                    TopBarUnlockImage.SetActive(false);
                    TopBarTimerImage.SetActive(true);
                    ArenaLabel.gameObject.SetActive(true);
                    ArenaLabel.text = string.Empty;
                    Constraints.gameObject.SetActive(false);
                    TopTimerLabel.text = timeString;
                    OpenText.gameObject.SetActive(false);
                    SkipText.gameObject.SetActive(true);
                    EarlyUnlockLabel.SetActive(true);
                    // The gem cost rounds up: 25 minutes left with 10 minutes per gem gives 2.5,
                    // which becomes 3.
                    int cost = Mathf.CeilToInt((float)((UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime()).TotalMinutes
                        / MetaConstsManager.metaConsts.minutesPerGemConversion));
                    EarlyUnlockCost.text = LocalisationManager.Instance.FormatIntToString(cost);
                    LockLabel.SetActive(false);
                    break;
                case ChestState.Unlocked:

                    Background.sprite = ChestSlotReady;
                    TopBarUnlockImage.SetActive(false);
                    TopBarTimerImage.SetActive(false);
                    UsesTime = false;
                    ArenaLabel.gameObject.SetActive(false);
                    Constraints.gameObject.SetActive(false);
                    OpenText.gameObject.SetActive(true);
                    SkipText.gameObject.SetActive(false);
                    LockLabel.SetActive(false);
                    EarlyUnlockLabel.SetActive(false);

                    // ChestAnimator is the assigned field, separate from the chestAnimator found
                    // in Awake, which is updated further down.
                    ChestAnimator.SetBool("readyToOpen", true);

                    if (ReadyParticles != null)
                    {
                        ReadyParticles.SetActive(true);
                    }

                    break;
            }

            // Animator parameters are set only when both animators exist and are initialised.
            if (tapAnimator != null && chestAnimator != null && tapAnimator.isInitialized && chestAnimator.isInitialized)
            {
                // The tap prompt animates only for Locked chests, and the chest icon animates only
                // for Unlocked ones.
                tapAnimator.SetBool("readyToTap", State == ChestState.Locked);
                chestAnimator.SetBool("readyToOpen", State == ChestState.Unlocked);
            }
        }
    }

    public override void OnPressed()
    {
        // Unlocked opens with forceOpen false, Unlocking opens with true, and Locked raises the
        // unlock event with forceOpen set to the opposite of CanUnlock. An Empty state, or a
        // missing subscriber, does nothing.
        if (State == ChestState.Unlocked && OnChestOpen != null)
        {
            OnChestOpen(Chest.IID, false);
        }
        else if (State == ChestState.Unlocking && OnChestOpen != null)
        {
            OnChestOpen(Chest.IID, true);
        }
        else if (State == ChestState.Locked && OnChestUnlock != null && !CanUnlock)
        {
            OnChestUnlock(Chest.IID, true);
        }
        else if (CanUnlock && State == ChestState.Locked && OnChestUnlock != null)
        {
            OnChestUnlock(Chest.IID, false);
        }
    }

    /// <summary>
    /// Receives the chest's IID and a flag chosen in OnPressed.
    /// </summary>
    public delegate void ChestUnlockAction(MetaID chestID, bool forceOpen);

}
