using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The player's league (the weekly gold race among a group of players): the active league as the backend last sent
/// it in answer to ProfileManager.RequestPersonalLeague (its "PersonalLeague" line: the players' rankings, this
/// player's rank, when it ends and the reward expected), how many leagues this player has taken part in, and the
/// leagues themselves (the "Leagues.JSON" data file: the promotion and demotion zones, each league's gold perk and the
/// chest each place wins).
/// </summary>
public class LeaguesManager
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(LeaguesManager));

    /// <summary>One player's row of a league.</summary>
    public class Ranking
    {
        public string AdminID;

        /// <summary>The player's name as the backend stores it (MetaUTF8String encoded).</summary>
        public string Name;

        public string AvatarName;

        public long GoldCollected;
    }

    /// <summary>A league as the backend sends it.</summary>
    public class LeagueData
    {
        public string LeagueID;

        /// <summary>The league's tier (the profile's LeagueRank while it runs).</summary>
        public int LeagueRank;

        /// <summary>This player's place, from 1; 0 when not ranked.</summary>
        public int PlayerRank;

        public Ranking[] Rankings = new Ranking[0];

        /// <summary>The chest this player would get at the current place (a friendly id), or empty.</summary>
        public string ExpectedRewards;

        public ServerTime Expires;

        /// <summary>When the league ends, UTC by the backend's clock.</summary>
        public DateTime ExpireTime
        {
            get { return Expires == null ? DateTime.MinValue : Expires.Time(); }
        }
    }

    /// <summary>The leagues as Leagues.JSON holds them, lowest league first.</summary>
    public class Definitions
    {
        /// <summary>How many places at the top of a league go up a league when it ends.</summary>
        public int PromotionZone;

        /// <summary>The last place that stays in the league; the places below it go down a league.</summary>
        public int DemotionZone;

        /// <summary>Each league's multiplier on the gold won (1 for none).</summary>
        public float[] PerkLevels = new float[0];

        /// <summary>Each league's chests by place (from 1): a ChestCardDefinition friendly id.</summary>
        public Dictionary<int, string>[] SeasonRewards = new Dictionary<int, string>[0];
    }

    private const string DefinitionsFile = "Leagues.JSON";

    private static LeaguesManager m_inst;

    public static LeaguesManager Instance
    {
        get
        {
            if (m_inst == null)
            {
                m_inst = new LeaguesManager();
            }
            return m_inst;
        }
    }

    /// <summary>Raised whenever a league reply has been taken in.</summary>
    public event Action LeaguesUpdated;

    /// <summary>The league running now, or null when there is none (or none has come yet).</summary>
    public LeagueData ActiveLeague { get; private set; }

    /// <summary>How many leagues this player has been in, counting the active one.</summary>
    public int LeagueOrdinal { get; private set; }

    private Definitions definitions = new Definitions();

    public int PromotionZone
    {
        get { return definitions.PromotionZone; }
    }

    public int DemotionZone
    {
        get { return definitions.DemotionZone; }
    }

    public float[] PerkLevels
    {
        get { return definitions.PerkLevels; }
    }

    public Dictionary<int, string>[] SeasonRewards
    {
        get { return definitions.SeasonRewards; }
    }

    /// <summary>The highest league's index.</summary>
    public int MaxLeague
    {
        get { return definitions.PerkLevels.Length - 1; }
    }

    /// <summary>Set once the league entry popup has shown.</summary>
    public const string LeagueEntrySeenKey = "HasSeenLeagueEntry";

    /// <summary>League popups held back until a screen can show them (the league entry popup), oldest first.</summary>
    private readonly List<Func<AbstractPopupController>> delayedPopups = new List<Func<AbstractPopupController>>();

    private LeaguesManager()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RegisterResponseHandler("PersonalLeague", ApplyLeague);
        MonoSingletonAuto<ServerDataManager>.Instance.RegisterResponseHandler("LeagueOrdinal", line => LeagueOrdinal = line == null || !line.IsInt ? LeagueOrdinal : (int)line);
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(DefinitionsFile, ApplyDefinitions);
        MonoSingletonAuto<ServerDataManager>.Instance.DrainRequestedDataFiles(null, null);
    }

    private void ApplyDefinitions(string data)
    {
        try
        {
            definitions = JsonMapper.ToObject<Definitions>(data) ?? new Definitions();
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the leagues", e);
        }
    }

    /// <summary>A league's gold perk as the player reads it: "+25%" for a multiplier of 1.25.</summary>
    public string GetFriendlyMultipier(int league)
    {
        return "+" + Mathf.RoundToInt((definitions.PerkLevels[league] - 1f) * 100f) + "%";
    }

    private void ApplyLeague(JsonData line)
    {
        try
        {
            LeagueData league = line == null || !line.IsObject ? null : JsonMapper.ToObject<LeagueData>(line.ToJson());
            if (league != null && ActiveLeague != null && league.LeagueID != ActiveLeague.LeagueID && !line.ContainsKey("LeagueOrdinal"))
            {
                LeagueOrdinal++;
            }
            if (league != null && line.ContainsKey("LeagueOrdinal"))
            {
                LeagueOrdinal = (int)line["LeagueOrdinal"];
            }
            if (league != null && ActiveLeague == null && !PlayerPrefsHelper.ReadBool(LeagueEntrySeenKey, false))
            {
                // the player's first league: its entry popup waits for the next screen
                delayedPopups.Add(LeaguesUnlockedPopup.Create);
            }
            ActiveLeague = league;
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the league", e);
            ActiveLeague = null;
        }

        if (LeaguesUpdated != null)
        {
            LeaguesUpdated();
        }
    }

    /// <summary>Queues the league popups held back (ex: the league entry popup); true when there was one.</summary>
    public bool InvokeDelayedPopups()
    {
        bool launched = false;
        while (delayedPopups.Count > 0)
        {
            Func<AbstractPopupController> createPopup = delayedPopups[0];
            delayedPopups.RemoveAt(0);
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
