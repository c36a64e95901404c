using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Class with all the relevant code for the Tutorial.
/// </summary>
public class EventsUnlockTutorialUI : MonoBehaviour {

	#region resources
	/// <summary>
	/// Resources path. The prefab here must carry an EventsUnlockTutorialUI component for Launch to
	/// instantiate it.
	/// </summary>
	const string prefabPath = "UIScreensTemp/Popup/Clans/EventsUnlockedTutorial";
	#endregion resources

	/// <summary>
	/// Seperate controller for the tutorial 
	/// </summary>
	private TutorialStage2Events tutorialScript;

	/// <summary>
	/// Dialogue controller. Reference so we can rename/hide it when necessary.
	/// </summary>
	[SerializeField]
	private DialogueContainer dialogueContainer;
	/// <summary>
	/// The UI masks game object. This is the holder/back item for the UI mask items.
	/// </summary>
	[SerializeField]
	private GameObject uiMasks;
	/// <summary>
	/// The pointer prefab, to be used by various tutorial steps.
	/// </summary>
	[SerializeField]
    private TutorialPointer pointerPrefab;

    [SerializeField]
    GameObject seasonHighlight;
    [SerializeField]
    GameObject leagueHighlight;
    [SerializeField]
    GameObject questHighlight;
    [SerializeField]
    GameObject overlay;
    [SerializeField]
    TutorialDialogueDesc[] dialogueDesc;
    [SerializeField]
    PersistantTutorialText text;

    /// <summary>
    /// Launch a Events unlock Tutorial. 
    /// Will plug itself in the UI manager's root in order to run a quick set of instructions showing off events
    /// </summary>
    /// <returns>The launched tutorial.</returns>
    public static EventsUnlockTutorialUI Launch() {
        // Needs a UIManager in the scene. If none is found, FindObjectOfType returns null and
        // reading UIRoot throws.
        var uiManager = FindObjectOfType<Zeus.UI.UIManager>();

        var retVal = Instantiate(Resources.Load<EventsUnlockTutorialUI>(prefabPath), uiManager.UIRoot);
        return retVal;
    }

    public void Start()
    {
        StartCoroutine(ShowTutorial());
    }

	public IEnumerator ShowTutorial() {
        tutorialScript = new TutorialStage2Events();
        tutorialScript.Init(dialogueContainer, uiMasks, pointerPrefab, dialogueDesc, this);
        // Waits for the whole tutorial sequence, so the UI is destroyed only after Execute
        // finishes.
        yield return StartCoroutine(tutorialScript.Execute(null));

        //We've completed the tutorial, so destroy the UI from the canvas
        Destroy(gameObject);
	}

    public void ToggleSeasonHighlight(bool state)
    {
        // The highlight is reparented under the scene object found by name. That object's Canvas
        // moves to the "Popup UI" layer so it draws above the overlay, and false returns it to
        // "UI". If the name is not found, nothing changes, including the overlay.
        var canvas = GameObject.Find("LeagueEntry");
        if (canvas != null)
        {
            leagueHighlight.transform.parent = canvas.transform;
            leagueHighlight.SetActive(state);
            overlay.SetActive(state);
            var canvasItem = canvas.GetComponent<Canvas>();
            canvasItem.sortingLayerName = state ? "Popup UI" : "UI";
        }
    }

    public void ToggleLeagueHighlight(bool state)
    {
        var canvas = GameObject.Find("SeasonEntry");
        if (canvas != null)
        {
            seasonHighlight.transform.parent = canvas.transform;
            seasonHighlight.SetActive(state);
            overlay.SetActive(state);
            var canvasItem = canvas.GetComponent<Canvas>();
            canvasItem.sortingLayerName = state ? "Popup UI" : "UI";
        }
    }

    public void ToggleQuestHighlight(bool state)
    {
        var canvas = GameObject.Find("QuestEntry");
        if (canvas != null)
        {
            questHighlight.transform.parent = canvas.transform;
            questHighlight.SetActive(state);
            overlay.SetActive(state);
            // The quest entry can hold several canvases. Each one is switched so every part stays
            // above the overlay.
            var canvasItem = canvas.GetComponentsInChildren<Canvas>();
            foreach (Canvas item in canvasItem)
            {
                item.sortingLayerName = state ? "Popup UI" : "UI";
            }
        }
    }

    public void HighlightInfoButton(bool state)
    {
        var canvas = GameObject.Find("QuestInfoButton");
        highlightItem(canvas, state, true);
    }

    public void HighlightMoreButton(bool state)
    {
        var canvas = GameObject.Find("QuestSeeMore");
        highlightItem(canvas, state, true);
    }

    /// <summary>
    /// With manifest, highlighting an object that has no Canvas adds one. Turning the highlight off
    /// then destroys whatever Canvas the object has, including one it had before.
    /// </summary>
    private void highlightItem(GameObject obj, bool state, bool manifest = false)
    {
        if (obj != null)
        {
            overlay.SetActive(state);
            Canvas canvas = obj.GetComponent<Canvas>();
            if (canvas == null && state && manifest)
            {
                canvas = obj.AddComponent<Canvas>();
            }
            if (canvas != null)
            {
                if (!state && manifest)
                {
                    Destroy(canvas);
                }
                else
                {
                    // Without overrideSorting, a nested canvas keeps its parent's sorting and the
                    // layer change has no effect.
                    canvas.overrideSorting = state;
                    canvas.sortingLayerName = state ? "Popup UI" : "UI";
                }
            }
        }
    }

    public void ShowPeristantText(string key)
    {
        text.ShowPersistentText(key);
    }

    public void HidePeristantText()
    {
        text.HidePersistentText();
    }
}
