/*
 * Builds a horizontally scrolling row of arena panels from the visible arena definitions and keeps
 * one arena centered and selected. Start clones a panel per arena into arenaLookup, keyed by arena
 * index, picks the highest-rank playable arena and snaps to it. After the intro animation, scroll
 * changes run OnScrollValueChanged, which either tweens the content back to the selected arena or
 * selects whichever panel reports itself centered. SelectArena refreshes neighbouring panels and
 * rebuilds the available-card list, and selectedArenaIx is the state all of these share. Join and
 * cancel events from panels start matchmaking or a tutorial game, or cancel matchmaking.
 */
using Data;
using DG.Tweening;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus.UI;

public class ArenaSelectUI : ScreenBase {
	// Serialized fields

	[SerializeField] private ScrollRect ContentScrollRect;
	/// <summary>
	/// Hidden in Awake and cloned once per arena; RequestProfileUpdate skips it when walking the
	/// content's children.
	/// </summary>
	[SerializeField] private ArenaItemController ArenaItemTemplate;
	[SerializeField] private CanvasGroup AvailableCards;
	[SerializeField] private Transform AvailableCardList;
	/// <summary>
	/// Hidden template cloned under AvailableCardList for each card the selected arena lists.
	/// </summary>
	[SerializeField] private ArenaCardItem ArenaCardTemplate;
	/// <summary>
	/// Optional: Start sets it from the tutorial GuardInput flag, and every use checks it for null
	/// first.
	/// </summary>
	[SerializeField] private GameObject InputGuard;
	[SerializeField] private Transform CardPanel;

	// Sprites per arena
	[SerializeField] private Sprite[] ArenaHeaderSprites;
	/// <summary>
	/// Header and name sprites are indexed by arena index with no length check, so both arrays need
	/// an entry for every visible arena's index.
	/// </summary>
	[SerializeField] private Sprite[] ArenaNameSprites;

	// Colors per arena
	[SerializeField] private Color[] ArenaNameColors;
	/// <summary>
	/// Colors are indexed by arena rank; when an array is shorter than rank + 1, defaultColor is
	/// used instead.
	/// </summary>
	[SerializeField] private Color[] ArenaHeaderColors;

	/// <summary>
	/// Corner and chip sprites are indexed by arena index, and null is passed when the array is too
	/// short.
	/// </summary>
	[SerializeField] private Sprite[] ArenaCornerSprites;
	[SerializeField] private Sprite[] ArenaChipValues;

	// THESE ARE PART OF THE TUTORIAL POPUP, DO NOT MOVE/RENAME WITHOUT CHANGING THE PREFAB
	public RectTransform tutorialTargetFree;
	public RectTransform tutorialTargetPrize;

	// Member vars
	private ArenaDefinition activeArena;
	/// <summary>
	/// Set while JoinGame runs so repeated calls return at once; cleared when JoinGame finishes or
	/// matchmaking is cancelled.
	/// </summary>
	private bool isJoiningGame;
	private ArenaDefinition[] arenas;
	/// <summary>
	/// Blocks further join presses until JoinGame resets it.
	/// </summary>
	private bool buttonAlreadyPressed;
	private RectTransform ContentScrollRectTransform;
	/// <summary>
	/// World-space center used only when SetScreenCenter finds no root Canvas.
	/// </summary>
	private readonly Vector3 DefaultScreenCenter = new Vector3(13.1f, 308.2f, 50f);
	[SerializeField] private float ScrollAwaySpeed = 5f;
	/// <summary>
	/// Real-time stamp of the last snap or slide; ReadyToStartCentering waits more than
	/// minTimeBetweenTweens (1 s) after it before starting another slide.
	/// </summary>
	private float LastCenteringStarted;
	private float minTimeBetweenTweens = 1.0f;
	/// <summary>
	/// Scroll speeds strictly between MinVelocity (0 unless set) and MaxVelocity can start a
	/// centering slide; speeds above MaxVelocity kill an existing slide tween.
	/// </summary>
	private float MaxVelocity = 500f;
	private float MinVelocity;
	/// <summary>
	/// Keyed by ArenaDefinition.index, so SelectArena treats index - 1 and index + 1 as the
	/// neighbouring panels.
	/// </summary>
	private Dictionary<int, ArenaItemController> arenaLookup = new Dictionary<int, ArenaItemController>();
	/// <summary>
	/// -1 means nothing selected yet; OnScrollValueChanged does nothing until a key in arenaLookup
	/// is selected.
	/// </summary>
	private int selectedArenaIx = -1;
	[SerializeField] private string MatchmakingUIName = "MatchmakingUI";
	/// <summary>
	/// Subtracted from the computed content position in both SlideToArena and SnapToArena, moving
	/// the resting content 120 units along -x.
	/// </summary>
	private Vector2 CenteringOffset = new Vector2(120f, 0f);
	private Tween CenteringTween;
	private Color defaultColor = Color.yellow;
	/// <summary>
	/// Gates the disabling of far-away panels in SelectArena.
	/// </summary>
	private bool IntroAnimationFinished;

