/*
 * Polls the server for in-game notifications while the Frontend scene is active, shows the unseen
 * ones one at a time, and reports them as consumed. IngameNotifPolling sends the hash of the
 * stored response. ReceiveIngameNotifications replaces the stored set only when the hash differs.
 * The request callback starts ShowInGameNotifications, which reads whatever set is stored, waits
 * until the screen is free, shows grouped entries, then hands the batch to ConsumeNotifications.
 * UICoroutineIsRunning holds the next poll until a display pass ends.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zeus.UI;

public class IngameNotificationsManager : MonoSingletonAuto<IngameNotificationsManager>
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(IngameNotificationsManager));

	private ResponseIngameNotifications notifications = new ResponseIngameNotifications();

	/// <summary>
	/// IDs already handled. ConsumeNotifications adds every ID in a batch, including types never
	/// shown, so later passes skip them; nothing here clears it.
	/// </summary>
	private HashSet<MetaID> shownMessages = new HashSet<MetaID>();

	/// <summary>
	/// Set by forceCheckNotification to cut the current poll wait short; reset at the top of each
	/// poll iteration.
	/// </summary>
	private bool forceNotification;

	/// <summary>
	/// True while ShowInGameNotifications runs; the poll loop waits on it so display passes never
	/// overlap.
	/// </summary>
	private bool UICoroutineIsRunning;

	/// <summary>
	/// True when meta constants are not loaded, the feature is switched off, or the tutorial is
	/// incomplete.
	/// </summary>
	private bool NotificationsDisabled()
	{
		if (MetaConstsManager.metaConsts == null)
		{
			return true;
		}
		if (!MetaConstsManager.metaConsts.ingameNotifEnabled)
		{
			return true;
		}
		if (Tutorial.TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile()))
		{
			return true;
		}
		return false;
	}

	public void StartChatFeedPolling()
	{
		if (!NotificationsDisabled())
		{
			// Started by name so that StopCoroutine with the same name can stop it.
			StartCoroutine("IngameNotifPolling");
		}
	}

	public void StopChatFeedPolling()
	{
		if (!NotificationsDisabled())
		{
			StopCoroutine("IngameNotifPolling");
		}
	}

	private bool FrontendScreen()
	{
		return SceneManager.GetActiveScene().name.Equals("Frontend");
	}

	/// <summary>
	/// Returns true when a notification can be shown: the scene is Frontend, no popup is open, and
	/// the screen is neither gacha nor card upgrade.
	/// </summary>
	private bool NotificationsNotVisible()
	{
		UIManager uIManager = UnityEngine.Object.FindObjectOfType<UIManager>();
		return FrontendScreen() && PopupManager.Instance.CurrentPopup == null && !uIManager.currentScreen.Equals("GachaScreenUI") && !uIManager.currentScreen.Equals("CardUpgradeUI");
	}

	private IEnumerator IngameNotifPolling()
	{
		yield return new WaitForSeconds(2f);
		Logger.DebugFormat("[INGAME NOTIF] - starting the polling coroutine...");
		// The loop ends once the scene leaves Frontend; polling then needs StartChatFeedPolling
		// again.
		while (FrontendScreen())
		{
			yield return new WaitWhile(() => UICoroutineIsRunning);
			forceNotification = false;
			// Only the stored hash is sent; the callback gets just an error flag and reads the
			// stored notifications itself.
			MonoSingletonAuto<ProfileManager>.Instance.RequestIngameNotifications(notifications.Hash, delegate(bool err)
			{
				if (err)
				{
					Logger.DebugFormat("[INGAME NOTIF] - failed to fetch the messages: network error.");
				}
				else if (FrontendScreen())
				{
					Logger.DebugFormat("[INGAME NOTIF] - received messages - updating the UI...");
					StartCoroutine(ShowInGameNotifications());
				}
				else
				{
					Logger.DebugFormat("[INGAME NOTIF] - received an update, but the screen has been destroyed. Ignoring");
				}
			});
			int ingameNotifPollRateSec = MetaConstsManager.metaConsts.ingameNotifPollRateSec;
			Logger.DebugFormat("[INGAME NOTIF] - checking for new messages with period {0} seconds.", ingameNotifPollRateSec);
			yield return StartCoroutine(waitForSeconds(ingameNotifPollRateSec));
		}
		Logger.DebugFormat("[INGAME NOTIF] - stopping the polling coroutine...");
	}

	public void forceCheckNotification()
	{
		forceNotification = true;
	}

	/// <summary>
	/// Subtracts each frame's deltaTime until the time runs out or forceNotification is set, then
	/// keeps waiting while the gacha or card upgrade screen is open. With a 30 second rate at 60
	/// fps this is about 1800 frames.
	/// </summary>
	private IEnumerator waitForSeconds(float seconds)
	{
		while ((seconds -= Time.deltaTime) > 0f && !forceNotification)
		{
			yield return null;
		}
		while (MonoSingleton<GlobalMenuController>.Instance != null && MonoSingleton<GlobalMenuController>.Instance.uiManager != null && (MonoSingleton<GlobalMenuController>.Instance.uiManager.currentScreen == "GachaScreenUI" || MonoSingleton<GlobalMenuController>.Instance.uiManager.currentScreen == "CardUpgradeUI"))
		{
			yield return null;
		}
	}

	/// <summary>
	/// An unchanged hash keeps the existing object, so its entries are not replaced.
	/// </summary>
	public void ReceiveIngameNotifications(ResponseIngameNotifications notifications)
	{
		if (!NotificationsDisabled() && !this.notifications.Hash.Equals(notifications.Hash))
		{
			this.notifications = notifications;
		}
	}

	private IEnumerator ShowInGameNotifications()
	{
		if (NotificationsDisabled())
		{
			yield break;
		}
		UICoroutineIsRunning = true;
		foreach (ResponseIngameNotification item in GroupBy(notifications.Notifications))
		{
			if (shownMessages.Contains(item.InternalID))
			{
				continue;
			}
			// Rechecks every 2 seconds until nothing blocks the display.
			while (!NotificationsNotVisible())
			{
				yield return new WaitForSeconds(2f);
			}
			// The returned value is yielded so Unity can wait on it before the next entry.
			yield return MonoSingleton<GlobalMenuController>.Instance.getNotificationController().showInGameNotification(item);
		}
		// The full array is consumed, not the grouped list, so every member of a group is marked.
		ConsumeNotifications(notifications.Notifications);
		UICoroutineIsRunning = false;
	}

	/// <summary>
	/// Keeps unseen chat and quest entries and groups them by the first string joined with the
	/// second, or with an empty string when there is one. Each group yields one entry with the
	/// first member's ID, type, strings and ints, the last member's timestamp, and the group size
	/// as count. Three chat entries with strings A and B become one entry with count 3. Each entry
	/// needs at least one string.
	/// </summary>
	private List<ResponseIngameNotification> GroupBy(ResponseIngameNotification[] notifications)
	{
		MetaUTF8String emptyString = new MetaUTF8String(string.Empty);
		List<ResponseIngameNotification> result = (from n in notifications
			where (n.NotifType == IngameNotifType.ChatMessage || n.NotifType == IngameNotifType.QuestsUpdated) && !shownMessages.Contains(n.InternalID)
			select n into g
			group g by (string)g.Strs[0] + (string)((g.Strs.Length <= 1) ? emptyString : g.Strs[1]) into g
			select new ResponseIngameNotification
			{
				InternalID = g.First().InternalID,
				NotifType = g.First().NotifType,
				Strs = g.First().Strs,
				TimeStamp = g.Last().TimeStamp,
				Ints = g.First().Ints,
				count = g.Count()
			}).ToList();
		return result;
	}

	private void ConsumeNotifications(ResponseIngameNotification[] Notifications)
	{
		List<ResponseIngameNotification> chatMessageIDs = (from n in Notifications
			where n.NotifType == IngameNotifType.ChatMessage && !shownMessages.Contains(n.InternalID)
			select n).Distinct().ToList();
		// Cards are claimed only when the player is not in a clan.
		if (!ClansManager.IsInAClan())
		{
			foreach (ResponseIngameNotification item in chatMessageIDs)
			{
				ClaimCards(item);
			}
		}
		// IDs of unseen chat and quest entries sent to the server to consume.
		List<MetaID> list = (from n in Notifications
			where (n.NotifType == IngameNotifType.ChatMessage || n.NotifType == IngameNotifType.QuestsUpdated) && !shownMessages.Contains(n.InternalID)
			select n.InternalID).Distinct().ToList();
		if (list.Count != 0)
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestConsumeIngameNotifications(list, delegate(bool err)
			{
				if (err)
				{
					Logger.WarnFormat("Failed to consume {0} in-game notifications", chatMessageIDs.Count);
				}
				else
				{
					Logger.DebugFormat("Consumed {0} in-game notifications", chatMessageIDs.Count);
				}
			});
		}
		// Runs after the request is sent and whatever its result, so failed consumes are not
		// retried here.
		foreach (ResponseIngameNotification responseIngameNotification in Notifications)
		{
			shownMessages.Add(responseIngameNotification.InternalID);
		}
	}

	/// <summary>
	/// Uses the second string as the chat message ID. On success the third string names the card
	/// and the first int is appended, giving a subject such as friendlyID_3. Decks are refetched
	/// after every outcome.
	/// </summary>
	private void ClaimCards(ResponseIngameNotification messageID)
	{
		MetaID chatMessageID = new MetaID((string)messageID.Strs[1]);
		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelAcceptReward(true, chatMessageID, delegate(bool err)
		{
			if (err)
			{
				Logger.WarnFormat("[CARD REQUESTS/DONATIONS] [{0}] Failed to accept the reward", messageID);
			}
			else if (ClanFeedManager.NOT_CLAN_MEMBER_ERR == MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString())
			{
				Logger.WarnFormat("[CARD REQUESTS/DONATIONS] [{0}] Failed to accept the reward: player is not a member of this clan", messageID);
			}
			else if (ClanFeedManager.CHAT_MSG_NOT_FOUND_ERR == MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString())
			{
				Logger.WarnFormat("[CARD REQUESTS/DONATIONS] [{0}] Failed to accept the reward: chat message not found", messageID);
			}
			else
			{
				GameCardDefinition gameCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<GameCardDefinition>((string)messageID.Strs[2]);
				string subject = gameCardDefinition.friendlyID + "_" + messageID.Ints[0].ToString();
				AnalyticsEvents.ClanEvent evt = AnalyticsEvents.ClanEvent.ClanInteractionReceived(subject, null);
				MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.ClanAccount);
				MonoSingletonAuto<Analytics>.Instance.Send(evt, null);
			}
			Logger.DebugFormat("Cards claimed: {0}", messageID);
			MonoSingletonAuto<ProfileManager>.Instance.FetchDecks(false);
		});
	}
}
