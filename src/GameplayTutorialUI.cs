/*
 * Drives the tutorial overlay. It forwards localised dialogue to a DialogueContainer and shows a
 * tap-to-continue text whose glow particles speed up after a delay. It also toggles highlight
 * objects and runs a timed pointer prompt that demonstrates a card drag after a period with no
 * prompt. Update reads state that other methods set: the prompt timer and flags set by
 * StartTimedPrompter, HidePrompt and EndTimedPrompter, and the glow timers set by
 * ShowPersistentText and HidePersistentText. StartTimedPrompter must run before Update's prompt
 * logic does anything.
 */
using System;
using log4net;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Zeus.Gameplay;
using Zeus.Simulation;
using Zeus.UI;

public class GameplayTutorialUI : MonoBehaviour
{
	private static readonly ILog logger = LogManager.GetLogger(typeof(GameplayTutorialUI));

	/// <summary>
	/// A localisation key until Start replaces it with its looked-up string.
	/// </summary>
	[SerializeField]
	private string defaultDialogueName = "new.tutorial.highcrest"; 

	[SerializeField]
	private float pointerPromptWaitTimeSeconds = 15.0f;

	[SerializeField]
	private string tapToContinueKey = string.Empty;

	/// <summary>
	/// Maps a plot id to its marker transform, as read by DisableMarker.
	/// </summary>
	Dictionary<int, Transform> idToMarker = new Dictionary<int, Transform>();

	[SerializeField]
	public DialogueContainer dialogueContainer;

	[SerializeField]
	private GameObject cardCostHighlight;

	[SerializeField]
	private GameObject poolHighlight;

	[SerializeField]
	private LocalisedTextMeshPro persistentText;

	[Header("persisten text")]
	[SerializeField]
	private Animator persistentTextAnimator;

	[SerializeField]
	private ParticleSystem[] persistentGlow;

	[SerializeField]
	private float maxSimulationSpeed = 3.0f;

	[SerializeField]
	private float linearScale = 1.0f;

	/// <summary>
	/// The glow speed each show starts from and the lower end of the ramp in Update.
	/// </summary>
	private float initialSimulationSpeed = 1.0f;

	/// <summary>
	/// Seconds left before the glow starts ramping. It counts down in Update.
	/// </summary>
	private float persistentGlowTimer;
	/// <summary>
	/// Ramp progress from 0 to 1. A value of 1 or more means no ramp is running.
	/// </summary>
	private float persistentLerpTime=1.0f;

	[SerializeField]
	private  float maxWaitTime = 5.0f;

	/// <summary>
	/// Grid coordinate where the prompt's drag animation ends.
	/// </summary>
	[SerializeField]
	private Vector2 promptTarget;

	[SerializeField]
	private AnimationCurve dragCurve;

	private Vector3 pointerPromtFrom;
	private Vector3 pointerPromtTo;
	/// <summary>
	/// Time accumulated while not prompting. Reset by StartTimedPrompter and HidePrompt.
	/// </summary>
	private float pointerPromptTimer;
	private bool isPrompting;

	[SerializeField]
	private Image image;
	private TutorialPointer pointer;
	private string pendingText;
	private bool isPromptSetUp;

	public void ShowCharacterText(string text, bool playIntro, DialogueContainer.DialogueType dialogueType, bool lowSpeech, bool displayTapToContinue = true) {
		ShowCharacterText(text, defaultDialogueName, playIntro, dialogueType, lowSpeech, displayTapToContinue);
	}

	public void ShowCharacterText(TutorialDialogueDesc desc, bool playIntro = true, bool displayTapToContinue = true) {
		ShowCharacterText(desc.dialogueText, defaultDialogueName, playIntro, desc.dialogueType, desc.lowSpeech, displayTapToContinue);
	}

	/// <summary>
	/// Passes inDialogueShape through as playIntro, with lowSpeech false and tap-to-continue shown.
	/// </summary>
	public void ShowCharacterText(string text, string name, bool inDialogueShape = true, DialogueContainer.DialogueType inDialogueType = DialogueContainer.DialogueType.EnterFromRight) {
		ShowCharacterText(text, name, inDialogueShape, inDialogueType, false, true);
	}