	private static readonly ILog Logger = LogManager.GetLogger(typeof(ArenaSelectUI));

	// Unity lifecycle

	private void Awake() {
		// Templates stay inactive so only their clones appear in the list.
		ArenaCardTemplate.gameObject.SetActive(false);
		ArenaItemTemplate.gameObject.SetActive(false);
		// Cached once; SlideToArena and SnapToArena move this transform's anchoredPosition.
		ContentScrollRectTransform = ContentScrollRect.content.GetComponent<RectTransform>();
		HorizontalLayoutGroup layoutGroup = ContentScrollRect.content.GetComponent<HorizontalLayoutGroup>();
		if (layoutGroup != null) {
			layoutGroup.padding.left = GetLeftPadding(Camera.main.aspect);
			layoutGroup.padding.right = GetRightPadding(Camera.main.aspect);
		}
	}

	/// <summary>
	/// Returns 600 whatever the aspect ratio; the right padding adds 200, giving 800.
	/// </summary>
	private int GetLeftPadding(float aspectRatio) {
		return 600;
	}

	private int GetRightPadding(float aspectRatio) {
		return GetLeftPadding(aspectRatio) + 200;
	}

	private void Start() {
		// The same visibility filter in RequestProfileUpdate decides which panels survive a later
		// profile refresh.
		arenas = ArenaController.Instance.GetArenas().Where(definition => definition.isVisible).ToArray();

		long battleChipQuantity = ProfileManager.Instance.Commodity("commodityBattleChip");

		// selectedIx starts at 1, so when no arena qualifies the view snaps to index 1 if it
		// exists, and SnapToArena does nothing otherwise.
		int selectedRank = -1;
		int selectedIx = 1;
		foreach (ArenaDefinition item in arenas) {
			if (!item.isVisible) {
				continue;
			}

			ArenaItemController arenaItem = Instantiate(ArenaItemTemplate);
			arenaItem.gameObject.SetActive(true);
			arenaItem.OnJoinButtonPressed += ArenaJoinButtonPressed;
			arenaItem.OnCancelButtonPressed += ArenaCancelButtonPressed;

			// The first render takes playability from the definition's isActive flag, while
			// RequestProfileUpdate compares the player's rank with definition.rank.
			bool rankOk = item.isActive;
			bool chipOk = battleChipQuantity >= item.chipWager;

			Color nameColor = ArenaNameColors.Length > item.rank ? ArenaNameColors[item.rank] : defaultColor;
			Color headerColor = ArenaHeaderColors.Length > item.rank ? ArenaHeaderColors[item.rank] : defaultColor;

			arenaItem.Render(item,
				rankOk,
				chipOk,
				ArenaHeaderSprites[item.index],
				ArenaNameSprites[item.index],
				ArenaCornerSprites.Length > item.index ? ArenaCornerSprites[item.index] : null,
				ArenaChipValues.Length > item.index ? ArenaChipValues[item.index] : null,
				headerColor,
				nameColor);

			arenaItem.gameObject.SetActive(true);
			arenaItem.transform.SetParent(ContentScrollRect.content.gameObject.transform, false);

			// Assigning by index means a later arena with the same index replaces the earlier
			// entry.
			arenaLookup[item.index] = arenaItem;

			//Choose which arena is most advantageous for the player
			if (rankOk && item.rank >= selectedRank && !item.isComingSoon && chipOk)
			{
				// Because the test uses >=, the last qualifying arena of the highest rank wins;
				// e.g. playable ranks 0, 1, 1 select the third arena. Coming-soon and unaffordable
				// arenas never qualify.
				selectedRank = Math.Max(selectedRank, item.rank);
				selectedIx = item.index;
			}

			//After fresh install, player tends to focus on Prizes above Arena selection
			//	- when switching to a new arena
			//	- when switching back to main menu
			//Consume the 'new arena' prompts
			if (!PlayerPrefsHelper.ContainsKey("LastArenaOpeningAnimationSeen")) {
				// Written only while the key is missing, so the first visit records the player's
				// current rank once and later visits leave it unchanged.
				PlayerPrefsHelper.WriteInt("LastArenaOpeningAnimationSeen", ProfileManager.Instance.GetProfile().PlayerRank);
			}
		}
		// Every panel gets the world center it measures its distance against before the snap
		// selects an arena.
		SetScreenCenter();
		// The scroll listener is attached only after the intro animation, so this jump cannot
		// trigger a centering slide.
		SnapTo(selectedIx);

		if (InputGuard != null) {
			if (TutorialController.Instance != null) {
				InputGuard.SetActive(TutorialController.Instance.CheckFlags(TutorialController.StateFlags.GuardInput));
			} else {
				InputGuard.SetActive(false);
			}
		}
	}

