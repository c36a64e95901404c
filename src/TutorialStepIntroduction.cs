/*
 * Introduction step that blocks frontend loading and hides the game UI, then completes after
 * yielding a single frame.
 */
using System.Collections;
using UnityEngine;

public class TutorialStepIntroduction : TutorialStep
{
    public TutorialStepIntroduction()
    {
        StateFlags = Tutorial.TutorialController.StateFlags.PreventFrontendLoad | Tutorial.TutorialController.StateFlags.HideGameUI;
    }

    public override string StepName { get { return "Introduction"; } }

    public override IEnumerator Execute(System.Action earlyComplete)
    {
        yield return null;
    }
}
