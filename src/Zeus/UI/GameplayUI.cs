/*
 * Drives the in-match HUD. Each LateUpdate it reads the ClientState given through SetClientState
 * and refreshes the card-currency bar, the elixir digit, the hero-power charge and each card's
 * readiness, using confirmed values while paused and predicted values otherwise.
 * SetUnitSelectionButtons builds the hand. Button events go to private handlers that track one
 * depressed button and re-raise the public onCard* events. Played buttons wait in waitingCardQueue
 * until AddDrawnCard refills them with the previewed next card. The class also keeps per-id
 * dictionaries of health bars and spell reticules, and runs delayed panel intros, taunts, score
 * shields and tutorial guard toggles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using Fabric;
using JetBrains.Annotations;
using log4net;
using Tutorial;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using CardData = Zeus.Simulation.CardData;
using Zeus.Views;
using ZeusServer.ZeusSimulation.Rules.Taunts;
using TMPro;

namespace Zeus.UI
{
    /// <summary>
    /// GameTimerUI is fetched with GetComponent and used without a null check in ShowTimer,
    /// SetScore, PunchShield and OpenGameOverUI, so this attribute keeps that lookup from failing.
    /// </summary>
    [RequireComponent(typeof (GameTimerUI))]
    public class GameplayUI : MonoBehaviour
    {
        /// <summary>
        /// One logger is shared by every instance; it reports out-of-range hero ids, taunt load
        /// failures, duplicate hero cards and unknown taunt errors.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof (GameplayUI));

        /// <summary>
        /// Counter tint for tower health bars the local player owns;
        /// InstantiateHealthBarInWorldForTowers picks it when isMine is true, independently of
        /// which prefab was chosen.
        /// </summary>
        private static readonly Color FRIENDLY_FONT_COLOR = new Color(210/255f, 247/255f, 1f, 1f);
        /// <summary>
        /// Counter tint for tower health bars the local player does not own, applied when isMine is
        /// false.
        /// </summary>
        private static readonly Color ENEMY_FONT_COLOR = new Color(1f, 212/255f, 212/255f, 1f);

        [SerializeField] public GameOverUIController gameOverUi;

        public ViewManager viewManager;
        public ProgressBar cardCurrencyBar;
        /// <summary>
        /// UpdateHeroAbilityCharge writes this fill each frame, and FlashEnumerator reads it back:
        /// at 0.95 or above the hero-power glow starts pulsing.
        /// </summary>
        public Image SpellTowerChargeFill;
        public GameObject unitSelectionTemplateButton;
        public UnitSelectionButton HeroCard;
        /// <summary>
        /// Resource paths of hero portrait sprites, indexed by hero id in SetHero; entry 0 is also
        /// loaded when the id is past the end of the array.
        /// </summary>
        public string[] HeroCards;
        
        /// <summary>
        /// Ready-effect prefabs indexed by hero id in SetHero's in-range branch, so this array
        /// needs an entry for every index that HeroCards has.
        /// </summary>
        [SerializeField]
        private GameObject[] HeroPowerReadyPrefabs;
        
        /// <summary>
        /// Shows the current fill on a 0–10 scale, floored, as computed in SetCardCurrency.
        /// </summary>
        public TextMeshProUGUI ElixirText;
        public Image HeroCardImage;
        public Image NextCard;

        public Outline heroPowerGlow;
        public Animator heroPowerAnimator;

        /// <summary>
        /// Its first ten children are the mana-bar flash segments: Start clears their alpha and
        /// FlashManaBar lights them counting back from child 9.
        /// </summary>
        public GameObject FlashHolder;
        public GameObject FullElixirHighlight;

        public Text DebugLagText;
        /// <summary>
        /// Read once in Start to switch DebugLagText on; LateUpdate only writes lag info while that
        /// label is active, so setting this later has no effect on an already started HUD.
        /// </summary>
        public static bool EnableConnectionQualityLabel = false;
        public Animator TauntPopupAnimator;
        public GameObject TauntButton;
        public GameObject PlayerTaunt;
        public GameObject EnemyTaunt;
        public Animator ErrorBannerAnimator;
        /// <summary>
        /// Receives the hero id in SetHero, and only when that id is in range for HeroCards.
        /// </summary>
        public TauntButtonContainer TauntButtonContainer;

        public GameObject connectionIssuesRootObject;

        [SerializeField]
        private GameObject cardStatsPanelPrefab;

        [SerializeField]
        private GameObject spellStatsPanelPrefab;

        [SerializeField]
        private GameObject connectionSlowRootObject;

        [SerializeField]
        private GameObject CardHolder;

        [SerializeField]
        private GameObject HeroPower;

        [SerializeField]
        private GameObject ManaProgress;

        [SerializeField]
        private GameObject Timer;

        [SerializeField]
        private GameObject cardButtonGuard;

        [SerializeField]
        private GameObject heroPowerButtonGuard;

        [SerializeField]
        private GameObject bottom3CardGuard;

        [SerializeField]
        private GameObject bottom1CardGuard;

        [SerializeField]
        private GameObject top3CardGuard;

        [SerializeField]
        private TowerButtonContoller towerButtonController;

        [SerializeField]
        private GameObject SpellCastUIPrefab;
        
        [SerializeField]
        private Transform heroPowerReadyContainer;

        /// <summary>
        /// Spell reticules keyed by spell id. The Show methods ignore an id that is already
        /// present, and entries leave only through CleanUpSpellUI.
        /// </summary>
        private readonly Dictionary<int, SpellUI> mapSpellIdsToUI = new Dictionary<int, SpellUI>();

        /// <summary>
        /// Card shown in the NextCard preview. AddDrawnCard hands it to the oldest waiting button
        /// before replacing it with the newly drawn card.
        /// </summary>
        private CardData NextCardData;
        /// <summary>
        /// Level that goes with NextCardData and is passed along with it in AddDrawnCard.
        /// </summary>
        private int NextCardLevel;
        /// <summary>
        /// Holds the hero-power button while this class is subscribed to its events; null means no
        /// interactive card is wired up.
        /// </summary>
        private InteractiveCardDetails interactiveCards;
        /// <summary>
        /// Last orthographic camera size seen by LateUpdate; Reset sets it to -1 so the next frame
        /// always re-caches it.
        /// </summary>
        private float cameraSize;
        /// <summary>
        /// Whole units of predicted card currency seen in the previous LateUpdate; comparing
        /// against it detects gaining or spending a full unit.
        /// </summary>
        private int lastCardCurrencyValue;

        /// <summary>
        /// Stays null until SetClientState is called. Until then LateUpdate skips the whole
        /// refresh, and ShowHeroPower skips topping up the charge.
        /// </summary>
        [CanBeNull]
        private ClientState networkState;
        /// <summary>
        /// Found by the name "Gameplay Camera" in Start and read every LateUpdate.
        /// </summary>
        private Camera gameplayCamera;

        [SerializeField, Space(10), Header("Gameplay Prefabs")]
        private InWorldProgressBar friendlyInWorldProgressBarPrefab;

        [SerializeField] private InWorldProgressBar enemyInWorldProgressBarPrefab;

        [SerializeField, Space(10)]
        private InWorldProgressBar friendlyInWorldTowerProgressBarPrefab;

        [SerializeField] private InWorldProgressBar enemyInWorldTowerProgressBarPrefab;

        [SerializeField, Space(10)]
        private InWorldProgressBar friendlyInWorldProgressBarAmmoPrefab;

        [SerializeField] private InWorldProgressBar enemyInWorldProgressBarAmmoPrefab;

        [SerializeField, Space(10)]
        private InWorldProgressBar friendlyInWorldValorBarPrefab;

        [SerializeField] private InWorldProgressBar enemyInWorldValorBarPrefab;

        [SerializeField, Space(10)]
        private GameObject friendlyClockUnitSpawnPrefab;

        [SerializeField] private GameObject enemyClockUnitSpawnPrefab;

        [SerializeField] private GameObject elixirCostPrefab;

        [SerializeField, Space(10), Header("Shield/Score Setup")]
        private RectTransform friendShield;

        [SerializeField] private RectTransform enemyShield;

        [SerializeField] private TextMeshProUGUI friendScore;

        [SerializeField] private TextMeshProUGUI enemyScore;

        [SerializeField] private TextMeshProUGUI timer;
        
        [SerializeField, Space(10), Header("Animate Panels")]
        private float TopPannelDelay = 3.25f;

        [SerializeField] private RectTransform topPanel;

        [SerializeField] private Animator topPanelAnimator;

        [SerializeField] private float SidePannelDelay = 3.25f;

        [SerializeField] private RectTransform leftPanel;

        [SerializeField] private Animator leftPanelAnimator;

        [SerializeField] private Animator tauntButtonAnimator;

        [SerializeField, Space(10), Header("Animate Battle Text")]
        private float battleTextDelay = 3.25f;

        [SerializeField] private RectTransform battleText;

        [SerializeField] private Animator BattleTextAnimator;

        [SerializeField, Space(10), Header("Testing utils")]
        private Button pauseButton;

        [SerializeField]
        private Image pauseImage;

        [SerializeField]
        private Sprite playSprite;
        
        [SerializeField]
        private Sprite pauseSprite;

        /// <summary>
        /// The one card currently expanded to FullDetail by a tap. It is cleared by drags, cancels,
        /// returns to deck, Reset and ClearUnitSelectionButtons.
        /// </summary>
        private UnitSelectionButton currentlyDepressedButton;
        /// <summary>
        /// In-world health bars keyed by unit or tower id. Both instantiate methods assign by
        /// index, so a repeated id replaces the dictionary entry.
        /// </summary>
        private readonly Dictionary<int, ProgressBar> healthBars = new Dictionary<int, ProgressBar>();

        /// <summary>
        /// Set only by SetHero's in-range branch; UpdateHeroAbilityCharge starts and stops it as
        /// the charge crosses full.
        /// </summary>
        private UnityEngine.ParticleSystem heroPowerReadyParticles;

        //------<<<<HACKING500>>>>------
        private bool wasHeroSpellActive = true;
        //-----<<<<HACKING500>>>>------

        // The UI elements tied to the unit that spawned. These are pushed to the back of the queue asap to comply with the
        // turn-based system that can sometimes return cards while this fella is on CD, making the wrong guy full of lead
        private readonly Queue<UnitSelectionButton> waitingCardQueue = new Queue<UnitSelectionButton>();
        /// <summary>
        /// One button per card in the hand, in the order SetUnitSelectionButtons received them. The
        /// array is null before the first build and after ClearUnitSelectionButtons, and a slot is
        /// null when the cloned template had no UnitSelectionButton.
        /// </summary>
        private UnitSelectionButton[] unitSelectionButtons;
        /// <summary>
        /// Created in Start and shared by all cards; ShowCardStats uses it for cards whose health
        /// stat is not "0".
        /// </summary>
        private GameObject unitStatsPanel;
        /// <summary>
        /// Created in Start; ShowCardStats uses it when the card's health stat is "0" or missing.
        /// </summary>
        private GameObject spellStatsPanel;

        public VerticalLayoutGroup cardContainer;

        /// <summary>
        /// SetScore overwrites this value and PunchShield increments it when the enemy side scores.
        /// </summary>
        private int cachedFriendlyScore;
        /// <summary>
        /// Mirror of cachedFriendlyScore for the enemy side; PunchShield increments it for friendly
        /// hits.
        /// </summary>
        private int cachedEnemyScore;
        /// <summary>
        /// Looked up lazily from the parents by the spell-UI methods and then reused.
        /// </summary>
        private Canvas uiCanvas;

        public Faction playerFaction;
        /// <summary>
        /// Flipped only by OnGameplayPaused and OnGameplayResumed. It decides whether LateUpdate
        /// shows confirmed or predicted values, and which request ToggleGameplayPause sends.
        /// </summary>
        private bool GameplayPaused;

        /// <summary>
        /// This should be in seconds
        /// </summary>
        public float TauntLoopSeconds = 2f;

        /// <summary>
        /// Hand and hero buttons are initialised from this property, while their drag handlers get
        /// the designData argument of the calling method.
        /// </summary>
        public IDesignDataLite DesignData { private get; set; }

        /// <summary>
        /// Runs after every Update in the frame, so the HUD shows the client state as it stands at
        /// the end of the frame.
        /// </summary>
        private void LateUpdate()
        {
            float camSize = gameplayCamera.orthographicSize;
            // Re-caches the size only when it changes by more than 0.1: for example 5.0 to 5.15
            // updates the cache, but 5.0 to 5.05 does not.
            if (Math.Abs(cameraSize - camSize) > 0.1f)
            {
                cameraSize = camSize;
            }

            // Nothing below runs until the hand has been built and a client state assigned.
            if (unitSelectionButtons != null && networkState != null)
            {
                // While paused the confirmed currency is shown; otherwise the predicted currency
                // is shown so the bar keeps filling between updates.
                SetCardCurrency(
                    GameplayPaused
                    ? networkState.GetCurrentCardCurrency() : networkState.GetPredictedCardCurrency(),
                    networkState.GetMaxCardCurrency()
                );

                // A near-zero maximum means there is no hero charge to show, and skipping it
                // avoids dividing by zero; for example max 0 leaves the fill untouched.
                float maxheroCharge = networkState.GetMaxHeroCharge();
                if (maxheroCharge > 0.00002f)
                {
                    UpdateHeroAbilityCharge(
                    GameplayPaused
                    ? networkState.GetCurrentHeroCharge() / networkState.GetMaxHeroCharge()
                    : networkState.GetPredictedHeroCharge() / networkState.GetMaxHeroCharge());
                }

                // Every hand button re-evaluates whether it is affordable, using the same
                // confirmed-or-predicted value that the bar shows.
                for (int i = 0; i < unitSelectionButtons.Length; i++)
                {
                    unitSelectionButtons[i].UpdateReadiness(
                    GameplayPaused
                        ? networkState.GetCurrentCardCurrency()
                        : networkState.GetPredictedCardCurrency()
                    );
                }

                // Floors the predicted currency, so 3.7 becomes 3; this always uses the predicted
                // value, even while paused.
                int cardCurrencyLevel = Mathf.FloorToInt(networkState.GetPredictedCardCurrency());

                // A change of whole units in either direction starts a flash over the segments for
                // the new level. For example 3 to 4 lights children 6 to 9, while a drop to 0 ends
                // inside FlashManaBar without flashing.
                if (cardCurrencyLevel > lastCardCurrencyValue)
                {
                    StartCoroutine(FlashManaBar(cardCurrencyLevel, true));
                }
                else if (cardCurrencyLevel < lastCardCurrencyValue)
                {
                    StartCoroutine(FlashManaBar(cardCurrencyLevel, true));
                }

                // Stored so the next frame only flashes again on another whole-unit change.
                lastCardCurrencyValue = cardCurrencyLevel;

                // The lag text is only written while the label is on, which depends on
                // EnableConnectionQualityLabel at Start.
                if (DebugLagText.IsActive())
                {
                    DebugLagText.text = networkState.GetLagInfo();
                }

                // Escape, which Unity also reports for the Android back button, plays the error
                // banner's backButton state.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    ErrorBannerAnimator.SetTrigger("backButton");
                }
            }
        }

        /// <summary>
        /// The public events are raised only when something is subscribed. They carry the card id,
        /// except onCardDeselected and onCardCancelled, which carry nothing.
        /// </summary>
        public event Action<int> onCardSelected;
        public event Action<int> onCardDragBegun;
        public event Action<int> onInteractiveCardDragBegun;
        public event Action onCardDeselected;
        public event Action onCardCancelled;
        public event Action<int> onReturnCardToDeck;
        /// <summary>
        /// Raised from OnTauntSelected with the popup index, unless the player preference checked
        /// there is set.
        /// </summary>
        public event Action<int> onTauntTriggered;

        /// <summary>
        /// An id past the end of HeroCards logs an error and loads portrait 0, but skips the ready
        /// effect and taunt container, so heroPowerReadyParticles stays unset.
        /// </summary>
        internal void SetHero(int heroId)
        {
            if (HeroCards.Length <= heroId)
            {
                logger.ErrorFormat("Failed to load image for Hero {0}", heroId);
                // The sprite is assigned in the Done callback of the load, not in this method.
                AssetBundleManager.Instance.GetAssetFromResources<Sprite>(HeroCards[0], true).Done(
                    sp => HeroCardImage.sprite = sp);
            }
            else
            {
                AssetBundleManager.Instance.GetAssetFromResources<Sprite>(HeroCards[heroId], true).Done(
                    sp => HeroCardImage.sprite = sp);

                // The ready effect is parented to the container at its local origin; its
                // ParticleSystem is what UpdateHeroAbilityCharge plays and stops.
                var heroPowerReadyEffectInstance = GameObject.Instantiate(HeroPowerReadyPrefabs[heroId]);
                var t = heroPowerReadyEffectInstance.transform;
                t.SetParent(heroPowerReadyContainer);
                t.localPosition = Vector3.zero;

                heroPowerReadyParticles = heroPowerReadyEffectInstance.GetComponent<UnityEngine.ParticleSystem>();

                TauntButtonContainer.InitWithHeroID(heroId);
            }
        }

        /// <summary>
        /// FlashEnumerator is started here and loops for as long as this object stays active.
        /// </summary>
        private void Start()
        {
            StartCoroutine(FlashEnumerator());

            // Only the template is hidden; the clones made in SetUnitSelectionButtons are
            // activated one by one.
            if (unitSelectionTemplateButton)
            {
                unitSelectionTemplateButton.SetActive(false);
            }

            // Reset the fullness of the mana bar
            for (int i = 0; i < 10; i++)
            {
                // Clears all ten flash segments to alpha 0, which requires FlashHolder to have at
                // least ten children with an Image.
                FlashHolder.transform.GetChild(i).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            }

            if (EnableConnectionQualityLabel)
            {
                DebugLagText.gameObject.SetActive(true);
            }

            // Both taunt anchors start hidden; ShowTauntCoroutine wakes the one for the taunting
            // faction.
            PlayerTaunt.SetActive(false);
            EnemyTaunt.SetActive(false);

            // Both panels are created unparented; ConfigureStatsWidget later moves the one in use
            // under the touched button.
            unitStatsPanel = Instantiate(cardStatsPanelPrefab);
            spellStatsPanel = Instantiate(spellStatsPanelPrefab);

            // don't force player to try and open taunt menu before sidebar comes in
            if (TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile()))
            {
                TauntButton.SetActive(false);
            }

            // LateUpdate reads this camera every frame, so the scene must contain an object with
            // exactly this name and a Camera.
            gameplayCamera = GameObject.Find("Gameplay Camera").GetComponent<Camera>();
        }

        /// <summary>
        /// Unity's GetWorldCorners fills the corners as bottom-left, top-left, top-right,
        /// bottom-right, so the rect starts at the bottom-left world corner. Its size is the local
        /// rect size times scale, not a world-space size.
        /// </summary>
        private Rect GetWorldRect(RectTransform rt, Vector2 scale)
        {
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);

            var topLeft = corners[0];

            var sizeDelta = new Vector2(scale.x * rt.rect.size.x, scale.y * rt.rect.size.y);

            return new Rect(topLeft, sizeDelta);
        }

        /// <summary>
        /// Only logs and starts the coroutine; the visual and the audio follow once the taunt
        /// prefab has loaded.
        /// </summary>
        [PublicAPI]
        public void ShowTaunt(TauntType type, Faction faction, int heroID)
        {
            logger.InfoFormat("Would show taunt with ID {0} for faction {1}", type, faction);
            StartCoroutine(ShowTauntCoroutine(type, faction, heroID));
        }

        private IEnumerator ShowTauntCoroutine(TauntType type, Faction faction, int heroID)
        {
            // Taunts from the local player's faction use the PlayerTaunt anchor; any other faction
            // uses EnemyTaunt.
            GameObject anchorObject = (playerFaction == faction) ? PlayerTaunt : EnemyTaunt;

            // wake it up
            anchorObject.SetActive(true);
            // Enemy anchors get an x scale of -1, so the same taunt prefab is drawn mirrored on
            // the opponent's side.
            Vector3 flipScale = new Vector3((playerFaction == faction) ? 1 : -1,
                1f,
                1f);
            anchorObject.transform.localScale = flipScale;

            // do placement of the container based upon faction
            Canvas canvas = this.transform.GetComponentInParent<Canvas>();
            Camera camera = canvas.worldCamera;
            // The second argument is true for the opponent's hero, so the anchor is placed over
            // whichever hero taunted.
            var pos = viewManager.GetHeroScreenPosition(camera, playerFaction != faction);

            var rectTransform = anchorObject.GetComponent<RectTransform>();
            var rectTransformParent = (RectTransform)rectTransform.parent;
            Vector2 outPos;

            // Converts the hero's screen point into the parent rect's local space, measured from
            // the parent's pivot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransformParent, pos, camera, out outPos);

            // Subtracting xMin minus 120 measures from the parent's left edge plus 120. For
            // example xMin -400 and local x -300 gives -300 - (-520) = 220; the same applies to y.
            outPos.x -= rectTransformParent.rect.xMin - 120;
            outPos.y -= rectTransformParent.rect.yMin - 120;

            rectTransform.anchoredPosition = outPos;

            // destroy old animation if there is one
            foreach (Transform child in anchorObject.transform)
            {
                Destroy(child.gameObject);
            }

            // get new animation
            string tauntPath = TauntTypeExtensions.GetPath(type, heroID);
            // Loads asynchronously; the coroutine resumes on the frame the request completes.
            ResourceRequest request = Resources.LoadAsync<GameObject>(tauntPath);
            yield return request;
            var go = request.asset as GameObject;

            // A missing asset is logged together with its path and all inputs.
            if (go == null)
            {
                logger.ErrorFormat("Failed to load a Taunt {0} for faction {1} and hero {2} at path {3}", type,
                    faction, heroID, tauntPath);
            }

            // Passing false keeps the prefab's local position and scale under the anchor,
            // including the mirror flip of enemy anchors.
            GameObject tauntInstance = Instantiate(go, anchorObject.transform, false);
            // The sound plays immediately, alongside the new instance.
            PlayTauntAudio(type, heroID);

            // After TauntLoopSeconds the animation gets "finish" if it has an Animator; the anchor
            // itself stays active until the next taunt.
            yield return new WaitForSeconds(TauntLoopSeconds);
            Animator animator = tauntInstance.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("finish");
            }
        }

        /// <summary>
        /// Builds an event name of the form taunts_&lt;hero&gt;_&lt;type&gt;; for example hero 2
        /// with Laugh posts "taunts_fireelf_laugh".
        /// </summary>
        private static void PlayTauntAudio(TauntType tauntType, int heroID)
        {
            StringBuilder sb = new StringBuilder("taunts_");

            switch (heroID)
            {
                case 0:
                    sb.Append("humanwarrior");
                    break;

                case 1:
                    sb.Append("cryptlord");
                    break;

                case 2:
                    sb.Append("fireelf");
                    break;

                case 3:
                    sb.Append("orc");
                    break;

                // Hero ids other than 0 to 3 post no sound at all.
                default:
                    return;
            }

            sb.Append("_");

            switch (tauntType)
            {
                case TauntType.Angry:
                    sb.Append("angry");
                    break;

                case TauntType.BringIt:
                    sb.Append("bringit");
                    break;

                case TauntType.Cry:
                    sb.Append("cry");
                    break;

                case TauntType.Laugh:
                    sb.Append("laugh");
                    break;

                // Taunt types other than the four listed also post no sound.
                default:
                    return;
            }

            var eventName = sb.ToString();

            // Posts the built name as a Fabric audio event.
            EventManager.Instance.PostEvent(eventName);
        }

        [PublicAPI]
        public void ShowTauntError(TauntType errorType)
        {
            // A null animator string means the extension has no mapping for this taunt type; it is
            // logged and no banner is shown.
            var err = errorType.GetErrorAnimatorString();
            if (err == null)
            {
                logger.ErrorFormat("Failed to display taunt error because error is unknown? Probably newer Server");
                return;
            }

            ErrorBannerAnimator.SetTrigger(err);
        }

        [PublicAPI]
        public void OnTauntButtonPressed()
        {
            // Flips the popup's "visible" bool each press, opening and closing the same popup.
            var isOpen = this.TauntPopupAnimator.GetBool("visible");
            this.TauntPopupAnimator.SetBool("visible", !isOpen);
        }

        [PublicAPI]
        public void OnTauntSelected(int index)
        {
            // The popup closes on every selection, even when no taunt is sent.
            this.TauntPopupAnimator.SetBool("visible", false);

            // The bool stored under TauntTypeExtensions.PLAYER_PREFS_KEY defaults to false; when
            // it is true no event is raised.
            if (PlayerPrefsHelper.ReadBool(TauntTypeExtensions.PLAYER_PREFS_KEY, false))
            {
                return;
            }

            if (this.onTauntTriggered != null)
            {
                this.onTauntTriggered(index);
            }
        }

        /// <summary>
        /// The connection overlays are optional references, so each show or hide method checks for
        /// null first.
        /// </summary>
        public void ShowConnectionIssuesOverlay()
        {
            if (connectionIssuesRootObject != null)
            {
                connectionIssuesRootObject.SetActive(true);
            }
        }

        public void HideConnectionIssuesOverlay()
        {
            if (connectionIssuesRootObject != null)
            {
                connectionIssuesRootObject.SetActive(false);
            }
        }

        public void ShowSlowConnection()
        {
            if (connectionSlowRootObject != null)
            {
                connectionSlowRootObject.SetActive(true);
            }
        }

        public void HideSlowConnection()
        {
            if (connectionSlowRootObject != null)
            {
                connectionSlowRootObject.SetActive(false);
            }
        }

        /// <summary>
        /// HideHand, HideManaProgress and HideHeroPower only deactivate their objects; RevealHand
        /// and BringInCardPanel turn the hand and mana bar back on.
        /// </summary>
        public void HideHand()
        {
            if (CardHolder != null)
            {
                CardHolder.SetActive(false);
            }
        }

        public void HideManaProgress()
        {
            if (ManaProgress != null)
            {
                ManaProgress.SetActive(false);
            }
        }

        public void HideHeroPower()
        {
            if (HeroPower != null)
            {
                HeroPower.SetActive(false);
            }
        }

        /// <summary>
        /// The client charge is set to maximum before the object is shown, so the fill is full on
        /// the next LateUpdate. The result is the first UnitSelectionButton under HeroPower, or
        /// null when HeroPower is unassigned.
        /// </summary>
        public UnitSelectionButton ShowHeroPower()
        {
            if (networkState != null)
            {
                networkState.SetHeroChargeToMax();
            }

            if (HeroPower != null)
            {
                HeroPower.SetActive(true);

                var unitSelectionButton = HeroPower.GetComponentInChildren<UnitSelectionButton>();
                return unitSelectionButton;
            }

            return null;
        }

        public void HideTimer()
        {
            // Acts only while the TMP timer label is active and enabled, so repeated hide calls do
            // nothing.
            if (Timer != null && timer.isActiveAndEnabled)
            {
                Timer.SetActive(false);
            }
        }

        public void ToggleElixirHighlight(bool active)
        {
            FullElixirHighlight.SetActive(active);
        }

        public void ShowTimer()
        {
            // Acts only while the label is not active, and restarts the GameTimerUI each time the
            // timer is shown.
            if (Timer != null && timer.isActiveAndEnabled == false)
            {
                Timer.SetActive(true);

                GameTimerUI gameTimer = GetComponent<GameTimerUI>();
                gameTimer.ArbitraryStart();
            }
        }

        /// <summary>
        /// BringInTopPanel, PlayBattleTextAnimation and BringInSidePanel each start a coroutine
        /// that waits its serialized delay (3.25 s by default) before animating.
        /// </summary>
        [PublicAPI]
        public void BringInTopPanel()
        {
            StartCoroutine(BringInTopPanelAfterDelay(TopPannelDelay));
        }

        [PublicAPI]
        public void PlayBattleTextAnimation()
        {
            StartCoroutine(PlayBattleTextAnimationAfterDelay(battleTextDelay));
        }

        public void HideCardPanel()
        {
            // The panel is activated before the Hide trigger so its animator can run, and the
            // BringIn bool is cleared first.
            leftPanel.gameObject.SetActive(true);
            leftPanelAnimator.SetBool("BringIn", false);
            leftPanelAnimator.SetTrigger("Hide");
        }

        public void BringInCardPanel()
        {
            // Shows the hand and mana bar and animates the panel in at once, without the delay
            // BringInSidePanel uses.
            CardHolder.SetActive(true);
            ManaProgress.SetActive(true);
            leftPanel.gameObject.SetActive(true);
            leftPanelAnimator.SetTrigger("BringIn");
        }

        private IEnumerator BringInSidePanelAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            leftPanel.gameObject.SetActive(true);
            leftPanelAnimator.SetTrigger("BringIn");

            // Along with the side panel, the taunt menu is animated in.
            tauntButtonAnimator.SetTrigger("showTauntMenu");

            // The pause button is shown only in non-retail builds.
            pauseButton.gameObject.SetActive(!ZALVATIA.EPSBuildSettings.RetailBuild);

            // The sidebar sound event is posted once the panel starts animating.
            EventManager.Instance.PostEvent("ui_sidebar_appear");
        }

        private IEnumerator BringInTopPanelAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            topPanel.gameObject.SetActive(true);
            topPanelAnimator.SetTrigger("BringIn");
        }

        private IEnumerator PlayBattleTextAnimationAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            battleText.gameObject.SetActive(true);
            BattleTextAnimator.SetTrigger("BringIn");
        }

        [PublicAPI]
        public void BringInSidePanel()
        {
            StartCoroutine(BringInSidePanelAfterDelay(SidePannelDelay));
        }

        /// <summary>
        /// A friendly source targets the enemy shield and an enemy source the friendly one,
        /// returning the shield's bottom-left world corner with z set to 0.
        /// </summary>
        public Vector3 GetWorldSpaceShieldTarget(bool isFriendly)
        {
            Rect result = GetWorldRect(isFriendly ? enemyShield : friendShield, Vector2.one);

            return new Vector3(result.x, result.y, 0f);
        }

        public void SetScore(bool isFriendly, int score)
        {
            // Scores are cached here so PunchShield can increment them later.
            if (isFriendly)
            {
                cachedFriendlyScore = score;
                friendScore.text = score.ToString();
            }
            else
            {
                cachedEnemyScore = score;
                enemyScore.text = score.ToString();
            }

            GameTimerUI gameTimer = GetComponent<GameTimerUI>();
            // Each score change is also passed to GameTimerUI.
            gameTimer.UpdatePlayerScore(isFriendly, score);
        }

        /// <summary>
        /// isFriendly means the friendly side scored on the enemy. For example cachedEnemyScore 2
        /// with PunchShield(true, 0.5) makes it 3 and sends 3 to the timer as the enemy score at
        /// once, while the label changes to "3" only when the punch ends, about 0.9 s later.
        /// </summary>
        public void PunchShield(bool isFriendly, float afterDelay)
        {
            RectTransform target = isFriendly ? enemyShield : friendShield;

            int score = 0;
            if (isFriendly)
            {
                cachedEnemyScore += 1;
                score = cachedEnemyScore;
            }
            else
            {
                cachedFriendlyScore += 1;
                score = cachedFriendlyScore;
            }
            
            TextMeshProUGUI scoreText = isFriendly ? enemyScore : friendScore;

            GameTimerUI gameTimer = GetComponent<GameTimerUI>();
            gameTimer.UpdatePlayerScore(!isFriendly, score);

            // DOTween punches the scale by Vector3.one over 0.4 s with vibrato 2 and elasticity 1,
            // after the given delay.
            DOTween.Punch(() => target.localScale, x => target.localScale = x, Vector3.one, 0.4f, 2, 1.0f)
                .SetDelay(afterDelay)
                .OnComplete(() => scoreText.text = "" + score);
        }

        /// <summary>
        /// Spawns the faction's countdown clock on the canvas over a world point, starts it with
        /// bringInTime and posts the countdown sound.
        /// </summary>
        public void SpawnUnitClockCountdown(Vector3 worldPosition, bool isFriendly, float bringInTime)
        {
            GameObject newObject = Instantiate(isFriendly ? friendlyClockUnitSpawnPrefab : enemyClockUnitSpawnPrefab);
            RectTransform objRT = newObject.GetComponent<RectTransform>();
            Canvas canvas = GetComponentInParent<Canvas>();
            RectTransform canvasRect = canvas.GetComponent<RectTransform>();
            // SetParent here keeps the world transform, so the local scale is reset to one right
            // after.
            objRT.SetParent(canvas.transform);
            objRT.localScale = Vector3.one;

            //calc world-to-view-relative position
            Vector2 ViewportPosition = Camera.main.WorldToViewportPoint(worldPosition);

            ViewportPosition.x *= canvasRect.sizeDelta.x;
            ViewportPosition.y *= canvasRect.sizeDelta.y;

            ViewportPosition.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
            ViewportPosition.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;

            objRT.anchoredPosition = ViewportPosition;
            ClockTimerView clockTimerView = newObject.GetComponent<ClockTimerView>();
            clockTimerView.BringIn(bringInTime);

            EventManager.Instance.PostEvent("ui_countdown");
        }

        /// <summary>
        /// Same placement as the countdown clock, but spawns the elixir-cost popup and hands it the
        /// cost to show.
        /// </summary>
        public void SpawnElixirSpent(Vector3 worldPosition, int elixirCost)
        {
            GameObject newObject = Instantiate(elixirCostPrefab);
            RectTransform objRT = newObject.GetComponent<RectTransform>();
            Canvas canvas = GetComponentInParent<Canvas>();
            RectTransform canvasRect = canvas.GetComponent<RectTransform>();
            objRT.SetParent(canvas.transform);
            objRT.localScale = Vector3.one;

            //calc world-to-view-relative position
            Vector2 ViewportPosition = Camera.main.WorldToViewportPoint(worldPosition);

            ViewportPosition.x *= canvasRect.sizeDelta.x;
            ViewportPosition.y *= canvasRect.sizeDelta.y;

            ViewportPosition.x -= canvasRect.sizeDelta.x * canvasRect.pivot.x;
            ViewportPosition.y -= canvasRect.sizeDelta.y * canvasRect.pivot.y;

            objRT.anchoredPosition = ViewportPosition;
            ElixirSpentView elixirSpentView = newObject.GetComponent<ElixirSpentView>();
            elixirSpentView.BringIn(elixirCost);
        }

        /// <summary>
        /// Will show Spell UI for spells that are not associated with a card, you can then use the returned GameObject to track it.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="worldPosition"></param>
        /// <param name="radius"></param>
        /// <param name="followTarget"></param>
        public GameObject ShowSpellCastUIForNonCardSpell(int id, Vector3 worldPosition, Vector3 radius, Transform followTarget)
        {
            // Returns null when no prefab is assigned or the id already has a reticule; otherwise
            // returns the reticule sprite's object for the caller to track.
            if (SpellCastUIPrefab != null)
            {
                if (mapSpellIdsToUI.ContainsKey(id) == false)
                {
                    GameObject newObject = Instantiate(SpellCastUIPrefab);

                    if (uiCanvas == null)
                    {
                        uiCanvas = GetComponentInParent<Canvas>();
                    }
                    RectTransform canvasRect = uiCanvas.GetComponent<RectTransform>();
                    RectTransform objRt = newObject.GetComponent<RectTransform>();
                    // Parenting with false keeps the prefab's local values, so the anchored
                    // position set below is exact.
                    objRt.SetParent(uiCanvas.transform, false);

                    // Moved to the first sibling, so it draws behind the other children of the
                    // canvas.
                    newObject.transform.SetAsFirstSibling();

                    //calc world-to-view-relative position
                    Vector2 viewportPosition = Camera.main.WorldToViewportPoint(worldPosition);

                    viewportPosition.x *= canvasRect.sizeDelta.x;
                    viewportPosition.y *= canvasRect.sizeDelta.y;

                    viewportPosition.x -= canvasRect.sizeDelta.x*canvasRect.pivot.x;
                    viewportPosition.y -= canvasRect.sizeDelta.y*canvasRect.pivot.y;

                    objRt.anchoredPosition = viewportPosition;

                    SpellUI spellView = newObject.GetComponent<SpellUI>();
                    // Non-card spells always show the ground effect.
                    spellView.Init(radius, worldPosition, true);

                    spellView.FadeOutText();

                    mapSpellIdsToUI.Add(id, spellView);

                    return spellView.ReticuleSpriteRenderer.gameObject;
                }
            }

            return null;
        }

        public void ShowSpellCastUIForSpell(int id, Vector3 worldPosition, Vector3 radius, Faction faction, bool showGroundEffect, int elixirCost)
        {
            // Works like the non-card variant but returns nothing, and adds an elixir popup for
            // the player's own spells.
            if (SpellCastUIPrefab != null)
            {
                if (mapSpellIdsToUI.ContainsKey(id) == false)
                {
                    GameObject newObject = Instantiate(SpellCastUIPrefab);

                    if (uiCanvas == null)
                    {
                        uiCanvas = GetComponentInParent<Canvas>();
                    }
                    RectTransform canvasRect = uiCanvas.GetComponent<RectTransform>();
                    RectTransform objRt = newObject.GetComponent<RectTransform>();
                    objRt.SetParent(uiCanvas.transform, false);

                    newObject.transform.SetAsFirstSibling();

                    //calc world-to-view-relative position
                    Vector2 viewportPosition = Camera.main.WorldToViewportPoint(worldPosition);

                    viewportPosition.x *= canvasRect.sizeDelta.x;
                    viewportPosition.y *= canvasRect.sizeDelta.y;

                    viewportPosition.x -= canvasRect.sizeDelta.x*canvasRect.pivot.x;
                    viewportPosition.y -= canvasRect.sizeDelta.y*canvasRect.pivot.y;

                    objRt.anchoredPosition = viewportPosition;

                    SpellUI spellView = newObject.GetComponent<SpellUI>();
                    spellView.Init(radius, worldPosition, showGroundEffect);

                    spellView.FadeOutText();

                    bool isFriendly = faction == playerFaction;

                    // The cost popup appears only for the local player's faction and only for a
                    // positive cost; a cost of 0 shows nothing.
                    if (isFriendly && elixirCost > 0)
                    {
                        SpawnElixirSpent(worldPosition, elixirCost);
                    }

                    mapSpellIdsToUI.Add(id, spellView);
                }
            }
        }

        /// <summary>
        /// Handles cleaning up the SpellUI for spell (non follow spells)
        /// </summary>
        /// <param name="id"></param>
        private void CleanUpSpellUI(int id)
        {
            // An unknown id does nothing, so several cleanup timers for one spell do no harm.
            if (mapSpellIdsToUI.ContainsKey(id))
            {
                SpellUI spellUi = mapSpellIdsToUI[id];
                // The reticule is deactivated and cleaned up before Destroy, which only takes
                // effect at the end of the frame.
                spellUi.gameObject.SetActive(false);
                spellUi.CleanUp();
                Destroy(spellUi.gameObject);
                mapSpellIdsToUI.Remove(id);
            }
        }

        /// <summary>
        /// Handles cleaning up the SpellUI for follow spells
        /// </summary>
        /// <param name="id"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        IEnumerator RemoveSpellUIForFollowSpell(int id, GameObject target)
        {
            // Checks once per frame; Unity's == treats a destroyed object as null, so cleanup
            // follows the frame after the target is destroyed.
            while (target != null)
            {
                yield return null;
            }

            CleanUpSpellUI(id);
        }


        IEnumerator RemoveSpellUIForSpell(int id, float delay)
        {
            yield return new WaitForSeconds(delay);
            CleanUpSpellUI(id);
        }

        public void TriggerSpellCastUIForSpell(int id)
        {
            if (mapSpellIdsToUI.ContainsKey(id))
            {
                SpellUI spellUi = mapSpellIdsToUI[id];
                // A reticule that is already fading is left alone and gets no new timer.
                if (spellUi.GetComponent<SpellUI>().IsFadingOut() == false)
                {
                    spellUi.GetComponent<SpellUI>().FlashRed();

                    //start the clean up timer
                    StartCoroutine(RemoveSpellUIForSpell(id, 1f));
                }
            }
        }

        public void TriggerDurationForSpell(int id, bool isEnemySpell, float duration)
        {
            if (mapSpellIdsToUI.ContainsKey(id))
            {
                if (isEnemySpell)
                {
                    mapSpellIdsToUI[id].GoToEnemyDuration(duration);
                }
                else
                {
                    mapSpellIdsToUI[id].GoToFriendlyDuration(duration);
                }

                //start the clean up timer
                StartCoroutine(RemoveSpellUIForSpell(id, duration*1.5f));
            }
        }

        public void TriggerDurationForFollowSpell(int id, bool isEnemySpell, GameObject targetObject)
        {
            if (mapSpellIdsToUI.ContainsKey(id))
            {
                if (isEnemySpell)
                {
                    mapSpellIdsToUI[id].GoToEnemy();
                }
                else
                {
                    mapSpellIdsToUI[id].GoToFriendly();
                }

                //start the clean up timer
                StartCoroutine(RemoveSpellUIForFollowSpell(id, targetObject));
            }
        }

        public UnitSelectionButton GetSelectedButton()
        {
            return currentlyDepressedButton;
        }

        /// <summary>
        /// Set the card that just got spawned - the button that is tied to this fella gets added to the back of the queue
        ///  and we use the next card in line to display what's next
        /// </summary>
        /// <param name="newCard"></param>
        /// <param name="cardLevel"></param>
        public void AddDrawnCard(CardData newCard, int cardLevel, Vector3 friendlyCastlePosition)
        {
            // Drawing a card hides any stats panel still open.
            unitStatsPanel.gameObject.SetActive(false);
            spellStatsPanel.gameObject.SetActive(false);

            // With no waiting button the draw changes nothing, not even the preview.
            if (waitingCardQueue.Count > 0)
            {
                // The oldest waiting button receives the card that was previewed, not newCard;
                // newCard becomes the next preview.
                var oldUnitIcon = waitingCardQueue.Dequeue();
                oldUnitIcon.SetForm(UnitSelectionButton.InformationForm.Icon);
                oldUnitIcon.SetCardInfo(NextCardData, NextCardLevel, true, friendlyCastlePosition);

                // Set the next card
                NextCardData = newCard;
                NextCardLevel = cardLevel;

                UpdateNextCard();
            }
        }

        /// <summary>
        /// Passed straight to the game-over controller so the results screen can show the opponent.
        /// </summary>
        public void SetOpponentDetails(GameLaunchFlowController.OpponentDetails opponent,
            ArenaDefinition arenaDefinition)
        {
            gameOverUi.SetOpponentDetails(opponent, arenaDefinition);
        }

        public void SetClientState(ClientState state)
        {
            networkState = state;
        }

        public void OpenGameOverUI(GameOver_v2 gameOverResult, Faction playersFaction)
        {
            // The results screen is shown and filled in before this HUD deactivates itself.
            gameOverUi.gameObject.SetActive(true);

            gameOverUi.ShowContent(gameOverResult, playersFaction);

            // Deactivating this object stops LateUpdate and every coroutine started here,
            // including FlashEnumerator.
            gameObject.SetActive(false);
            GameTimerUI gameTimer = GetComponent<GameTimerUI>();
            gameTimer.NotifyGameOver();
        }

        private void UpdateNextCard()
        {
            unitStatsPanel.gameObject.SetActive(false);
            spellStatsPanel.gameObject.SetActive(false);

            // We know stuff, so update the UI
            Sprite assetToLoad = Resources.Load<Sprite>("Cards/" + this.NextCardData.Name.Replace(' ', '_'));
            if (assetToLoad == null)
            {
                assetToLoad = Resources.Load<Sprite>("Cards/CardFallback");
            }
            NextCard.sprite = assetToLoad;
        }

        public void SetUnitSelectionButtons(CardReference[] units, CardReference futureCard, Faction playerFaction, IDesignDataLite designData, Vector3 friendlyCastlePosition)
        {
            // Waiting buttons from a previous hand are forgotten before the hand is rebuilt.
            waitingCardQueue.Clear();

            // Without a template the hand is not rebuilt, but the next-card preview is still
            // updated below.
            if (unitSelectionTemplateButton)
            {
                if (unitSelectionButtons != null)
                {
                    // Old buttons are destroyed first, which also clears the selection and the
                    // preview.
                    ClearUnitSelectionButtons();
                }

                unitSelectionButtons = new UnitSelectionButton[units.Length];

                GameObject newObject = null;
                UnitSelectionButton newButton = null;
                for (int i = 0; i < units.Length; i++)
                {
                    newObject = Instantiate(unitSelectionTemplateButton);
                    // Zeroed before parenting; SetParent with false then keeps this as the local
                    // position under the template's parent.
                    newObject.transform.localPosition = Vector3.zero;

                    var dragHandler = newObject.GetComponent<CardDragHandler>();
                    if (dragHandler != null)
                    {
                        dragHandler.Init(networkState, designData);
                    }

                    newButton = newObject.GetComponent<UnitSelectionButton>();
                    if (newButton)
                    {
                        newButton.Init(DesignData, networkState);
                        newButton.transform.SetParent(unitSelectionTemplateButton.transform.parent, false);
                        // Hand buttons use the plain handlers, while the hero card uses the
                        // interactive ones wired in OnInteractiveCardSpawned.
                        newButton.onCardSelected += OnCardSelected;
                        newButton.onCardThreeDTouched += OnCardThreeDTouched;
                        newButton.onCardDragBegun += OnCardDragBegun;
                        newButton.onCardCancelled += OnCardCancelled;
                        newButton.onCardDeselected += OnCardDeselected;
                        newButton.PlayerFaction = playerFaction;
                        // The third argument is true for hand cards and false for the hero card.
                        newButton.SetCardInfo(units[i].data, units[i].Level, true, friendlyCastlePosition);
                        newButton.SetForm(UnitSelectionButton.InformationForm.Icon);
                        newObject.SetActive(true);
                    }
                    else
                    {
                        // A clone without a UnitSelectionButton is destroyed, and its slot in the
                        // array is left null.
                        Destroy(newObject);
                    }

                    unitSelectionButtons[i] = newButton;
                }

                if (this.cardContainer)
                {
                    // Recomputes the vertical layout once after all buttons are added.
                    this.cardContainer.SetLayoutVertical();
                }
            }

            // futureCard must be given even when no template exists, because it is read here.
            NextCardData = futureCard.data;
            NextCardLevel = futureCard.Level;
            UpdateNextCard();
        }

        public void CleanUpHealthBars()
        {
            CleanUpIndexedDictionary(healthBars);
        }

        /// <summary>
        /// Walks every hand slot and then the hero card, so both must exist.
        /// </summary>
        public void CleanUpSpawnMarkers()
        {
            for (int i = 0; i < unitSelectionButtons.Length; i++)
            {
                unitSelectionButtons[i].CleanUp();
            }

            HeroCard.CleanUp();
        }

        public void CleanUpHeroPowerMarkers()
        {
            HeroCard.OnDeselect();
        }

        /// <summary>
        /// Keys are copied to an array first, then each value's object is destroyed and the
        /// dictionary cleared in one step.
        /// </summary>
        private void CleanUpIndexedDictionary<T>(Dictionary<int, T> dictionary) where T : Component
        {
            Dictionary<int, T>.KeyCollection keys = dictionary.Keys;
            int[] keyArray = new int[keys.Count];
            keys.CopyTo(keyArray, 0);

            for (int i = 0; i < keys.Count; i++)
            {
                Destroy(dictionary[keyArray[i]].gameObject);
            }

            dictionary.Clear();
        }

        public void SetCardReadyRatio(int typeId, float ratio)
        {
            for (int i = 0; i < unitSelectionButtons.Length; i++)
            {
                // Every button holding this card id is updated, so duplicate cards share the
                // ratio.
                if (unitSelectionButtons[i].Card.Id == typeId)
                {
                    unitSelectionButtons[i].SetReadiness(ratio);
                }
            }
        }

        public void Reset(IDesignDataLite designData)
        {
            // -1 never matches a real size, so the next LateUpdate re-caches it.
            cameraSize = -1f;

            if (currentlyDepressedButton != null)
            {
                currentlyDepressedButton = null;
            }

            // Re-init the hero card
            if (interactiveCards != null)
            {
                // The hero card's drag handler is re-initialised with the current state and the
                // new design data.
                var dragHandler = interactiveCards.button.GetComponent<CardDragHandler>();
                if (dragHandler != null)
                {
                    dragHandler.Init(networkState, designData);
                }

                var newButton = interactiveCards.button.GetComponent<UnitSelectionButton>();
                // Each handler is removed before being added again, so repeated Resets leave one
                // subscription each; removing a handler that is not subscribed does nothing in C#.
                newButton.onCardSelected -= OnInteractiveCardSelected;
                newButton.onCardThreeDTouched -= OnInteractiveCardThreeDTouched;
                newButton.onCardDragBegun -= OnInteractiveCardDragBegun;
                newButton.onCardCancelled -= OnCardCancelled;
                newButton.onCardDeselected -= OnCardDeselected;
                newButton.onCardSelected += OnInteractiveCardSelected;
                newButton.onCardThreeDTouched += OnInteractiveCardThreeDTouched;
                newButton.onCardDragBegun += OnInteractiveCardDragBegun;
                newButton.onCardCancelled += OnCardCancelled;
                newButton.onCardDeselected += OnCardDeselected;
            }
        }


        /// <summary>
        /// Runs forever, once per frame. While the charge fill is at 0.95 or more, the glow alpha
        /// moves 0.5 per second between 0 and about 0.5: from 0 it reaches 0.5 in about one second
        /// and then fades back. Below 0.95 the glow is held at 0.
        /// </summary>
        public IEnumerator FlashEnumerator()
        {
            bool heroSpellFadeIn = true;
            Color heroPowerColor = new Color(1f, 1f, 1f, 0f);

            while (true)
            {
                if (SpellTowerChargeFill.fillAmount >= .95f)
                {
                    heroPowerColor.a += (heroSpellFadeIn ? .5f : -.5f)*Time.deltaTime;
                    heroPowerGlow.effectColor = heroPowerColor;
                    if (heroPowerColor.a >= .5f)
                    {
                        heroSpellFadeIn = false;
                    }
                    else if (heroPowerColor.a <= 0)
                    {
                        heroSpellFadeIn = true;
                    }
                }
                else
                {
                    heroPowerColor.a = 0f;
                }

                heroPowerGlow.effectColor = heroPowerColor;

                yield return new WaitForEndOfFrame();
            }
        }

        private void UpdateHeroAbilityCharge(float spellCharge)
        {
            // Values outside 0–1 are logged but still written to the fill.
            if (Mathf.Clamp01(spellCharge) != spellCharge)
            {
                Debug.LogErrorFormat("Spell Charge was outside valid bounds: {0}", spellCharge);
            }

            SpellTowerChargeFill.fillAmount = spellCharge;

            //------<<<<HACKING500>>>>------
            //determine if we are going to full, if so we toggle the effect
            bool heroPowerState = this.heroPowerReadyContainer.gameObject.activeInHierarchy;

            if (heroPowerState == false || (wasHeroSpellActive == true && spellCharge < 1))
            {
                if (heroPowerReadyParticles.isPlaying == true)
                {
                    heroPowerReadyParticles.Stop(true);
                }

                wasHeroSpellActive = false;
            }
            else if (wasHeroSpellActive == false && spellCharge >= 1)
            {
                if (heroPowerReadyParticles.isPlaying == false)
                {
                    heroPowerReadyParticles.Play();
                }

                wasHeroSpellActive = true;
            }
            //------<<<<HACKING500>>>>------
        }

        public IEnumerator FlashManaBar(int level, bool all)
        {
            // Level 0 or below exits at once, so dropping to empty never flashes.
            if (level <= 0)
            {
                yield break;
            }

            float starttime = Time.time;
            float duration = .5f; //seconds

            // Flashing all segments means the last level children of FlashHolder, so level should
            // be 1 to 10; for example level 3 lights children 7, 8 and 9.
            var children = new List<Image>(all ? level : 1);

            if (all)
            {
                for (int i = 10 - level; i < 10; i++)
                {
                    children.Add(FlashHolder.transform.GetChild(i).GetComponent<Image>());
                }
            }
            else
            {
                // Otherwise only the single segment at index 10 - level is lit.
                children.Add(FlashHolder.transform.GetChild(10 - level).GetComponent<Image>());
            }

            while (Time.time < starttime + duration)
            {
                // Alpha rises and falls over half a second, peaking at 0.5 after 0.25 s. For
                // example at 0.125 s timeComplete is 0.5 and alpha 0.25; at 0.375 s it is 1.5 and
                // alpha is again 0.25.
                float timeComplete = ((Time.time - starttime)/duration)*2;
                float alpha = (timeComplete > 1 ? 1 - (timeComplete - 1) : timeComplete)/2;
                Color newColor = new Color(1, 1, 1, alpha);
                foreach (Image portion in children)
                {
                    portion.color = newColor;
                }

                yield return new WaitForEndOfFrame();
            }

            // Segments always end fully transparent once the half second is over.
            Color finalColor = new Color(1, 1, 1, 0);
            foreach (Image tmp in children)
            {
                tmp.color = finalColor;
            }
        }

        public void OnInteractiveCardSpawned(Faction combatantFaction, CardData cardData, int level, IDesignDataLite designData, Vector3 friendlyCastlePosition)
        {
            // A second spawn is logged and the earlier subscriptions removed, so the reused hero
            // button never gets doubled handlers.
            if (interactiveCards != null)
            {
                logger.ErrorFormat(
                    "Attempted to spawn second Hero card when only one such card (and tower) should exist.");
                OnInteractiveCardDestroyed();
            }

            GameObject newObject = null;
            UnitSelectionButton newButton = null;

            // The hero card reuses the existing HeroCard object rather than cloning a template.
            newObject = this.HeroCard.gameObject;

            var dragHandler = newObject.GetComponent<CardDragHandler>();
            if (dragHandler != null)
            {
                dragHandler.Init(networkState, designData);
            }

            newButton = newObject.GetComponent<UnitSelectionButton>();
            if (newButton)
            {
                newButton.Init(DesignData, networkState);
                newButton.onCardSelected += OnInteractiveCardSelected;
                newButton.onCardThreeDTouched += OnInteractiveCardThreeDTouched;
                newButton.onCardDragBegun += OnInteractiveCardDragBegun;
                newButton.onCardCancelled += OnCardCancelled;
                newButton.onCardDeselected += OnCardDeselected;
                newButton.PlayerFaction = combatantFaction;
                newButton.SetCardInfo(cardData, level, false, friendlyCastlePosition);

                // The wrapper marks the button as wired; OnInteractiveCardDestroyed and Reset
                // depend on it being non-null.
                interactiveCards = new InteractiveCardDetails {
                    button = newButton
                };
            }
            else
            {
                Destroy(newObject);
            }
        }

        public void OnInteractiveCardDestroyed()
        {
            if (interactiveCards != null)
            {
                // Removes exactly the handlers added in OnInteractiveCardSpawned, then forgets the
                // card.
                var oldButton = interactiveCards.button.GetComponent<UnitSelectionButton>();
                oldButton.onCardSelected -= OnInteractiveCardSelected;
                oldButton.onCardThreeDTouched -= OnInteractiveCardThreeDTouched;
                oldButton.onCardDragBegun -= OnInteractiveCardDragBegun;
                oldButton.onCardCancelled -= OnCardCancelled;
                oldButton.onCardDeselected -= OnCardDeselected;

                interactiveCards = null;
            }
            else
            {
                // Destroying with no hero card wired is recorded as a no-op analytics event.
                Amplitude.Instance.logEvent("Simulation.UI.NoOp", new Dictionary<string, object> {
                    { "operation", "Destroy Interactive Card" }
                });
            }
        }

        public void InstantiateHealthBarInWorld(bool friendly, int id, Transform locator, bool makeVisibleOnFill, int level,
            bool shielded, bool isValorBar, int maxHitpoints)
        {
            // The prefab depends on side and on whether it is a valor bar; the ammo prefabs are
            // not chosen here.
            InWorldProgressBar obj = InstantiateTroopHealthBar(friendly, isValorBar);
            obj.MakeVisibleOnFill = makeVisibleOnFill;
            // Indexer assignment replaces any existing entry for this id.
            healthBars[id] = obj;
            obj.Init(level, shielded, maxHitpoints);

            obj.transform.SetParent(locator);
            // The locator's own rotation is reset as well, and the bar sits at the locator's
            // origin.
            locator.localRotation = Quaternion.identity;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
        }


        private InWorldProgressBar InstantiateTroopHealthBar(bool isFriendly, bool isValorBar)
        {
            InWorldProgressBar prefab = null;

            if (isFriendly)
            {
                if (isValorBar) prefab = friendlyInWorldValorBarPrefab;
                else prefab = friendlyInWorldProgressBarPrefab;
            }
            else
            {
                if (isValorBar) prefab = enemyInWorldValorBarPrefab;
                else prefab = enemyInWorldProgressBarPrefab;
            }

            return Instantiate(prefab);
        }

        /// <summary>
        /// friendly picks the tower prefab, while isMine picks the counter colour; the counter
        /// starts at the given health.
        /// </summary>
        public void InstantiateHealthBarInWorldForTowers(bool friendly, int id, Transform locator, bool makeVisibleOnFill, bool isMine, int inititalHealth, int level)
		{
			InWorldProgressBar prefab = friendly ? friendlyInWorldTowerProgressBarPrefab : enemyInWorldTowerProgressBarPrefab;
			InWorldProgressBar obj = Instantiate(prefab);
			InWorldProgressBar inWorldProgressBar = obj.GetComponent<InWorldProgressBar>();

            if (inWorldProgressBar != null)
            {
                inWorldProgressBar.MakeVisibleOnFill = makeVisibleOnFill;
            }
            healthBars[id] = obj;
            // Towers are initialised unshielded and with 0 max hitpoints; their counter value
            // comes from SetCounter.
            obj.Init(level, false, 0f);
			obj.SetCounter(inititalHealth);

			if(!isMine)
			{
				obj.SetCounterColour(ENEMY_FONT_COLOR);
			}
			else
			{
				obj.SetCounterColour(FRIENDLY_FONT_COLOR);
			}


			obj.transform.SetParent(locator);
            locator.localRotation = Quaternion.identity;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
        }

        public void ShowTowerUpgradeTimer(int towerId, int durationMillis, Action<int> onUpgradeEndedCallback)
        {
            // Ids without a bar, or bars without a TowerUpgradeBar, are ignored.
            if (!healthBars.ContainsKey(towerId))
            {
                return;
            }

            ProgressBar newBar = healthBars[towerId];
            var towerUpgradeBar = newBar.GetComponent<TowerUpgradeBar>();
            if (towerUpgradeBar == null)
            {
                return;
            }

            // The duration in milliseconds, the tower id and the callback are passed through
            // unchanged.
            towerUpgradeBar.Activate(durationMillis, towerId, onUpgradeEndedCallback);
        }

        public void RemoveAllHealthBars()
        {
            // Objects are destroyed while iterating, which is possible because the dictionary
            // itself changes only in the Clear afterwards.
            foreach (var kvp in healthBars)
            {
                Destroy(kvp.Value.gameObject);
            }

            healthBars.Clear();
        }

        public void RemoveHealthBar(int id)
        {
            if (healthBars == null)
            {
                logger.ErrorFormat("RemoveHealthBars() called for id: {0}, but the healthbars dictionary is null", id);
                return;
            }
            
            // Unknown ids are ignored, so removing a bar twice does no harm.
            if (!healthBars.ContainsKey(id))
            {
                return;
            }

            if (healthBars[id].gameObject != null)
            {
                Destroy(healthBars[id].gameObject);
            }

            this.healthBars.Remove(id);
        }

        /// <summary>
        /// Every bar gets the fill ratio. Only InWorldProgressBar bars also show the numeric health
        /// and play a hit when isDamage is true; an unknown id is logged and skipped.
        /// </summary>
        public void UpdateHealthBar(int id, float fillRatio, int health, bool isDamage)
        {
            if (!healthBars.ContainsKey(id))
            {
                Debug.Log("Cannot update health bar with id: " + id);
                return;
            }

            ProgressBar healthBar = healthBars[id];
            healthBar.SetFill(fillRatio);

            InWorldProgressBar inWorldPBar = healthBar as InWorldProgressBar;
            if (inWorldPBar != null)
            {
                inWorldPBar.SetCounter(health);
                if (isDamage)
                {
                    inWorldPBar.Hit();
                }
            }
        }

        public void UpdateAvailableCards(int cardId)
        {
            // Same path as a cancelled card: the matching expanded hand card goes to the back of
            // the waiting queue.
            ReturnCurrentCardToDeck(cardId);
        }

        private void SetCardCurrency(float value, float max)
        {
            if (!cardCurrencyBar)
            {
                return;
            }

            // A maximum of zero or less skips the update, which avoids dividing by zero.
            if (max <= 0f)
            {
                return;
            }

            float cachedFill = value/max;

            cardCurrencyBar.SetFill(cachedFill);

            // The digit is always on a 0–10 scale whatever the maximum: 6.5 of 10 gives "6", and 3
            // of 5 gives 0.6, also "6".
            ElixirText.text = Mathf.FloorToInt(cachedFill*10f).ToString();
        }


        public void UpdateTime(int minutes, int seconds)
        {
            logger.Debug("Timer passed: " + (minutes*60 + seconds));
            if (timer)
            {
                // Minutes are unpadded and seconds two digits, so 2 and 5 become "2:05".
                timer.text = string.Empty + minutes.ToString("0") + ":" + seconds.ToString("00");
            }
        }

        public void ReleaseCard(int cardId)
        {
            // A hero card match only resets the hero card; otherwise each hand card with this id
            // that is in FullDetail goes back to Icon, and cards in Recharge are left alone.
            if (HeroCard.Card.Id == cardId)
            {
                HeroCard.SetForm(UnitSelectionButton.InformationForm.Icon);
            }
            else
            {
                for (int i = 0; i < unitSelectionButtons.Length; i++)
                {
                    UnitSelectionButton button = unitSelectionButtons[i];

                    if (button.Card.Id == cardId)
                    {
                        if (button.Form == UnitSelectionButton.InformationForm.FullDetail)
                        {
                            button.SetForm(UnitSelectionButton.InformationForm.Icon);
                        }
                    }
                }
            }
        }

        public void UpdateHeroPowerState(HeroPowerState state)
        {
            // The state enum is passed to the animator as its integer value.
            heroPowerAnimator.SetInteger("state", (int) state);

            //------<<<<HACKING500>>>>------
            if (state == HeroPowerState.Unavailable || state == HeroPowerState.ChangeToUnavailable)
            {
                // Clearing the flag means the next full charge restarts the ready particles.
                wasHeroSpellActive = false;
            }
        }

        private void ConfigureStatsWidget(CardStatsPanel panel, string damage, string health, Transform parent)
        {
            panel.SetDamageValue(damage);
            panel.SetHealthValue(health);

            panel.gameObject.transform.SetParent(parent);
            panel.gameObject.transform.localPosition = Vector3.zero;
            // Placed at the button's touch locator with x mirrored by -1.
            panel.gameObject.transform.localScale = new Vector3(-1f, 1f, 1f);
            panel.gameObject.SetActive(true);
        }

        private void ShowCardStats(UnitSelectionButton button)
        {
            // CardLevel is used directly as the index into the card's Levels list.
            int level = button.CardLevel;

            string damage = "0";
            // A missing damage or health entry shows "0".
            if (button.Card.Levels[level].StatVisuals.ContainsKey("deckmanagement.stats.damage"))
            {
                damage = button.Card.Levels[level].StatVisuals["deckmanagement.stats.damage"];
            }

            string health = "0";
            if (button.Card.Levels[level].StatVisuals.ContainsKey("deckmanagement.stats.health"))
            {
                health = button.Card.Levels[level].StatVisuals["deckmanagement.stats.health"];
            }

            // A health value of "0" selects the spell panel and anything else the unit panel.
            CardStatsPanel statsPanel = health.Equals("0") ? spellStatsPanel.GetComponent<CardStatsPanel>() : unitStatsPanel.GetComponent<CardStatsPanel>();
            ConfigureStatsWidget(statsPanel, damage, health, button.threeDTouchLocator);
        }

        private void OnCardSelected(int cardId, UnitSelectionButton button)
        {
            unitStatsPanel.gameObject.SetActive(false);
            spellStatsPanel.gameObject.SetActive(false);

            if (currentlyDepressedButton != null)
            {
                currentlyDepressedButton.SetForm(UnitSelectionButton.InformationForm.Icon);
            }

            // Tapping a new card expands it and raises onCardSelected. Tapping the expanded card
            // again deselects it, for example tapping B twice ends with B as Icon and
            // onCardDeselected raised.
            if (currentlyDepressedButton == null || cardId != currentlyDepressedButton.Card.Id)
            {
                currentlyDepressedButton = button;
                currentlyDepressedButton.SetForm(UnitSelectionButton.InformationForm.FullDetail);

                if (onCardSelected != null)
                {
                    onCardSelected(cardId);
                }
            }
            else
            {
                OnCardDeselected(button);

                currentlyDepressedButton = null;
            }
        }

        private void OnCardThreeDTouched(int cardId, UnitSelectionButton button)
        {
            if (unitStatsPanel != null)
            {
                unitStatsPanel.gameObject.SetActive(false);
            }
            if (spellStatsPanel != null)
            {
                spellStatsPanel.gameObject.SetActive(false);
            }
            ShowCardStats(button);
        }

        /// <summary>
        /// Unlike hand cards, tapping the hero card again does not deselect it.
        /// </summary>
        private void OnInteractiveCardSelected(int cardId, UnitSelectionButton button)
        {
            if (unitStatsPanel != null)
            {
                unitStatsPanel.gameObject.SetActive(false);
            }
            if (spellStatsPanel != null)
            {
                spellStatsPanel.gameObject.SetActive(false);
            }

            // If the current client state says that the ability isn't available, don't do anything here...
            if (!networkState.CanUseHeroAbility())
            {
                return;
            }

            if (currentlyDepressedButton != null)
            {
                currentlyDepressedButton.SetForm(UnitSelectionButton.InformationForm.Icon);
            }

            currentlyDepressedButton = button;
            currentlyDepressedButton.SetForm(UnitSelectionButton.InformationForm.FullDetail);

            if (onCardSelected != null)
            {
                onCardSelected(cardId);
            }
        }

        private void OnInteractiveCardThreeDTouched(int cardId, UnitSelectionButton button)
        {
            unitStatsPanel.gameObject.SetActive(false);
            spellStatsPanel.gameObject.SetActive(false);

            ShowCardStats(button);
        }

        /// <summary>
        /// The dragged button is shown in FullDetail, but it is not recorded as
        /// currentlyDepressedButton.
        /// </summary>
        private void OnCardDragBegun(int cardId, UnitSelectionButton button)
        {
            // Hiding stats panels that might still be visible due to preceding
            // tap gesture
            unitStatsPanel.gameObject.SetActive(false);
            spellStatsPanel.gameObject.SetActive(false);

            // If the card was selected by a tap immediately preceding the drag,
            // the selected card needs to be put back into the queue BEFORE the drag is setup, so
            // we deselect it and set it's form back to Icon.
            if (currentlyDepressedButton != null)
            {
                currentlyDepressedButton.SetForm(UnitSelectionButton.InformationForm.Icon);

                // Let our parent entity know this
                if (onCardDeselected != null)
                {
                    onCardDeselected();
                }
                currentlyDepressedButton = null;
            }

            // The drag event is raised after any deselect event, so listeners see the deselect
            // first.
            if (onCardDragBegun != null)
            {
                onCardDragBegun(cardId);
            }

            button.SetForm(UnitSelectionButton.InformationForm.FullDetail);
        }

        private void OnInteractiveCardDragBegun(int cardId, UnitSelectionButton button)
        {
            unitStatsPanel.gameObject.SetActive(false);
            spellStatsPanel.gameObject.SetActive(false);

            // If the card was selected by a tap immediately preceding the drag,
            // the selected card needs to be put back into the queue BEFORE the drag is setup, so
            // we deselect it and set it's form back to Icon.
            if (currentlyDepressedButton != null)
            {
                currentlyDepressedButton.SetForm(UnitSelectionButton.InformationForm.Icon);
                // Let our parent entity know this
                if (onCardDeselected != null)
                {
                    onCardDeselected();
                }
                currentlyDepressedButton = null;
            }

            if (onInteractiveCardDragBegun != null)
            {
                // Same as OnCardDragBegun, but raises onInteractiveCardDragBegun for the hero
                // card.
                onInteractiveCardDragBegun(cardId);
            }

            button.SetForm(UnitSelectionButton.InformationForm.FullDetail);
        }

        /// <summary>
        /// The card is returned to the queue before onCardCancelled is raised.
        /// </summary>
        private void OnCardCancelled(int cardId)
        {
            unitStatsPanel.gameObject.SetActive(false);
            spellStatsPanel.gameObject.SetActive(false);
            ReturnCurrentCardToDeck(cardId);

            if (onCardCancelled != null)
            {
                onCardCancelled();
            }
        }

        /// <summary>
        /// Always collapses the given button and raises onCardDeselected; callers clear
        /// currentlyDepressedButton themselves.
        /// </summary>
        private void OnCardDeselected(UnitSelectionButton button)
        {
            unitStatsPanel.gameObject.SetActive(false);
            spellStatsPanel.gameObject.SetActive(false);
            button.SetForm(UnitSelectionButton.InformationForm.Icon);

            if (onCardDeselected != null)
            {
                onCardDeselected();
            }
        }

        private void ReturnCurrentCardToDeck(int cardId)
        {
            unitStatsPanel.gameObject.SetActive(false);
            spellStatsPanel.gameObject.SetActive(false);
            UnitSelectionButton button = null;

            if (button == null)
            {
                // Only hand buttons in FullDetail with this id qualify; when several match, the
                // last one found is used.
                for (int i = 0; i < unitSelectionButtons.Length; i++)
                {
                    UnitSelectionButton b = unitSelectionButtons[i];

                    if (b.Card.Id == cardId)
                    {
                        if (b.Form == UnitSelectionButton.InformationForm.FullDetail)
                        {
                            button = b;
                        }
                    }
                }
            }

            // onReturnCardToDeck is raised even when no expanded button matched.
            if (onReturnCardToDeck != null)
            {
                onReturnCardToDeck(cardId);
            }

            if (button != null)
            {
                // This is our egyptian version of a true queue, meaning in the player was in a worse state simulated zeus (i.e., did not realize
                // he has drawn something new and clicked the oldest card and it's R2, ZeusClient moves it to the back of the queue but the zeus gameplay UI
                // will return the correct card and it will not be at the front of the queue. Players will lose on this one :(
                waitingCardQueue.Enqueue(button);
                // Recharge form marks the button as waiting until AddDrawnCard dequeues it in
                // first-in, first-out order.
                button.SetForm(UnitSelectionButton.InformationForm.Recharge);
            }

            // Any selection is cleared whether or not a button was found.
            currentlyDepressedButton = null;
        }

        private void ClearUnitSelectionButtons()
        {
            currentlyDepressedButton = null;
            for (int i = 0; i < unitSelectionButtons.Length; i++)
            {
                // Every slot is dereferenced, so the array must not hold null slots here.
                Destroy(unitSelectionButtons[i].gameObject);
                unitSelectionButtons[i] = null;
            }

            unitSelectionButtons = null;
            // The preview is cleared; SetUnitSelectionButtons sets it again right after.
            NextCardData = null;
        }

        // Activate the card rack and bring it on screen
        public void RevealHand()
        {
            CardHolder.SetActive(true);
            ManaProgress.SetActive(true);

            // The hand and mana bar appear at once, while the side panel waits SidePannelDelay
            // seconds before animating in.
            BringInSidePanel();
        }

        /// <summary>
        /// Each Enable and Disable pair toggles the active state of one serialized guard object, so
        /// that reference must be assigned in the inspector.
        /// </summary>
        public void EnableCardButtonGuard()
        {
            cardButtonGuard.SetActive(true);
        }

        public void DisableCardButtonGuard()
        {
            cardButtonGuard.SetActive(false);
        }

        public void EnableHeroPowerButtonGuard()
        {
            heroPowerButtonGuard.SetActive(true);
        }

        public void DisableHeroPowerButtonGuard()
        {
            heroPowerButtonGuard.SetActive(false);
        }

        public void EnableBottom3CardButtonGuard()
        {
            bottom3CardGuard.SetActive(true);
        }

        public void DisableBottom3CardButtonGuard()
        {
            bottom3CardGuard.SetActive(false);
        }

        public void EnableBottom1CardButtonGuard()
        {
            bottom1CardGuard.SetActive(true);
        }

        public void DisableBottom1CardsButtonGuard()
        {
            bottom1CardGuard.SetActive(false);
        }

        public void EnableTop3CardButtonGuard()
        {
            top3CardGuard.SetActive(true);
        }

        public void DisableTop3CardButtonGuard()
        {
            top3CardGuard.SetActive(false);
        }

        public void SetupTowerButtons(List<SimTowerView> towerViews, Action<int, int> requestTowerUpgrade)
        {
            // Tower button setup, enabling, removal and activation are forwarded unchanged to the
            // tower button controller.
            towerButtonController.Setup(towerViews, requestTowerUpgrade);
        }

        public void DisableTowerButtons()
        {
            towerButtonController.Disable();
        }

        public void EnableTowerButtons()
        {
            towerButtonController.Enable();
        }

        public void RemoveTowerUpgradeButton(int towerId)
        {
            towerButtonController.RemoveUpgradeButton(towerId);
        }

        public void SetTutorialElixirFlashing(bool value)
        {
            // Sets the left panel animator's tutorial flash bool.
            leftPanelAnimator.SetBool("TutorialElixirFlash", value);
        }

        public void StartElixirCostPulsing()
        {
            // Null hand slots are skipped, but the array itself must already exist.
            foreach(var card in unitSelectionButtons)
            {
                if(card != null)
                {
                    card.StartElixirPulsing();
                }
            }
        }

        public void StopElixirCostPulsing()
        {
            foreach(var card in unitSelectionButtons)
            {
                if(card != null)
                {
                    card.StopElixirPulsing();
                }
            }
        }

        public void UpdateTowerActivation()
        {
            towerButtonController.UpdateTowerActivation();
        }

        public void ToggleGameplayPause()
        {
            // Looks for a GameManager on the viewManager object and sends nothing when there is
            // none.
            var gameManager = viewManager.GetComponent<GameManager>();
            if(gameManager != null)
            {
                // Only sends a request with argument 0; GameplayPaused changes later, when
                // OnGameplayPaused or OnGameplayResumed is called.
                if(GameplayPaused)
                {
                    gameManager.SendResumeRequest(0);
                }
                else
                {
                    gameManager.SendPauseGameRequest(0);
                }
            }
        }

        public void OnGameplayPaused()
        {
            GameplayPaused = true;
            // While paused the button shows the play sprite, and the pause sprite again after
            // resuming.
            pauseImage.sprite = playSprite;
        }

        public void OnGameplayResumed()
        {
            GameplayPaused = false;
            pauseImage.sprite = pauseSprite;
        }

        /// <summary>
        /// Wrapper around the wired hero-power button, set in OnInteractiveCardSpawned and cleared
        /// in OnInteractiveCardDestroyed.
        /// </summary>
        private class InteractiveCardDetails
        {
            public UnitSelectionButton button;
        }
    }
}
