/*
 * Briefly holds the chest buttons locked: marks the step completed, optionally waits for the
 * scenes to settle, locks the chests, waits for the startup screen plus one second, then unlocks
 * the same chests.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using Tutorial;
using UnityEngine.UI;

public class TutorialStepProgress : FrontendTutorialStep
{
	public AbstractPopupController PopupPrefab;
	public bool waitTilFrontend = false;
	public bool exitPopupEarly = false;
	[SerializeField]
	private FunnelEvents PresentEvent;

	public override string StepName
	{
		get
		{
			return "Progress";
		}
	}

	public override IEnumerator Execute(System.Action earlyComplete)
	{
		Result = TutorialController.StepResult.Completed;

		yield return base.Execute(earlyComplete);

		if (waitTilFrontend)
		{
			while (!SceneManager.GetSceneByName("Frontend").isLoaded
				|| SceneManager.GetSceneByName("GameLaunchFlowController").isLoaded
				|| SceneManager.GetSceneByName("Boot").isLoaded)
			{
				yield return waitTimer;
			}
		}


		RegularChestController[] chests = GameObject.FindObjectsOfType<RegularChestController>();
		foreach (RegularChestController chest in chests)
		{
			if (chest.Chest == null)
			{
				continue;
			}
			chest.GetComponent<Button>().interactable = false;
		}


		// WaitForScreen is skipped when the startup screen is already current.
		if (uiManager.currentScreen != "NewStartupUI")
		{
			yield return WaitForScreen("NewStartupUI");
		}

		// The chests stay locked for this second before being unlocked again.
		yield return new WaitForSeconds(1);

		foreach (RegularChestController chest in chests)
		{
			if (chest.Chest == null)
			{
				continue;
			}
			chest.GetComponent<Button>().interactable = true;
		}

	}



}
