using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using TMPro;
using Fabric;

using log4net;
using Zeus.Views;


/// <summary>
/// Runs the chest-opening sequence: the podium, the chest drop, a tap-driven reveal of each card,
/// then a summary grid and a tap to dismiss. The caller supplies the card list and a completion
/// callback.
/// </summary>
public class ChestViewerUI : MonoBehaviour
{
	private static readonly ILog logger = LogManager.GetLogger(typeof(ChestViewerUI));
	
	/// <summary>
	/// One reward line of the chest. Card.Qty is read as the total after this pack, so Qty -
	/// Quantity is the count before it.
	/// </summary>
	public class CardCollection
	{
		public int Quantity { get; set; } // the number of those cards contained within the pack
		public FrontendCardReference Card { get; set; } // the card that was opened
		public Sprite AssociatedSprite { get; set; }  // the corresponding sprite to be loaded for the card
	}

	#region Inspector Variables
	private const string CARD_ART_PATH = "Resources/";
	private const	string	CARD_FALLBACK_PATH	= "Resources/Cards/CardFallback.png";		// To be used when we can't load anything else!

	[SerializeField] private Sprite cardBackSprite; // Sprite of the back of the card.
	[SerializeField] private Transform chestNode; // chest container parent object

	[SerializeField] private GameObject cardRevealedContainer;

	[SerializeField] private Image cardRevealedFrontImg;
	[SerializeField] private Image cardRevealedBackImg;

	[SerializeField] private Canvas cardCountLabelCanvas; // card count label canvas ( 90% )
	[SerializeField] private Canvas cardQuantitytLabelCanvas; // card quantity label canvas (100%)
	[SerializeField] private Image newBanner; // "new" banner

	[SerializeField] private Image cardRarityGlow; // image of card rarity glow effect
	[SerializeField] private Sprite cardRarityGlowEpic; // sprite of epic card rarity glow effect
	[SerializeField] private Sprite cardRarityGlowMythic; // sprite of mythic card rarity glow effect
	private Sprite cardFallbackSprite; // Default frontendcard to be used should anything fail to load.

	[Header("UI Elements")]
	[SerializeField] private TextMeshProUGUI cardNameLabel; // card name label (x:quantity)
	[SerializeField] private TextMeshProUGUI cardCountLabel; // remaining cards label
	[SerializeField] private TextMeshProUGUI cardQuantityLabel; // card quantity label (x:quantity)
	[SerializeField] private TextMeshProUGUI cardRarityLabel; // card rarity label (common, epic, mythic, etc..)
	[SerializeField] private TextMeshProUGUI cardLevelLabel; // card level :  !! MAX !! after the card is processed & reveal
	[SerializeField] private TextMeshProUGUI cardExperienceLabel; // card experience numbers (X/Y) after the card is processed & reveal

	[SerializeField] private LocalisedTextMeshPro youGotLabel; // text that says "you got"
	[SerializeField] private Animator newCardAnimator; // new card animator

	[SerializeField] private Image levelUpIcon; // visual icon that displays when the card can be upgraded

	[SerializeField] private CanvasGroup cardInfoBoxCanvasGroup; // overall card data panel
	[SerializeField] private CanvasGroup gemsInfoBoxCanvasGroup; // overall gems panel

	[Header("Progress Bar Settings")]
	[SerializeField] private Slider levelUpProgressBar;
	[SerializeField] private Image levelUpProgressBarBgImage;
	[SerializeField] private Sprite progressBarNormalSprite;
	[SerializeField] private Sprite progressBarReadySprite;

	[SerializeField] private TextMeshProUGUI gemsCountLabel; // gems count
	[SerializeField] private Image iconCurrency; // ui icon used for the currency of the gems panel
	[SerializeField] private Sprite currencyGoldSprite; // gold currency sprite
	[SerializeField] private Sprite currencyGemsSprite; // gems currency sprite
	[SerializeField] private Sprite currencyBattleChipSprite; // battle chip currency sprite
	private Animator progressBarAnimator;
	#endregion // Inspector Variables

	#region Summary Variables
	[Header("Card Summary")]
	[SerializeField] private GameObject cardSummaryRow1;
	[SerializeField] private GameObject cardSummaryRow2;
	[SerializeField] private ZALVATIA.PrefabLink cardPrefabLink;

	private UI.DeckCardController cardSummaryPrefab;
	#endregion // Summary Variables

	#region Inspector VFX Variables
	[Header("Particle Effects - VFX")]
	[Space(10f)]
	[SerializeField] private GameObject upgradeReadyEffectInstance;	// upgrade fx played when card is upgradeable
	[SerializeField] private GameObject itemCommonEffectInstance;	// card item fx display when card: common reavealed
	[SerializeField] private GameObject itemRareEffectInstance; // card item fx display when card: rare reavealed
	[SerializeField] private GameObject itemEpicEffectInstance; // card item fx display when card: epic reavealed
	[SerializeField] private GameObject itemMythicEffectInstance; // card item fx display when card: mythic reavealed
	#endregion // Inspector VFX Variables

