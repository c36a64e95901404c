using System;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using ZALVATIA;
using JetBrains.Annotations;
using UI;
using UI.Screens;
using UnityEngine;
using Tutorial;

namespace Zeus.UI
{
    [LocalizationRequired]
    public abstract class ScreenBase : MonoBehaviour
    {
        public UIState state;
        protected UIManager uiManager;
        private bool readyToExit = true;
        protected bool otherObjections = false;
        protected bool animatingOut = false;
        private bool exitAnimationFinished = false;

        public bool EnableNavbarOnStart = true;

        public bool ReadyToExit
        {
            get { return readyToExit; }
            protected set { readyToExit = value; }
        }

        public virtual void SetupScreen(UIState uiState, UIManager uiManager)
        {
            state = uiState;
            // The gacha screen never runs the delayed popup chain.
            if (gameObject.GetComponent<GachaScreenUI>() == null)
            {
                StartCoroutine(ShowDelayedPopups());
            }
            this.uiManager = uiManager;
        }

        protected virtual void StateChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        public virtual void RequestProfileUpdate()
        {
            if (gameObject.GetComponent<GachaScreenUI>() == null)
            {
                StartCoroutine(ShowDelayedPopups());
            }
        }

        private IEnumerator ShowDelayedPopups()
        {
            // Set before the wait, so it stays set even when a later check stops the coroutine.
            ClansManager.Instance.DelayAppCeremony = true;
            yield return new WaitForSeconds(0.5f);  //Wait for screens to initialise
            
            // An open popup, an unfinished tutorial or an active unlock tutorial stops the whole
            // chain for this run.
            if (PopupManager.Instance.CurrentPopup != null)
            {
                yield break;
            }
            if (!TutorialController.Instance.isTutorialFinished())
            {
                yield break;
            }
            ClanUnlockTutorialUI tutorialClans = FindObjectOfType<ClanUnlockTutorialUI>();
            EventsUnlockTutorialUI tutorialEvents = FindObjectOfType<EventsUnlockTutorialUI>();
            if (tutorialClans != null)
            {
                yield break;
            }
            if (tutorialEvents != null)
            {
                yield break;
            }

            // The unlock checks queue ceremonies before the chain below, so InvokeUnlockCeremony
            // can pick them up in the same pass.
            CheckForClanUnlock();
            CheckForEventsUnlock();

            // Each check queues its popup and stops the chain; news are shown only if nothing else is due
            if (!MigrationManager.Instance.CheckMigrationPopupDue()
                && !RequestRatingPopup.CheckIfPopupDue()
                && !SeasonsManager.Instance.InvokeUnlockCeremony() // check if a new leaderboard season just opened up
                && !ClansManager.Instance.InvokeUnlockCeremony() // check if the clan squad was just unlocked
                && !LeaguesManager.Instance.InvokeDelayedPopups() // check if we were delaying any ceremonies or popups (ex: shows the league entry popup)
                && !ClansManager.Instance.InvokeAppCeremony() // check clan notifications (with vfx) if any happened
                && !SeasonsManager.Instance.InvokeMissedPopups()) // play user missed popups if any
            {
                MonoSingletonAuto<NewsManager>.Instance.InvokeNewsPopup();// queues popup
            }

        }

        public virtual void StartScreen()
        {
            state.PropertyChanged += StateChanged;
            gameObject.SetActive(true);
        }

        public virtual void StopScreen(bool clearRenderBuffer)
        {
            Animator animator = GetComponent<Animator>();
            if(animator != null)
            {
                // Only animators with an "Exit" parameter run the exit sequence. Otherwise
                // ReadyToExit is left unchanged.
                if(animator.parameters.Any(p => p.name == "Exit"))
                {
                    // Movement is blocked and ReadyToExit stays false until WaitForExitAnimation
                    // completes.
                    uiManager.PreventMove();
                    ReadyToExit = false;
                    animatingOut = true;
                    animator.SetTrigger("Exit");

                    ParticleSystem[] particles = transform.GetComponentsInChildren<ParticleSystem>();
                    foreach(ParticleSystem p in particles)
                    {
                        p.Stop();
                    }

                    StartCoroutine(WaitForExitAnimation(clearRenderBuffer));
                }
            }

            // Runs right away, so StateChanged is no longer called while the exit animation plays.
            state.PropertyChanged -= StateChanged;
        }

        // Called by animation event;
        public void ExitAnimationFinished()
        {
            exitAnimationFinished = true;
        }

        private IEnumerator WaitForExitAnimation(bool clearRenderBuffer)
        {
            Animator animator = GetComponent<Animator>();
            // The clip info at the start of the exit is kept as a reference for the check inside
            // the loop.
            var state = animator.GetCurrentAnimatorClipInfo(0);
            bool exitedTimeSet = false;
            DateTime exitedTime = DateTime.MinValue;

            while (!exitAnimationFinished)
            {
                //If animator is in idle state, mark the animation as finished
                if (exitedTimeSet == false && ((state.GetHashCode() == animator.GetCurrentAnimatorClipInfo(0).GetHashCode()) || animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1 < 0.99f))
                {
                    exitedTime = DateTime.Now;
                    exitedTimeSet = true;
                }

                //If animator is in clip state for more than 2 seconds, stop waiting
                if (exitedTimeSet)
                {
                    // A fallback: once the timer starts, waiting ends after 2000 ms even if no
                    // animation event arrives.
                    if ((DateTime.Now - exitedTime).TotalMilliseconds > 2000)
                    {
                        ExitAnimationFinished();
                    }
                }

                yield return new WaitForEndOfFrame();
            }

            animatingOut = false;
            // Subclasses set otherObjections to keep the screen from exiting after the animation
            // ends.
            if (!otherObjections)
            {
                ReadyToExit = true;
            }
            if (clearRenderBuffer) //this was moved here because fading out screens would cause a glitch where the idle buffer (that was the base for their anim) is shown
            {
                GL.Clear(false, true, Color.black); //removes garbage in the render buffer
            }
        }

        private static void CheckForClanUnlock()
        {
            if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank >= MetaConstsManager.metaConsts.rankForClans)
            {
                // The ceremony is queued on every check until another part of the code sets the
                // "HasUnlockedClans" preference.
                bool hasJustUnlockedClans = PlayerPrefsHelper.ReadBool("HasUnlockedClans", false);
                if (!hasJustUnlockedClans)
                {
                    ClansManager.Instance.QueueUnlockCeremony();
                }
            }
        }

        private static void CheckForEventsUnlock()
        {
            if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank >= MetaConstsManager.metaConsts.rankForEvents)
            {
                bool hasJustUnlockedClans = PlayerPrefsHelper.ReadBool("HasUnlockedEvents", false);
                if (!hasJustUnlockedClans)
                {
                    SeasonsManager.Instance.QueueUnlockCeremony();
                }
            }
        }
        
        public virtual void HandleDeepLink(Uri dlParams)
        {
            
        }
    }
}
