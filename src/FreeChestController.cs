/*
 * Drives the free chest slot, which tracks two unlock times against server time and shows zero,
 * one or two chests as ready. UpdateSubView recomputes state, available count, labels, icons,
 * animators and particles from those times. When both chests are locked and an advert is allowed,
 * it swaps the slot into an advert chest. A press then either plays an advert and, on success,
 * shows the gacha screen for a rank-based chest, or raises OnOpen for a ready free chest.
 * isAdChest and isOpening carry state between refreshes and make later UpdateSubView calls return
 * early.
 */
using System;
using System.Linq;
using Dravetor.Patterns;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus;
using Zeus.UI;
using Zeus.Views;
using UI.Screens;

public class FreeChestController : ChestController
{    
    public int AvailableCount;
    
    public GameObject FreeRoot;
    public GameObject AdvertRoot;
    
    public Image SecondFreeChestIcon;

    public LocalisedTextMeshPro NextInLabel;
    public LocalisedTextMeshPro OpenLabel;

    public Sprite AvailableSprite;
    public Sprite UnavailableSprite;

    public Button chestButton;

    [NonSerialized]
    public DateTime UnlockTime2;

    [Space(10)]
    [Header("Incentivised Chest")]
    public Sprite IncentivisedSprite;

    public GameObject ReadyParticles;

    public TextMeshProUGUI FreeChestLabel;
    public ChestAttachPoint chestSprite;

    public AnimatedCoin coinObject;

    bool isAdChest = false;
    /// <summary>
    /// Set when OnOpen is raised; nothing in this class clears it, so UpdateSubView stops changing
    /// the slot from then on.
    /// </summary>
    bool isOpening = false; // Prevents looping.

    Animator animatorChest1;
    Animator animatorChest2;

    public event Action OnOpen;

    protected override ChestType GetChestType()
    {
        return ChestType.FreeChest;
    }

    void Awake()
    {
        // GetComponent returns null where no Animator is attached, and UpdateSubView checks for
        // that before setting animator bools.
        animatorChest1 = LegacyChestIcon.gameObject.GetComponent<Animator>();
        animatorChest2 = SecondFreeChestIcon.gameObject.GetComponent<Animator>();
    }
	
	protected override void UpdateSubView() 
    {
        // An advert chest stays on screen while both timers are still running. Once either one
        // reaches zero, the slot returns to the free layout and the normal refresh below
        // continues.
        if (isAdChest)
        {
            TimeSpan adDiff1 = UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
            TimeSpan adDiff2 = UnlockTime2 - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
            if (adDiff1.TotalSeconds > 0 && adDiff2.TotalSeconds > 0)
            {
                return;
            }
            isAdChest = false;
            AdvertRoot.SetActive(false);
            FreeRoot.SetActive(true);
        }

        if (isOpening)
        {
            return;
        }

        // Ensure that we don't show out timers.
        if (State == ChestState.Inactive)
        {
            gameObject.SetActive(false);
            return;
        }
        // So we show free chests.
        gameObject.SetActive(true);


        TimeSpan diff1 = UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
        TimeSpan diff2 = UnlockTime2 - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

        // The slot is ready when either timer has elapsed. Example: diff1 = -5 s and diff2 = 300 s
        // give Unlocked with one chest, while diff2 = -1 s gives two. The count of two depends on
        // the second timer alone.
        State = diff1.TotalSeconds <= 0 || diff2.TotalSeconds <= 0 ? ChestState.Unlocked : ChestState.Locked;

        AvailableCount = State == ChestState.Locked ? 0 : 
            diff2.TotalSeconds <= 0 ? 2 : 1;

        // A countdown is only needed while at least one chest is still pending.
        UsesTime = AvailableCount < 2;

        switch (State)
        {
            case ChestState.Locked:

                NextInLabel.gameObject.SetActive(true);
                Constraints.gameObject.SetActive(true);
                OpenLabel.gameObject.SetActive(false);

                ConstraintText = "{0}";

                Background.sprite = ChestSlotNormal;
                
                break;
            case ChestState.Empty:

                UsesTime = false;

                NextInLabel.gameObject.SetActive(true);
                Constraints.gameObject.SetActive(false);
                OpenLabel.gameObject.SetActive(false);

                ConstraintText = string.Empty;

                Background.sprite = ChestSlotNormal;

                break;
            case ChestState.Unlocked:

                Background.sprite = ChestSlotReady;

                NextInLabel.gameObject.SetActive(false);
                Constraints.gameObject.SetActive(false);
                OpenLabel.gameObject.SetActive(true);
                Constraints.text = ConstraintText;

                break;
        }

        // Display icon available state.
        if (AvailableCount == 0)
        {
            LegacyChestIcon.sprite = UnavailableSprite;
            SecondFreeChestIcon.sprite = UnavailableSprite;
        }
        else if (AvailableCount == 1)
        {
            LegacyChestIcon.sprite = AvailableSprite;
            SecondFreeChestIcon.sprite = UnavailableSprite;
        }
        else if (AvailableCount == 2)
        {
            LegacyChestIcon.sprite = AvailableSprite;
            SecondFreeChestIcon.sprite = AvailableSprite;
        }

        // Both animators have to exist and be initialised before SetBool is called. chest01ready
        // is true for any available chest, and chest02ready only when two are available.
        if (animatorChest1 != null && animatorChest2 != null && animatorChest1.isInitialized && animatorChest2.isInitialized)
        {
            animatorChest1.SetBool("chest01ready", AvailableCount > 0);
            animatorChest2.SetBool("chest02ready", AvailableCount > 1);
        }
        
        if (AvailableCount > 0 && ReadyParticles != null)
        {
            
            if (!ReadyParticles.activeSelf)
            {
                ReadyParticles.SetActive(true);
            }
        }
        else if (ReadyParticles != null)
        {
            ReadyParticles.SetActive(false);
        }

        // Checked after the normal layout so that the advert layout set in SetupAdChest replaces
        // it. isAdChest then makes later refreshes return at the top.
        if (State == ChestState.Locked && AdvertManager.Instance.CanTakeAction(AdvertType.FreeChest))
        {
            SetupAdChest();
        }
	}