	#region Inspector SFX Variables
	[Header("Sound Effects")]
	[Space(10f)]
	[SerializeField] private string commonCardRevealedSoundId; // sound event played when card: common reavealed
	[SerializeField] private string rareCardRevealedSoundId; // sound event played when card: rare reavealed
	[SerializeField] private string epicCardRevealedSoundId; // sound event played when card: epic reavealed
	[SerializeField] private string mythicCardRevealedSoundId; // sound event played when card: mythic reavealed
	#endregion // Inspector SFX Variables


	#region Inspector Sprite Variables
	[SerializeField]
	private SpriteAtlasMap cardSprites; // card sprite atlas map
	#endregion // Inspector Sprite Variables


	#region Inspector Animation Variables
	[Header("Animation")]
	[Space(10f)]
	[SerializeField] private Animator podiumAnimator;
	[SerializeField] private Image podiumImage;

	[Header("Timing")]
	[SerializeField] private float bringInTime = 0.3f; // time it takes for the card to slide up into the screen space
	[SerializeField] private float delayTime = 0.3f; // time between when the card has reached the middle of the screen and it has revealed
	[SerializeField] private float progressBarAnimationTime = 1.5f; // time taken for the experience bar to animate in after card level has changed
	[SerializeField] private float chestDropDelay = 1.5f; // time chest spends wobbling while on top of the box upon first showing
	[SerializeField] private float summaryCardDelay = 0.35f; // time between each card being revealed after the cardgrid is visible

	[Header("Card Reveal")]
	[SerializeField] private Vector3 cardRevealScale = new Vector3(1, 1, 1);
	[SerializeField] private Vector3 cardRevealPosition = new Vector3(300f, 100f, -500f);
	[SerializeField] private Vector3 initialCardRotation = new Vector3(0, -180, 0);
	private float lastTapTime;
	[SerializeField] private float timeBetweenTaps = 0.4f;
	#endregion // Inspector Animation Variables

	#region Inspector Animation Curve Variables
	// use a parabolic curve to best emulate the card leaving the chest nice-and-smooth
	[Header("Curve Settings")]
	// Adjust this value to change where the peak of the arc lies (using 0.5f (percentage%) - this would be 50%)
	[SerializeField] private float parabolicMidpointPercentage = 0.5f;
	// Adjust this value to change how high the arc is - based on the distance between the initial and target chest location.
	[SerializeField] private float parabolicMidpointHeight = 10f;
	#endregion // Inspector Animation Curve Variables

	#region Inspector Misc Variables
	//Summary Section
	[SerializeField] Vector3 summaryCardSmallScale = new Vector3(0.9f,0.9f,0.9f); // Card scale if there are more than FullScaleCardLimit cards in the chest
	[SerializeField] string summaryCardSfx = "ui_menu_total_cards"; // sound event played each time a "summary card" is shown
	#endregion // Inspector Misc Variables

	#region Inspector Behaviour Settings
	[SerializeField] private string	dismissChestSfx = "ui_menu_chest_close";
	[SerializeField] private int FullScaleCardLimit = 3; // If there are more than XX cards, the card summary list will appear smaller overall
	#endregion // Inspector Behaviour Settings
	[SerializeField] private string		cardProgressTicker	= "ui_cardExpTicker";

	private Zeus.Views.ChestView chestView; // the chest currently shown
	private int cardsRemaining; // counter of cards remaining
	private int currentCardIndex; //current card index
	private bool canTap = true; // determines if we can tap on the screen to progress to the next screen.

	private bool isSummaryVisible; // is the summary visible?

	private Action onComplete; // callback to whatever scene starts this animation

	private List<CardCollection> listOfCardsInChest; // list of cards within the chest.
	private List<Tween> summaryTweens = new List<Tween>();
	private List<Animator> summaryItems = new List<Animator>();

	private DG.Tweening.Tween tweenScale; // scale tween object that will animate when first due to reveal
	private DG.Tweening.Tween tweenPosition; // position tween obj. So we can play around with kills, etc based on timing + taps
	private float tweenPositionTime;

	private Vector3 startChestPosition; // all parabolic things consts
	private Vector3 targetChestPosition;

	private const	int				SingleRowLayoutCardCount	= 4;

	private bool animationSkipped;
	private Tweener gemTweener;
	private Tweener progressTweener;
	private Tween cardCounterTween;

	public	void	StartOpenChestCoroutine( ChestCardDefinition chestDefinition, List<CardCollection> cardsInChest, Action onCompleteAction )
	{
		StartCoroutine(OpenWithChestView(chestDefinition, cardsInChest, onCompleteAction));
	}

