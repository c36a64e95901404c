/*
 * Sample tutorial step that hides the frontend UI and turns off the battle button while it runs.
 * It logs its progress through a one-second wait and then a wait for a finished touch.
 */
using System;
using System.Collections;
using UnityEngine;

public class TutorialStepExample : TutorialStep
{
    public const string ExampleMessage = "ExampleMessage";

    private string WaitForMessage;

    public TutorialStepExample()
    {
        StateFlags = Tutorial.TutorialController.StateFlags.HideFrontEndUI | Tutorial.TutorialController.StateFlags.DeactivateBattleButton;
    }

    public override string StepName { get { return "Example"; } }

    /// <summary>
    /// Clears WaitForMessage once a matching message arrives, after the base class has handled the
    /// message.
    /// </summary>
    public override void RecieveMessage(string message, params object[] parameters)
    {
        base.RecieveMessage(message, parameters);

        if (WaitForMessage == message)
        {
            WaitForMessage = null;
        }
    }

    public override IEnumerator Execute(Action earlyComplete)
    {
        Debug.Log("Started Tutorial Example");

        // Wait for 1 second
        Debug.Log("Waiting 1 second...");
        yield return new WaitForSeconds(1.0f);
        Debug.Log("Wait complete");

        // Wait for the user to tap the screen
        Debug.Log("Waiting for tap ...");
        // Yields one frame at a time until the first touch reaches its Ended phase, so the step
        // moves on when a tap is released rather than when it starts.
        while (!(Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Ended))
        {
            yield return null;
        }

        // The tap has happened
        Debug.Log("The user tapped!");

        Debug.Log("Waiting for message '" + ExampleMessage + "' ...");
        Debug.Log("Message '" + ExampleMessage + "' recieved!");

        Debug.Log("Ending the Tutorial Example");
    }
}
