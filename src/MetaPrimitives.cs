/*
 * Holds the data records the game exchanges with its server: plots, PvP bases, chests, battle
 * logs, chat, notifications, presence, transfer codes, leaderboards and card limits. Most are
 * public fields with no behavior. MetaPlot works out from its upgrade time, assignment and claim
 * flag whether a plot is still building and whether its reward can be collected. The chat message
 * record hands back a fallback timestamp when none was set. CardLimits maps a rarity name to its
 * own count.
 */
using System;
using UnityEngine;

public class MetaPlot
{
    public int ID; //Plot ID
    public int ExternalID; // id of worker or enterprise assigned to the plot
    public MetaID InternalID;
    public GridLocation location; // location of plot (when allocated on the grid)
    public int rotation;
    public ServerTime TimeStartedUpgrade;
    public ServerTime TimeTillUpgrade;
    public ServerTime LastCollected;
    public float Resources; // current resources collected so far
    public bool RewardTaken;
    public bool Bust;
    public bool Consumed;
    public bool Loaded;
    public int SkipsUsed;

    public float GetResources()
    {
        return 0;
    }

    public override string ToString()
    {
        return string.Empty;
    }

    /// <summary>
    /// A plot counts as building until TimeTillUpgrade lies in the past, so it stops building as
    /// soon as that time has passed.
    /// </summary>
    public bool IsBuilding()
    {
        if (TimeTillUpgrade.IsInThePast())
            return false;
        else
            return true;
    }

    /// <summary>
    /// The three checks run in order, and the result is true only when all of them pass. For
    /// example, ExternalID 7 with a finished upgrade and RewardTaken false gives true, and setting
    /// RewardTaken makes it false.
    /// </summary>
    public bool RewardAvailable()
    {
        if (ExternalID == 0) // no reward if no enterprise or worker.
            return false;
        if (IsBuilding()) // no reward if building
            return false;
        return !RewardTaken;
    }
}

public class MetaPvPBase
{
    public ServerTime TimeStamp;
    public MetaPvPBaseState State;
    public int InternalID;
    public int SafeHouseLevel;
    public MetaUTF8String Name;
    public int XP;
    public int Trophies;
    public int HeadExternalID;
    public MetaID ProfileID;
    public string[] Rewards;
    public string[] Penalties;
}

public class MetaChest
{
    public int ID;
    public MetaID InternalID; //Chest ID
    public ServerTime ActiveTime;
    public string[] Rewards; //array of full strings to be parsed into CardPackType
    public string[] Requests; //array of strings to be parsed into CardPackType
};

public class MetaPvPBattleLog
{
    public MetaID ProfileID;
    public ServerTime TimeStamp;
    public MetaUTF8String Name;
    public int XP;
    public int HeadExternalID;
    public bool Defeated;
    public int StageReached;
    public string[] RewardDelta;
};

/*
 * Responses
*/

public class CardMessageEmpty : CardMessageRequest
{
};

public class MetaConnectData
{
    public bool ScheduleDown; //server going down at specified time
    public ServerTime DownDateTime;
    public ServerTime UpDateTime;
};

public class ResponseMetaChatMsgStruct
{
    /// <summary>
    /// The collections and Name start out empty rather than null, so a message that never had them
    /// filled in still has arrays to read and loop over.
    /// </summary>
    public MetaUTF8String[] Strs = new MetaUTF8String[0];
    public int[] Ints = new int[0];

    public MetaUTF8String Name = new MetaUTF8String(string.Empty);
    public MetaID ProfileID = (MetaID)string.Empty;
    public MetaID InternalID;

    public int MsgType;
    public CartelMessageType CartelMsgType;
    public string[] RewardedPlayers = new string[0];
    public bool CardsNotClaimed;
    ServerTime timeStamp;
    /// <summary>
    /// When no timestamp has been set, the getter builds a ServerTime one year before the local
    /// current time without storing it. The backing field stays null, and each read makes a fresh
    /// value.
    /// </summary>
    public ServerTime TimeStamp
    {
        get
        {
            ServerTime time = timeStamp;
            if (time == null)
                time = new ServerTime(DateTime.Now.AddYears(-1));
            return time;
        }
        set
        {
            timeStamp = value;
        }
    }
};

public class ResponseMetaChatAllStruct
{
    public int Hash;
    /// <summary>
    /// Defaults to an empty array, so a response with no messages loops zero times instead of
    /// hitting null.
    /// </summary>
    public ResponseMetaChatMsgStruct[] Messages = new ResponseMetaChatMsgStruct[0];
};

public class ResponseIngameNotification
{
    public ServerTime TimeStamp;
    public MetaID InternalID;
    public IngameNotifType NotifType;
    public MetaUTF8String[] Strs;
    public long[] Ints;
    public int count = 1;
};

public class ResponseIngameNotifications
{
    public int Hash;
    /// <summary>
    /// Starts empty, like Messages above, so code reading it needs no null check.
    /// </summary>
    public ResponseIngameNotification[] Notifications = new ResponseIngameNotification[0];
}

public class ProfilePresense
{
    public ServerTime LastActiveTime;
    public bool IsInGame;
}

public class PlayerActivityResponse
{
    public MetaID[] ProfileIDs;
    public ProfilePresense[] Statuses;
}

public class MetaTransferCode
{
    public string Code;
    public ServerTime ValidTill;
}

public class MetaPersonalLB
{
    public int OurPosition;
    public MetaPersonalLBSlot[] TopN;
    public MetaPersonalLBSlot[] AroundUs;
    public ServerTime LastUpdated;
};

public class LeaderboardEntry
{
    public string PlayerAdminID;
    public MetaUTF8String PlayerEncodedName;
    public short PlayerIcon;
    public int PlayerHonor;
    public int Rank;
}

public class MetaCartelLB
{
    public int OurPosition;
    public MetaCartelLBSlot[] TopN;
    public MetaCartelLBSlot[] AroundUs;
    public ServerTime LastUpdated;
};

public class CardLimits
{
    public int common;
    public int rare;
    public int epic;
    public int mythic;
    /// <summary>
    /// This constructor leaves all four limits at zero.
    /// </summary>
    public CardLimits() { }
    public CardLimits(int common, int rare, int epic, int mythic)
    {
        this.common = common;
        this.rare = rare;
        this.epic = epic;
        this.mythic = mythic;
    }
    /// <summary>
    /// The name is lowercased before matching, so "Rare" and "RARE" both match. Any name other than
    /// the four rarities returns 0, and a null name throws on ToLower. For example, new
    /// CardLimits(10, 5, 2, 1).GetLimit("Epic") returns 2.
    /// </summary>
    public int GetLimit(string rarity)
    {
        switch (rarity.ToLower())
        {
            case "common":
                return this.common;
            case "rare":
                return this.rare;
            case "epic":
                return this.epic;
            case "mythic":
                return this.mythic;
            default:
                return 0;
        }
    }
}