	private IEnumerator	OpenWithChestView( ChestCardDefinition chestDefinition, List<CardCollection> cardsInChest, Action onCompleteAction )
	{
		listOfCardsInChest = cardsInChest;
		isSummaryVisible = false;
		cardsRemaining = listOfCardsInChest.Count;
		currentCardIndex = 0;
		onComplete = onCompleteAction; // assign callback

		cardRevealedContainer.transform.localScale = Vector3.zero;		// Hide the revealed card until we need to use it!
		cardInfoBoxCanvasGroup.gameObject.SetActive(false); // hide the infobox panel until card is revealed + processed.
		cardQuantitytLabelCanvas.gameObject.SetActive(true); // show card's quantity
		cardRevealedContainer.gameObject.SetActive(true); // show the card container
		cardCountLabelCanvas.gameObject.SetActive(false); // hide the count label
		cardSummaryRow1.SetActive(false); // summary cards hide
		cardSummaryRow2.SetActive(false); // summary second row hide
		youGotLabel.gameObject.SetActive(false); // you got summary label hide

		// clears / resets everything in the gem/box infobox.
		ResetInfoBox();

		// All sprites are looked up before any reveal, so each card already has its front sprite
		// when it is drawn.
		foreach(var entry in cardsInChest)
		{
			// setup the cards in the chest
			CardSetup(entry, null);
		}

		// gathers the chest prefab from the chest - get_chestdefinition
		var chestPrefab = Resources.Load<GameObject>("Chests/Prefabs/" + chestDefinition.view);


		// Without a prefab no chest is built and the podium is not raised. canTap keeps its
		// previous value.
		if(chestPrefab != null)
		{
			// sets the chest object to the view & init + set parent - current chest in the scene.
			GameObject chest = Instantiate<GameObject>(chestPrefab);
			chestView = chest.GetComponent<ChestView>();
			chestView.Init(chestDefinition);
			
			chestView.transform.SetParent(chestNode);
			chestView.transform.localPosition = Vector3.zero;
			chestView.transform.localScale = Vector3.one;
			chestView.transform.eulerAngles = new Vector3(10f, 155f, -5f);
			chestView.gameObject.name = "Chest";

			// canTap becomes true again only in ContinueChestOpening, after chestDropDelay.
			canTap = false; // when chest opens - player cant interact with the taps until the chest opens && ready.
			HideHero();
			ShowPodium();
		}

		yield return null;
	}

	void HideHero()
	{
		WorldViewController wvc = FindObjectOfType<WorldViewController>();
		
		if(wvc != null)
		{
			wvc.SetHeroVisibility(false);
			wvc.SetGacha(true);

			// apply sprites for gacha opening screen. HUD + pad	
			podiumImage.sprite = wvc.GachaBaseSprite();
		}
	}

	void ShowPodium()
	{
		podiumAnimator.SetTrigger("PodiumUp");
	}

	void HidePodiumAndSummary()
	{
		podiumAnimator.SetTrigger("PodiumDown");

		WorldViewController wvc = FindObjectOfType<WorldViewController>();
		
		if(wvc != null)
		{
			wvc.SetGacha(false);
		}

		if(EventManager.Instance != null && !String.IsNullOrEmpty(dismissChestSfx))
		{
			EventManager.Instance.PostEvent(dismissChestSfx);
		}

		StartCoroutine(HideSummary());
	}

	public void OnPodiumVisible()
	{
		// call when the podium has slid down to the bottom of the screen
		StartCoroutine(ContinueChestOpening());
	}

	IEnumerator ContinueChestOpening()
	{
		chestView.BringIn(true);

		yield return new WaitForSeconds(chestDropDelay);

		canTap = true;
		cardInfoBoxCanvasGroup.gameObject.SetActive(true); // enable the panel for cards + box info.

		// This draws the first card without a tap. It also sets lastTapTime, so a real tap soon
		// after counts as a skip.
		onTap( false );

		// fix for persistent ZeusCanvasScaler. Note, none of the canvases with a scaler -
		// should have an Override Scaler. The override sorting within these - should have.

		cardCountLabelCanvas.overrideSorting = true;
		cardQuantitytLabelCanvas.overrideSorting = true;
		// These resets run after the first card has started, which works because the reveal tweens
		// wait delayTime before anything is shown.
		cardQuantityLabel.text = string.Empty; // reset / clear the card quantity label until its processed.
		cardInfoBoxCanvasGroup.alpha = 0; // reset the card info panel to 0 - so it can reveal fully when its processed via tween
	}

	void	Start()
	{
		lastTapTime = Time.realtimeSinceStartup;

		// The linked instance serves only as a template. It is hidden here, and FillSummaryRow
		// activates each clone.
		cardSummaryPrefab = cardPrefabLink.GetPrefabInstance().GetComponent<UI.DeckCardController>();
		cardPrefabLink.gameObject.SetActive(false);
	}

	void Awake()
	{
		progressBarAnimator = levelUpProgressBar.GetComponent<Animator>();
	}

	// check for taps from the screen
	public void Update()
	{
		// A second tap within timeBetweenTaps of the last advancing tap completes the running
		// tweens instead of moving to the next card.
		float elapsedTimeBetweenTaps = Time.realtimeSinceStartup - lastTapTime;
		// After a skip, taps inside the window are dropped entirely. Because SkipAnimation zeroes
		// lastTapTime, this only bites in the first timeBetweenTaps seconds after startup.
		bool isWithinSkipWindow = animationSkipped && elapsedTimeBetweenTaps < timeBetweenTaps;
		bool tapToSkip = Input.GetMouseButtonDown(0) && !isWithinSkipWindow;

		if (tapToSkip) {
			onTap(elapsedTimeBetweenTaps < timeBetweenTaps);
		}
	}

