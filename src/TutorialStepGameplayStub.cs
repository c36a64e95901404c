/*
 * Runs one tutorial match without coaching and only reports progress. It waits for the
 * GameLauncher scene, then sends funnel events as each milestone message arrives, skipping the
 * gold animation waits when the HideGold flag is set. A loss marks the step Incomplete. A win
 * waits for the optional gold animation and then the chest presentation before finishing.
 */
using System.Collections;
using Tutorial;
using UI.Screens;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus.Gameplay;
using Zeus.Simulation;
using Zeus.UI;
using log4net;
using TMPro;

public class TutorialStepGameplayStub : GameplayTutorialStep
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(TutorialStepGameplayStub));

	/// <summary>
	/// Each milestone reports whichever event is chosen in the inspector for its field.
	/// </summary>
	[SerializeField] private FunnelEvents FrontendFound;
	[SerializeField] private FunnelEvents PeriodFinishedEvent;
	[SerializeField] private FunnelEvents ArenaSelected;
	[SerializeField] private FunnelEvents GoldFillingAnimation;
	[SerializeField] private FunnelEvents TrophyFillingAnimation;
	[SerializeField] private FunnelEvents GameStarts;
	[SerializeField] private FunnelEvents GameEnds;
	[SerializeField] private FunnelEvents PresentVictoryScreen;
	[SerializeField] private FunnelEvents PresentVictoryGoldFilling;
	[SerializeField] private FunnelEvents PresentChest;

	public override string StepName
	{
		get { return "Gameplay Tutorial Step Stub"; }
	}

	public override IEnumerator Execute(System.Action earlyComplete)
	{
		Result = TutorialController.StepResult.Completed;

		// Polls every half second until the scene is loaded; the first two events are then sent
		// together.
		while (!SceneManager.GetSceneByName("GameLauncher").isLoaded)
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PeriodFinishedEvent), null);
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(ArenaSelected), null);
		yield return ShowBotNameOnGameStart();

		// With HideGold set, the StartGoldAnimation message is not awaited, so no gold event is
		// sent.
		if (!TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideGold))
		{
			waitForMessage = "StartGoldAnimation";
			while (waitForMessage != null) { yield return null; }
			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GoldFillingAnimation), null);
		}

		// Reset before waiting for GameStarted so that only this match's outcome ends the wait
		// below.
		gameOverState = GameOverState.None;
		waitForMessage = "GameStarted";
		while (waitForMessage != null) { yield return null; }
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GameStarts), null);

		while (gameOverState == GameOverState.None) { yield return null; }
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GameEnds), null);

		yield return ShowBotNameOnGameOver();

		// Result stays Completed unless the player failed to win; the victory events are only sent
		// after a win.
		if (gameOverState == GameOverState.PlayerFailedToWin)
		{
			Result = TutorialController.StepResult.Incomplete;
		}
		else
		{
			if (!TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideGold))
			{
				waitForMessage = "StartGoldAnimation";
				while (waitForMessage != null) { yield return null; }
				MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PresentVictoryGoldFilling), null);
			}

			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PresentVictoryScreen), null);
			waitForMessage = "ChestPresented";
			while (waitForMessage != null) { yield return null; }
			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PresentChest), null);
		}
	}
}
