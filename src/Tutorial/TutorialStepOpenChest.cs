/*
 * Runs a tutorial step that waits for the startup screen and then guides the player through
 * opening one chest, the one whose FID is chestFid followed by "_0" or "_1". Execute drives a
 * small state machine: it looks up the coroutine for currentStep in stepMap, and each step
 * coroutine moves currentStep forward itself. Setup locks the chest buttons, HighlightChest finds
 * the matching chest, PresentUnlockTip points at it, HighlightUnlock leaves only the chest popup's
 * open-immediately button usable, and WaitOnGacha waits for the chest ceremony to end. The steps
 * share activeChest and chestUnlockPopup, and funnel analytics events are sent at the unlock
 * prompt, the chest opening and the end of the gacha.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;

namespace Tutorial
{
    public class TutorialStepOpenChest : FrontendTutorialStep
    {
        /// <summary>
        /// Funnel events can be set per chest in the inspector. HighlightUnlock sends
        /// ChestUnlockPrompted and ChestOpened, and WaitOnGacha sends GachaFinished.
        /// </summary>
        [SerializeField]
        private FunnelEvents ChestPopupShown = FunnelEvents.Chest1PopupShown;
        [SerializeField]
        private FunnelEvents ChestUnlockPrompted = FunnelEvents.Chest1UnlockPrompted;
        [SerializeField]
        private FunnelEvents ChestOpened = FunnelEvents.Chest1Opened;
        [SerializeField]
        private FunnelEvents GachaFinished = FunnelEvents.Gacha1Finished;

        /// <summary>
        /// Shown by HighlightChest only when its dialogueText is non-empty. The player dismisses it
        /// by releasing a mouse button.
        /// </summary>
        [SerializeField]
        private TutorialDialogueDesc dialogueDesc;

        /// <summary>
        /// Used only when TutorialiseChest is set. ReminderText is used only when ShowReminderText
        /// is set and TutorialiseChest is not.
        /// </summary>
        [SerializeField]
        private TutorialDialogueDesc chestDialogueDesc;
        [SerializeField]
        private TutorialDialogueDesc ReminderText;

        /// <summary>
        /// Countdown in WaitOnGacha before the tap-to-continue text appears. It restarts after each
        /// tap and on each new touch.
        /// </summary>
        [SerializeField]
        private float waitTimeForPersistentText = 5;

        /// <summary>
        /// Base chest id. CheckFID accepts this value with a "_0" or "_1" suffix.
        /// </summary>
        [SerializeField]
        private string chestFid;

        /// <summary>
        /// Card type read from the profile. If no matching chest is found and any card of this type
        /// passes EvaluateMetacardForUpgrade, HighlightChest skips straight to Complete.
        /// </summary>
        [SerializeField]
        private string CardTypeNeededFromChest = "creep";

        [SerializeField]
        private bool TutorialiseChest = false;

        [SerializeField]
        private bool ShowReminderText = false;

        /// <summary>
        /// Offset of the pointer from activeChest in PresentUnlockTip.
        /// </summary>
        private readonly Vector3 chestOffset = new Vector3(5f, 0.5f);
        private readonly Vector3 chestPopupOffset = new Vector3(10f, -0.14f);
        private readonly Vector3 closeOffset = new Vector3(730f, 0f);

        public override string StepName
        {
            get
            {
                return string.Format("Open Chest: {0}", chestFid);
            }
        }

        private bool isOpened;
        private bool mayOpenEarly;
        /// <summary>
        /// Set by CheckChests to the last matching chest it found. HighlightChest keeps polling
        /// while this is null.
        /// </summary>
        private RegularChestController activeChest;

        /// <summary>
        /// Exact match on two suffixed forms only. With chestFid "starter", "starter_0" and
        /// "starter_1" match, but "starter" and "starter_2" do not.
        /// </summary>
        private bool CheckFID(string text)
        {
            return (text == chestFid + "_0") || (text == chestFid + "_1");
        }

        /// <summary>
        /// Execute advances with ++currentStep, so steps run in declaration order. NUMBER_OF_STEPS
        /// has no entry in stepMap and only ends the loop.
        /// </summary>
        private enum Steps
        {
            Setup,
            HighlightChest,
            PresentUnlockTip,
            HighlightUnlock,
            WaitOnGacha,
            Complete,
            NUMBER_OF_STEPS
        }

        private Steps currentStep = Steps.Setup;
        private ChestPopupController chestUnlockPopup;
        /// <summary>
        /// Static, so every instance shares it. BuildSteps rebuilds it on each Execute, binding the
        /// delegates to the instance that is running.
        /// </summary>
        private static Dictionary<Steps, System.Func<IEnumerator>> stepMap;

        /// <summary>
        /// A step that returns without incrementing currentStep runs again on the next pass.
        /// Complete pushes currentStep to NUMBER_OF_STEPS, which ends the loop.
        /// </summary>
        public override IEnumerator Execute(System.Action earlyComplete)
        {
            yield return base.Execute(earlyComplete);

            yield return WaitForScreen("NewStartupUI");

            BuildSteps();

            // Reset so that running the step again starts from the first stage.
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
                { Steps.HighlightChest, HighlightChest },
                { Steps.PresentUnlockTip, PresentUnlockTip },
                { Steps.HighlightUnlock,  HighlightUnlock},
                { Steps.WaitOnGacha, WaitOnGacha },
                { Steps.Complete, Complete }
            };
        }

        /// <summary>
        /// Prepares the tutorial UI before any highlighting: parents the tutorial UI under the UI
        /// root, makes a pointer, disables the nav bar, locks all chest buttons and closes any
        /// chest popup that is already open.
        /// </summary>
        private IEnumerator Setup()
        {
            TutorialController.Instance.tutorialGameplayUI.transform.SetParent(uiManager.UIRoot, false);

            CreatePointer();
            // The pointer is created and placed far off at (1000, 1000), then hidden until
            // PresentUnlockTip aims it.
            PointAt(uiManager, TutorialPointer.States.UpLeft, new Vector3(1000, 1000));
            pointerInstance.State = TutorialPointer.States.None;
            StateFlags |= TutorialController.StateFlags.DisableNavBar;
            TutorialController.Instance.SetFlags(StateFlags);

            SetChestButtons(false);
            CloseEarlyPopup();
            ++currentStep;

            yield return null;
        }

        /// <summary>
        /// Polls once per end of frame until CheckChests finds a matching chest. If no match turns
        /// up, a frame can exit early to Complete, which happens when an upgradable card of
        /// CardTypeNeededFromChest already exists.
        /// </summary>
        private IEnumerator HighlightChest()
        {
            while (activeChest == null)
            {
                yield return new WaitForEndOfFrame();

                CheckChests();
                if (activeChest == null)
                {
                    //if the inactive chest present at startup doens't update
                    StartupUI startupScreen = GameObject.FindObjectOfType<StartupUI>();
                    startupScreen.UpdateBackendControlledData();
                }
                CheckChests();

                MetaCard[] creepCards = ProfileManager.Instance.Cards(CardTypeNeededFromChest);
                // True when at least one card passes EvaluateMetacardForUpgrade.
                bool shouldContinue = creepCards.Count(EvaluateMetacardForUpgrade) > 0;

                if (activeChest == null && shouldContinue)
                {
                    currentStep = Steps.Complete;
                    yield break;
                }
            }

            // Closes any chest popup first so the dialogue is not covered. It then waits for a
            // left or right mouse-button release.
            if (!string.IsNullOrEmpty(dialogueDesc.dialogueText))
            {
                CloseEarlyPopup();
                TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc, false, true);

                while (!Input.GetMouseButtonUp(0) && !Input.GetMouseButtonUp(1))
                {
                    yield return null;
                }

            }
            ++currentStep;
        }

        /// <summary>
        /// Shows at most one optional dialogue, then points at activeChest, enables only that
        /// chest's button and waits for a chest popup to become current.
        /// </summary>
        private IEnumerator PresentUnlockTip() 
        {
            pointerInstance.State = TutorialPointer.States.None;
            if (TutorialiseChest)
            {
                pointerInstance.State = TutorialPointer.States.None;
                TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(chestDialogueDesc, false, true);
                // Active character objects are moved to the "UI Fx" sorting layer while the
                // dialogue is up and are reset afterwards.
                TutorialCharacterAndText[] tutorialCharacters = GameObject.FindObjectsOfType<TutorialCharacterAndText>();
                foreach (TutorialCharacterAndText item in tutorialCharacters)
                {
                    if (item.gameObject.activeInHierarchy)
                    {
                        item.SetRedererLayer("UI Fx");
                    }
                }
                // Waits one frame before polling input, so a button release from the current frame
                // is not taken as the dismissal.
                yield return null;

                // Also blocks while any popup is current, so the dialogue outlasts any popup on
                // screen.
                while ((!Input.GetMouseButtonUp(0) && !Input.GetMouseButtonUp(1)) || PopupManager.Instance.CurrentPopup != null)
                {
                    yield return null;
                }

                foreach (TutorialCharacterAndText item in tutorialCharacters)
                {
                    item.ResetRenderLayer();
                }

                TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);
            }
            else if (ShowReminderText)
            {
                yield return null;
                pointerInstance.State = TutorialPointer.States.None;
                TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(ReminderText, false, true);

                TutorialCharacterAndText[] tutorialCharacters = GameObject.FindObjectsOfType<TutorialCharacterAndText>();

                foreach (TutorialCharacterAndText item in tutorialCharacters)
                {
                    if (item.gameObject.activeInHierarchy)
                    {
                        // Uses the "Popup UI Fx" layer here, not the "UI Fx" layer of the other
                        // branch.
                        item.SetRedererLayer("Popup UI Fx");
                    }
                }

                while (!Input.GetMouseButtonUp(0) && !Input.GetMouseButtonUp(1))
                {
                    yield return null;
                }

                foreach (TutorialCharacterAndText item in tutorialCharacters)
                {
                    item.ResetRenderLayer();
                }

                TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);
            }
            

            pointerInstance.State = TutorialPointer.States.None;

            PointAt(activeChest, TutorialPointer.States.UpLeft, chestOffset);
            activeChest.GetComponent<Button>().interactable = true;

            // Polls each frame until the current popup is a ChestPopupController.
            while (chestUnlockPopup == null)
            {
                AbstractPopupController currentPopup = PopupManager.Instance.CurrentPopup;
                chestUnlockPopup = currentPopup as ChestPopupController;

                yield return null;
            }

            // Both open buttons are locked and dismissal is blocked. HighlightUnlock then
            // re-enables only openImmediateButton.
            chestUnlockPopup.unlockButton.interactable = false;
            chestUnlockPopup.openImmediateButton.interactable = false;
            chestUnlockPopup.CanExitWithNoResponse = false;
            ++currentStep;
            yield return null;
        }

       /// <summary>
       /// Finds the chest popup again if needed and enables only its open-immediately button. If
       /// the popup's ChestFID fails CheckFID, currentStep is left unchanged, so Execute runs this
       /// step again.
       /// </summary>
       private IEnumerator HighlightUnlock()
        {
            while (chestUnlockPopup == null)
            {
                AbstractPopupController currentPopup = PopupManager.Instance.CurrentPopup;
                chestUnlockPopup = currentPopup as ChestPopupController;

                yield return null;
            }

            Button button = chestUnlockPopup.openImmediateButton;

            chestUnlockPopup.unlockButton.interactable = false;

            chestUnlockPopup.openImmediateButton.interactable = true;

            if (CheckFID(chestUnlockPopup.ChestFID))
            {
                button.interactable = true;
                chestUnlockPopup.CanExitWithNoResponse = false;
                // Aims the pointer at the target, state and offset given by the popup's own
                // pointAtDesc.
                PointAt(chestUnlockPopup.pointAtDesc.pointAt, chestUnlockPopup.pointAtDesc.state, chestUnlockPopup.pointAtDesc.offset);
                MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(ChestUnlockPrompted), null);

                // Ends once the popup object is destroyed, which Unity's overloaded equality
                // reports as null.
                while (chestUnlockPopup != null)
                {
                    yield return waitTimer;
                }

                MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(ChestOpened), null);
                pointerInstance.State = TutorialPointer.States.None;
                ++currentStep;
            }
        }

        /// <summary>
        /// Waits for the "GachaScreenUI" screen and its ChestViewerUI, then for that viewer to
        /// become active. While the viewer stays active, it shows tap-to-continue after a countdown
        /// and then waits for a tap.
        /// </summary>
        private IEnumerator WaitOnGacha()
        {
            ChestViewerUI gachaCeremony = null;
            while (gachaCeremony == null)
            {
                yield return new WaitForEndOfFrame();

                // Looks up uiManager again if it is missing, and checks the screen only on a later
                // frame.
                if (uiManager == null)
                {
                    uiManager = GameObject.FindObjectOfType<UIManager>();
                }
                else if (uiManager.currentScreen == "GachaScreenUI")
                {
                    GachaScreenUI gachaScreen = GameObject.FindObjectOfType<GachaScreenUI>();
                    gachaCeremony = gachaScreen.GetComponentInChildren<ChestViewerUI>();
                }
            }
            
            while (gachaCeremony.gameObject != null && !gachaCeremony.gameObject.activeSelf)
            {
                yield return waitTimer;
            }

            bool showTap = false;
            float wait = waitTimeForPersistentText;

            while (gachaCeremony != null && gachaCeremony.gameObject.activeSelf)
            {
                // Subtracts one frame's deltaTime on each pass. With the countdown at 5 and a
                // deltaTime of 0.02, the text appears after 250 passes.
                wait -= Time.deltaTime;
                // The float.Epsilon bound means the text appears once wait is zero or negative.
                if (!showTap && wait <= float.Epsilon)
                {
                    showTap = true;
                    TutorialController.Instance.tutorialGameplayUI.ShowTapToContinue(false);
                }

                if(showTap)
                {
                    // Blocks until a mouse button is released or the ceremony closes. It then
                    // hides the text and restarts the countdown.
                    while (!Input.GetMouseButtonUp(0) && !Input.GetMouseButtonUp(1) && gachaCeremony != null && gachaCeremony.gameObject.activeSelf)
                    {
                        yield return null;
                    }
                    wait = waitTimeForPersistentText;
                    showTap = false;
                    TutorialController.Instance.tutorialGameplayUI.HidePersistentText();

                }
                else if(Input.touchCount > 0)
                {
                    // Any new touch restarts the countdown, so the prompt appears only after a
                    // stretch without touches.
                    if (Input.touches.TrueForAny(t => t.phase == TouchPhase.Began))
                    {
                        wait = waitTimeForPersistentText;
                    }
                }
                
                yield return waitTimer;
            }
            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GachaFinished), null);
            ++currentStep;
        }

        /// <summary>
        /// Unlocks every chest button, marks the step completed, and moves currentStep past the
        /// last stage to end Execute's loop.
        /// </summary>
        private IEnumerator Complete()
        {
            SetChestButtons(true);

            Result = TutorialController.StepResult.Completed;

            ++currentStep;
            yield return null;
        }

        /// <summary>
        /// Chests with a null Chest are skipped. If several chests match, the last one found
        /// becomes activeChest. Non-matching chests are locked, and the button of the matching
        /// chest is left as it was.
        /// </summary>
        private void CheckChests()
        {
            RegularChestController[] chests = GameObject.FindObjectsOfType<RegularChestController>();
            foreach (RegularChestController chest in chests)
            {
                if (chest.Chest == null)
                {
                    continue;
                }

                if (CheckFID(chest.Chest.FID))
                {
                    activeChest = chest;
                }
                else
                {
                    chest.GetComponent<Button>().interactable = false;
                }
            }
        }

        /// <summary>
        /// levelUpCost entries have the form "id:number". The number is taken from the last entry
        /// whose id equals friendlyID, and it is compared with the floor of VS. For example, VS 3.7
        /// gives level 3 and "foo:2" gives cost 2, so the result is true. With no matching or
        /// parsable entry the cost stays 0, so the result is true for any level of 0 or more. A
        /// null list returns false.
        /// </summary>
        private bool EvaluateMetacardForUpgrade(MetaCard metacard)
        {
            CardDefinition cardDefinition = CardDefinitionManager.Instance.CardDefinition(metacard.FID);
            int upgradeCost = 0;
            int metacardLevel = Mathf.FloorToInt(metacard.VS);

            if (cardDefinition.levelUpCost == null)
            {
                return false;
            }

            foreach (string item in cardDefinition.levelUpCost)
            {
                string[] parts = item.Split(':');

                if (parts.Length == 2)
                {
                    if (parts[0] == cardDefinition.friendlyID)
                    {
                        int.TryParse(parts[1], out upgradeCost);
                    }
                }
            }

            return upgradeCost <= metacardLevel;
        }

        /// <summary>
        /// Sets interactable on the button of each chest that has a non-null Chest.
        /// </summary>
        private void SetChestButtons(bool state)
        {
            RegularChestController[] chests = GameObject.FindObjectsOfType<RegularChestController>();
            foreach (RegularChestController chest in chests)
            {
                if (chest.Chest == null)
                {
                    continue;
                }

                chest.GetComponent<Button>().interactable = state;
            }
        }

        /// <summary>
        /// If the current popup is a chest popup, this disables its open-immediately button
        /// component and presses close. chestUnlockPopup is left referring to that popup.
        /// </summary>
        private void CloseEarlyPopup()
        {
            AbstractPopupController currentPopup = PopupManager.Instance.CurrentPopup;
            chestUnlockPopup = currentPopup as ChestPopupController;
            if (chestUnlockPopup != null)
            {
                chestUnlockPopup.openImmediateButton.enabled = false;
                chestUnlockPopup.CloseButtonPressed();
            }
        }

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(TutorialStepOpenChest));
    }
}
