/*
 * Runs the match clock display: as elapsed game time passes thresholds from GameData, it fires
 * animator triggers, top bar triggers and Fabric sound events. Init reads GameData, picks the
 * starting phase from time already elapsed, and fills a table of per-phase handlers indexed by the
 * TimeState enum. Update calls the current phase's handler once for each new whole second, and the
 * handler may switch phase. Scores from UpdatePlayerScore decide at the end of regular time
 * whether overtime follows.
 */
using System;
using JetBrains.Annotations;
using log4net;
using UnityEngine;
using TMPro;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using Zeus;
using Fabric;
using Tutorial;

[RequireComponent (typeof(Animator))]
public class GameTimerUI : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI timerLabel;
	[SerializeField] Animator TopBarAnimator;

	[SerializeField] private int EarlyWarningSeconds = 30;
	[SerializeField] private int TimerWarningSeconds = 10;

	bool isInitialized;
	int friendlyScore;
	int enemyScore;
	/// <summary>
	/// Countdown value shown by UpdateCountdownLabel; each warning phase resets it to
	/// TimerWarningSeconds + 1.
	/// </summary>
	int countdownSeconds = 9;

	TimeState currentTimeState;
	Action<int , int>[] timeStateUpdates;

	GameData gameData;
	Animator animator;
	ClientState state;

	int lastSecondsElapsed = 0;
	int fullGameDurationSeconds;
	int overtimeEarlyWarningTime;
	int mainEarlyWarningTime;

	enum TimeState
	{
		Main,
		MainDoubleElixir,
		MainTenSecondsRemaining,
		Overtime,
		OvertimeTenSecondsRemaining,
		GameOver
	}

	public void Init(IDesignDataLite designData, int gameDataID, ClientState clientState)
	{
		gameData = designData.GetDatabaseEntry<GameData>(gameDataID);
		animator = GetComponent<Animator> ();
		state = clientState;

		SetupInitialState();
		SetupFiniteStateMachine();

        // With the NoTimeLimit tutorial flag, Init returns before isInitialized is set, so Update
        // does nothing until ArbitraryStart is called.
        Tutorial.TutorialController tutorial = Tutorial.TutorialController.Instance;
        if (tutorial != null && tutorial.CheckFlags(TutorialController.StateFlags.NoTimeLimit))
        {
            return;
        }
        
		isInitialized = true;
	}

	void SetupFiniteStateMachine()
	{
		// One slot per enum value, filled in enum order, so Update can index the table by casting
		// currentTimeState.
		timeStateUpdates = new Action<int, int>[Enum.GetNames(typeof(TimeState)).Length];
		timeStateUpdates[(int) TimeState.Main] = UpdateMain;
		timeStateUpdates[(int) TimeState.MainDoubleElixir] = UpdateMainDoubleElixir;
		timeStateUpdates[(int) TimeState.MainTenSecondsRemaining] = UpdateMainTenSecondsRemaining;
		timeStateUpdates[(int) TimeState.Overtime] = UpdateOvertime;
		timeStateUpdates[(int) TimeState.OvertimeTenSecondsRemaining] = UpdateOvertimeTenSecondsRemaining;
		timeStateUpdates[(int) TimeState.GameOver] = UpdateGameOver;
	}

	void SetupInitialState()
	{
		int secondsElapsed = state.GetGameTimeElapsed();

		// For example, 180 s of main time, 60 s of overtime and a 30 s early warning give a total
		// of 240, an overtime warning at 210 and a main warning at 150.
		fullGameDurationSeconds = gameData.GameDurationSeconds + gameData.OvertimeDurationSeconds;
		overtimeEarlyWarningTime = fullGameDurationSeconds - EarlyWarningSeconds;
		mainEarlyWarningTime = gameData.GameDurationSeconds - EarlyWarningSeconds;

		// Checked from the latest phase back, so a client that joins mid-match starts in the right
		// phase without firing the entry triggers.
		if (secondsElapsed >= fullGameDurationSeconds)
		{
			currentTimeState = TimeState.GameOver;
		}
		else if (secondsElapsed >= overtimeEarlyWarningTime)
		{
			currentTimeState = TimeState.OvertimeTenSecondsRemaining;
		}
		else if (secondsElapsed >= gameData.GameDurationSeconds)
		{
			currentTimeState = TimeState.Overtime;
		}
		else if (secondsElapsed >= mainEarlyWarningTime)
		{
			currentTimeState = TimeState.MainTenSecondsRemaining;
		}
		else if (secondsElapsed >= gameData.IncreaseElixirAfter)
		{
			currentTimeState = TimeState.MainDoubleElixir;
		}

		else
		{
			currentTimeState = TimeState.Main;
		}
	}

	void UpdateMain(int secondsElapsed, int seconds)
	{
		if (gameData.IncreaseElixirAfter <= secondsElapsed)
		{
			EnterMainDoubleElixir ();
		}
	}

	void EnterMainDoubleElixir()
	{
		currentTimeState = TimeState.MainDoubleElixir;
		animator.SetTrigger ("TriggerDoubleElixir");
		TopBarAnimator.SetTrigger("TriggerDoubleElixir");
	}

	void UpdateMainDoubleElixir(int secondsElapsed, int seconds)
	{
		if (mainEarlyWarningTime <= secondsElapsed)
		{
			EnterMainTenSecondsRemaining();
		}
	}

	void EnterMainTenSecondsRemaining()
	{
		currentTimeState = TimeState.MainTenSecondsRemaining;
		animator.SetTrigger ("TriggerMainGameXSecondsRemaining");
		Fabric.EventManager.Instance.PostEvent("ui_overtime_30");
        currentTimeState = TimeState.MainTenSecondsRemaining;
        // With the default 10 this gives 11, so the first displayed second below 11 starts the
        // countdown.
        countdownSeconds = TimerWarningSeconds + 1;
	}

	void UpdateMainTenSecondsRemaining(int secondsElapsed, int seconds)
	{
		// When main time runs out, equal scores lead to overtime and any other result ends the
		// game.
		if (gameData.GameDurationSeconds <= secondsElapsed)
		{
			if (friendlyScore == enemyScore)
			{
				EnterOvertime();
			}
			else
			{
				EnterGameOver();
			}
		}
		else if (seconds < countdownSeconds)
		{
			countdownSeconds = seconds;
			animator.SetTrigger ("TriggerMainGameCountdown");

			string eventID = String.Format("ui_overtime_countdown_{0}", seconds);
			EventManager.Instance.PostEvent(eventID);
		}
	}

	void EnterOvertime()
	{
		// Every gameplay music event is stopped before the overtime track starts.
		Fabric.EventManager.Instance.PostEvent("mus_gameplay_base", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("mus_cryptLord", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("mus_fireElf", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("mus_humanWarrior", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("mus_mountainOrc", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("mus_tutorial", Fabric.EventAction.StopSound);
		Fabric.EventManager.Instance.PostEvent("mus_gameplay_overtime", Fabric.EventAction.PlaySound);
		Fabric.EventManager.Instance.PostEvent("ui_overtime");

		currentTimeState = TimeState.Overtime;
		animator.SetTrigger ("Overtime");
		TopBarAnimator.SetTrigger ("TriggerDoubleElixir");
	}

	void UpdateOvertime(int secondsElapsed, int seconds)
	{
		if (overtimeEarlyWarningTime <= secondsElapsed)
		{
			EnterOvertimeTenSecondsRemaining();
		}
	}

	void EnterOvertimeTenSecondsRemaining()
	{
		animator.SetTrigger ("TriggerOvertimeXSecondsRemaining");
		Fabric.EventManager.Instance.PostEvent("ui_overtime_30");
        currentTimeState = TimeState.OvertimeTenSecondsRemaining;
        countdownSeconds = TimerWarningSeconds + 1;
    }

	void UpdateOvertimeTenSecondsRemaining(int secondsElapsed, int seconds)
	{
		if (fullGameDurationSeconds <= secondsElapsed)
		{
			EnterGameOver();
		}
		else if (seconds < countdownSeconds)
		{
			countdownSeconds = seconds;
			animator.SetTrigger ("TriggerOvertimeCountdown");
			string eventID = String.Format("ui_overtime_countdown_{0}", seconds);
			EventManager.Instance.PostEvent(eventID);
		}
	}

	void EnterGameOver()
	{
		animator.SetTrigger ("GameOver");
		currentTimeState = TimeState.GameOver;
	}

	void UpdateGameOver(int secondsElapsed, int seconds)
	{
	}

	public void ArbitraryStart()
	{
		isInitialized = true;
	}

	void Update()
	{
		if (!isInitialized)
		{
			return;
		}

		int secondsElapsed = state.GetGameTimeElapsed();
		// Handlers run once per whole second; because lastSecondsElapsed starts at 0, an elapsed
		// time of 0 is also skipped.
		if (secondsElapsed == lastSecondsElapsed)
		{
			return;
		}
        
		int minutes = 0;
		int seconds = 0;
		bool showTimer = state.GetTimeDisplay(ref minutes, ref seconds);
		logger.DebugFormat("Seconds passed: "+secondsElapsed+" show timer : "+showTimer+" time: "+minutes+":"+seconds);
		lastSecondsElapsed = secondsElapsed;
		
		// Dispatches to the handler for the current phase, which checks its own exit condition.
		timeStateUpdates[(int) currentTimeState](secondsElapsed, seconds);
	}

	public void NotifyGameOver()
	{
		animator.SetBool ("GameOver", true);
		logger.DebugFormat("Switch Animations into game over state {0}", lastSecondsElapsed);
	}
	
	public void UpdatePlayerScore(bool isFriendly, int score)
	{
		if (isFriendly)
		{
			friendlyScore = score;
		}
		else
		{
			enemyScore = score;
		}
	}

	[PublicAPI]
	public void UpdateCountdownLabel()
	{
		timerLabel.SetText(string.Format("{0}",countdownSeconds));
	}

	private static readonly ILog logger = LogManager.GetLogger(typeof(GameTimerUI));
}
