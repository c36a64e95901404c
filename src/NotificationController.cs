/*
 * Shows in-game notifications for received cards and quest progress, then waits until the shown
 * notification finishes animating. showInGameNotification refreshes the navbar and sends the
 * notification by type to the controller that GlobalMenuController returns, then waits on this
 * instance's active flag. Showing a notification sets active and records which object is on
 * screen. OnNotificiationDropDown animates the quest progress bar, and
 * NotificationAnimationComplete hides the recorded object and clears active, which ends the wait.
 */
using System.Collections;
using DG.Tweening;
using Fabric;
using log4net;
using TMPro;
using UnityEngine;
using Zeus.UI;

public class NotificationController : MonoBehaviour
{
	[SerializeField] private Animator NotifAnimator;

    [UnityEngine.HeaderAttribute("In-game message")]
    [SerializeField] private GameObject NotifObject;
	[SerializeField] private TextMeshProUGUI NotifText;

    [UnityEngine.HeaderAttribute("In-game quest message")]
    [SerializeField]
    private QuestNotificaton questNotificaton;

    /// <summary>
    /// Object that NotificationAnimationComplete hides: NotifObject for cards, or the quest
    /// notification object.
    /// </summary>
    private GameObject activeNotification;

	/// <summary>
	/// Set when a notification is shown and cleared only by NotificationAnimationComplete; the wait
	/// loop in showInGameNotification polls it.
	/// </summary>
	private bool active;

    public IEnumerator showInGameNotification(ResponseIngameNotification notification)
    {
        var navBar = FindObjectOfType<NavbarController>();
        if (navBar != null)
        {
            navBar.UpdateBackendControlledData();
        }

        switch (notification.NotifType)
        {
            case IngameNotifType.CardsReceived:
                // Without a CartelMember nothing is shown and active is not set, so the wait below
                // ends at once unless an earlier notification is still on screen.
                if (ProfileManager.Instance.CartelMember != null)
                {
                    MonoSingleton<GlobalMenuController>.Instance.getNotificationController().showCardNotification(notification);
                }
                break;
            case IngameNotifType.QuestsUpdated:
                MonoSingleton<GlobalMenuController>.Instance.getNotificationController().showQuestUpdateNotification(notification);
                break;
            default:
                Logger.Error("unknown notification type " + notification.NotifType);
                break;
        }

        // Yields one frame at a time, so the caller's coroutine resumes only after the
        // animation-complete callback clears active.
        while (active)
        {
            yield return null;
        }
    }

    private void showCardNotification(ResponseIngameNotification notification)
    {
        // Strs[2] is the card definition id; Strs[0], count and the card's localised friendly name
        // fill the message placeholders.
        var gameCard = CardDefinitionManager.Instance.CardDefinition<GameCardDefinition>((string)notification.Strs[2]);

        NotifObject.SetActive(true);
        NotifText.text = LocalisationManager.Instance.LookupString("ingame.notif.cards.received", notification.Strs[0], notification.count, LocalisationManager.Instance.LookupString(gameCard.GetBaseCard().friendlyName));
        NotifAnimator.SetTrigger("ShowNotification");

        active = true;
        activeNotification = NotifObject;
    }

    private void showQuestUpdateNotification(ResponseIngameNotification notification)
    {
        var quest = QuestManager.Instance.findQuest((string)notification.Strs[0]);

        if (quest != null)
        {
            // Claimed quests return here without setting active, so the caller does not wait.
            if (quest.Claimed)
            {
                return;
            }
            NotifAnimator.SetTrigger("ShowNotification");
            questNotificaton.notificationObject.SetActive(true);
            questNotificaton.titleText.SetText(quest.SubTitle);
            // Ints[0] and Ints[1] are the old and new progress; with 3, 5 and a target amount of
            // 10 the text reads "3 / 10" and the bar starts at 0.3.
            questNotificaton.previousProgress = (float)notification.Ints[0];
            questNotificaton.targetProgress = (float)notification.Ints[1];
            questNotificaton.targetAmount = quest.TargetAmount;
            active = true;
            activeNotification = questNotificaton.notificationObject;
            questNotificaton.progressText.text = LocalisationManager.Instance.FormatIntToString(notification.Ints[0]) + " / " + LocalisationManager.Instance.FormatIntToString((int)questNotificaton.targetAmount);
            questNotificaton.progressBar.SetFill(questNotificaton.previousProgress / questNotificaton.targetAmount);
        }
    }

    public void OnNotificiationDropDown(float seconds)
    {
        questNotificaton.particles.gameObject.SetActive(true);
        questNotificaton.particles.Play(true);
        StartCoroutine(showProgress(seconds));
    }

    private IEnumerator showProgress(float seconds)
    {
        float t = 0;
        var target = " / " + LocalisationManager.Instance.FormatIntToString((int)questNotificaton.targetAmount);
        Fabric.EventManager.Instance.PostEvent("ui_quests_barIncrease");

        // Lerps from old to new progress over the given seconds; with 2 seconds, at t = 1 the
        // progress is 4, shown as "4 / 10" with fill 0.4.
        while (t < seconds)
        {
            var progress = Mathf.Lerp(questNotificaton.previousProgress, questNotificaton.targetProgress, t / seconds);
            questNotificaton.progressText.text = LocalisationManager.Instance.FormatIntToString(Mathf.RoundToInt(progress)) + target;
            questNotificaton.progressBar.SetFill(progress / questNotificaton.targetAmount);

            t += Time.deltaTime;
            yield return null;
        }

        // The loop can exit before reaching the exact end value, so the final text and fill are
        // set here explicitly.
        questNotificaton.progressText.text = LocalisationManager.Instance.FormatIntToString(Mathf.RoundToInt(questNotificaton.targetProgress)) + target;
        questNotificaton.progressBar.SetFill(questNotificaton.targetProgress / questNotificaton.targetAmount);

        // The completed bar sprite is used only when the new progress reaches the target, but the
        // particle effect below plays whenever it is assigned.
        if (questNotificaton.onProgressComplete.progressBar != null && questNotificaton.targetProgress >= questNotificaton.targetAmount)
        {
            questNotificaton.progressBar.fillingPart.sprite = questNotificaton.onProgressComplete.progressBar;
        }

        if (questNotificaton.onProgressComplete.particleEffect != null)
        {
            questNotificaton.onProgressComplete.particleEffect.gameObject.SetActive(true);
            questNotificaton.onProgressComplete.particleEffect.Play(true);
        }
    }

    public void NotificationAnimationComplete()
    {
        // Throws if no notification was shown first, because activeNotification is then still
        // null.
        activeNotification.SetActive(false);
		active = false;
    }

    private static readonly ILog Logger = LogManager.GetLogger(typeof(NotificationController));
}
