using System;
using UnityEngine;

/// <summary>
/// Receives the support desk's (Helpshift's) messages from the device. ConversationStartedAction is run, once, when
/// the next conversation the player opens is started (a report sent, see ReportMessagePopup).
/// </summary>
public class HelpshiftDelegateReceiver : MonoBehaviour
{
    public static Action ConversationStartedAction;

    public void newConversationStartedWithMessage(string message)
    {
        Action started = ConversationStartedAction;
        ConversationStartedAction = null;
        if (started != null)
        {
            started();
        }
    }
}
