/*
 * Runs a tutorial that is saved step by step, as one coroutine. Awake reads the saved stage from
 * the profile and counts the earlier counted steps and won gameplay steps. It creates the gameplay
 * tutorial UI when steps remain, then starts ExecuteSteps. Each step publishes its StateFlags to
 * OnFlagsChangeSignal listeners through SetFlags, runs its own enumerator one yielded item at a
 * time, and reports the next stage index to the server through StepComplete. After the last step
 * it stores a 9999 sentinel, raises the completion event and destroys the UI. SkipTutorial instead
 * stops the loop, reports each remaining step and reloads scene 0 once the server queue is empty.
 */
using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zeus.UI;
using Random = UnityEngine.Random;

namespace Tutorial
{
    public class TutorialController : MonoBehaviour
    {
        public delegate void OnFlagsChangeDel(StateFlags flags);
        public delegate void OnTutorialCompleteDelegate();

        /// <summary>
        /// Bits 31 and above need the 1L literal. An int 1 &lt;&lt; 31 is negative and would widen
        /// to a long with all upper bits set, and an int 1 &lt;&lt; 32 wraps to bit 0.
        /// </summary>
        [FlagsAttribute]
        public enum StateFlags : long
        {
            HideFrontEndUI = 1 << 0,
            DeactivateBattleButton = 1 << 1,
            OverrideJoinGameButton = 1 << 2,
            ShowTutorialArenas = 1 << 3,
            HideNonTutorialArenas = 1 << 4,
            PreventFrontendLoad = 1 << 5,
            HideGameUI = 1 << 6,
            DisableNavBar = 1 << 7,
            DisableNavBarExceptDeckAndHome = 1 << 8,
            HideGold = 1 << 9,
            HideTrophies = 1 << 10,
            TutorialArenaFree = 1 << 11,
            TutorialAnimateProgress = 1 << 12,
            GuardInput = 1 << 13,
            DisableSettings = 1 << 14,
            DisableChests = 1 << 15,
            HideTimer = 1 << 16,
            HideHand = 1 << 17,
            HideHeroAbility = 1 << 18,
            NoTimeLimit = 1 << 19,
            BotBattle1 = 1 << 20,
            BotBattle2 = 1 << 21,
            BotBattle3 = 1 << 22,
            BotBattle4 = 1 << 23,
            BotBattle5 = 1 << 24,
            ShowBotNameOnIntro = 1 << 25,
            ShowBotNameOnGameOver = 1 << 26,
            ShuffleDeck = 1 << 27,
            SpawnTaunters = 1 << 28,
            InjectCard = 1 << 29,
            TutorialCritical = 1L << 30,
            TutorialCriticalCore = 1L << 31,
            DisableInput = 1L << 32,
            DisableObjectives = 1L << 33,
            DisableHighlighNavBarDeck = 1L << 34,
            HighlightNavBarExceptDeckAndHome = 1L << 35,
        }

        /// <summary>
        /// ExecuteSteps reruns the same step only on Incomplete; Completed, Skipped and Error all
        /// move on to the next index.
        /// </summary>
        public enum StepResult
        {
            Completed,
            Incomplete,
            Skipped,
            Error,
        }

        public GameObject tutorialUIObject;

        public TutorialStep[] Steps;

        public int maxGamesToWin = 3;

        public string[] localNotificationStr;

        public event OnTutorialCompleteDelegate OnTutorialCompleteEvent;

        /// <summary>
        /// Index into Steps. It starts at the profile's TutorialStage and is set to 9999 once every
        /// step has ended.
        /// </summary>
        public int CurrentStep { get; private set; }

        /// <summary>
        /// Number of non-null counted steps before CurrentStep, recomputed by EvaluateSteps.
        /// </summary>
        public int InformedStep { get; set; }

        public int NumSteps { get; private set; }

        public int GamesWon { get; private set; }

        /// <summary>
        /// Valid only while CurrentStep indexes Steps; at the 9999 sentinel the array access
        /// throws.
        /// </summary>
        public TutorialStep CurrentStepObject => Steps[CurrentStep];

