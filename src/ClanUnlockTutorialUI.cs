using System.Collections;
using UnityEngine;

/// <summary>
/// The clans unlock tutorial (ClansManager.InvokeUnlockCeremony launches it once the player's rank reaches the
/// clans): plugs itself in the UI manager's root and runs TutorialStage2Clans, which points at the clans tab.
/// </summary>
public class ClanUnlockTutorialUI : MonoBehaviour {

	#region resources
	const string prefabPath = "UIScreensTemp/Popup/Clans/ClansUnlockedTutorial";
	#endregion resources

	/// <summary>
	/// Seperate controller for the tutorial
	/// </summary>
	private TutorialStage2Clans tutorialScript;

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
	/// The pointer prefab, to be used by the tutorial step.
	/// </summary>
	[SerializeField]
	private TutorialPointer pointerPrefab;

	/// <summary>
	/// Launch a Clans unlock Tutorial.
	/// Will plug itself in the UI manager's root in order to run a quick set of instructions showing off clans
	/// </summary>
	/// <returns>The launched tutorial.</returns>
	public static ClanUnlockTutorialUI Launch() {
		var uiManager = FindObjectOfType<Zeus.UI.UIManager>();

		var retVal = Instantiate(Resources.Load<ClanUnlockTutorialUI>(prefabPath), uiManager.UIRoot);
		return retVal;
	}

	public void Start()
	{
		StartCoroutine(ShowTutorial());
	}

	public IEnumerator ShowTutorial() {
		tutorialScript = new TutorialStage2Clans();
		tutorialScript.Init(dialogueContainer, uiMasks, pointerPrefab);
		yield return StartCoroutine(tutorialScript.Execute(null));

		//We've completed the tutorial, so destroy the UI from the canvas
		Destroy(gameObject);
	}
}
