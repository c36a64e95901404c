/*
 * Shows a popup for reporting a player, a clan name or a chat message, and on confirmation opens a
 * help conversation that carries the report as tags and a description dictionary. DisplayPopup
 * creates at most one popup at a time, held in the static instance until OnDestroy clears it. The
 * static reportedUsers list is shared by every popup. An offender ID is added to it only when the
 * conversation-started action fires, and later popups for that ID show an already-reported message
 * instead of the report form.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// One report: its kind, the reported offender, and, for chat abuse, the message reference that
/// goes into the report description.
/// </summary>
public class ReportDesc
{
    public ReportType type;

    public string offenderName;
    public string offenderID;

    /// <summary>
    /// Read by setupDescription only when type is ChatAbuse.
    /// </summary>
    public Message chatMessage;

    public class Message
    {
        public string reportedMessage;
        public string clanID;
        public string messageID;
    }
}

public class ReportMessagePopup : AbstractPopupController
{
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Button reportButton;
    [SerializeField] private GameObject reportBox;
    [SerializeField] private GameObject confirmationPopup;
    const string prefabPath = "UIScreensTemp/Popup/ReportMessagePopup";

    private ReportDesc reportDesc;
    private Action completeCallback;
    private static ReportMessagePopup instance = null;

    /// <summary>
    /// Indexed by the integer value of ReportType in onReport, so entries 0, 1 and 2 are the tags
    /// sent for enum values 0, 1 and 2.
    /// </summary>
    private string[] reportTags = new string[] { "chat_abuse", "username_abuse", "clanname_abuse" };
    private List<KeyValuePair<string, string>> descriptionMap = new List<KeyValuePair<string, string>>();

    //There are some issues with the way ReportMessagePopup is created, so just for now global vars everywhere
    private static List<string> reportedUsers = new List<string>();

    /// <summary>
    /// While a popup is already open the call does nothing, so the report and callback of the
    /// second call are dropped.
    /// </summary>
    public static void DisplayPopup(ReportDesc report, Action callback = null)
    {
        if (instance == null)
        {
            instance = Instantiate(Resources.Load<ReportMessagePopup>(prefabPath));
            instance.initialise(report, callback);
            PopupManager.LaunchPopup(instance);
        }
    }

    /// <summary>
    /// List.Find yields null when nothing matches, and IsNullOrEmpty turns that into true; a
    /// recorded ID gives false.
    /// </summary>
    public static bool canReportUser(string offenderID)
    {
        string matchingID = reportedUsers.Find(delegate (string element) { return element == offenderID; });
        return string.IsNullOrEmpty(matchingID);
    }

    void initialise(ReportDesc report, Action callback = null)
    {
        completeCallback = callback;
        // Already-reported path: returns before reportDesc is stored and before the button
        // listeners are added, so the form is hidden and only the confirmation text shows.
        if (!canReportUser(report.offenderID))
        {
            reportBox.SetActive(false);
            confirmationPopup.SetActive(true);
            LocalisedTextMeshPro locTextMesh = confirmationPopup.GetComponentInChildren<LocalisedTextMeshPro>();
            locTextMesh.LocalisedKey = "social.report.already.reported";
            return;
        }
        confirmationPopup.SetActive(false);

        reportDesc = report;

        string titleString = string.Empty;
        // UserNameAbuse gets the player text, while chat and clan-name reports share the clan
        // text; the offender name is passed as the lookup argument.
        switch (report.type)
        {
            case ReportType.UserNameAbuse:
                titleString = "social.report.player.body"; break;
            case ReportType.ChatAbuse:
            case ReportType.ClanNameAbuse:
                titleString = "social.report.clan.body"; break;
            default:
                Debug.LogError("unknown type");
                // For an unknown type, Debug.Break pauses the editor player and titleString stays
                // empty.
                Debug.Break();
                break;
        }
        titleText.text = LocalisationManager.Instance.LookupString(titleString, reportDesc.offenderName);

        // Listeners added here are removed in CloseButtonPressed.
        cancelButton.onClick.AddListener(onCancel);
        reportButton.onClick.AddListener(onReport);
    }

    private void OnDisable()
    {
        // Hides the confirmation panel whenever the popup is disabled.
        confirmationPopup.SetActive(false);
    }

    private void OnDestroy()
    {
        // Clears the static slot so that DisplayPopup can create a new popup.
        instance = null;
    }

    private void onCancel()
    {
        CloseButtonPressed();
    }

    public void onThankYou()
    {
        CloseButtonPressed();
    }

    private Dictionary<string, object> setupDescription()
    {
        // Capacity 7 matches the largest case: four reporter and offender entries plus three chat
        // entries.
        Dictionary<string, object> desc = new Dictionary<string, object>(7);

        ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;

        desc.Add("ReporterName", profileManager.GetName());
        desc.Add("ReporterID", profileManager.AdminID());
        desc.Add("OffenderName", reportDesc.offenderName);
        desc.Add("OffenderID", reportDesc.offenderID);

        // chatMessage must be set for ChatAbuse reports, since its fields are read here.
        if (reportDesc.type == ReportType.ChatAbuse)
        {
            desc.Add("OffendingMessage:", reportDesc.chatMessage.reportedMessage);
            desc.Add("OffendingMessageID:", reportDesc.chatMessage.messageID);
            desc.Add("ClanID:", reportDesc.chatMessage.clanID);
        }
        return desc;
    }

    void onReport()
    {
        string[] tags = new string[] { reportTags[(int)reportDesc.type] };

        // Overwrites the static action on each report, so the offender ID is recorded only when
        // the conversation actually starts, not when the button is pressed.
        HelpshiftDelegateReceiver.ConversationStartedAction = delegate ()
        {
            reportedUsers.Add(reportDesc.offenderID);
        };

        // Only ClanNameAbuse uses the clan placeholder; chat and username reports use the player
        // one.
        string title = LocalisationManager.Instance.LookupString(
            reportDesc.type == ReportType.ClanNameAbuse ?  //is it clan?
            "support.report.placeholder.clan" :          //yes
            "support.report.placeholder.player",         //no
            reportDesc.offenderName);

        Dictionary<string, object> config = Boot.BootManager.GatherGenericProperties("report-popup", string.Empty, title, setupDescription(), tags);
        // Drops this key from the generic properties before the conversation is shown.
        config.Remove("showSearchOnNewConversation");

        Boot.BootManager.help.showConversation(config);

        // Closes right after requesting the conversation, without waiting for it to start;
        // recording the offender relies only on the delegate set above.
        requestComplete();
    }

    void requestComplete()
    {
        CloseButtonPressed();
    }

    /// <summary>
    /// Runs the completion callback first, then detaches both button listeners, then lets the base
    /// controller close.
    /// </summary>
    public override void CloseButtonPressed()
    {
        if (completeCallback != null)
            completeCallback();
        cancelButton.onClick.RemoveAllListeners();
        reportButton.onClick.RemoveAllListeners();

        base.CloseButtonPressed();
    }
}