        /// <summary>
        /// Looked up in the scene on first access and cached; returns null when no controller
        /// exists.
        /// </summary>
        [CanBeNull]
        public static TutorialController Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = FindObjectOfType<TutorialController>();
                }
                return _Instance;
            }
        }

        public GameplayTutorialUI tutorialGameplayUI { get; private set; }

        private Coroutine tutorialCoroutine;
        private Coroutine finishTutorialCoroutine;

        private static TutorialController _Instance;

        private StateFlags _Flags;

        /// <summary>
        /// Uses a strict greater-than, so CurrentStep equal to Steps.Length still reads as
        /// unfinished; the 9999 sentinel passes when Steps is shorter than that.
        /// </summary>
        public bool isTutorialFinished()
        {
            return (CurrentStep > Steps.Length);
        }

        /// <summary>
        /// Reads the stage saved in the profile, not CurrentStep. For example, with 10 steps, stage
        /// 4 gives true and stage 9999 gives false; it also gives false when no controller exists.
        /// </summary>
        public static bool TutorialNotComplete(Profile profile)
        {
            TutorialController tutorialController = Instance;
            if (tutorialController == null)
            {
                return false;
            }

            bool active = tutorialController.Steps.Length > profile.TutorialStage;

            return active;
        }

        public static void SetCardToResumeGame(int cardId)
        {
            CardIdToResumeGame = cardId;
        }

        public static bool ExpectedCardToResume(int cardId)
        {
            return CardIdToResumeGame == cardId;
        }

        /// <summary>
        /// Shared by all instances; -1 means no card set, so ExpectedCardToResume(-1) is true until
        /// a card is set.
        /// </summary>
        private static int CardIdToResumeGame = -1;

        public string CurrentStepName
        {
            get
            {
                // Range and null checked; otherwise it returns a placeholder holding the index,
                // e.g. "<No Step> index: 9999".
                return -1 < CurrentStep && CurrentStep < Steps.Length && Steps[CurrentStep] != null ?
                    Steps[CurrentStep].StepName
                    : String.Format("<No Step> index: {0}", CurrentStep);
            }
        }

        public string NextStepName
        {
            get
            {
                return -1 < CurrentStep + 1 && CurrentStep + 1 < Steps.Length && Steps[CurrentStep + 1] != null ?
                    Steps[CurrentStep + 1].StepName
                    : String.Format("<No Step> index: {0}", CurrentStep + 1);
            }
        }

        public TutorialStep getNextStep()
        {
            // Null when the next index is past the end or that slot is empty.
            return -1 < CurrentStep + 1 && CurrentStep + 1 < Steps.Length && Steps[CurrentStep + 1] != null ?
                Steps[CurrentStep + 1] : null;
        }

        public StateFlags GetFlags()
        {
            return _Flags;
        }

        public bool CheckFlags(StateFlags flags)
        {
            // True only when every bit in flags is set; passing no bits always gives true.
            return (_Flags & flags) == flags;
        }

        /// <summary>
        /// Replaces the whole set rather than adding bits, then notifies listeners with the new
        /// value.
        /// </summary>
        public void SetFlags(StateFlags value)
        {
            _Flags = value;

            if (OnFlagsChangeSignal != null)
            {
                OnFlagsChangeSignal(_Flags);
            }
        }

        public void ClearFlags()
        {
            // x & ~x is always zero, so this empties the set before notifying listeners.
            _Flags &= ~_Flags;

            if (OnFlagsChangeSignal != null)
            {
                OnFlagsChangeSignal(_Flags);
            }
        }

        public event OnFlagsChangeDel OnFlagsChangeSignal;

        public void MessageStep(string message, params object[] parameters)
        {
            // Messages sent while no valid step is current are dropped.
            if (-1 < CurrentStep && CurrentStep < Steps.Length && Steps[CurrentStep] != null)
            {
                Steps[CurrentStep].RecieveMessage(message, parameters);
            }
        }

        private int CountSteps()
        {
            var numSteps = 0;
            foreach (TutorialStep ts in Steps)
            {
                if (ts != null && ts.CountedStep)
                    numSteps++;
            }

            return numSteps;
        }

        private void EvaluateSteps()
        {
            // Take(CurrentStep) counts only steps before the current one; e.g. at CurrentStep 3,
            // with steps 0 and 2 counted, InformedStep is 2.
            InformedStep = Steps.Take(CurrentStep).Count(s => s != null && s.CountedStep);
            // IsSubclassOf excludes GameplayTutorialStep itself, so only derived step types that
            // completed add to GamesWon.
            GamesWon = Steps.Take(CurrentStep).Count(s => s != null && s.Result == StepResult.Completed && s.GetType().IsSubclassOf(typeof(GameplayTutorialStep)));
        }

        private void Awake()
        {
            Profile profile = ProfileManager.Instance.GetProfile();
            // CurrentStep must be loaded before EvaluateSteps and before the UI check below.
            CurrentStep = profile.TutorialStage;
            EvaluateSteps();

            NumSteps = CountSteps();
            // The UI is created only when a step remains, so tutorialGameplayUI stays null for a
            // finished profile.
            if (CurrentStep < Steps.Length)
            {
                var tutorialUIObjectObject = Instantiate(tutorialUIObject, transform);
                tutorialGameplayUI = tutorialUIObjectObject.GetComponent<GameplayTutorialUI>();
            }

            try
            {
                // A failure to start the loop is logged instead of thrown out of Awake.
                tutorialCoroutine = StartCoroutine(ExecuteSteps());
            }
            catch (Exception e)
            {
				CrashLog.Instance.LogHandledException(e);
            }
        }

        private IEnumerator ExecuteSteps()
        {
            StepResult stepResult = StepResult.Error;
            while (CurrentStep < Steps.Length)
            {
                // Back navigation stays off while steps run and is turned back on after the loop.
                Zeus.UI.UIManager.canEsacpeWithBack = false;
                // Recomputed each pass so GamesWon includes the results of steps that just ended.
                EvaluateSteps();

                string stepName = string.Empty;

                stepResult = StepResult.Error;

                bool completed = false;

                // A null slot skips all step work but still advances CurrentStep at the bottom of
                // the loop.
                if (Steps[CurrentStep] != null)
                {
                    stepName = Steps[CurrentStep].StepName;
                    // Flags are applied before Execute, so listeners see the step's UI state
                    // before it starts.
                    SetFlags(Steps[CurrentStep].StateFlags);
                    bool failed = false;
                    Exception failException = null;
                    IEnumerator stepIterator = null;
                    try
                    {
                        // The callback lets a step report completion early; setting completed
                        // stops a second StepComplete after the step ends.
                        stepIterator = Steps[CurrentStep].Execute(() =>
                        {
                            StepComplete(CurrentStep);
                            completed = true;
                        });
                    }
                    catch (Exception e)
                    {
                        failed = true;
                        failException = e;
                    }

                    // Reparents the tutorial UI under this controller at every step, keeping its
                    // local layout (worldPositionStays false).
                    tutorialGameplayUI.transform.SetParent(transform, false);

                    if (!failed)
                    {
                        bool finished = false;
                        // MoveNext is driven by hand because C# forbids yield return inside a try
                        // that has a catch; this way each step's exceptions are caught here.
                        // Current is yielded even on the pass where MoveNext returned false or
                        // threw.
                        do
                        {
                            try
                            {
                                finished = !stepIterator.MoveNext();
                            }
                            catch (Exception e)
                            {
                                failed = true;
                                failException = e;
                            }

                            yield return stepIterator.Current;

                        } while (!finished && !failed);

                        // After an exception the result is forced to Error, whatever Result the
                        // step set, and the failure is logged three ways.
                        if (failed)
                        {
                            stepResult = StepResult.Error;
                            Debug.LogFormat("Tutorial step {0} - {1} failed", CurrentStep, Steps[CurrentStep].StepName);
                            Debug.LogException(failException);

							CrashLog.Instance.LogHandledErrorWithTrace(String.Format("Tutorial step {0} - {1} failed: {2}", CurrentStep, Steps[CurrentStep].StepName, failException.Message), failException.StackTrace);
							CrashLog.Instance.LogHandledException(failException);
                        }
                        else
                        {
                            stepResult = Steps[CurrentStep].Result;
                        }
                    }
                    else
                    {
                        // Execute threw before yielding anything: flags are cleared and stepResult
                        // stays Error, so the step is still marked complete and skipped.
                        ClearFlags();
                    }

                    // If this step incomplete, don't increment our step number, and just try again.
                    if (stepResult == StepResult.Incomplete)
                    {
                        // The decrement cancels the += 1 below, so the same index runs again on
                        // the next pass.
                        CurrentStep--;
                        EvaluateSteps();
                    }
                    else
                    {
                        if (!completed)
                        {
                            StepComplete(CurrentStep);
                        }

                        OnStepEnded(CurrentStep);
                    }
                }

                CurrentStep += 1;
            }

            Zeus.UI.UIManager.canEsacpeWithBack = true;

            // A profile that was already finished loads CurrentStep 9999, so the loop never runs
            // and completion is not raised a second time.
            if (CurrentStep < 9999)
            {
                // StepComplete stores index + 1, so the server stage becomes 10000 while
                // CurrentStep is set to 9999.
                StepComplete(9999);
                CurrentStep = 9999;

                UserAcquisition.Instance.trackEvent(UserAcquisitionEvent.TutorialComplete);

                if (OnTutorialCompleteEvent != null)
                {
                    OnTutorialCompleteEvent();
                }

                if (tutorialGameplayUI != null)
                {
                    Destroy(tutorialGameplayUI.gameObject);
                    tutorialGameplayUI = null;
                }
            }

            // Flags are cleared on every path out of the loop.
            ClearFlags();
        }

        private void StepComplete(int index)
        {
            // Stores the next stage to resume from; e.g. ending step 4 stores 5, so the next Awake
            // resumes at step 5. On error only a popup is shown; nothing is retried.
            ProfileManager.Instance.RequestUpdateTutorialStage(index + 1, error =>
            {
                if (error)
                {
                    PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup("Error Occurred", "An error has occurred updating the Tutorial Step: " + ServerDataManager.Instance.GetErrorString(), "Ok"), false);
                }
            });
        }

        private void OnStepEnded(int index)
        {
            // Logs the step's own Result, which can differ from the loop's stepResult when the
            // step threw.
            TutorialStep step = Steps[index];
            if (step != null)
            {
                if (step.Result == StepResult.Error)
                {
					CrashLog.Instance.LogHandledError("Tutorial Step Ended - index:'{0}' name:'{1}' result:'{2}' message:'{3}'", "Error during Tutorial", index, step.StepName, step.Result, step.ResultMessage);
                }
                else
                {
					CrashLog.Instance.LeaveBreadcrumb("Tutorial Step Ended - index:'{0}' name:'{1}' result:'{2}' message:'{3}'", index, step.StepName, step.Result, step.ResultMessage);
                }
            }
        }
        
        public void SkipTutorial()
        {
            // Ignored while a finish run is already in progress.
            if ( finishTutorialCoroutine != null )
                return;

            if ( tutorialCoroutine != null)
                StopCoroutine(tutorialCoroutine);

            finishTutorialCoroutine = StartCoroutine( FinishTutorialCoroutine() );
        }

        /// <summary>
        /// Example: CurrentStep 3 of 8 steps sends stages 4 through 8 as five requests, 0.5 s
        /// apart, about 2.5 s in total.
        /// </summary>
        private IEnumerator FinishTutorialCoroutine()
        {
            // Mark all pieces of the tutorial complete
            for (int i = CurrentStep; i < Steps.Length; ++i)
            {
                StepComplete(i);

                yield return new WaitForSeconds(0.5f);
            }

            finishTutorialCoroutine = null;

            // Make sure that all server requests are finished before switching to the game
            while (ServerDataManager.Instance.RequestsInQueue() > 0)
            {
                yield return new WaitForSeconds(1);
            }
            
            // Reloads the first scene in the build list.
            Application.LoadLevel(0);
        }
    }
}