	/// <summary>
	/// Returns early when the container is missing, the text is empty or the type is None. The text
	/// is treated as a localisation key, while name is passed on unchanged.
	/// </summary>
	public void ShowCharacterText(string text, string name, bool playIntro, DialogueContainer.DialogueType dialogueType, bool lowSpeech, bool displayTapToContinue = true) {
		if(dialogueContainer == null) {
			GameplayTutorialUI.logger.ErrorFormat("Attempting to show dialogue, but the container on {0} isn't set in the insoector.", name);
			return;
		}
		if(string.IsNullOrEmpty(text)) {
			GameplayTutorialUI.logger.DebugFormat("Attempting to show dialogue but text is empty");
			return;
		}
		if(dialogueType == DialogueContainer.DialogueType.None) {
			GameplayTutorialUI.logger.DebugFormat("Attempting to show dialogue but dialogueType is none");
			return;
		}
		dialogueContainer.showDialogue(dialogueType, LocalisationManager.Instance.LookupString(text), name, playIntro, lowSpeech);
		if(displayTapToContinue) {
			ShowTapToContinue();
		}
		// The image receives raycasts only while tap-to-continue is requested.
		image.raycastTarget = displayTapToContinue;
	}

	public void ShowTapToContinue(bool ShowOverPopup = false) {
		ShowPersistentText(tapToContinueKey, ShowOverPopup);
	}

	public void TriggerCharacterAndTextOutro(bool hidePersistentText = true) {
		if(dialogueContainer == null) {
			GameplayTutorialUI.logger.ErrorFormat("Attempting to show dialogue, but the container on {0} isn't set in the insoector.", name);
			return;
		}
		// Stops input capture, then plays the outro on both panels through hideAll.
		image.raycastTarget = false;
		dialogueContainer.hideAll();
		if(hidePersistentText)
		{
			HidePersistentText();
		}
	}

	public void DisableMarker(int towerId, int plotId) {
		if(idToMarker.ContainsKey(plotId))
		{
			idToMarker[plotId].gameObject.SetActive(false);
		}
	}

	public GameObject ShowCardCostHighlight() {
		cardCostHighlight.SetActive(true);
		return cardCostHighlight;
	}

	public void HideCardCostHighlight() {
        cardCostHighlight.SetActive(false);
	}

	public GameObject ShowElixirPoolHighlight() {
		poolHighlight.SetActive(true);
		return poolHighlight;
	}
	
	public void HideElixirPoolHighlight() {
		poolHighlight.SetActive(false);
	}

	void Awake() {
		if(image == null) {
			image = GetComponent<Image>();
			if(image == null) {
				// Guarantees an Image exists, because the show and hide methods set its
				// raycastTarget.
				image = gameObject.AddComponent<Image>();
			}
		}

		if(persistentGlow != null)
		{
			for (int i = 0; i < persistentGlow.Length; i++)
			{
				// Leaves initialSimulationSpeed at the last glow's speed. For speeds 1 and 2 it
				// ends at 2, and the next loop sets both glows to 2.
				initialSimulationSpeed = persistentGlow[i].main.simulationSpeed;
			}
		}

		for(int i = 0;i<persistentGlow.Length;i++)
		{
			var main = persistentGlow[i].main;
			main.simulationSpeed = initialSimulationSpeed;
			persistentGlow[i].Stop();
		}
	}

	void Start() {
		// Start runs after Awake, so a dialogue shown before Start still uses the raw key as its
		// name.
		defaultDialogueName = LocalisationManager.Instance.LookupString (defaultDialogueName);
	}

	/// <summary>
	/// Spawns the pointer under gameplayUI and places it on the third TutorialPointerMarker found,
	/// so at least three markers must exist. The drag end point comes from promptTarget. A hidden
	/// dragged-card instance is parented to that marker and handed to the pointer.
	/// </summary>
	public void StartTimedPrompter(GameObject cardDraggedMarkerPrefab, TutorialPointer pointerPrefab, GameplayUI gameplayUI) {
		pointer = Instantiate(pointerPrefab);
		pointer.transform.SetParent(gameplayUI.transform, false);

		pointer.gameObject.SetActive(false);
        pointer.ScaleTo(TutorialPointer.CommonScales.Gameplay);
        pointer.gameObject.SetActive(true);

        TutorialPointerMarker[] markers = UnityEngine.Object.FindObjectsOfType<TutorialPointerMarker>();
        pointer.SetToMarker(markers[2]);

        pointerPromtFrom = markers[2].transform.position;
        pointerPromtTo = MapHelper.GridToWorldPosition(new GridVector(promptTarget.x, promptTarget.y), false);

        pointer.State = TutorialPointer.States.None;

		pointerPromptTimer = 0.0f;
		// Enables the idle countdown in Update.
		isPromptSetUp = true;

		GameObject draggedCard = Instantiate(cardDraggedMarkerPrefab, markers[2].transform.position, Quaternion.identity, markers[2].transform) as GameObject;
		draggedCard.transform.localScale = Vector3.one;
		draggedCard.SetActive (false);
		pointer.transform.localScale = new Vector3(1.0f,1.0f,1.0f);

		pointer.DraggedCard = draggedCard;
	}

	/// <summary>
	/// Also resets the timer, so the full wait starts over before the next prompt.
	/// </summary>
	public void HidePrompt() {
		if(isPrompting) {
			pointer.State = TutorialPointer.States.None;
			isPrompting = false;
		}

		pointerPromptTimer = 0.0f;
	}