	private void Update()
	{
		// Since the scrolling behaviour is handled using the velocity of the ScrollRect
		// and the scroll rect has built-in functionality to integrate finger swiping,
		// it's possible some of the scroll is occuring without our ScrollRect.OnValueChanged
		// event being raised
		// We force a check for re-centering when the mouse is released to make sure
		// we always end at a point where an arena is in its correct centered position.
		if (Input.GetMouseButtonUp(0))
		{
			// Reuses the listener's path, including its early return when nothing is selected yet.
			OnScrollValueChanged(ContentScrollRect.normalizedPosition);
		}
	}

	// Layout

	private void SetScreenCenter() {
		Vector3 center = DefaultScreenCenter;
		// Projecting the viewport center at the canvas planeDistance puts the center point on the
		// canvas plane the panels live on.
		Canvas uiTreeRoot = FindObjectOfType<UIManager>().UIRoot.gameObject.GetComponent<Canvas>();
		if (uiTreeRoot != null) {
			center = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, uiTreeRoot.planeDistance));
		} else {
			Logger.Warn("Failed to find the root Canvas object");
		}
		foreach (ArenaItemController item in arenaLookup.Values)
			item.SetCenterPosition(center);
	}

	private bool ReadyToStartCentering(float velocity, Vector2 pos) {
		bool haveWaitedLongEnough = Time.realtimeSinceStartup - LastCenteringStarted > minTimeBetweenTweens;
		// A slide starts only with the button up, speed inside the velocity band, over 1 s since
		// the last centering, and away from both ends; e.g. speed 300 at position 0.5 two seconds
		// later qualifies, speed 600 does not.
		return !Input.GetMouseButton(0) && velocity > MinVelocity && velocity < MaxVelocity && haveWaitedLongEnough && !FirstOrLastScrollEntry(pos.x);
	}

	public override void RequestProfileUpdate() {
		base.RequestProfileUpdate();
		var visibleArenas = ArenaController.Instance.GetArenas().Where(definition => definition.isVisible).ToArray();
		foreach (Transform child in ContentScrollRect.content.gameObject.transform) {
			var item = child.GetComponent<ArenaItemController>();
			if (item == ArenaItemTemplate)
				continue;
			// A child whose ArenaIndex is -1 ends the whole refresh, so children after it are not
			// re-rendered.
			if (item.ArenaIndex == -1) return;
			var definition = visibleArenas.FirstOrDefault(i => i.index == item.ArenaIndex);
			// Panels whose arena is no longer visible are destroyed.
			if (definition == null) {
				Destroy(item.gameObject);
				continue;
			}
			// Chip balance and player rank are re-read for each panel so the rendered playability
			// reflects the current profile.
			long battleChipQuantity = ProfileManager.Instance.Commodity("commodityBattleChip");

			int playerRank = ProfileManager.Instance.GetProfile().PlayerRank;
			bool rankOk = playerRank >= definition.rank;
			bool chipOk = battleChipQuantity >= definition.chipWager;

			Color nameColor = ArenaNameColors.Length > definition.rank ? ArenaNameColors[definition.rank] : defaultColor;
			Color headerColor = ArenaHeaderColors.Length > definition.rank ? ArenaHeaderColors[definition.rank] : defaultColor;

			item.Render(definition,
				rankOk,
				chipOk,
				ArenaHeaderSprites[definition.index],
				ArenaNameSprites[definition.index],
				ArenaCornerSprites.Length > definition.index ? ArenaCornerSprites[definition.index] : null,
				ArenaChipValues.Length > definition.index ? ArenaChipValues[definition.index] : null,
				headerColor,
				nameColor);
		}
	}

	private void OnScreenIntroAnimationFinished() {
		IntroAnimationFinished = true;

		// Attached only now, so the intro and the initial snap cannot trigger centering.
		ContentScrollRect.onValueChanged.AddListener(OnScrollValueChanged);

		// selectedArenaIx already matches, so the card list is kept, but far panels are now
		// disabled because IntroAnimationFinished is set.
		SelectArena(selectedArenaIx);
	}

	// Scroll management

	private bool PlayerInterruptedCentering(float velocity) {
		// Scrolling faster than MaxVelocity once any slide tween exists counts as the player
		// overriding the slide.
		return velocity > MaxVelocity && CenteringTween != null;
	}

	private bool FirstOrLastScrollEntry(float xPos) {
		// An end zone is a quarter of one entry's share of the normalized range; e.g. 4 arenas
		// give entrySize 0.25 and epsilon 0.0625, so x <= 0.0625 or x >= 0.9375 counts. With no
		// arenas entrySize is infinity and every position counts.
		var entrySize = 1f / arenaLookup.Count;
		var epsilon = entrySize / 4f;
		return  ( xPos <= epsilon || xPos >= ( 1f - epsilon ) );
	}

	private void OnScrollValueChanged(Vector2 pos) {
		if (!arenaLookup.ContainsKey(selectedArenaIx)) {
			return;
		}

		float velocity = Mathf.Abs(ContentScrollRect.velocity.x);
		if (ReadyToStartCentering(velocity, pos)) {
			LastCenteringStarted = Time.realtimeSinceStartup;
			// Returning here keeps the slide's target as the arena that was already selected.
			SlideToArena(arenaLookup[selectedArenaIx]);
			return;
		} else if (PlayerInterruptedCentering(velocity)) {
			// Kill(false) stops the slide where it is, without jumping to its end or running
			// OnComplete.
			CenteringTween.Kill(false);
		}

		// Change which arena is currently marked as selected
		foreach (KeyValuePair<int, ArenaItemController> item in arenaLookup) {
			if (item.Value.IsCentered()) {
				SelectArena(item.Key);
				break;
			}
		}

		ShowAvailableCards(arenaLookup[selectedArenaIx].DistanceToCenter());
	}

	private void ShowAvailableCards(float distanceToCenter) {
		// Alpha falls linearly from 1 at the center to 0 at minDistance.
		AvailableCards.alpha = 1f - Mathf.Clamp01(distanceToCenter / ArenaItemController.minDistance);

		// Add a totally arbitrary delay so that the cards dissapear if the user moves too far away from being centered
		float startWork = 7f;
		float endWork = 9f;
		// Entirely dependant on the layout of the Arena UI atm
		if (arenaLookup[selectedArenaIx].DistanceToCenter() < endWork)
			AvailableCards.alpha = 1f - Mathf.Clamp01((distanceToCenter - startWork) / ArenaItemController.minDistance);
	}

	private void SnapTo(int selectedIx) {
		StartCoroutine(SnapToArena(selectedIx));
	}

	private void SlideToArena(ArenaItemController target) {
		// The content's position minus the target's, both in the ScrollRect's local space, is
		// where the content must sit for the target to land on the content origin; CenteringOffset
		// then shifts it.
		Vector2 finishPos = ContentScrollRect.transform.InverseTransformPoint(ContentScrollRectTransform.position) -
							ContentScrollRect.transform.InverseTransformPoint(target.transform.position) -
							(Vector3)CenteringOffset;

		// Elasticity is zeroed for the 0.2 s tween and restored on completion, along with a zeroed
		// velocity so no leftover inertia moves the content.
		float scrollElasticityCache = ContentScrollRect.elasticity;
		CenteringTween = DOTween.To(() => ContentScrollRectTransform.anchoredPosition.x,
				x => {
					ContentScrollRectTransform.anchoredPosition = new Vector2(x, ContentScrollRectTransform.anchoredPosition.y);
				},
				finishPos.x, 0.2f)
			.OnStart(() => {
				ContentScrollRect.elasticity = 0f;
			})
			.OnComplete(() => {
				ContentScrollRect.elasticity = scrollElasticityCache;
				ContentScrollRect.velocity = Vector2.zero;
			});
	}

	/// <summary>
	/// With no yield return the whole body runs synchronously inside StartCoroutine.
	/// </summary>
	private IEnumerator SnapToArena(int selectedIx) {
		if (!arenaLookup.ContainsKey(selectedIx)) {
			yield break;
		}

		ArenaItemController target = arenaLookup[selectedIx];

		// Forces layout so freshly parented panels have their positions before they are measured.
		Canvas.ForceUpdateCanvases();
		ContentScrollRectTransform.anchoredPosition =
			ContentScrollRect.transform.InverseTransformPoint(ContentScrollRectTransform.position) -
			ContentScrollRect.transform.InverseTransformPoint(target.transform.position) -
			(Vector3)CenteringOffset;

		ContentScrollRect.velocity = Vector2.zero;

		// Stamping the time keeps a centering slide from starting within the next second.
		LastCenteringStarted = Time.realtimeSinceStartup;
		SelectArena(selectedIx);
	}

	private void SelectArena(int index) {
		if (!arenaLookup.ContainsKey(index))
			return;

		// This controls showing and hiding the start button for each arena
		if (arenaLookup.ContainsKey(index - 1))
			arenaLookup[index - 1].PositionChanged();
		if (arenaLookup.ContainsKey(index))
			arenaLookup[index].PositionChanged();
		if (arenaLookup.ContainsKey(index + 1))
			arenaLookup[index + 1].PositionChanged();

		// Panels more than one index away are disabled; the neighbours are refreshed above but are
		// not re-enabled here.
		if (IntroAnimationFinished) {
			// Disable references for performance
			arenaLookup.Where(kv => kv.Key < index - 1 || kv.Key > index + 1).ToList().ForEach(kv => kv.Value.SetEnabled(false));
		}

		// The card list is rebuilt only when the selection actually changes.
		if (index != selectedArenaIx) {
			// Reset the available card/quest/prize lists

			int playerRank = ProfileManager.Instance.GetProfile().PlayerRank;
			// arenaLookup holds only indexes taken from arenas, so First finds a match.
			ArenaDefinition selectedArena = arenas.First(a => a.index == index);
			bool rankOk = playerRank >= selectedArena.rank;

			for (int i = 0; i < AvailableCardList.transform.childCount; i++) {
				GameObject child = AvailableCardList.transform.GetChild(i).gameObject;
				// Only active children are destroyed, so an inactive child under the list is kept.
				if (child.activeSelf) {
					Destroy(child);
				}
			}

			CardPanel.gameObject.SetActive(selectedArena.cardsAvailable != null);

			if (selectedArena.cardsAvailable != null) {
				foreach (string cardName in selectedArena.cardsAvailable) {
					FrontendCardReference cardRef = new FrontendCardReference(cardName + @"_0"); // Always display the first level of card
					// Cards whose first-level reference is disabled get no entry.
					if (cardRef.Disabled) {
						continue;
					}
					ArenaCardItem arenaCard = Instantiate(ArenaCardTemplate);
					arenaCard.Init(cardName, rankOk, cardRef);
					arenaCard.transform.SetParent(AvailableCardList.transform, false);
				}
			}
		}

		selectedArenaIx = index;
	}

	public void SetWaitingForGameVisibility(bool isWaiting) {
	}

	// Button handlers

	public void NavigateBack() {
		// When no handler is stored, or it has another delegate type, the cast yields null and
		// nothing happens.
		var handler = this.state.FetchHandler(UIState.EventKeys.NavigateBack) as Action<UIManager.OnScreenLoaded>;
		handler?.Invoke(null);
	}

	private void ArenaCancelButtonPressed(ArenaDefinition arena) {
		var flowController = FindObjectOfType<GameLaunchFlowController>();
		// Clears the join guard so a later JoinGame call can proceed.
		isJoiningGame = false;
		if (flowController != null) {
			flowController.CancelMatchmaking();
		}
	}

	private void ArenaJoinButtonPressed(ArenaDefinition arena) {
		if (!buttonAlreadyPressed) {
			buttonAlreadyPressed = true;

			// Index 0 or below starts the tutorial game; any higher index goes to matchmaking.
			if (arena.index > 0) {
				StartCoroutine(JoinGame(arena));
			} else {
				StartCoroutine(TutorialGame());
			}
		}
	}

	private IEnumerator JoinGame(ArenaDefinition arena) {
		// This can be called multiple times from calling code at various points
		if (isJoiningGame) {
            yield break;
        }

        isJoiningGame = true;

        // Polls once per frame until the server request queue is empty, then fetches decks and
        // leaves the screen.
        while (ServerDataManager.Instance.RequestsInQueue() > 0) {
            // Wait one frame
            yield return new WaitForEndOfFrame();
        }

        MonoSingletonAuto<ProfileManager>.Instance.FetchDecks(false);

        activeArena = arena;

		// Navigate to the Matchmaking UI and join a game
		UIManager uiManager = FindObjectOfType<UIManager>();
		// Matchmaking starts only in the screen-loaded callback, once the new screen exists and is
		// a MatchmakingUIController.
		uiManager.ShowNewScreen(MatchmakingUIName, delegate(ScreenBase sceenBase) {
			MatchmakingUIController matchmakingUIController = sceenBase as MatchmakingUIController;
			if (matchmakingUIController != null) {
				matchmakingUIController.StartMatchmaking(arena, ArenaHeaderSprites[arena.index], ArenaNameSprites[arena.index]);
			}
		});

		// We've kicked off a matchmaking request. Ending the coroutine allows them to start new requests if that fails
		isJoiningGame = false;
		// Both flags reset as soon as ShowNewScreen returns, before matchmaking succeeds or fails.
		buttonAlreadyPressed = false;
	}

	private IEnumerator TutorialGame() {
		// Begin loading the game scene
		yield return SceneManager.LoadSceneAsync(@"GameLauncher", LoadSceneMode.Additive);

		// Find game controllers so that we can call the methods for how we want to trigger a match
		GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();
		// The controller is looked up only after the scene load completes, so it exists by then.
		controller.JoinTutorialGame();
	}

	// Input Guard
	public void AddInputGuard() {
		if (InputGuard) {
			InputGuard.SetActive(true);
		}
	}

	public void RemoveInputGuard() {
		if (InputGuard) {
			InputGuard.SetActive(false);
		}
	}
}
