/*
 * Runs the second gameplay tutorial as a Unity coroutine. First it guides the player from whatever
 * frontend screen is open back to the start screen and waits for the battle button. Inside the
 * match it runs the elixir dialogue and the deploy prompt, then waits for game over, the chest and
 * the continue press. Progress waits on two fields it shares with other code: `waitForMessage` is
 * set to a message name and polled until it becomes null, and `gameOverState` is polled for the
 * outcome. `Result` starts as Completed and becomes Incomplete when the player fails to win.
 */
using System;
using System.Collections;
using Tutorial;
using Zeus;
using Zeus.UI;
using UI;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

using log4net;

public class TutorialStepGameplay2 : GameplayTutorialStep
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(TutorialStepGameplay2));

	[Header("Dialogue")]
	public string elixirPrompt1;
	public string elixirPrompt2;
	[FormerlySerializedAs("elixirPrompt5")]
	public string elixirPrompt3;
	public string promptDeployAndDestroy;

	[Header("Prompts")]
	public GameObject cardDraggedMarkerPrefab;
	public GameObject cardOutlinePrefab;

	private UIManager uiManager;

	/// <summary>
	/// Offsets passed to `StartTapAnimation` together with the target transform. `NavBarOffset` is
	/// used for the nav bar's Home button and `DuelButtonOffset` for the start screen's main
	/// button.
	/// </summary>
	protected readonly Vector3 NavBarOffset = new Vector3(-0.53f, 0f);
	protected readonly Vector3 DuelButtonOffset = new Vector3(-20f, -0.08f);
	protected readonly Vector3 ArenaOffset = new Vector3(1.47f, -22.13f);

	public TutorialStepGameplay2()
	{
		// These flags apply for the whole step. `DisableNavBarExceptDeckAndHome` is OR-ed in
		// later, only when the player is found away from the start screen.
		StateFlags = TutorialController.StateFlags.OverrideJoinGameButton | TutorialController.StateFlags.HideGameUI | TutorialController.StateFlags.HideTimer | TutorialController.StateFlags.NoTimeLimit | TutorialController.StateFlags.BotBattle2;
	}
	public override string StepName
	{
		get { return "Gameplay Tutorial Step 2";}
	}

	/// <summary>
	/// Loops until the battle button's click handler sets `finished`. On each pass it first lets
	/// any card upgrade screen close. If the player is on another screen, it restricts the nav bar
	/// and points at Home until the start screen returns. It then arms the main button once per
	/// visit, which `promtBattle` tracks.
	/// </summary>
	public IEnumerator PreGameplaySetup(TutorialPointer pointerInstance)
	{
		bool finished = false;
		StartupUI startScreen = null;
		Button button = null;
		bool disableCards = false;
		bool promtBattle = false;

		while (!finished)
		{
			yield return new WaitForEndOfFrame();

			// Clearing `promtBattle` here makes the start screen button get found and armed again
			// once the upgrade screen closes.
			while (uiManager.currentScreen.Equals("CardUpgradeUI"))
			{
				promtBattle = false;
				yield return new WaitForEndOfFrame();
			}

			if (uiManager.currentScreen != "NewStartupUI")
			{
				// We are done with battle selection now for sure
				promtBattle = false;
				// `disableCards` limits this to the first time the deck screen is seen. Cards
				// whose `cardReference` is null are left untouched.
				if (!disableCards && uiManager.currentScreen == "New Deck Selection UI 1")
				{
					var cards = GameObject.FindObjectsOfType<DeckCardController>();
					foreach (var c in cards)
					{
						if (c.cardReference == null)
						{
							continue;
						}

						c.Interactive = false;
					}
					disableCards = true;
				}
				StateFlags |= TutorialController.StateFlags.DisableNavBarExceptDeckAndHome;
				TutorialController.Instance.SetFlags(StateFlags);
				var homeButton = GameObject.FindObjectOfType<NavbarController>().transform.Find("Home");
				pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
				pointerInstance.State = TutorialPointer.States.None;
				yield return new WaitForSeconds(0.2f);
				pointerInstance.StartTapAnimation(homeButton.transform, TutorialPointer.States.UpRight, NavBarOffset);

				bool popup = false;

				// Polls every frame. The `popup` flag records transitions, so the pointer is
				// hidden once when a popup opens and the tap animation restarts once when it
				// closes, not on every frame.
				while (uiManager.currentScreen != "NewStartupUI")
				{
					// Make sure popups hide the pointer and do show it after popup is closed
					if (!popup && PopupManager.Instance.CurrentPopup != null)
					{
						popup = true;
						pointerInstance.State = TutorialPointer.States.None;
					}
					else if (popup && PopupManager.Instance.CurrentPopup == null)
					{
						popup = false;
						pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
						pointerInstance.StartTapAnimation(homeButton.transform,
							TutorialPointer.States.UpRight, NavBarOffset);
					}

					yield return null;
				}

				// The loop above only exits on `NewStartupUI`, so this wait normally finishes at
				// once.
				yield return WaitForScreen("NewStartupUI");

				StateFlags |= TutorialController.StateFlags.DisableNavBarExceptDeckAndHome;
				TutorialController.Instance.SetFlags(StateFlags);

				pointerInstance.State = TutorialPointer.States.None;
			}

			if (!promtBattle)
			{
				promtBattle = true;
				startScreen = GameObject.FindObjectOfType<StartupUI>();
				startScreen.UpdateBackendControlledData();
				button = Helper.FindInChildren<Button>(startScreen, "MainButton");
				// The button stays non-interactable through the one second wait, so it cannot be
				// pressed before the listener below is attached.
				button.interactable = false;
				yield return new WaitForSeconds(1f);

				if (button != null)
				{
					// The delegate is declared as null before it is assigned, so the lambda can
					// refer to itself and remove itself after the first click. `finished` is read
					// by the outer loop after its next 0.1 second wait.
					UnityEngine.Events.UnityAction onBattleClicked = null;
					onBattleClicked = () =>
					{
						button.onClick.RemoveListener(onBattleClicked);
						finished = true;
						Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.
							FunnelTrigger(FunnelEvents.Game2BattlePressed));
						button.interactable = false;
					};
					button.onClick.AddListener(onBattleClicked);
					button.interactable = true;
					pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
					pointerInstance.StartTapAnimation(button.transform, TutorialPointer.States.UpRight,
						DuelButtonOffset);
					Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.
						FunnelTrigger(FunnelEvents.Game2BattlePrompted));
				}
			}

			yield return new WaitForSeconds(0.1f);
		}
	}

	public override IEnumerator Execute(Action earlyComplete)
    {
	    Result = TutorialController.StepResult.Completed;
	    gameOverState = GameOverState.None;

	    // Retries every 0.5 seconds until a `UIManager` exists. `PreGameplaySetup` and
	    // `WaitForScreen` both dereference `uiManager`.
	    while (uiManager == null)
	    {
		    uiManager = GameObject.FindObjectOfType<UIManager>();
		    yield return new WaitForSeconds(0.5f);
	    }

	    TutorialPointer pointerInstance = GameObject.FindObjectOfType<TutorialPointer>();

	    // An existing pointer is reused if one is found. Only a freshly instantiated one is scaled
	    // here.
	    if (pointerInstance == null)
	    {
		    pointerInstance = GameObject.Instantiate(pointerPrefab);
		    pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
	    }

	    yield return PreGameplaySetup(pointerInstance);

	    pointerInstance.State = TutorialPointer.States.None;
		yield return ShowBotNameOnGameStart();

		// Waits for the message named here; the loop ends only when `waitForMessage` has been
		// cleared to null.
		waitForMessage = "GameStarted";
		while (waitForMessage != null)
        {
            yield return null;
        }
        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game2Started));

		GameplayUI gameplayUI = GameObject.FindObjectOfType<GameplayUI>();
		// Passing false keeps the tutorial UI's local layout when it is reparented under the
		// gameplay UI.
		TutorialController.Instance.tutorialGameplayUI.transform.SetParent(gameplayUI.transform, false);

        GameManager gameManager = GameObject.FindObjectOfType<GameManager>();

        SetElixirMultipliers(gameManager);

        // The guard stays enabled through all three elixir prompts and is disabled only after the
        // dialogue outro.
        gameplayUI.EnableCardButtonGuard();

        yield return new WaitForSeconds(3.0f);

        // Prompt for elixir
		string characterName = LocalisationManager.Instance.LookupString("new.tutorial.highcrest");
		string characterText = LocalisationManager.Instance.LookupString(elixirPrompt1);

		TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, true, DialogueContainer.DialogueType.EnterFromRight, true, true);

        yield return new WaitForSeconds(1.0f);

		// Flash elixir meter and prompt
		gameplayUI.SetTutorialElixirFlashing(true);
		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.ElixirTutorialStart));

		// Each prompt turns its visual cue on before `WaitForTap` and off after the tap, so
		// exactly one cue shows per line of dialogue.
		yield return WaitForTap();
		gameplayUI.SetTutorialElixirFlashing(false);

		characterText = LocalisationManager.Instance.LookupString(elixirPrompt2);
		TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, true, DialogueContainer.DialogueType.EnterFromRight, true, true);

		yield return new WaitForSeconds(1.0f);

		// Pulse elixir card costs prompt
		gameplayUI.StartElixirCostPulsing();
		yield return WaitForTap();
		gameplayUI.StopElixirCostPulsing();

		characterText = LocalisationManager.Instance.LookupString(elixirPrompt3);
		TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, true, DialogueContainer.DialogueType.EnterFromRight, true, true);

		yield return WaitForTap();

        // Hide Prompt
        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);
        
		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.ElixirTutorialEnd));

		yield return new WaitForSeconds(1.2f);

        // Prompt to deploy and destroy
        gameplayUI.DisableCardButtonGuard();

		TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(promptDeployAndDestroy, false);

		gameplayUI.ShowTimer();
		// The match timer is shown and started only here, once the dialogue is over.
		gameManager.SendTutorialMessage(GameManager.TutorialMessage.StartTimer);

		TutorialController.Instance.tutorialGameplayUI.StartTimedPrompter(cardOutlinePrefab, pointerPrefab,
			gameplayUI);
		waitForMessage = "CardPlayed";

		// If the player loses before playing a card, the step ends as Incomplete right away and
		// `GameEnding` is skipped.
		while (waitForMessage != null)
		{
			if (gameOverState == GameOverState.PlayerFailedToWin)
			{
				Result = TutorialController.StepResult.Incomplete;
				yield return ShowBotNameOnGameOver();
				yield break;
			}
			yield return null;
		}
		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.FirstTroopDeployed));

		yield return GameEnding(TutorialController.Instance.tutorialGameplayUI);

		yield break;
    }

	private IEnumerator GameEnding(GameplayTutorialUI tutorialGameplayUI)
	{
		// Polls every frame until the game reports an outcome. The timed prompter is then stopped
		// whichever way the game ended.
		while (gameOverState == GameOverState.None)
		{
			yield return null;
		}
		tutorialGameplayUI.EndTimedPrompter();
		yield return ShowBotNameOnGameOver();

		// After a loss the chest and continue waits are skipped. A win waits for "ChestPresented"
		// and then "ContinuePressed" in that order.
		if (gameOverState == GameOverState.PlayerFailedToWin)
		{
			Result = TutorialController.StepResult.Incomplete;
			yield break;
		}


		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game2Won));

		waitForMessage = "ChestPresented";
		while (waitForMessage != null)
		{
			yield return null;
		}

		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Chest2Presented));

		waitForMessage = "ContinuePressed";
		while (waitForMessage != null)
		{
			yield return null;
		}

		// Resets the static `PlayedAnimation` flag on `TutorialProgressController` once the player
		// continues.
		TutorialProgressController.PlayedAnimation = false;
	}

	protected virtual IEnumerator WaitForScreen(string screenName)
	{
		// Checks every 0.1 seconds. It never completes if the named screen is never reached.
		while (uiManager.currentScreen != screenName)
		{
			yield return new WaitForSeconds(0.1f);
		}
	}
}
