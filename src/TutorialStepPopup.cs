/*
 * Shows one popup prefab as a tutorial step once the startup screen is reached. It locks the chest
 * buttons, optionally waits until the Frontend scene is loaded and the launch and boot scenes are
 * gone, then launches the popup and sends a funnel event. While the popup is open, tutorialUpdate
 * runs every frame. After it closes, tutorialExit runs, a close event is sent and the chests are
 * unlocked. If no popup is launched, the chests stay locked.
 */
using System.Collections;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TutorialStepPopup : FrontendTutorialStep
{
	public AbstractPopupController PopupPrefab;
	
	public bool waitTilFrontend = false;
	public bool exitPopupEarly = false;

	[SerializeField]
	private FunnelEvents CoreLoopPopupShown = FunnelEvents.CoreLoopShown;
	[SerializeField]
	private FunnelEvents CloseEvent;
	[SerializeField]
	private bool canSkip;
	public bool resetUI = false;

	public override string StepName {
		get {
			return "Popup:'" + PopupPrefab + "'";
		}
	}

	public override IEnumerator Execute(System.Action earlyComplete) {
		// The result is set to Completed before base.Execute runs.
		Result = TutorialController.StepResult.Completed;

		yield return base.Execute(earlyComplete);

        yield return WaitForScreen("NewStartupUI");

        RegularChestController[] chests = GameObject.FindObjectsOfType<RegularChestController>();
        foreach (RegularChestController chest in chests)
        {
            if (chest.Chest == null)
            {
                continue;
            }
            chest.GetComponent<Button>().interactable = false;
        }

        if (waitTilFrontend)
		{
			while (!SceneManager.GetSceneByName("Frontend").isLoaded 
				|| SceneManager.GetSceneByName("GameLaunchFlowController").isLoaded
				|| SceneManager.GetSceneByName("Boot").isLoaded)
			{
				yield return waitTimer;
			}
		}

		if(PopupPrefab != null)
		{
			AbstractPopupController popup = Instantiate<AbstractPopupController>(PopupPrefab);

			if (popup != null)
			{
				PopupManager.LaunchPopup(popup, false);
                MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(CoreLoopPopupShown), null);
                if (resetUI)
				{
					// With resetUI set, the nav-bar and input locks are cleared as soon as the
					// popup starts closing.
					popup.OnPopupClosingBegins += ()=>{
						StateFlags &= ~TutorialController.StateFlags.DisableNavBar;
						StateFlags &= ~TutorialController.StateFlags.DisableInput;
						Tutorial.TutorialController.Instance.SetFlags(StateFlags);
					};
				}
				if(canSkip)
                {
					// Adds a Button to the popup root so a click on it closes the popup. Clearing
					// the captured popup local ends the wait loop below.
					Button tapToCloseButton = popup.gameObject.AddComponent<Button>();
					tapToCloseButton.onClick.AddListener(delegate {
						popup.CloseButtonPressed();
						popup = null;
					});
				}

				// Keeps a reference for tutorialExit, because the skip handler clears popup.
				AbstractPopupController launchedPopup = popup;
				while (popup != null)
				{
					popup.tutorialUpdate(this);
					yield return null;
				}
				launchedPopup.tutorialExit(this);
                MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(CloseEvent), null);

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
	}
}
