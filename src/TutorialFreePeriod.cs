/*
 * Frontend tutorial step that runs the base step, waits for the startup screen and refreshes its
 * backend-driven data, then waits until the GameLauncher scene is loaded. It sends one funnel
 * analytics event when the frontend is found and another when the launcher is ready.
 */
using System;
using System.Collections;
using UI.Screens;
using UnityEngine;
using UnityEngine.Events;

public class TutorialFreePeriod : Tutorial.FrontendTutorialStep
{
    [SerializeField] private FunnelEvents FrontendFound;
    [SerializeField] private FunnelEvents PeriodFinishedEvent;

    public override IEnumerator Execute(Action earlyComplete)
    {
        // Load frontend
        yield return base.Execute(earlyComplete);
        yield return WaitForScreen("NewStartupUI");
        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FrontendFound), null);

        StartupUI startupScreen = null;

        // Retries after each waitTimer yield until a StartupUI appears under the Canvas that
        // FindObjectOfType returns.
        while (startupScreen == null)
        {
            startupScreen = FindObjectOfType<Canvas>().GetComponentInChildren<StartupUI>();
            yield return waitTimer;
        }

        startupScreen.UpdateBackendControlledData();

        // Load launcher
        while(!UnityEngine.SceneManagement.SceneManager.GetSceneByName("GameLauncher").isLoaded)
        {
            yield return waitTimer;
        }

        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PeriodFinishedEvent), null);
    }

    public override string StepName { get { return "Free Period"; } }
}
