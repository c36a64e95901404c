/*
 * Builds the app's local push notifications and hands them to EPSNotificationManager for
 * scheduling. Init marks boot as done and registers this object as a notification task, and the
 * task's CanBeScheduled gate and Schedule callback then drive ScheduleLocalNotifications. While
 * the tutorial is unfinished, that method collects notifications from the tutorial builder alone.
 * Otherwise it merges the engagement, chest, league/season and quest builders, then caps how many
 * fire on each day. Delays are seconds from now, measured against DateTime.Now or the profile's
 * server time depending on the builder, and a static debug flag turns every schedule into a
 * 30-second test notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boot;
using UnityEngine;

/// <summary>
/// Implements INotificationTask explicitly, so OnTaskAdded, CanBeScheduled and Schedule are
/// reachable only through that interface, which is how EPSNotificationManager reaches them once
/// Init adds the task.
/// </summary>
public class LocalNotificationsManager : MonoSingleton<LocalNotificationsManager>, EPSNotificationManager.INotificationTask
{
    /// <summary>
    /// Stays false until Init runs; CanBeScheduled refuses while it is false, so nothing is
    /// scheduled before boot calls Init.
    /// </summary>
    private bool HasFinishedLoading;

    /// <summary>
    /// Fixed delays in seconds per notification kind, for example 6 hours is 21600, the chest
    /// reminder is 60 and LeaguesFinished is 15 minutes, 900 seconds. The chest builder reads the
    /// ChestReadyToBeUnlocked entry.
    /// </summary>
    private readonly Dictionary<LocalPn, double> notificationDelays = new Dictionary<LocalPn, double>
    {
        {LocalPn.Tutorial, new TimeSpan(6, 0, 0).TotalSeconds},
        {LocalPn.Reengagement1Day, new TimeSpan(24, 0, 0).TotalSeconds},
        {LocalPn.Reengagement3Days, new TimeSpan(72, 0, 0).TotalSeconds},
        {LocalPn.Reengagement7Days, new TimeSpan(168, 0, 0).TotalSeconds},
        {LocalPn.ChestReadyToBeUnlocked, new TimeSpan(0, 1, 0).TotalSeconds},
        {LocalPn.LeaguesFinished, new TimeSpan(0, 0, 15, 0).TotalSeconds}
    };

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(LocalNotificationsManager));

    /// <summary>
    /// Static, so once set by EnableDebugMode or by a NotificationStruct.DEBUG_Schedule call it
    /// applies to every later scheduling pass in the process.
    /// </summary>
    private static bool DEBUGMODE = false;

    /// <summary>
    /// Sets the flag before AddTask, so it is already true by the time the task is registered with
    /// the manager.
    /// </summary>
    public void Init()
    {
        HasFinishedLoading = true;
        EPSNotificationManager.Instance.AddTask(this);
    }

    private void Awake()
    {
        // Keeps the singleton across scene loads so the object registered as a task is not
        // destroyed with its scene.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Turning off stops dispatch (passing true) and then disables scheduling; turning on does the
    /// reverse order, resuming dispatch before re-enabling scheduling.
    /// </summary>
    public void EnableNotifications(bool value)
    {
        if (!value)
        {
            EPSNotificationManager.Instance.StopNotificationDispatch(true);
            EPSNotificationManager.Instance.EnableScheduling(false);
        }
        else
        {
            EPSNotificationManager.Instance.ResumeNotificationDispatch();
            EPSNotificationManager.Instance.EnableScheduling(true);
        }
    }

    private void ScheduleLocalNotifications()
    {
        var notifsToSchedule = CreateNotificationManifest();

        // collate notifications by day then schedule a limited number of notifications per day -
        // prioritising high val notifications first and then the soonest
        var groupedNotifications = notifsToSchedule.GroupBy(x => Math.Floor(x.SecondsFromNow / 86400.0));
        var notificationsToSchedule = new List<NotificationStruct>();
        // Groups are keyed by whole days from now: 90000 seconds floors to day 1 and 3600 to day
        // 0, while a negative delay such as -100 floors to day -1 and forms its own group.
        foreach (var notificationDay in groupedNotifications)
        {
            // Within a day, entries are ordered by NotificationPriority descending, then the
            // soonest first.
            var orderedDay = notificationDay
                .OrderByDescending(x =>
                    x.NotificationPriority)
                .ThenBy(x => x.SecondsFromNow)
                .ToList();
            // count is incremented before the test, so with localNotifsPerDay = 2 the first two
            // entries are scheduled and the third breaks the loop; a limit of 0 or less schedules
            // none for that day.
            int count = 0;
            foreach (var notif in orderedDay)
            {
                count++;
                if (count > MetaConstsManager.metaConsts.localNotifsPerDay)
                {
                    break;
                }

                // Debug mode replaces each entry's real delay with a 30-second one and appends the
                // intended time to its body.
                if (DEBUGMODE)
                {
                    notif.DEBUG_Schedule();
                }
                else
                {
                    notif.Schedule();
                }
            }
        }
    }

    private List<NotificationStruct> CreateNotificationManifest()
    {
        var manifest = new List<NotificationStruct>();

        // The null check on TutorialController.Instance also protects the tutorial builder, which
        // dereferences Instance without checking it.
        var profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();
        //register tutorial notifications if tutorial is in progress
        if (Tutorial.TutorialController.Instance != null && Tutorial.TutorialController.TutorialNotComplete(profile))
        {
            manifest.AddRange(CreateTutorialNotificationManifest());
        }
        else
        {
            // Each builder returns its own list; the per-day cap in ScheduleLocalNotifications
            // applies only after all of them are merged.
            manifest.AddRange(CreateEngagementNotificationManifest());
            manifest.AddRange(CreateChestNotificationManifest());
            manifest.AddRange(CreateLeagueAndSeasonNotificationsManifest());
            manifest.AddRange(CreateQuestNotificationsManifest());
        }

        return manifest;
    }

    private List<NotificationStruct> CreateTutorialNotificationManifest()
    {
        var profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();

        var manifest = new List<NotificationStruct>();

        // The stage indexes localNotificationStr, so a null array or a stage at or beyond its
        // length logs a warning and returns an empty list; an empty key for the stage returns an
        // empty list without a warning.
        if (Tutorial.TutorialController.Instance.localNotificationStr != null &&
            profile.TutorialStage < Tutorial.TutorialController.Instance.localNotificationStr.Length)
        {
            //create 4 tutorial notifications
            string tutorialString = Tutorial.TutorialController.Instance.localNotificationStr[profile.TutorialStage];

            if (!string.IsNullOrEmpty(tutorialString))
            {
                // The title key is the body key plus ".title"; both strings are looked up once and
                // shared by all four notifications.
                var title = LocalisationManager.Instance.LookupString(tutorialString + ".title");
                var body = LocalisationManager.Instance.LookupString(tutorialString);
                // i takes 0, 2, 4 and 6, giving noon on days 1, 3, 5 and 7 after today.
                for (int i = 0; i < 8; i += 2)
                {
                    var notification = new NotificationStruct(string.Empty, MakeStaticTimeInSeconds(1 + i, 12), title, body, "Unlock", null, 1, true);
                    manifest.Add(notification);
                }
            }
        }
        else
        {
            logger.Warn("LocalNotificationsManager: tutorial localisation keys are missing");
        }

        return manifest;
    }

    /// <summary>
    /// Measures from local DateTime.Now to the given hour on the day daysInFuture after today's
    /// midnight. Example: at 18:00, daysInFuture 1 and hour 12 give tomorrow 12:00, 18 hours or
    /// 64800 seconds; the result is negative once that moment has passed.
    /// </summary>
    private double MakeStaticTimeInSeconds(double daysInFuture, double hour)
    {
        DateTime futureDate = DateTime.Today.AddDays(daysInFuture);
        DateTime futureDateWithHour = futureDate.AddHours(hour);
        return (futureDateWithHour - DateTime.Now).TotalSeconds;
    }

    /// <summary>
    /// Drops the time part of date, adds hour and measures against local DateTime.Now, so a date of
    /// tomorrow 23:30 with hour 9 means tomorrow 09:00; the result is negative when that moment is
    /// already past.
    /// </summary>
    private double MakeStaticTimeInSeconds(DateTime date, double hour)
    {
        DateTime dateOnly = date.Date;
        DateTime dateTime = dateOnly.AddHours(hour);
        return (dateTime - DateTime.Now).TotalSeconds;
    }

    private List<NotificationStruct> CreateEngagementNotificationManifest()
    {
        var manifest = new List<NotificationStruct>();

        var profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();
        string heroName = MonoSingletonAuto<ProfileManager>.Instance.GetActiveHeroName();
        // Title and body are drawn independently at random for each weekday, so any of the six
        // titles can pair with any of the ten bodies.
        var notificationTitles = new[]
        {
            LocalisationManager.Instance.LookupString("local.notif.dayOne.Title.1"),
            LocalisationManager.Instance.LookupString("local.notif.dayOne.Title.2"),
            LocalisationManager.Instance.LookupString("local.notif.dayThree.Title.1"),
            LocalisationManager.Instance.LookupString("local.notif.dayThree.Title.2"),
            LocalisationManager.Instance.LookupString("local.notif.daySeven.Title.1"),
            LocalisationManager.Instance.LookupString("local.notif.daySeven.Title.2")
        };

        var notificationBodies = new[]
        {
            LocalisationManager.Instance.LookupString("local.notif.Reengage.1"),
            LocalisationManager.Instance.LookupString("local.notif.Reengage.2", heroName),
            LocalisationManager.Instance.LookupString("local.notif.Reengage.3", profile.Name),
            LocalisationManager.Instance.LookupString("local.notif.Reengage.4"),
            LocalisationManager.Instance.LookupString("local.notif.Reengage.5"),
            LocalisationManager.Instance.LookupString("local.notif.Reengage.6"),
            LocalisationManager.Instance.LookupString("local.notif.Reengage.7"),
            LocalisationManager.Instance.LookupString("local.notif.Reengage.8", profile.Name),
            LocalisationManager.Instance.LookupString("local.notif.Reengage.9", heroName, profile.Name),
            LocalisationManager.Instance.LookupString("local.notif.Reengage.10", profile.Name)
        };

        // DayOfWeek runs from Sunday = 0 to Saturday = 6, so this visits Monday through Friday,
        // adding at most one notification per weekday.
        for (var targetDay = DayOfWeek.Monday; targetDay <= DayOfWeek.Friday; targetDay++)
        {
            //figure out when the next notification will trigger for this weekday
            var timeUntilNextWeekday = SecondsUntilNextWeekday(targetDay);
            //offset the timer by 12h so it displays at noon.
            timeUntilNextWeekday += 12 * 3600;

            // For today's weekday SecondsUntilNextWeekday gives midnight minus now, zero or
            // negative, so after the 12-hour offset it fails this test and today is skipped even
            // before noon. Example: on Wednesday at 15:00, Friday gives 33 hours plus 12, 162000
            // seconds, and is kept; Wednesday gives -15 hours plus 12, -10800, and is dropped.
            if (timeUntilNextWeekday > 12 * 3600)
            {
                var notificationTitle =
                    notificationTitles[UnityEngine.Random.Range(0, notificationTitles.Length)];
                var notificationBodyIndex = UnityEngine.Random.Range(0, notificationBodies.Length);

                var notification =
                    new NotificationStruct(string.Empty, timeUntilNextWeekday, notificationTitle,
                        notificationBodies[notificationBodyIndex], "Unlock", null, 1, true);

                manifest.Add(notification);
            }
        }

        return manifest;
    }

    /// <summary>
    /// Adding 7 before the modulo keeps the day count in 0 to 6 when the target comes before today:
    /// today Wednesday (3), target Monday (1) gives (1 - 3 + 7) % 7 = 4 days. The result is seconds
    /// from now to that day's midnight.
    /// </summary>
    private double SecondsUntilNextWeekday(DayOfWeek targetDay)
    {
        DateTime today = DateTime.Today;
        int daysUntilNextWeekday = ((int) targetDay - (int) today.DayOfWeek + 7) % 7;
        DateTime nextWeekday = today.AddDays(daysUntilNextWeekday);
        return (nextWeekday - DateTime.Now).TotalSeconds;
    }

    private List<NotificationStruct> CreateChestNotificationManifest()
    {
        var manifest = new List<NotificationStruct>();

        var profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();

        //register notification for chests with a level up
        var chestCards = MonoSingletonAuto<ProfileManager>.Instance.GetCards("chest");
        // Only chests whose definition has a non-empty levelUpID and whose LevelUpTime is set get
        // a timed notification.
        foreach (var card in chestCards.Where(c =>
            !string.IsNullOrEmpty(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(c.FID).levelUpID) &&
            c.LevelUpTime != null))
        {
            string chestName =
                LocalisationManager.Instance.LookupString(
                    MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(card.FID)
                        .localisedName);
            double timeUntilUnlock = 0;

            // Unlock times from 09:00 to 21:59 are used as they are, measured against server time.
            // Earlier times move to 09:00 the same day, and 22:00 or later to 09:00 the next day,
            // measured against local time; an unlock at 23:15 becomes 09:00 the following day.
            if (card.LevelUpTime.Time().Hour >= 9 && card.LevelUpTime.Time().Hour < 22)
            {
                timeUntilUnlock = (card.LevelUpTime.Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime())
                    .TotalSeconds;
            }
            else
            {
                timeUntilUnlock = MakeStaticTimeInSeconds(card.LevelUpTime.Time().Hour >= 22 ? card.LevelUpTime.Time().AddDays(1) : card.LevelUpTime.Time(), 9);
            }

            // Math.Max turns an unlock time already in the past into a delay of 0 rather than a
            // negative one.
            var notification =
                new NotificationStruct(string.Empty, Math.Max(0, timeUntilUnlock),
                    LocalisationManager.Instance.LookupString("local.notif.chestReady.Title"),
                    LocalisationManager.Instance.LookupString("local.notif.chestReady.1", chestName), "Unlock", null, 1, true);

            manifest.Add(notification);
        }

        //if there are chests but none have a level up

        if (MonoSingletonAuto<ProfileManager>.Instance.GetCards("chest")
                .Any(c => !string.IsNullOrEmpty(MonoSingletonAuto<CardDefinitionManager>.Instance
                    .CardDefinition<ChestCardDefinition>(c.FID).levelUpID)) && manifest.Count == 0)
        {
            //generic reminder
            var notification =
                new NotificationStruct(string.Empty, notificationDelays[LocalPn.ChestReadyToBeUnlocked],
                    LocalisationManager.Instance.LookupString("local.notif.chest.unlock.title"),
                    LocalisationManager.Instance.LookupString("local.notif.chest.unlock"), "Unlock", null, 1, true);

            // Added only when some chest has a levelUpID yet no timed entry was produced above,
            // meaning none of those chests has a LevelUpTime; it uses the 60-second
            // ChestReadyToBeUnlocked delay. The test runs before the free-chest entries are added,
            // so those never suppress it.
            manifest.Add(notification);
        }

        //if there is a free chest being made, at it's time to open
        var fChestCards = MonoSingletonAuto<ProfileManager>.Instance.Cards("misc")
            .Where(c => c.FID == "miscFreeGacha_0")
            .Where(c => c.LevelUpTime != null)
            .ToList();
        // Free chests are matched by the exact FID miscFreeGacha_0 among the misc cards and need a
        // LevelUpTime; each is timed against server time, with past times clamped to 0.
        foreach (var card in fChestCards)
        {
            var timeSpanUntilUnlock = card.LevelUpTime.Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
            
            var notification =
                new NotificationStruct(string.Empty, Math.Max(0, timeSpanUntilUnlock.TotalSeconds),
                    LocalisationManager.Instance.LookupString("local.notif.freeChest.Title"),
                    LocalisationManager.Instance.LookupString("local.notif.freeChest.1"), "Unlock", null, 1, true);

            manifest.Add(notification);
        }

        return manifest;
    }

    private List<NotificationStruct> CreateLeagueAndSeasonNotificationsManifest()
    {
        var manifest = new List<NotificationStruct>();

        var profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();

        // Profiles without leagues unlocked get no season or league notifications.
        if (!profile.LeaguesUnlocked) return manifest;

        DateTime seasonEndDate = SeasonsManager.Instance.CurrentSeasonEndTime.Time();
        // Subtracting 24 hours keeps the time of day, which MakeStaticTimeInSeconds then drops, so
        // the final-day notice lands at noon on the day before the season ends; its delay is
        // negative if that noon has passed.
        DateTime seasonEndDateOnly = seasonEndDate - new TimeSpan(24, 0, 0);
        double todayAt12Pm = MakeStaticTimeInSeconds(seasonEndDateOnly, 12);

        NotificationStruct lastDayOfSeasonNotification = new NotificationStruct(string.Empty, todayAt12Pm,
            LocalisationManager.Instance.LookupString("local.notif.seasons.final.day.Title"),
            LocalisationManager.Instance.LookupString("local.notif.seasons.final.day"), "Unlock", null, 1, true);
        manifest.Add(lastDayOfSeasonNotification);

        //new season nofication

        var newSeasonAt12Pm = MakeStaticTimeInSeconds(seasonEndDate, 12);
        // The new-season notice, at noon on the season end date, is kept only when it is more than
        // 12 hours away.
        if (newSeasonAt12Pm > 12 * 3600)
        {
            // The body key depends on whether the season ends on a Sunday, with every other end
            // day using the Monday text; the title key is the same either way.
            string seasonDateString = seasonEndDate.DayOfWeek == DayOfWeek.Sunday
                ? "local.notif.seasons.new.sunday"
                : "local.notif.seasons.new.monday";
            NotificationStruct seasonDayNotification = new NotificationStruct(string.Empty, newSeasonAt12Pm,
                LocalisationManager.Instance.LookupString("local.notif.seasons.new.sunday.title"),
                LocalisationManager.Instance.LookupString(seasonDateString), "Unlock", null, 1, true);
            manifest.Add(seasonDayNotification);
        }


        // The comparison below is on full DateTime values, so only a league end exactly equal to
        // the season end is skipped; a different time on the same day still gets its own notices.
        if (LeaguesManager.Instance.ActiveLeague != null)
        {
            DateTime leagueEndTime = LeaguesManager.Instance.ActiveLeague.ExpireTime;
            DateTime leagueEndDate12AmPm = leagueEndTime - new TimeSpan(24, 0, 0);
            //check to see if league end is different to season end, we do not want to send two notification at the same time.
            if (leagueEndDate12AmPm != seasonEndDateOnly)
            {
                double leagueEnding = MakeStaticTimeInSeconds(leagueEndDate12AmPm, 12);

                var leagueEndingNotification = new NotificationStruct(string.Empty, leagueEnding,
                    LocalisationManager.Instance.LookupString("local.notif.leagueEnding.Title"),
                    LocalisationManager.Instance.LookupString("local.notif.leagueEnding.1"), "Unlock", null, 1, true);
                manifest.Add(leagueEndingNotification);

                // The league-starting notice is at noon on the league end date and, like the
                // new-season one, is kept only when more than 12 hours away.
                var leagueReady = MakeStaticTimeInSeconds(leagueEndTime, 12);
                if (leagueReady > 12 * 3600)
                {
                    NotificationStruct leagueReadyNotification = new NotificationStruct(string.Empty, leagueReady,
                        LocalisationManager.Instance.LookupString("local.notif.leagueStarting.title.3"),
                        LocalisationManager.Instance.LookupString("local.notif.leagueStarting.3"), "Unlock", null, 1, true);
                    manifest.Add(leagueReadyNotification);
                }
            }
        }

        return manifest;
    }

    private List<NotificationStruct> CreateSocialNotificationsManifest()
    {
        var manifest = new List<NotificationStruct>();

        // While the span to the next request time is positive this returns an empty list;
        // otherwise one notification is built with that span's seconds, zero or negative, as its
        // delay.
        if (ClanFeedManager.Instance.GetNextRequestTime().SpanToServer().TotalSeconds > 0)
        {
            //not available yet
            return manifest;
        }

        var notification = new NotificationStruct(string.Empty,
            ClanFeedManager.Instance.GetNextRequestTime().SpanToServer().TotalSeconds,
            LocalisationManager.Instance.LookupString("local.notif.social.requestAvailable.title"),
            LocalisationManager.Instance.LookupString("local.notif.social.requestAvailable"), "Unlock", null, 1, true);
        manifest.Add(notification);

        return manifest;
    }

    private List<NotificationStruct> CreateQuestNotificationsManifest()
    {
        var manifest = new List<NotificationStruct>();
        // Only the quest at index 0 is consulted, and its refresh time decides when new quests are
        // announced.
        var quest = MonoSingletonAuto<QuestManager>.Instance.getQuest(0);
        if (quest != null)
        {
            var nextExpireTime = quest.getRefreshTime();

            double questsAvailableSeconds = 0;

            //If outside daytime hours, default to 6pm
            if (nextExpireTime.Hour > 9 && nextExpireTime.Hour < 22)
            {
                // Refresh hours 10 to 21 are used as they are, measured against server time.
                questsAvailableSeconds =
                    (nextExpireTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime()).TotalSeconds;
            }
            else if (nextExpireTime.Hour < 9)
            {
                // Before 09:00 the notice moves to 18:00 the same day; a refresh in hour 9 matches
                // no branch, stays at 0 and is dropped by the 12-hour test below.
                questsAvailableSeconds = MakeStaticTimeInSeconds(nextExpireTime, 18);
            }
            else if (nextExpireTime.Hour > 21)
            {
                // Hours 22 and 23 move the notice to 18:00 the next day, so a refresh at 23:00
                // Monday becomes Tuesday 18:00.
                DateTime tomorrowNextExpireTime = nextExpireTime.AddDays(1);
                questsAvailableSeconds = MakeStaticTimeInSeconds(tomorrowNextExpireTime, 18);
            }


            // Notices due within 12 hours are not scheduled; a refresh at 14:00 when it is now
            // 10:00 is 4 hours away and dropped.
            if (questsAvailableSeconds > 12 * 3600)
            {
                var body = new[]
                {
                    LocalisationManager.Instance.LookupString("local.notif.new.quest.1"),
                    LocalisationManager.Instance.LookupString("local.notif.new.quest.2"),
                    LocalisationManager.Instance.LookupString("local.notif.new.quest.3")
                };
                int bodyIndex = UnityEngine.Random.Range(0, body.Length);

                NotificationStruct notification = new NotificationStruct(string.Empty, questsAvailableSeconds,
                    LocalisationManager.Instance.LookupString("local.notif.new.quest.1.title"), body[bodyIndex],
                    "Unlock", null, 1, true);
                manifest.Add(notification);
            }
        }

        return manifest;
    }

    public static void EnableDebugMode()
    {
        DEBUGMODE = true;
    }

    void EPSNotificationManager.INotificationTask.OnTaskAdded(EPSNotificationManager mgr)
    {
    }

    /// <summary>
    /// The checks run in order (boot finished, PushNotifs positive, user permission), and
    /// short-circuiting means permission is not queried when PushNotifs is 0 or less.
    /// </summary>
    bool EPSNotificationManager.INotificationTask.CanBeScheduled()
    {
        if (!HasFinishedLoading)
        {
            logger.Debug("Not scheduling Notifications because boot has not finished");
            return false;
        }

        return MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PushNotifs > 0 &&
               MonoSingleton<EPSNotificationManager>.Instance.HasUserPermission();
    }

    void EPSNotificationManager.INotificationTask.Schedule(EPSNotificationManager mgr)
    {
        logger.Debug("BootManager: re-scheduling the local push notifications");
        ScheduleLocalNotifications();
    }

    /// <summary>
    /// A reference type despite its name, so DEBUG_Schedule's changes to Body and SecondsFromNow
    /// stay on the instance it is called on.
    /// </summary>
    private class NotificationStruct
    {
        public enum Priority
        {
            High,
            Low
        }

        public double SecondsFromNow;
        public string Title;
        public string Body;
        public string Action;
        private Dictionary<string, string> UserInfo;
        public int BadgeCount;
        public bool TextAlreadyLocalised;
        public string UserID = string.Empty;
        /// <summary>
        /// The constructor never assigns it, so it keeps the default High, the first enum member
        /// with value 0.
        /// </summary>
        public Priority NotificationPriority;

        public NotificationStruct(string UserID, double SecondsFromNow, string Title, string Body, string Action,
            Dictionary<string, string> UserInfo, int BadgeCount = 0, bool TextAlreadyLocalised = false)
        {
            this.UserID = UserID;
            this.SecondsFromNow = SecondsFromNow;
            this.Title = Title;
            this.Body = Body;
            this.Action = Action;
            this.UserInfo = UserInfo;
            this.BadgeCount = BadgeCount;
            this.TextAlreadyLocalised = TextAlreadyLocalised;
        }

        public static void ScheduleNotfication(NotificationStruct notif)
        {
            // Passes every field to EPSNotificationManager and logs the returned id with the body
            // and delay; the logged day count uses the same floor-by-86400 as the daily grouping.
            int notifID = MonoSingleton<EPSNotificationManager>.Instance.ScheduleLocalNotification(notif.UserID,
                notif.SecondsFromNow, notif.Title,
                notif.Body, notif.Action, notif.UserInfo, notif.BadgeCount, notif.TextAlreadyLocalised);

            Debug.Log("NOTIFICATION MANAGER: " + "Attempted to Schedueled a notification with data: " + notif.Body +
                      " in " + notif.SecondsFromNow + " seconds (" + Math.Floor(notif.SecondsFromNow / 86400.0) +
                      " days) " + "\n " +
                      "Returned with value " + notifID);
        }

        public void Schedule()
        {
            ScheduleNotfication(this);
        }

        public void DEBUG_Schedule()
        {
            // Shows the intended fire time, server time plus the delay truncated to whole seconds,
            // in the body, then schedules the notification 30 seconds from now.
            DEBUGMODE = true;
            var timeformanager = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
            DateTime fireTime = timeformanager + new TimeSpan(0, 0, (int)SecondsFromNow);
            Body +=  " DEBUG: This notification would have been displayed at: " +fireTime;
            SecondsFromNow = 30;
                
            ScheduleNotfication(this);
        }
    }

    /// <summary>
    /// Notification kinds used as the keys of notificationDelays.
    /// </summary>
    private enum LocalPn
    {
        Tutorial,
        Reengagement1Day,
        Reengagement3Days,
        Reengagement7Days,
        ChestReadyToOpen,
        ChestReadyToBeUnlocked,
        FreeChestReady,
        ShieldChestReadyToBeFilled,
        LeaguesFinished
    }
}