	void Update() {
		if(isPromptSetUp)
		{
			if(!isPrompting){
				pointerPromptTimer += Time.deltaTime;
				if(pointerPromptTimer > pointerPromptWaitTimeSeconds) {

					// Finds the marker again at prompt time and reads its current position, rather
					// than the one stored at setup.
					TutorialPointerMarker[] markers = UnityEngine.Object.FindObjectsOfType<TutorialPointerMarker>();
					pointer.SetToMarker(markers[2]);
					
					pointerPromtFrom = markers[2].transform.position;
					pointer.transform.position = pointerPromtFrom;
					
					// A 1.5 s drag along dragCurve. Prompting stays active until HidePrompt clears
					// it.
					pointer.StartLerpAnimation(pointerPromtFrom, pointerPromtTo, 1.5f, true, dragCurve);
					pointer.State = TutorialPointer.States.UpLeft;		
					isPrompting = true;
				}
			}
		}

		// First waits out persistentGlowTimer, then advances persistentLerpTime at linearScale per
		// second. With the defaults (wait 5, scale 1, speeds 1 to 3), speed stays 1 for 5 s, then
		// climbs to 3 over 1 s. Mathf.Lerp clamps t, so the speed holds at max once the ramp
		// finishes.
		if(persistentGlowTimer > float.Epsilon)
		{
			persistentGlowTimer -= Time.deltaTime;
		}else if(persistentLerpTime < 1.0f && persistentGlowTimer <= float.Epsilon)
		{
			persistentLerpTime += Time.deltaTime * linearScale;
			for(int i=0; i<persistentGlow.Length;i++)
			{
				var main = persistentGlow[i].main;
				main.simulationSpeed = Mathf.Lerp(initialSimulationSpeed, maxSimulationSpeed,persistentLerpTime);
			}
		}
	}

	/// <summary>
	/// Clearing isPromptSetUp stops Update from prompting again before the pointer is destroyed.
	/// </summary>
	public void EndTimedPrompter() {
		HidePrompt();
		isPromptSetUp = false;
		if(pointer != null) {
			Destroy(pointer.gameObject);
		}
	}

	public void ShowPersistentText(string localisedMessageKey, bool showOverPopup = false) {
		if(string.IsNullOrEmpty(localisedMessageKey)) {
			return;
		}
		// Gives the text's parent an override-sorting canvas on "Popup UI Fx" so it draws above
		// popups. ResetPersistantTextSorting removes that canvas.
		if(showOverPopup) {
			var canvas = persistentText.transform.parent.GetComponent<Canvas>();
			if(canvas == null) {
				canvas = (persistentText.transform.parent.gameObject.AddComponent(typeof(Canvas)) as Canvas);
			}
			canvas.overrideSorting = true;
			canvas.sortingLayerName = "Popup UI Fx";
		}
		// Compared before the key is assigned, so it is true only when the key changes.
		var firstTime = (persistentText.LocalisedKey != localisedMessageKey);
		persistentText.LocalisedKey = localisedMessageKey;
		persistentText.Localise();
		// The animator's IsShowing bool tracks visibility. A fresh show restarts the glow wait and
		// ramp. An already visible text plays NewText only for a new key, and re-shows of the same
		// key just re-localise.
		if(!persistentTextAnimator.GetBool("IsShowing")) {
			persistentTextAnimator.SetTrigger("Show");
			persistentTextAnimator.SetBool("IsShowing", true);
			persistentLerpTime = 0.0f;
			persistentGlowTimer = maxWaitTime;
			for(int i= 0;i<persistentGlow.Length;i++)
			{
				var main = persistentGlow[i].main;
				main.simulationSpeed = initialSimulationSpeed;
				persistentGlow[i].Play();
			}	
		} else if(firstTime) {
			persistentTextAnimator.SetTrigger("NewText");
		}
	}

	public void HidePersistentText() {
		if(persistentTextAnimator.GetBool("IsShowing")) {
			persistentTextAnimator.SetTrigger("Hide");
			persistentTextAnimator.SetBool("IsShowing", false);
			// Setting progress to 1 and the timer to 0 keeps Update from ramping while hidden.
			persistentLerpTime = 1.0f;
			persistentGlowTimer = 0.0f;
			for(int i = 0;i<persistentGlow.Length;i++)
			{
				var main = persistentGlow[i].main;
				main.simulationSpeed = initialSimulationSpeed;
				persistentGlow[i].Stop();
			}
		}
	}

	public void ResetPersistantTextSorting() {
		var parent = persistentText.transform.parent.GetComponent<Canvas>();
		// Destroy is deferred to the end of the frame.
		Destroy(parent);
	}
}