    void SetupAdChest()
    {
        AdvertRoot.SetActive(true);
        FreeRoot.SetActive(false);
        FreeChestLabel.text = LocalisationManager.Instance.LookupString("home.chest.free");
        // The chest definition's friendly name combines the player's rank with the advert
        // manager's reward view; DisplayAdChest builds the same name when opening it.
        var chestFriendlyName = string.Format("chestArena{0}{1}_1", MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank, AdvertManager.Instance.GetChestRewardView());
        var chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(chestFriendlyName);
        chestSprite.AttachChest(chestDef, false);
        Background.sprite = IncentivisedSprite;

        isAdChest = true;
    }

    public override void OnPressed()
    {
        if (isAdChest)
        {
            // On a successful advert, the view is recorded and completion is reported. The
            // ad-watched events are sent whatever the report's outcome, but the chest is only
            // shown when no error came back. Any other result shows an interrupted-advert popup.
            AdvertManager.Instance.ShowAdvert(AdvertType.FreeChest, (result, adProvider) =>
            {
                if (result == (int)AdvertManager.AdvertResult.Successful)
                {
                    MonoSingletonAuto<Analytics>.Instance.RecordAdSeen(adProvider, "free_chest_" + AdvertManager.Instance.GetChestRewardView().ToLower());

                    AdvertManager.Instance.ReportGenericAdComplete(AdvertType.FreeChest, error =>
                    {
                        MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.AdWatched);
                        MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.AdWatched("free_chest_" + AdvertManager.Instance.GetChestRewardView().ToLower(), 0, 0, adProvider, MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs.ToList()));
                        if (!error)
                        {
                            DisplayAdChest();
                        }
                    });
                }
                else
                {
                    GenericPopup gPopup = GenericPopup.LaunchOneButtonPopup(LocalisationManager.Instance.LookupString("adverts.interrupted.title"),
                        LocalisationManager.Instance.LookupString("adverts.interrupted.body"), "Ok");
                    PopupManager.LaunchPopup(gPopup, false);
                }
            });
        }
        else if (State == ChestState.Unlocked && OnOpen != null)
        {
            // Disabling the button and setting isOpening before raising OnOpen stops repeat
            // presses and keeps UpdateSubView from changing the slot while it opens.
            chestButton.interactable = false;
            isOpening = true;
            OnOpen();
        }
    }

    private void ShowGoldCeremony()
    {
        float animationLength = 0.25F;
        float pitchTimer = 0.5f;

        // The local gameObject hides the component's own property. The new object carries a
        // CurrencyStream that starts the displayed gold 10000 below the profile's current gold and
        // streams 10000 toward the global coin target. When it finishes, it asks StartupUI, if
        // present, for a profile update.
        var gameObject = new GameObject("currencyStream");
        gameObject.transform.localPosition = new Vector3(0, 0, 0);
        var currencyStreamComp = gameObject.AddComponent<CurrencyStream>();
        currencyStreamComp.Initialise(this.transform, GlobalMenuController.Instance.CoinTargetTransform, coinObject, MonoSingletonAuto<ProfileManager>.Instance.Gold() - 10000, GlobalMenuController.Instance.GoldValue, 50, true);
        currencyStreamComp.OnAnimationFinished = () =>
        {
            var startupUI = FindObjectOfType<StartupUI>();
            if (startupUI != null)
            {
                startupUI.RequestProfileUpdate();
            }
        };

        currencyStreamComp.StartAnimation(10000, pitchTimer, animationLength);
    }

    private void DisplayAdChest()
    {
        // Everything, including the backend data refresh, is skipped when no StartupUI is in the
        // scene.
        var startupUI = FindObjectOfType<StartupUI>();
        if (startupUI != null)
        {
            startupUI.UpdateBackendControlledData();

            var chestFriendlyName = string.Format("chestArena{0}{1}_1", MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank, AdvertManager.Instance.GetChestRewardView());
            var chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(chestFriendlyName);

            DisplayGatcha(chestDef, true);
        }
    }

    void DisplayGatcha(ChestCardDefinition chestDef, bool wasIncentive, Action onGachaScreenLoaded = null)
    {
        var uiManager = FindObjectOfType<UIManager>();
        // The gacha setup runs in the screen-loaded callback, after which GachaScreenUI can be
        // found. Rewards are the profile's raw reward IDs, or null when VeryRawRewards is null,
        // and the same list goes to analytics and to the gacha sequence.
        uiManager.ShowNewScreen("GachaScreenUI", sceenBase =>
        {
            var gachaScreen = FindObjectOfType<GachaScreenUI>();

            var rewards = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
            MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Metagame.ChestOpened(chestDef.friendlyID, rewards, 0, "incentive-gacha"));

            gachaScreen.StartGachaSequence(chestDef, rewards);

            if (onGachaScreenLoaded != null)
            {
                onGachaScreenLoaded();
            }
        });
    }
}
