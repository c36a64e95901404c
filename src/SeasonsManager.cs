using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The season (the battle-chip race that the season cash-in ends): the season as the backend last sent it (its
/// "SeasonInfo" line, asked for by UpdateSeasons): its index, start, end and expiry, and the player's highest
/// battle-chip total in it and the tier that reached; the season's tiers (the "SeasonDefinitions.JSON" data file:
/// the battle chips each tier needs and the chest it gives); and whether the events unlock ceremony waits to be shown.
/// </summary>
public class SeasonsManager
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SeasonsManager));

    /// <summary>A season as the backend sends it.</summary>
    public class SeasonInfo
    {
        public int SeasonIndex;

        public ServerTime SeasonStartDate;

        public ServerTime SeasonEndDate;

        /// <summary>When the season's results are gone; null before the first reply.</summary>
        public ServerTime SeasonExpiry;

        /// <summary>The player's highest battle-chip total in this season.</summary>
        public long CurrentHighScore;

        /// <summary>The season tier the player has reached; -1 for none.</summary>
        public int CurrentTier = -1;
    }

    /// <summary>The season's tiers as SeasonDefinitions.JSON holds them, lowest first.</summary>
    public class SeasonDefinitions
    {
        public class Tier
        {
            /// <summary>The battle-chip high score that reaches this tier.</summary>
            public int reqChips;

            /// <summary>The chest this tier gives (a ChestCardDefinition friendly id).</summary>
            public string reward;
        }

        public Tier[] tiers = new Tier[0];
    }

    private const string DefinitionsFile = "SeasonDefinitions.JSON";

    private static SeasonsManager m_inst;

    public static SeasonsManager Instance
    {
        get
        {
            if (m_inst == null)
            {
                m_inst = new SeasonsManager();
            }
            return m_inst;
        }
    }

    private bool needToShowCeremony;

    /// <summary>Season popups that came due while they could not be shown, oldest first.</summary>
    private readonly List<Func<AbstractPopupController>> missedPopups = new List<Func<AbstractPopupController>>();

    /// <summary>The season, blank until the backend has sent one.</summary>
    public SeasonInfo seasonInfo { get; private set; }

    /// <summary>The season's tiers; none until the data file has come.</summary>
    public SeasonDefinitions definition { get; private set; }

    private bool definitionRequested;

    /// <summary>The ended season whose cash-in has been offered, -1 for none.</summary>
    private int cashInOffered = -1;

    /// <summary>The tier the player has reached in this season.</summary>
    public int currentTier
    {
        get { return seasonInfo.CurrentTier; }
    }

    /// <summary>When the current season ends (its end date, else its expiry, else now).</summary>
    public ServerTime CurrentSeasonEndTime
    {
        get
        {
            if (seasonInfo.SeasonEndDate != null)
            {
                return seasonInfo.SeasonEndDate;
            }
            return seasonInfo.SeasonExpiry ?? new ServerTime(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime());
        }
    }

    private SeasonsManager()
    {
        seasonInfo = new SeasonInfo();
        definition = new SeasonDefinitions();
        MonoSingletonAuto<ServerDataManager>.Instance.RegisterResponseHandler("SeasonInfo", ApplySeasonInfo);
    }

    /// <summary>Asks the backend for the current season (and, the first time, for the season's tiers).</summary>
    public void UpdateSeasons()
    {
        if (!definitionRequested)
        {
            definitionRequested = true;
            MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(DefinitionsFile, ApplyDefinitions);
            MonoSingletonAuto<ServerDataManager>.Instance.DrainRequestedDataFiles(null, error => definitionRequested = !error);
        }
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("seasonInfo", new CardMessageMulti(), null, null);
    }

    private void ApplySeasonInfo(JsonData line)
    {
        if (line == null || !line.IsObject)
        {
            return;
        }
        SeasonInfo previous = seasonInfo;
        try
        {
            seasonInfo = JsonMapper.ToObject<SeasonInfo>(line.ToJson()) ?? new SeasonInfo();
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the season", e);
        }

        // A tier reached since the last reply shows the season's progress; a season that has ended offers its cash-in, once.
        SeasonInfo season = seasonInfo;
        if (previous.SeasonEndDate != null && previous.SeasonIndex == season.SeasonIndex && season.CurrentTier > previous.CurrentTier)
        {
            QueueMissedPopup(() => SeasonProgressPopupController.Launch(previous.CurrentHighScore, season.CurrentHighScore, previous.CurrentTier, season.CurrentTier));
        }
        if (season.SeasonEndDate != null && season.SeasonEndDate.IsInThePast() && cashInOffered != season.SeasonIndex)
        {
            cashInOffered = season.SeasonIndex;
            QueueMissedPopup(() => SeasonCashInPopupController.Launch());
        }
    }

    private void ApplyDefinitions(string data)
    {
        try
        {
            definition = JsonMapper.ToObject<SeasonDefinitions>(data) ?? new SeasonDefinitions();
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the season tiers", e);
        }
    }

    //==================================================================================
    // The events unlock ceremony, shown once the player's rank reaches the events
    //==================================================================================
    public void QueueUnlockCeremony()
    {
        needToShowCeremony = true;
    }

    public void UnqueueUnlockCeremony()
    {
        needToShowCeremony = false;
    }

    /// <summary>Launches the events unlock tutorial if it waits; true when it did (the screen shows nothing else then).</summary>
    public bool InvokeUnlockCeremony()
    {
        if (needToShowCeremony)
        {
            EventsUnlockTutorialUI.Launch();
            needToShowCeremony = false;
            return true;
        }
        return false;
    }

    //==================================================================================
    // Season popups the player missed (due while a battle or another popup was up)
    //==================================================================================
    public void QueueMissedPopup(Func<AbstractPopupController> createPopup)
    {
        missedPopups.Add(createPopup);
    }

    /// <summary>Queues the popups the player missed, oldest first; true when there was one.</summary>
    public bool InvokeMissedPopups()
    {
        bool launched = false;
        while (missedPopups.Count > 0)
        {
            Func<AbstractPopupController> createPopup = missedPopups[0];
            missedPopups.RemoveAt(0);
            AbstractPopupController popup = createPopup();
            if (popup != null)
            {
                PopupManager.LaunchPopup(popup);
                launched = true;
            }
        }
        return launched;
    }
}