	// triggers on tap which proceeds with animations for card reveal, skip to summary, etc. depends on card left
	void onTap( bool skipAnimation ) {
		// The skip path is also blocked here, so no tween can be completed while the chest drops
		// or the podium hides.
		if (!canTap)
			return;

		if( skipAnimation )
		{
			SkipAnimation();
			return;
		}

		animationSkipped = false;
		lastTapTime = Time.realtimeSinceStartup;

		// canTap is set false for good here. Nothing in this class re-enables it, and the caller
		// is told it has finished only through OnOutroAnimationFinished.
		if( isSummaryVisible )
		{
			// we want to hide the current screen! (call to bring down the podium too.)
			canTap = false;
			HidePodiumAndSummary();
			return;
		}
		else if( cardsRemaining > 0 )
		{
			DrawNextCard();
		}
		else
		{
			ShowSummary();
		}

		// This runs after every advancing tap, except the dismiss tap, which returns above.
		StopVFX();
	}

	public void OnOutroAnimationFinished()
	{
		// after it gets the endtrigger, it finishes. finishes the animation class and hard calls back to kill it.
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Complete runs each tween's OnComplete. Completing tweenPosition calls onCardRevealed, which
	/// puts new tweens into the gem, progress and counter fields. Of those, only cardCounterTween
	/// is completed here, because it comes after tweenPosition.
	/// </summary>
	void SkipAnimation() {

		if (gemTweener != null) {
			gemTweener.Complete();
		}

		if (progressTweener != null) {
			progressTweener.Complete();
		}

		if (tweenScale != null) {
			tweenScale.Complete();
		}

		if (tweenPosition != null) {
			tweenPosition.Complete();
		}

		if (cardCounterTween != null) {
			cardCounterTween.Complete();
		}

		foreach (var tween in summaryTweens) {
			tween.Complete();
		}
		summaryTweens.Clear();

		cardQuantityLabel.transform.DOComplete();

		// Zeroing lastTapTime makes the next elapsed time equal the whole time since startup, so
		// the tap after a skip always advances instead of skipping again.
		lastTapTime = 0;
		animationSkipped = true;
	}

	// function to draw the next card in the cards collection
	void DrawNextCard()
	{
		// This is decremented before Open so that the last card passes true. AnimateCardCounter
		// then shows the count left after this card: with 5 cards, the first reveal shows 4.
		cardsRemaining--;

		var rarity = listOfCardsInChest[currentCardIndex].Card.Rarity;
		chestView.Open(cardsRemaining == 0, rarity);

		// The tweens below are killed, not completed, so their OnComplete callbacks never run. A
		// card that was still flying in therefore never reaches onCardRevealed.
		var currentCard = listOfCardsInChest[currentCardIndex];

		// Stop and complete our tweens before setting them again
		if (gemTweener != null) {
			gemTweener.Kill();
		}
		if (progressTweener != null) {
			progressTweener.Kill();
		}
		if (tweenScale != null) {
			tweenScale.Kill();
		}
		if (tweenPosition != null) {
			tweenPosition.Kill();
		}
		if (cardCounterTween != null) {
			cardCounterTween.Kill();
		}

		PlayCardSound(currentCard);
		AnimateCardReveal(currentCard);

		// Incremented only after the reveal starts, so currentCardIndex always points at the next
		// card to draw.
		currentCardIndex++;
	}

	// function to animate the card counter after the card has been revealed (counter scale-punches)
	void AnimateCardCounter()
	{
		// The punch is sized from the current scale, and OnComplete sets the scale back to one.
		cardCountLabelCanvas.gameObject.SetActive(true);
		cardCountLabel.text = cardsRemaining + string.Empty;
		cardCountLabelCanvas.transform.DOPunchScale(cardCountLabelCanvas.transform.localScale * 1.05f, 0.2f, 10, 1.0f).OnComplete(() => {
			cardCountLabelCanvas.transform.localScale = Vector3.one;
		});
	}

	bool isGemsCard(CardCollection cardCollection)
	{
		// This is an exact, case-sensitive match. A null CardType throws.
		return cardCollection.Card.CardType.Equals("commodity");
	}

	// function to animate a given card instance (post reveal) counting up to its
	// new total value, bar animating filling in, etc
	void AnimateGemsCount(CardCollection card)
	{
		// An unknown FID keeps whatever currency icon was set last.
		switch(card.Card.FID)
		{
			case "commodityGold":
				iconCurrency.overrideSprite = currencyGoldSprite;
			break;

			case "commodityGem":
				iconCurrency.overrideSprite = currencyGemsSprite;
			break;

			case "commodityBattleChip":
				iconCurrency.overrideSprite = currencyBattleChipSprite;
			break;
		}

		// The counter starts at the total before this pack and counts up to Qty. For example, with
		// Qty 150 and Quantity 50 it ticks from 100 to 150 over progressBarAnimationTime.
		long animatedCounter = card.Card.Qty - card.Quantity;
		gemsCountLabel.text = string.Empty;
		// The ticker sound fires only when the tweened value actually changes, not on every frame.
		gemTweener = DOTween.To(() => { return animatedCounter; }, (x) => {
			if( x != animatedCounter )
			{
				EventManager.Instance.PostEvent( cardProgressTicker );
			}

			animatedCounter = x; gemsCountLabel.text = LocalisationManager.Instance.FormatIntToString(x); }, card.Card.Qty, progressBarAnimationTime).OnStart(() => {
				gemsInfoBoxCanvasGroup.gameObject.SetActive(true);
			});	
	}

	// function to animate the cards level and the progress slider, etc.
	void AnimateCardLevel(CardCollection card)
	{
		// The panel is switched on here because ResetInfoBox hid it at the start of this reveal.
		cardInfoBoxCanvasGroup.gameObject.SetActive(true);

		// This is to cover the result after the animation
		long currentCardLimit = card.Card.Qty;

		// This is the value the animation starts at
		long cardAnimationDefaultCount = currentCardLimit - card.Quantity;
		float cardProgress = 0.0f;
		// card is total maxed - the limit is 0 beyond the final level
		if( card.Card.isMaxLevel() )
		{
			// In the case of Max Level - we set these values to high for the animation.
			cardProgress = 1.0f;
			cardExperienceLabel.text = string.Empty;
		}
		else
		{
			// card cards amount is NOT 0
			int cardLimit = card.Card.NextLevelCardsNeeded;
			
			//this should be the starting amount	
			long animatedCounter = cardAnimationDefaultCount;
			cardExperienceLabel.text = string.Empty;

			cardCounterTween = DOTween.To(() => { return animatedCounter; }, (x) => {
				if( x != animatedCounter )
				{
					EventManager.Instance.PostEvent( cardProgressTicker );
				}

				animatedCounter = x; cardExperienceLabel.text = LocalisationManager.Instance.FormatIntToString(x) + "/" + LocalisationManager.Instance.FormatIntToString(cardLimit, true); }, card.Card.Qty, 1.5f);

			// Here we update the values for the animation
			if( cardLimit > 0 )
			{
				// Clamped at 1 so that leftover cards do not overfill the bar. With a limit of 0
				// or less, cardProgress stays 0.
				cardProgress = Math.Min( (float)(currentCardLimit) / (float)cardLimit, 1.0f );
			}
		}

		// if card is ready to upgrade, set the apppropriate flag.
		if( cardAnimationDefaultCount >= card.Card.NextLevelCardsNeeded )
		{
			SetReadyToUpgrade();
		}
		else
		{
			levelUpProgressBarBgImage.overrideSprite = progressBarNormalSprite;
			// on complete, if the cost onward is above the next level for card - flag as ready to upgrade.
			// animate the players normal progress display

			levelUpProgressBar.value = Math.Min( (float)cardAnimationDefaultCount / (float)card.Card.NextLevelCardsNeeded, 1.0f );

			// The bar's start value is set directly just above, so the tween runs from the
			// pre-pack fraction to cardProgress.
			if(progressTweener != null)
			{
				progressTweener.Kill();
			}

			progressTweener = DOTween.To(() => { return levelUpProgressBar.value; }, (x) => { levelUpProgressBar.value = x; }, cardProgress, 1.5F).OnComplete(() => {
				if( cardProgress >= 1.0f )
				{
					SetReadyToUpgrade();
				}
			});
		}
	}

	// sets the progress bar, icon and animator to the ready-to-upgrade state
	void SetReadyToUpgrade()
	{
		levelUpProgressBar.value = 1.0f;
		levelUpProgressBarBgImage.overrideSprite = progressBarReadySprite;
		levelUpIcon.gameObject.SetActive(true);

		// The guard avoids setting a parameter on an animator that is missing or not yet
		// initialised.
		if( progressBarAnimator != null && progressBarAnimator.isInitialized == true )
		{
			progressBarAnimator.SetBool("readyToUpgrade", true);
		}
	}

	// function to setup a card's sprite.
	void CardSetup(CardCollection cardCollection, Action onSetupComplete)
	{
		// sprite get gets split to retrieve front sprite image (each card sprite consists of a front and back sprite)
		var frontendCardPath	= cardCollection.Card.ImagePath;

		Debug.Log("Loading card front: " + frontendCardPath);
		// Assign a front card for the card reveal
		cardCollection.AssociatedSprite = cardSprites.GetSpriteByName(frontendCardPath) as Sprite;

		if (onSetupComplete != null)
		{
			onSetupComplete();
		}
	}

	// function to animate a given card instance that is sent as a parameter.
	// animates in from the bottom of the screen, scales up 1,1,1 and so on.
	void AnimateCardReveal(CardCollection card)
	{
		// reset the infoboxes reader for the last revealed card upon opening the next one.
		ResetInfoBox();

		var initialCardPosition = chestView.InitialCardLocation;

		// Set our initial starting position and rotation of the card reveal (back of card)
		cardRevealedContainer.transform.position = initialCardPosition;
		cardRevealedContainer.transform.localScale = Vector3.zero; // cards dissapear 
		// Both the scale and the position tweens wait delayTime. The scale takes half of
		// bringInTime and each 90° turn takes a quarter. With 0.3 and 0.3, the card is full size
		// at 0.45s and faces front at 0.6s, the same moment the move ends.
		cardRevealedContainer.transform.localEulerAngles = initialCardRotation;

		// set the back image enabled and hide the front image for the card beforehand.
		cardRevealedFrontImg.gameObject.SetActive(false);
		cardRevealedBackImg.gameObject.SetActive(true);

		// tween the scale upwards/make the card Show by scaling up.
		tweenScale = DOTween.To(() => { return cardRevealedContainer.transform.localScale; }, (x) => { cardRevealedContainer.transform.localScale = x; }, cardRevealScale, bringInTime * 0.5f).SetDelay(delayTime).OnComplete(() =>
			{
				// rotate the card 90 degrees on the Y axis (first half of the actual rotation)
				cardRevealedContainer.transform.DORotate(new Vector3(0f, -90f, 0f), bringInTime * 0.25f).OnComplete(() => {
					// swap the front &  back text and rotate again by 90 degrees
					// at this point the card has changed the back => front to show its front sprite instead.
					cardRevealedFrontImg.gameObject.SetActive(true);
					// The faces swap at -90°, when the card is edge-on, so the switch is not
					// visible. These rotation tweens are not stored, so the skip and kill paths
					// never reach them.
					cardRevealedBackImg.gameObject.SetActive(false);
					cardRevealedContainer.transform.DORotate(new Vector3(0f, 0f, 0f), bringInTime * 0.25f).OnComplete(() => {

						// enable the new card animator (slides across the card)
						newCardAnimator.gameObject.SetActive(card.Card.isNewCard);
					});
				});
			});
		tweenPositionTime = 0;
		// construct the beginning/end position to move the card from the chest to middle of screen
		startChestPosition = cardRevealedContainer.transform.localPosition;
		// The start is read as localPosition right after world placement, so the start and the
		// target are both in the container's local space, which GetPositionAtTime needs.
		targetChestPosition = cardRevealPosition;

		tweenPosition = DOTween.To(() => { return tweenPositionTime; }, (x) => { tweenPositionTime = x; cardRevealedContainer.transform.localPosition = GetPositionAtTime(tweenPositionTime); }, 1f, bringInTime).SetDelay(delayTime).OnComplete(() => {
			// animate card count..
			onCardRevealed(card);
		});

		cardRevealedFrontImg.sprite = card.AssociatedSprite; // apply the sprite to the card reveal

		// glow indicator for epic/mythic cards
		cardRarityGlow.gameObject.SetActive(card.Card.Rarity.Equals("Epic")
			|| card.Card.Rarity.Equals("Mythic"));

		// This comparison is case-sensitive: only "Epic" and "Mythic" spelled exactly so set a
		// glow sprite. Any other value keeps the sprite from the last glowing card, but the glow
		// stays hidden.
		switch (card.Card.Rarity) {
			case "Epic":
				cardRarityGlow.sprite = cardRarityGlowEpic;
				break;
			case "Mythic":
				cardRarityGlow.sprite = cardRarityGlowMythic;
				break;
			default:
				break;
		}

		// hide the card box upon first showing
		cardInfoBoxCanvasGroup.alpha = 0;
	}

	// function called post the card reveal animation sequence (processes card vfx/sfx - info panel - counter and such)
	void onCardRevealed(CardCollection card)
	{
		// This flag only drives the upgrade VFX. The progress bar decides readiness separately, in
		// AnimateCardLevel, by comparing counts.
		var readyForUpgrade	= card.Card.NextLevelCardsNeeded <= 0;

		// vfx/sfx
		PlayCardVFX(card, readyForUpgrade);

		SetInfoBox( card );

		if( isGemsCard(card) )
		{
			AnimateGemsCount(card);
		}
		else
		{
			AnimateCardLevel(card);
		}

		// animate the card count after the card is revealed
		AnimateCardCounter();
	}

	// function that actually plays a vfx instance based on the card rarity (cards only, not gems/gold)
	void PlayCardVFX(CardCollection card, bool readyToUpgrade)
	{
		if( isGemsCard(card) == false )
		{
			// show the upgrade particle for example if the card is ready to be upgraded.
			upgradeReadyEffectInstance.gameObject.SetActive(readyToUpgrade);

			// Unknown rarities show no rarity effect. The upgrade effect is still set.
			switch (card.Card.Rarity.ToLower())
			{
				case "common":
					if(itemCommonEffectInstance != null) {
						itemCommonEffectInstance.gameObject.SetActive(true);
					}
					break;
				case "rare":
					if(itemRareEffectInstance != null) {
						itemRareEffectInstance.gameObject.SetActive(true);
					}
					break;
				case "epic":
					if(itemEpicEffectInstance != null) {
						itemEpicEffectInstance.gameObject.SetActive(true);
					}
					break;
				case "mythic":
					if(itemMythicEffectInstance != null) {
						itemMythicEffectInstance.gameObject.SetActive(true);
					}
					break;
			}
		}
	}

	// function that plays a given rarity sfx for the revealed card.
	void	PlayCardSound( CardCollection card )
	{
		// An unknown rarity plays no sound.
		switch(card.Card.Rarity.ToLower())
		{
			case "common":
				PlaySound(commonCardRevealedSoundId);
				break;
			case "rare":
				PlaySound(rareCardRevealedSoundId);
				break;
			case "epic":
				PlaySound(epicCardRevealedSoundId);
				break;
			case "mythic":
				PlaySound(mythicCardRevealedSoundId);
				break;
		}
	}

	// function to play any given sound at any given time. (to avoid duplication)
	void	PlaySound( string soundEventId )
	{
		// A null or empty id, or no EventManager, plays nothing.
		if(!String.IsNullOrEmpty(soundEventId) && EventManager.Instance != null)
		{
			EventManager.Instance.PostEvent(soundEventId);
		}
	}

	// function that resets the state/stops the playing VFX for all known effects (all rarities + upgrade)
	void StopVFX()
	{
		// Each effect is null-checked, so any of them may be left unassigned in the inspector.
		if(upgradeReadyEffectInstance != null)
		{
			upgradeReadyEffectInstance.gameObject.SetActive(false);
		}

		if(itemCommonEffectInstance != null)
		{
			itemCommonEffectInstance.gameObject.SetActive(false);
		}

		if(itemRareEffectInstance != null)
		{
			itemRareEffectInstance.gameObject.SetActive(false);
		}

		if(itemEpicEffectInstance != null)
		{
			itemEpicEffectInstance.gameObject.SetActive(false);
		}

		if(itemMythicEffectInstance != null)
		{
			itemMythicEffectInstance.gameObject.SetActive(false);
		}
	}

	// function to calculate the position between given start and end points along a quadratic bezier curve
	// whose control point is raised above the straight line between them.
	Vector3 GetPositionAtTime(float t, float strength = 1.0f) {
		// control point: a point on the line between start and target, raised by the midpoint height
		Vector3 midpoint = Vector3.Lerp(startChestPosition, targetChestPosition, parabolicMidpointPercentage);
		// The height is added in local units, scaled only by strength, whatever the
		// start-to-target distance. A quadratic curve reaches only half of the control point's
		// raise.
		midpoint.y += parabolicMidpointHeight * strength;

		Vector3 a = (1f - t) * (1f - t) * startChestPosition;
		Vector3 b = 2f * t * (1f - t) * midpoint;
		Vector3 c = t * t * targetChestPosition;

		// This is the quadratic Bezier (1-t)²·start + 2t(1-t)·control + t²·target. For example,
		// with start (0,0,0), target (300,100,-500), percentage 0.5 and height 10, the control
		// point is (150,60,-250) and t = 0.5 gives (150,55,-250).
		return a + b + c;
	}

	// function to reset regardless of gem or card the info box for the next clicked item.
	void ResetInfoBox()
	{
		cardInfoBoxCanvasGroup.gameObject.SetActive(false);
		gemsInfoBoxCanvasGroup.gameObject.SetActive(false);
		newCardAnimator.gameObject.SetActive(false);
		cardNameLabel.text = string.Empty;
		cardQuantityLabel.text = string.Empty;
		newBanner.gameObject.SetActive(false);
		levelUpIcon.gameObject.SetActive(false); // level up signifier icon
		cardLevelLabel.text = string.Empty; // blanks level label
	}

	// function to set items based on infobox reset and proceed from clicking
	void SetInfoBox(CardCollection card)
	{
		cardQuantityLabel.text = "<size=70%>x<size=100%>" + LocalisationManager.Instance.FormatIntToString(card.Quantity);
		cardNameLabel.text = LocalisationManager.Instance.LookupString(card.Card.FriendlyName);

		// Resetting to one after the punch keeps repeated punches from drifting the scale.
		cardQuantityLabel.transform.DOPunchScale(cardQuantityLabel.transform.localScale * 1.2f, 0.2f, 10, 1.0f).OnComplete(() => {
			cardQuantityLabel.transform.localScale = Vector3.one;
		});

		// A value of exactly 0 shows the max text. Otherwise the label shows Level + 1.
		if (card.Card.NextLevelCardsNeeded == 0)
		{
			cardLevelLabel.text = LocalisationManager.Instance.LookupString("deck.card.max");
		}
		else
		{
			cardLevelLabel.text = LocalisationManager.Instance.LookupString("deck.card.level", card.Card.Level + 1);
		}

		string cardRarity	= string.Empty;

		// An empty rarity is shown as common. A value that is not one of the four known rarities
		// blanks the label.
		if (String.IsNullOrEmpty(card.Card.Rarity))
		{
			logger.Warn("No card rarity set for " + card.Card.FriendlyName);
			cardRarity	= "common";
		}
		else
		{
			cardRarity	= card.Card.Rarity.ToLower();
		}

		switch(cardRarity)
		{
			case "common":
				cardRarityLabel.text = LocalisationManager.Instance.LookupString("deck.popup.rarity1");
				cardRarityLabel.color = FrontendCardReference.COLOR_COMMON;
				break;
			case "rare":
				cardRarityLabel.text = LocalisationManager.Instance.LookupString("deck.popup.rarity2");
				cardRarityLabel.color = FrontendCardReference.COLOR_RARE;
				break;
			case "epic":
				cardRarityLabel.text = LocalisationManager.Instance.LookupString("deck.popup.rarity3");
				cardRarityLabel.color = FrontendCardReference.COLOR_EPIC;
				break;
			case "mythic":
				cardRarityLabel.text = LocalisationManager.Instance.LookupString("deck.popup.rarity4");
				cardRarityLabel.color = FrontendCardReference.COLOR_MYTHIC;
				break;
			default:
				cardRarityLabel.text = string.Empty;
				break;
		}

		// fade in the overall box for reveal of card info
		DOTween.To(() => { return cardInfoBoxCanvasGroup.alpha; }, (x) => { cardInfoBoxCanvasGroup.alpha = x; }, 1, 0.3f);
	}

	// function to show and process the card summary after all cards are clicked and revealed.
	void ShowSummary()
	{
		Debug.Log("Enter ShowSummary");
		if (chestView == null)
		{
			Debug.Log("chest view is null!");
		}

		// Guards against building the summary twice.
		if (isSummaryVisible)
			return;

		isSummaryVisible = true;
		chestView.Dismiss();

		// Stop and complete our tweens before setting them again
		if (gemTweener != null) {
			gemTweener.Kill();
		}
		if (progressTweener != null) {
			progressTweener.Kill();
		}
		if (tweenScale != null) {
			tweenScale.Kill();
		}
		if (tweenPosition != null) {
			tweenPosition.Kill();
		}
		if (cardCounterTween != null) {
			cardCounterTween.Kill();
		}

		ResetInfoBox();
		// Also hides the containers that ResetInfoBox leaves on, so that only the summary grid
		// stays visible.
		cardInfoBoxCanvasGroup.gameObject.SetActive(false);
		cardQuantitytLabelCanvas.gameObject.SetActive(false);
		cardRevealedContainer.gameObject.SetActive(false);
		cardCountLabelCanvas.gameObject.SetActive(false);
		cardSummaryRow1.SetActive(true);
		youGotLabel.gameObject.SetActive(true);

		// Based on the collection size all cells need to be scaled down if there are more than 3
		Vector3 cardScale = listOfCardsInChest.Count > FullScaleCardLimit ? summaryCardSmallScale : Vector3.one;
		// SetSummaryCellSize multiplies the cell size currently on the grids, so each call
		// compounds on the previous scale.
		SetSummaryCellSize(cardScale);
		// More than 4 cards are split with the larger half on top: 5 cards gives 3 + 2, 7 gives 4
		// + 3. Up to 4 cards stay in a single row.
		int firstRowItemCount = listOfCardsInChest.Count > (SingleRowLayoutCardCount) ? (int)Math.Ceiling(listOfCardsInChest.Count / 2d) : listOfCardsInChest.Count;

		FillSummaryRow (cardScale, cardSummaryRow1.transform, listOfCardsInChest.GetRange (0, Math.Min(listOfCardsInChest.Count, firstRowItemCount)));

		// The second row is shown only when the first row cannot hold every card.
		cardSummaryRow2.SetActive(listOfCardsInChest.Count > firstRowItemCount);
		if (listOfCardsInChest.Count > firstRowItemCount) {
			FillSummaryRow (cardScale, cardSummaryRow2.transform, listOfCardsInChest.GetRange(firstRowItemCount, listOfCardsInChest.Count - firstRowItemCount));
		}

		StartCoroutine(AnimateSummary());
	}

	void FillSummaryRow (Vector3 cardScale, Transform parentRow, List<CardCollection> cards) {
		foreach(var reward in cards)
		{
			var cardTransform = Instantiate<UI.DeckCardController>(cardSummaryPrefab);
			cardTransform.gameObject.SetActive(true);
			cardTransform.transform.SetParent(parentRow, false);
			cardTransform.transform.localScale = cardScale;

			cardTransform.SetupForGacha(reward);

			// Only cards with an Animator join summaryItems, so only those are animated in and
			// out.
			Animator cardAnimator = cardTransform.GetComponent<Animator>();
			if (cardAnimator != null) {
				summaryItems.Add(cardAnimator);
			} else {
				logger.WarnFormat ("Failed to find the card animator");
			}
		}
	}

	IEnumerator AnimateSummary()
	{
		foreach(var item in summaryItems)
		{
			// Each card is triggered, then the delay passes, then the sound plays, so the last
			// sound follows the last card by summaryCardDelay.
			item.SetTrigger("GachaSummary");
			yield return new WaitForSeconds(summaryCardDelay);
			if(EventManager.Instance != null && summaryCardSfx != null) {
				EventManager.Instance.PostEvent(summaryCardSfx);
			}
		}
	}

	IEnumerator HideSummary()
	{
		foreach(var item in summaryItems)
		{
			item.SetTrigger("GachaHideSummary");
			// Hiding uses half the delay used for showing.
			yield return new WaitForSeconds(summaryCardDelay / 2);
		}
	}

	void SetSummaryCellSize(Vector3 cardScale)
	{
		GridLayoutGroup layoutGroup1 = cardSummaryRow1.GetComponent<GridLayoutGroup>();
		if( layoutGroup1 != null )
		{
			Vector2 cellSize = layoutGroup1.cellSize;
			// The scale is applied to the existing cellSize, not to a stored base value.
			layoutGroup1.cellSize = new Vector2(cellSize.x * cardScale.x, cellSize.y * cardScale.y);
		}
		GridLayoutGroup layoutGroup2 = cardSummaryRow2.GetComponent<GridLayoutGroup>();
		if( layoutGroup2 != null )
		{
			Vector2 cellSize = layoutGroup2.cellSize;
			layoutGroup2.cellSize = new Vector2(cellSize.x * cardScale.x, cellSize.y * cardScale.y);
		}
	}
}
