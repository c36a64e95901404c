/*
 * Polls meta-server data on a throttle, driven by callers invoking one of three poll levels. Each
 * level routes its update methods through ExecuteIfUnpolledForSeconds, which keeps one last-run
 * time per method shared by all levels, so a run at any level counts toward every level's
 * interval. The last level that ran is kept in type. Light polls do nothing once a regular or
 * complete poll has set it, regular polls do nothing once a complete poll has set it, and
 * PausePolling stops all three. A successful mail update chains into auto-gift acceptance, clan
 * and event unlock checks and a DataUpdated notification carrying the current level name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Handles polling important meta-server info that needs to update without user interaction
/// </summary>
public static class RoutinePolling
{
    #region Script handling
    //The 3 polling types
    //Light: Only polls important data like chest and odd rewards
    //Regular: Polls meta essentials
    //Complete: Polls everything
    static string type;
    /// <summary>
    /// Values stored in type and handed to DataUpdated listeners.
    /// </summary>
    const string lightPoll = "light";
    const string regularPoll = "regular";
    const string completePoll = "complete";

    public static void PerformLightPoll()
    {
        if (PausePolling)
            return;

        // An unset type lets the first light poll through; once a regular or complete poll has set
        // type, light polls return here.
        if (!string.IsNullOrEmpty(type) && type != lightPoll)
            return;

        type = lightPoll;
        ExecuteIfUnpolledForSeconds(360, UpdateMail);
        ExecuteIfUnpolledForSeconds(360, CheckForUnhandledRewards);
        ExecuteIfUnpolledForSeconds(120, UpdateFriends);

        // Leagues are checked every 5 seconds while there is no active league or it has expired by
        // server time; otherwise light polls leave them alone.
        if (LeaguesManager.Instance.ActiveLeague == null || LeaguesManager.Instance.ActiveLeague.ExpireTime < ProfileManager.Instance.GetServerTime())
            ExecuteIfUnpolledForSeconds(5, UpdateLeagues);

        // Same rule for seasons: a missing or past expiry triggers a check every 5 seconds.
        if (SeasonsManager.Instance.seasonInfo.SeasonExpiry == null || SeasonsManager.Instance.seasonInfo.SeasonExpiry.IsInThePast())
            ExecuteIfUnpolledForSeconds(5, UpdateSeasons);
    }

    public static void PerformRegularPoll()
    {
        if (PausePolling)
            return;

        // A light type is overwritten, but once type is complete this poll does nothing.
        if (type == completePoll)
            return;

        type = regularPoll;
        ExecuteIfUnpolledForSeconds(120, CheckForUnhandledRewards);
        ExecuteIfUnpolledForSeconds(30, UpdateMail);
        ExecuteIfUnpolledForSeconds(60, NewsManager.Instance.UpdateNews);

        // Unlike the light poll, a missing league falls to the 60-second branch; only an active
        // league that has expired by server time is rechecked every 5 seconds.
        if (LeaguesManager.Instance.ActiveLeague != null && LeaguesManager.Instance.ActiveLeague.ExpireTime < ProfileManager.Instance.GetServerTime())
            ExecuteIfUnpolledForSeconds(5, UpdateLeagues);
        else
            ExecuteIfUnpolledForSeconds(60, UpdateLeagues);

        // Same split for seasons: a known expiry in the past gives 5 seconds, a missing or future
        // expiry gives 60.
        if (SeasonsManager.Instance.seasonInfo.SeasonExpiry != null && SeasonsManager.Instance.seasonInfo.SeasonExpiry.IsInThePast())
            ExecuteIfUnpolledForSeconds(5, UpdateSeasons);
        else
            ExecuteIfUnpolledForSeconds(60, UpdateSeasons);

        ExecuteIfUnpolledForSeconds(30, UpdateFriends);
    }

    public static void PerformCompletePoll()
    {
        if (PausePolling)
            return;

        // Runs whenever polling isn't paused and uses the shortest intervals, but the shared
        // timestamps still apply: mail fetched by a regular poll 2 seconds earlier is skipped,
        // since 2 is not more than 3.
        type = completePoll;
        ExecuteIfUnpolledForSeconds(3, UpdateMail);
        ExecuteIfUnpolledForSeconds(3, UpdateFriends);

        ExecuteIfUnpolledForSeconds(10, NewsManager.Instance.UpdateNews);
        ExecuteIfUnpolledForSeconds(10, CheckForUnhandledRewards);
        ExecuteIfUnpolledForSeconds(10, UpdateLeagues);
        ExecuteIfUnpolledForSeconds(10, UpdateSeasons);
    }

    /// <summary>
    /// Raised from UpdateUI with whatever level is in type when the callback fires.
    /// </summary>
    public static event Action<string> DataUpdated;
    /// <summary>
    /// When true, all three poll methods return before touching type or calling anything.
    /// </summary>
    public static bool PausePolling = false;

    /// <summary>
    /// Notifies listeners that polled data has been updated
    /// </summary>
    static void UpdateUI()
    {
        if (DataUpdated != null)
            DataUpdated(type);
    }

    /// <summary>
    /// Keyed by delegate; delegates for the same static method compare equal, so each update method
    /// keeps one entry across all poll levels.
    /// </summary>
    static Dictionary<Action, float> lastCheckTime = new Dictionary<Action, float>();

    /// <summary>
    /// Ensures the method was not executed more recently than the given amount of seconds
    /// </summary>
    /// <param name="seconds"></param>
    /// <param name="method"></param>
    static void ExecuteIfUnpolledForSeconds(float seconds, Action method)
    {
        // A method never run gets float.MinValue, which makes the elapsed time enormous, so its
        // first call always runs.
        var lastTime = lastCheckTime.ContainsKey(method) ? lastCheckTime[method] : float.MinValue;
        // Strictly greater: with seconds 30 and a last run at 100, the method runs again only once
        // unscaledTime passes 130. Unscaled time keeps intervals independent of Time.timeScale.
        if (UnityEngine.Time.unscaledTime - lastTime > seconds)
        {
            method();
            // The time is stored after method returns, which for the request-based methods is when
            // the request goes out, not when the reply arrives; a method that throws leaves no
            // entry and is retried on the next poll.
            lastCheckTime[method] = UnityEngine.Time.unscaledTime;
        }
    }
    #endregion

    /// <summary>
    /// Updates the global and personal mail that should be displayed in the meta
    /// </summary>
    static void UpdateMail()
    {
        // The post box is fetched only after global post succeeds; a failure at either step skips
        // the UI update and every follow-up check.
        ProfileManager.Instance.RequestGlobalPost(err =>
        {
            if (!err)
                ProfileManager.Instance.RequestPostBox(error =>
                {
                    if (error)
                        return;

                    // Listeners are notified before auto gifts are actioned; CheckForAutoGifts
                    // notifies again for each accepted message.
                    UpdateUI();
                    CheckForAutoGifts();
                    ClansManager.Instance.CheckForApplicationUpdate();
                    CheckForClanUnlock();
                    CheckForEventsUnlock();
                });
        });
    }

    static void CheckForClanUnlock()
    {
        // The flag is only read here, so the ceremony is queued on every successful mail update
        // while rank meets the threshold and the stored flag is false.
        if (ProfileManager.Instance.GetProfile().PlayerRank >= MetaConstsManager.metaConsts.rankForClans)
        {
            //Check if this is a freshly unlocked clan
            var unlocked = PlayerPrefsHelper.ReadBool("HasUnlockedClans", false);
            if (!unlocked)
                ClansManager.Instance.QueueUnlockCeremony();
        }
    }

    static void CheckForEventsUnlock()
    {
        // Same pattern as CheckForClanUnlock, using the events rank threshold, the events flag and
        // the seasons manager's ceremony.
        if (ProfileManager.Instance.GetProfile().PlayerRank >= MetaConstsManager.metaConsts.rankForEvents)
        {
            //Check if this is a freshly unlocked tournaments
            var unlocked = PlayerPrefsHelper.ReadBool("HasUnlockedEvents", false);
            if (!unlocked)
                SeasonsManager.Instance.QueueUnlockCeremony();
        }
    }

    /// <summary>
    /// Searches for mail that should be automatically accepted and accepts it
    /// </summary>
    static void CheckForAutoGifts()
    {
        // Union merges the Rewards and Default groups and drops duplicates, so a message in both
        // is actioned once per pass.
        var messages = ProfileManager.Instance.GetMessages(MetaMessage.InBoxGroup.Rewards).Union(ProfileManager.Instance.GetMessages(MetaMessage.InBoxGroup.Default));
        foreach (var message in messages)
        {
            if (message.AutoAction)
            {
                // Friend-accept messages are tracked first, with Strs[1] sent as the analytics
                // value; the log in the callback reads Strs[2], so these messages carry at least
                // three strings.
                if (message.MsgType == MetaMessageType.MsgTypeFriendRequestAccept)
                {
                    UserAcquisition.Instance.trackEvent(UserAcquisitionEvent.SocialEvent);
                    Analytics.Instance.Send(AnalyticsEvents.Standard.SocialEvent(AnalyticsEvents.Standard.SocialInteractionTypes.InviteAcceptedGame, "invite_tab", 1, (string)message.Strs[1]));
                }

                UnityEngine.Debug.Log("Accepting contents of message: " + (string)message.Strs.FirstOrDefault());
                // A profile request and a separate action-post request go out for each auto-action
                // message.
                ProfileManager.Instance.RequestProfile();
                ProfileManager.Instance.RequestActionPost(new[] { message.InternalID }, errorOccurred =>
                {
                    UnityEngine.Debug.LogFormat("Fetching Rewards: {0} Success: {1}", message.Strs[2], !errorOccurred);
                    UpdateUI();
                });
            }
        }
    }

    /// <summary>
    /// Finds all rewards that should have been claimed and claims them
    /// </summary>
    static void CheckForUnhandledRewards()
    {
        // Cards of type arenaReward count as unclaimed rewards and are all sold in a single
        // request.
        var cards = ProfileManager.Instance.GetCards("arenaReward");
        if (cards.Count > 0)
        {
            UnityEngine.Debug.LogFormat("Handling {0} rewards", cards.Count);
            ProfileManager.Instance.RequestSellCards(cards.Select(c => c.IID).ToArray(),
            error =>
            {
                if (!error)
                {
                    UnityEngine.Debug.LogFormat("Handling {0} rewards: Success", cards.Count);
                    UpdateUI();

                    // On success one GameFinishedEvent reaches the achievement system per batch,
                    // however many cards were sold.
                    AchievementEvent gameCompleted = new GameFinishedEvent();
                    gameCompleted.Init();
                    AchievementManager.Instance.TriggerEvent(gameCompleted);
                }
                else
                    UnityEngine.Debug.LogFormat("Handling {0} rewards: Failure", cards.Count);
            });
        }
    }

    static void UpdateLeagues()
    {
        // The callback only logs whether an error occurred.
        ProfileManager.Instance.RequestPersonalLeague(error => { UnityEngine.Debug.LogFormat("Was Error: {0}", error); });
    }

    static void UpdateSeasons()
    {
        SeasonsManager.Instance.UpdateSeasons();
    }

    static void UpdateFriends()
    {
        // The callback ignores the result, errors included.
        FriendsManager.Instance.GetFriends(err => { });
    }
}
