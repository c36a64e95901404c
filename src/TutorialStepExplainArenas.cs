/*
 * Runs a tutorial step as a sequence of small coroutines looked up by Steps value. Execute waits
 * for the startup screen, builds the map, then keeps running the current step's coroutine until
 * currentStep reaches NUMBER_OF_STEPS. Each coroutine must advance currentStep itself, or the same
 * step runs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static AnalyticsEvents;
using I2.Loc;
using UI;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;

public class TutorialStepExplainArenas : Tutorial.FrontendTutorialStep
{
	private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Tutorial.FrontendTutorialStep));

	private Steps currentStep;
	protected readonly Vector3 DuelButtonOffset = new Vector3(-20f, -0.08f);
	[SerializeField]
	private TutorialDialogueDesc dialogueDesc1;

	/// <summary>
	/// The map is static but rebuilt on every Execute, so its delegates are bound to the instance
	/// that is running.
	/// </summary>
	private static Dictionary<Steps, Func<IEnumerator>> stepMap;

	public override string StepName
	{
		get { return "Upgrade a Card"; }
	}

	public override IEnumerator Execute(Action earlyComplete)
	{
		yield return base.Execute(earlyComplete);

		yield return WaitForScreen(nameof(NewStartupUI));

		BuildSteps();

		currentStep = Steps.Setup;
		// Every enum value before NUMBER_OF_STEPS needs a map entry, or the dictionary indexer
		// throws KeyNotFoundException.
		while (currentStep < Steps.NUMBER_OF_STEPS)
		{
			Func<IEnumerator> currentStepMethod = stepMap[currentStep];
			yield return currentStepMethod();
		}
	}

	// Setup Tutorial
	private IEnumerator Setup()
	{
		currentStep++;
		yield return null;
	}

	// Checks if we're on the right screen
	private IEnumerator WaitForFrontend()
	{
		if (uiManager.currentScreen != nameof(NewStartupUI))
		{
			yield return WaitForScreen(nameof(NewStartupUI));
		}

		currentStep++;
		yield return null;
	}

	// Shows player the duel button
	private IEnumerator PromptBattleButton()
	{
		Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc1);

		bool finished = false;
		Button button = FindObjectOfType<StartupUI>().BattleButton;

		// Declared as null first so the lambda can refer to itself and remove its own listener.
		// The first click also disables the button, so the handler fires only once.
		UnityEngine.Events.UnityAction onBattleClicked = null;
		onBattleClicked = () =>
		{
			button.onClick.RemoveListener(onBattleClicked);
			finished = true;
			button.interactable = false;
		};
		button.onClick.AddListener(onBattleClicked);

		if (pointerInstance == null)
		{
			CreatePointer();
		}

		pointerInstance.StartTapAnimation(button.transform, TutorialPointer.States.UpRight, DuelButtonOffset);
		// The button is enabled only after the click handler is attached, and the coroutine then
		// polls each frame until the click sets finished.
		button.interactable = true;

		while (!finished)
		{
			yield return new WaitForEndOfFrame();
		}

		currentStep++;
		yield return null;
	}

	private IEnumerator ExplainWagering()
	{
		currentStep++;
		yield return null;
	}

	private IEnumerator Complete()
	{
		currentStep++;
		yield return null;
	}

	// Helper Functions

	private void BuildSteps()
	{
		stepMap = new Dictionary<Steps, Func<IEnumerator>>
		{
			{ Steps.Setup, Setup },
			{ Steps.WaitForFrontend, WaitForFrontend },
			{ Steps.PromptBattleButton, PromptBattleButton },
			{ Steps.ExplainWagering, ExplainWagering },
			{ Steps.Complete, Complete }
		};
	}

	private enum Steps
	{
		Setup,
		WaitForFrontend,
		PromptBattleButton,
		ExplainWagering,
		Complete,
		NUMBER_OF_STEPS
	}
}
