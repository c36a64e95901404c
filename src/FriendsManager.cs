using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

/// <summary>
/// The player's friends as the backend last sent them (GetFriends: the "getFriends" command, whose reply carries
/// the "Friends" list and the "SocialSettings" limits), and the social limits the clan and chat screens check.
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

    /// <summary>The friends, empty until the backend has sent them.</summary>
    public List<FriendsEntry> Friends { get; private set; }

    private FriendsManager()
    {
        Friends = new List<FriendsEntry>();
        var server = MonoSingletonAuto<ServerDataManager>.Instance;
        server.RegisterResponseHandler("Friends", ApplyFriends);
        server.RegisterResponseHandler("SocialSettings", ApplySocialSettings);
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
