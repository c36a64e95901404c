/*
 * Holds a player's profile as public fields with no logic of its own beyond a text dump.
 * FirstLogin and LastNaturalBMReset get defaults relative to the local clock when the object is
 * constructed. ToString builds a newline-separated listing of most fields. It reads two
 * identifiers from ProfileManager.Instance rather than from this object, so that singleton must
 * exist before it is called.
 */
using System;

public class Profile
{
    public MetaUTF8String Name;
    public MetaUTF8String AvatarName;
    /// <summary>
    /// Defaults to one hour before construction time, using local DateTime.Now.
    /// </summary>
    public ServerTime FirstLogin = new ServerTime(DateTime.Now + TimeSpan.FromHours(-1.0));
    public bool IsInGame = false;

    public string AdminID;
    public string InviteID;
    public MetaID CartelUID;
    public MetaID ReqCartelMsg; // Pending join cartel
    public MetaID JoinedCartelUID;
    public int PlayerRank;
    public int LoginCount;
    public ServerTime LastHealthUpdate;
    public float Health;
    public string FaceBookID;
    public bool DEPRECATED_PendingPurchase = false;
    public bool Specere;
    public bool InviteUsed = false;
    public bool DEPRECATED_BeatenTheBank = false;
    public int DEPRECATED_IconLeaguePersonal = 0;
    public ServerTime DEPRECATED_HaloPersonal = null;
    public static readonly int DEPRECATEDMaxCrewMembers = 3;

    public int NGC4826;
    public int NGC7293;
    public int DEPRECATED_RainDay;
    public ServerTime DEPRECATED_RainLastTime;
    public int InitialRewardIndex;
    public ServerTime InitialRewardTime;
    public int ConstantRewardIndex;
    public ServerTime ConstantRewardTime;
    /// <summary>
    /// Defaults to one day before construction time; an object created at 12:00 gets 12:00 the
    /// previous day.
    /// </summary>
    public ServerTime LastNaturalBMReset = new ServerTime(DateTime.Now + TimeSpan.FromDays(-1.0));
    public string[] ConsumedOffers;
    public ServerTime ChatBanUntil;
    public float Random;

    public int PushNotifs;
    public int TutorialStage;

    public enum DEPRECATEDCrewSlots
    {
        DEPRECATEDcrewSlot0 = 0,
        DEPRECATEDcrewSlot1 = 1,
        DEPRECATEDcrewSlot2 = 2
    }

    /// <summary>
    /// Counters are grouped here apart from the top-level fields; wins, games played and streaks
    /// are plain ints, while chip and donation totals are longs.
    /// </summary>
    public class ProfileStats
    {
        public int PlayerWinCount;
        public int PlayerGamesPlayed;
        public int FiveShieldVictories;
        public int FavouriteCard;
        public int WinStreak;
        public int CardsFound;
        public long TotalDonations;
        public long TotalChipWinnings;
        public int LongestWinStreak;
        public int NoLostTowersVictories;
        public int InvitesSent;
        public int GiftsSent;
        public long TotalChipsWon;
        public long HighestChips;
    }

    /// <summary>
    /// No initialiser, so Stats stays null until something assigns it.
    /// </summary>
    public ProfileStats Stats;

    public int LeagueRank;
    public bool LeaguesUnlocked = false;
    public string PendingApplication;
    public string DEPRECATEDclientString;

    public Profile() { }

    public override string ToString()
    {
        string retString = string.Empty;
        retString += Name + "\n";
        retString += AvatarName + "\n";
        // ProfID and AnalID come from the manager singleton, not from this instance, so they
        // describe whatever profile the manager currently holds.
        retString += "ProfID " + ProfileManager.Instance.GetUID() + "\n";
        retString += "AnalID " + ProfileManager.Instance.GetAnalID() + "\n";
        retString += "AdminID " + AdminID + "\n";
        retString += "InviteID " + InviteID + "\n";
        retString += "InviteUsed " + InviteUsed + "\n";
        retString += "BeatenTheBank " + DEPRECATED_BeatenTheBank + "\n";

        // Cartel lines appear only when set; other reference fields are still printed when null,
        // and concatenation renders them as empty text.
        if (CartelUID != null)
            retString += "Cartel " + CartelUID + "\n";
        if (ReqCartelMsg != null)
            retString += "Cartel request " + ReqCartelMsg + "\n";
        retString += "FirstLogin " + FirstLogin + "\n";
        retString += "LoginCount " + LoginCount + "\n";
        retString += "FaceBookID " + FaceBookID + "\n";
        retString += "PendingPurchase " + DEPRECATED_PendingPurchase + "\n";
        retString += "IconLeaguePersonal " + DEPRECATED_IconLeaguePersonal + "\n";
        retString += "HaloPersonal " + DEPRECATED_HaloPersonal + "\n";
        retString += "NGC4826 " + NGC4826 + "\n";
        retString += "NGC7293 " + NGC7293 + "\n";
        // The ban line is included only while the ban is still in the future; an expired ban is
        // omitted.
        if (ChatBanUntil != null && ChatBanUntil.IsInTheFuture())
            retString += "Chat Ban " + ChatBanUntil.ToString() + "\n";
        retString += "RainDay " + DEPRECATED_RainDay + "\n";
        retString += "RainLastTime " + DEPRECATED_RainLastTime + "\n";
        retString += "InitialRewardIndex " + InitialRewardIndex + "\n";
        retString += "InitialRewardTime " + InitialRewardTime + "\n";
        retString += "ConstantRewardIndex " + ConstantRewardIndex + "\n";
        retString += "ConstantRewardTime " + ConstantRewardTime + "\n";
        // Shows the value in decimal and binary; for example, 5 prints as "5 (101)".
        retString += "Push Notifications " + PushNotifs + " (" + System.Convert.ToString(PushNotifs, 2) + ")\n";
        retString += "PendingApplication " + PendingApplication + "\n";
        // Each consumed offer gets its own line, and a null array skips the section.
        if (ConsumedOffers != null)
        {
            foreach (string offer in ConsumedOffers)
            {
                retString += "ConsumedOffers " + offer + "\n";
            }
        }
        return retString;
    }
}
