/*
 * Walks the player from the frontend to a first battle as a small state machine. Execute builds
 * stepMap, which binds each Steps value to a coroutine of this instance. It then runs the
 * coroutine for currentStep until currentStep reaches NUMBER_OF_STEPS, and each coroutine advances
 * currentStep itself. The steps follow enum order: set nav flags, wait for the startup screen,
 * prompt the battle button, explain wagering, keep steering the player towards matchmaking, then
 * clear flags and send analytics.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStep_PresentFrontendText : FrontendTutorialStep
{
	/// <summary>
	/// Static, so every instance shares one map, and each Execute rebuilds it bound to the running
	/// instance.
	/// </summary>
	static Dictionary<Steps, Func<IEnumerator>> stepMap;

	#region fields
	[SerializeField] GameObject highlightPrefab;
    /// <summary>
    /// Read at indices 0 to 2, so at least three entries are needed.
    /// </summary>
    [SerializeField] TutorialDialogueDesc[] dialogueDesc;
    [SerializeField] FunnelEvents FreeBattlePressed = FunnelEvents.FirstBattlePressed ;
    [SerializeField] FunnelEvents ShowArenas = FunnelEvents.WagerExplanation ;
    protected readonly Vector3 DuelButtonOffset = new Vector3(20f, -0.08f);

	private Steps currentStep;
	private string currentScreen;
	private bool finished;

	public CharacterChoice Character;


	#endregion

	#region properties
	public enum CharacterChoice
    {
        None,
        Mason,
    }


	public override string StepName
	{
		get { return "PresentFrontendText"; }
	}

	private enum Steps
	{
		Setup,
		WaitForFrontend,
		PromptBattleButton,
		ExplainWagering,
		PromptBattle,
		Complete,
		/// <summary>
		/// The loop bound in Execute, not a step. New steps must come before it and need a stepMap
		/// entry.
		/// </summary>
		NUMBER_OF_STEPS
	}

    #endregion

    #region methods
    public override IEnumerator Execute(Action earlyComplete)
    {
        yield return base.Execute(earlyComplete);

        BuildSteps();
        currentStep = Steps.Setup;
        while (currentStep < Steps.NUMBER_OF_STEPS)
        {
			// A step coroutine that does not advance currentStep is run again on the next pass.
			var currentStepMethod = stepMap[currentStep];
			yield return currentStepMethod();
		}
	}
	IEnumerator Setup()
    {
		Tutorial.TutorialController.Instance.tutorialGameplayUI.transform.SetParent(uiManager.UIRoot, false);

		// DisableNavBar is added to the asset's flags and the whole set is pushed to the
		// controller.
		StateFlags = StateFlags|TutorialController.StateFlags.DisableNavBar ;

		Tutorial.TutorialController.Instance.SetFlags(StateFlags);



        currentStep++;
		yield return null;
	}

	IEnumerator WaitForFrontend()
	{
		if (uiManager.currentScreen != "NewStartupUI")
		{
			yield return WaitForScreen("NewStartupUI");
		}
		currentStep++;
		yield return null;
	}

	IEnumerator PromptBattleButton()
	{
		

		// Skipped when the player is already on the arena select screen, which also skips the
		// funnel event.
		if (uiManager.currentScreen != "ArenaSelectUI")
		{
            Tutorial.TutorialController.Instance.tutorialGameplayUI.dialogueContainer.setOverlayActive(false);
            Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc[0],false,false);

			var battleButton = GameObject.FindObjectOfType<UI.Screens.StartupUI>().BattleButton;

            PointAt(battleButton, TutorialPointer.States.UpLeft , DuelButtonOffset);

			// The loading screen appearing is taken as the battle button press.
			while(!uiManager.isLoadingScreen())
			{
				yield return null;
			}

            Tutorial.TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true );

			yield return WaitForScreen("ArenaSelectUI");

			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FreeBattlePressed)); 
		}

        Tutorial.TutorialController.Instance.tutorialGameplayUI.dialogueContainer.setOverlayActive(true);
        currentStep++;
		yield return null;

	}

	IEnumerator ExplainWagering()
    {



        // Hides the pointer left on the battle button.
        pointerInstance.State = TutorialPointer.States.None;
        if (uiManager.currentScreen != "ArenaSelectUI")
        {
            yield return WaitForScreen("ArenaSelectUI");
        }

        yield return new WaitForSeconds(1f);


        ArenaSelectUI arenaSelectUI = GameObject.FindObjectOfType<ArenaSelectUI>();

        if (arenaSelectUI != null)
        {
           

            yield return new WaitForSeconds(1f);

            Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc[1],false, true);
            yield return WaitForTap();

            Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc[2],false, true);
            yield return WaitForTap();

            Tutorial.TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);

            // Input on the arena screen is released only after both explanation dialogues. This
            // pairs with AddInputGuard in the wait-for-screen step.
            arenaSelectUI.RemoveInputGuard();

            yield return new WaitForSeconds(0.5f);
        }

		currentStep++;
		yield return null;

	}

	IEnumerator PromptBattle()
	{
		currentScreen = string.Empty;
		finished = false;
		// Swaps DisableNavBar for DisableNavBarExceptDeckAndHome, so the deck and home tabs work
		// while the loop steers the player.
		StateFlags = StateFlags & ~TutorialController.StateFlags.DisableNavBar;
		StateFlags = StateFlags | TutorialController.StateFlags.DisableNavBarExceptDeckAndHome;
		Tutorial.TutorialController.Instance.SetFlags(StateFlags);
		while (!finished)
		{
			// currentScreen starts empty, so the first pass always reacts, and later passes react
			// only when the screen changes. For example, opening the deck screen points at Home,
			// and returning to the startup screen points at the battle button.
			if (currentScreen != uiManager.currentScreen)
			{
				switch (uiManager.currentScreen)
				{
					case "ArenaSelectUI":
						yield return PromptPlay();
						break;
					case "NewStartupUI":
						yield return PromptBattlePress();
						break;
					// Reaching matchmaking ends the loop and the step.
					case "MatchmakingUI":
						finished = true;
						break;
					default:
						yield return PromptHome();
						break;
				}
				currentScreen = uiManager.currentScreen;
			}
			yield return null;
		}
		currentStep++;
		yield return null;
	}

    IEnumerator PromptPlay()
	{
        pointerInstance.State = TutorialPointer.States.None;

		ArenaSelectUI arenaSelectUI = GameObject.FindObjectOfType<ArenaSelectUI>();
		arenaSelectUI.RemoveInputGuard();
        yield return null;
	}
	IEnumerator PromptBattlePress()
	{
        pointerInstance.State = TutorialPointer.States.None;


		var battleButton = GameObject.FindObjectOfType<UI.Screens.StartupUI>().BattleButton;
		PointAt(battleButton, TutorialPointer.States.UpLeft, DuelButtonOffset);
		yield return null;
	}

	IEnumerator PromptHome()
	{
		var homeButton = GameObject.FindObjectOfType<Zeus.UI.NavbarController>().transform.Find("Home");

        PointAt(homeButton, TutorialPointer.States.UpRight);
		yield return null;
	}

	IEnumerator Complete()
	{
		// Only DisableNavBar is cleared, so DisableNavBarExceptDeckAndHome from PromptBattle stays
		// in the flags pushed here.
		StateFlags = StateFlags & ~TutorialController.StateFlags.DisableNavBar;
		Tutorial.TutorialController.Instance.SetFlags(StateFlags);

        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(ShowArenas));

        currentStep++;
		yield return null;
	}

	void BuildSteps()
	{
		stepMap = new Dictionary<Steps, Func<IEnumerator>>
		{
			{ Steps.Setup, Setup },
			{ Steps.WaitForFrontend, WaitForFrontend },
			{ Steps.PromptBattleButton, PromptBattleButton },
			{ Steps.ExplainWagering, ExplainWagering },
			{ Steps.PromptBattle, PromptBattle },
			{ Steps.Complete, Complete }
		};
	}
    #endregion
}
