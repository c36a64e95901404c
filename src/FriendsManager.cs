using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

/// <summary>
/// The player's friends as the backend last sent them (GetFriends: the "getFriends" command, whose reply carries
/// the "Friends" list and the "SocialSettings" limits), the social limits the clan and chat screens check, the
/// friend requests in the inbox, and whether players are in the game (the reply line "PlayersActivity" of
/// ProfileManager.RequestPlayersActivityStatus).
/// </summary>
public class FriendsManager
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(FriendsManager));

    private static FriendsManager m_inst;

    public static FriendsManager Instance
    {
        get
        {
            if (m_inst == null)
            {
                m_inst = new FriendsManager();
            }
            return m_inst;
        }
    }

    private SocialSettings socialSettings = new SocialSettings();

    // by profile id, as the last activity replies gave them
    private Dictionary<MetaID, ProfilePresense> activity = new Dictionary<MetaID, ProfilePresense>();

    /// <summary>The friends, empty until the backend has sent them.</summary>
    public List<FriendsEntry> Friends { get; private set; }

    private FriendsManager()
    {
        Friends = new List<FriendsEntry>();
        var server = MonoSingletonAuto<ServerDataManager>.Instance;
        server.RegisterResponseHandler("Friends", ApplyFriends);
        server.RegisterResponseHandler("SocialSettings", ApplySocialSettings);
        server.RegisterResponseHandler("PlayersActivity", ApplyActivity);
    }

    /// <summary>Asks the backend for the friends list; del gets whether it failed.</summary>
    public void GetFriends(ServerDataManager.ServerResponseDel del)
    {
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("getFriends", new CardMessageMulti(), del, null);
    }

    public SocialSettings GetSocialSettings()
    {
        return socialSettings;
    }

    /// <summary>The friend with that admin id, or null.</summary>
    public FriendsEntry GetFriend(string adminID)
    {
        return Friends.FirstOrDefault(f => f.adminID == adminID);
    }

    /// <summary>Whether the player may add another friend (friends in the game and requests sent count).</summary>
    public bool FriendSlotsAvailable()
    {
        return Friends.Count(f => f.friendType == FriendType.INGAME || f.friendType == FriendType.INVITE_SENT) < socialSettings.maxFriends;
    }

    /// <summary>The requests of other players to be friends, waiting in the inbox (the last post box reply).</summary>
    public List<MetaMessage> GetFriendRequests()
    {
        var requests = new List<MetaMessage>();
        for (var group = MetaMessage.InBoxGroup.Default; group < MetaMessage.InBoxGroup.TotalGroups; group++)
        {
            // the ones the backend acts on by itself tell of a request that was accepted
            requests.AddRange(MonoSingletonAuto<ProfileManager>.Instance.GetMessages(group)
                .Where(m => m.MsgType == MetaMessageType.MsgTypeFriendRequestAccept && !m.AutoAction));
        }
        return requests;
    }

    /// <summary>Gifts went to these friends: asks for the friends again, to learn when each may next be sent one.</summary>
    public void OnSentGift(string[] adminIDs)
    {
        GetFriends(null);
    }

    /// <summary>
    /// A friend's gift was accepted; true when the gift shows the friend other than the friends list (a new name or
    /// avatar), so that the list should be asked for again.
    /// </summary>
    public bool OnAcceptGift(Gift gift)
    {
        FriendsEntry friend = GetFriend(gift.senderID);
        if (friend == null)
        {
            return false;
        }
        string giftName = gift.senderName == null ? null : gift.senderName.text;
        string friendName = friend.name == null ? null : friend.name.text;
        return giftName != friendName || (gift.senderIcon ?? string.Empty) != (friend.avatar ?? string.Empty);
    }

    /// <summary>Whether the player is in the game and when last, as last asked (never, when not asked).</summary>
    public ProfilePresense GetActivityStatus(MetaID profileID)
    {
        ProfilePresense presence;
        if (!ReferenceEquals(profileID, null) && activity.TryGetValue(profileID, out presence) && presence != null)
        {
            return presence;
        }
        return new ProfilePresense { LastActiveTime = new ServerTime(0L), IsInGame = false };
    }

    /// <summary>How many of these players are in the game now.</summary>
    public int CountActivePlayers(MetaID[] profileIDs)
    {
        return profileIDs == null ? 0 : profileIDs.Count(id => GetActivityStatus(id).IsInGame);
    }

    private void ApplyActivity(JsonData line)
    {
        if (line == null || !line.IsObject)
        {
            return;
        }
        try
        {
            var response = JsonMapper.ToObject<PlayerActivityResponse>(line.ToJson());
            if (response.ProfileIDs == null || response.Statuses == null)
            {
                return;
            }
            for (int i = 0; i < response.ProfileIDs.Length && i < response.Statuses.Length; i++)
            {
                activity[response.ProfileIDs[i]] = response.Statuses[i];
            }
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the players' activity", e);
        }
    }

    private void ApplyFriends(JsonData line)
    {
        try
        {
            Friends = line == null || !line.IsArray ? new List<FriendsEntry>() : new List<FriendsEntry>(JsonMapper.ToObject<FriendsEntry[]>(line.ToJson()));
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the friends list", e);
        }
    }

    private void ApplySocialSettings(JsonData line)
    {
        if (line == null || !line.IsObject)
        {
            return;
        }
        try
        {
            socialSettings = JsonMapper.ToObject<SocialSettings>(line.ToJson()) ?? socialSettings;
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the social settings", e);
        }
    }
}
