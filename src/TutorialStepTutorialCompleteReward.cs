/*
 * Ends the tutorial with a reward ceremony once the startup screen is reached, using the same
 * stepMap loop in which each stage advances currentStep. Setup removes the tutorial progress
 * object, creates a hidden pointer and disables the nav bar. ShowReward only advances. Complete
 * marks the result, launches the completion popup, starts fireworks over it and then holds for
 * Delay seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zeus.UI;
using UI.Screens;
using TMPro;
using Tutorial;

public class TutorialStepTutorialCompleteReward : FrontendTutorialStep
{
	public override string StepName
	{
		get
		{
			return string.Format(_StepName);
		}
	}

	public const string _StepName = "Tutorial Complete Reward";

	[SerializeField]
	private FireworksController FireworksPrefab;

	[SerializeField]
	private float Delay;
	[SerializeField]
	private float FireworkDelay;

	private enum Steps
	{
		Setup,
		ShowReward,
		Complete,
		NUMBER_OF_STEPS
	}

	private Steps currentStep = Steps.Setup;
	private TutorialCompletePopup ceremony;
	/// <summary>
	/// Static and shared by all instances. It is rebuilt on each Execute so the delegates point at
	/// the running instance.
	/// </summary>
	private static Dictionary<Steps, System.Func<IEnumerator>> stepMap;

	public override IEnumerator Execute(System.Action earlyComplete)
	{
		yield return base.Execute(earlyComplete);

		yield return WaitForScreen("NewStartupUI");

		BuildSteps();

		currentStep = Steps.Setup;
		while (currentStep < Steps.NUMBER_OF_STEPS)
		{
			System.Func<IEnumerator> currentStepMethod = stepMap[currentStep];
			yield return currentStepMethod();
		}
	}

	private void BuildSteps()
	{
		stepMap = new Dictionary<Steps, System.Func<IEnumerator>>()
		{
			{ Steps.Setup, Setup },
			{ Steps.ShowReward, ShowReward },
			{ Steps.Complete, Complete }
		};
	}

	private IEnumerator Setup()
	{
		TutorialController.Instance.tutorialGameplayUI.transform.SetParent(uiManager.UIRoot, false);

		// Found by object name and destroyed, so the progress UI does not remain over the reward.
		GameObject Progress = GameObject.Find("TutorialProgressUIElement");
		if (Progress != null)
		{
			GameObject.Destroy(Progress);
		}


		CreatePointer();
		pointerInstance.State = TutorialPointer.States.None;
		StateFlags |= TutorialController.StateFlags.DisableNavBar;
		TutorialController.Instance.SetFlags(StateFlags);

		++currentStep;
		yield return null;
	}

	private IEnumerator Complete()
	{
		Result = TutorialController.StepResult.Completed;

		// ceremony must be assigned before LaunchFireworks, which does nothing while it is null.
		ceremony = TutorialCompletePopup.Launch();
		PopupManager.LaunchPopup(ceremony, false);
		LaunchFireworks(FireworkDelay);

		yield return new WaitForSeconds(Delay);
		
		++currentStep;
		yield return null;
	}


	private IEnumerator ShowReward()
	{
		++currentStep;
		yield return null;
	}

	/// <summary>
	/// Returns without effect when no ceremony exists. Otherwise it creates the fireworks,
	/// stretches them to the ceremony's RectTransform and passes the delay through.
	/// </summary>
	public void LaunchFireworks(float delay)
	{
		if(ceremony == null)
        {
			return;
        }
		FireworksController fireworksController = GameObject.Instantiate(FireworksPrefab);
		fireworksController.SetAndStretchToParentSize(ceremony.transform as RectTransform);
		fireworksController.LaunchFireworks(delay);
	}
	
}
