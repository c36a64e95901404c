using System;
using System.Linq;
using LitJson;

/// <summary>
/// The player's clan feed as the backend last sent it (ProfileManager.RequestCartelUpdateChat: the reply line
/// "CartelChat"), and the card requests and donations: the misc cards "miscTroopRequest" (its LevelUpTime: when the
/// player may next ask for cards) and "miscTroopDonate" (the request messages donated to, and how many cards each).
/// </summary>
public class ClanFeedManager
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ClanFeedManager));

    public const string NOT_CLAN_MEMBER_ERR = "notClanMember";
    public const string CHAT_MSG_NOT_FOUND_ERR = "chatMessageNotFound";

    private static ClanFeedManager m_inst;

    public static ClanFeedManager Instance
    {
        get
        {
            if (m_inst == null)
            {
                m_inst = new ClanFeedManager();
            }
            return m_inst;
        }
    }

    private ResponseMetaChatAllStruct chatMessages = new ResponseMetaChatAllStruct();

    private MetaCard troopRequestCard;
    private MetaCard troopDonateCard;

    private ClanFeedManager()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RegisterResponseHandler("CartelChat", ApplyChat);
    }

    /// <summary>The feed's messages and their hash (what the next update sends back).</summary>
    public ResponseMetaChatAllStruct ClanChatMessages()
    {
        return chatMessages;
    }

    /// <summary>Seconds between two polls of the feed.</summary>
    public float GetPollingPeriod()
    {
        return FriendsManager.Instance.GetSocialSettings().clanChatUpdateFreqSlowSec;
    }

    /// <summary>Reads the request and donation cards again from the profile.</summary>
    public void RefreshMiscCards()
    {
        troopRequestCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscTroopRequest");
        troopDonateCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscTroopDonate");
    }

    /// <summary>When the player may next ask the clan for cards (now when never asked).</summary>
    public ServerTime GetNextRequestTime()
    {
        if (troopRequestCard == null || troopRequestCard.LevelUpTime == null)
        {
            return new ServerTime(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime());
        }
        return troopRequestCard.LevelUpTime;
    }

    public bool CanRequestCards()
    {
        return !GetNextRequestTime().IsInTheFuture();
    }

    /// <summary>The player's cards of that card (a friendly id, its level aside), none held when not owned.</summary>
    public FrontendCardReference GetOwnedCards(string cardFriendlyID)
    {
        string baseName = cardFriendlyID.Split('_')[0];
        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.cards.FirstOrDefault(c => c.FID != null && c.FID.Split('_')[0] == baseName);
        if (card != null)
        {
            return new FrontendCardReference(card);
        }

        CardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(baseName + "_0");
        return definition == null ? new FrontendCardReference() : new FrontendCardReference(definition, false);
    }

    /// <summary>
    /// Whether the player may donate to a request: not the player's own, cards still wanted, a card held, and the
    /// limits of cards given to one request (by rarity) and of donations a day not reached.
    /// </summary>
    public bool CanDonateCards(int cardsWanted, MetaID senderID, MetaID messageID, string rarity, string cardFriendlyID)
    {
        if (ReferenceEquals(senderID, null) || senderID == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID())
        {
            return false;
        }
        if (cardsWanted <= 0 || GetOwnedCards(cardFriendlyID).Qty <= 0)
        {
            return false;
        }

        int donatedToRequest = 0;
        int donatedToday = 0;
        if (troopDonateCard != null && troopDonateCard.Collection != null && troopDonateCard.CollectedRanks != null)
        {
            for (int i = 0; i < troopDonateCard.Collection.Length && i < troopDonateCard.CollectedRanks.Length; i++)
            {
                donatedToday += troopDonateCard.CollectedRanks[i];
                if (troopDonateCard.Collection[i] == messageID)
                {
                    donatedToRequest = troopDonateCard.CollectedRanks[i];
                }
            }
        }

        SocialSettings settings = FriendsManager.Instance.GetSocialSettings();
        return donatedToRequest < settings.cardsToDonate[0].GetLimit(rarity) && donatedToday < settings.dailyDonationsLimit;
    }

    private void ApplyChat(JsonData line)
    {
        if (line == null || !line.IsObject)
        {
            return;
        }
        try
        {
            chatMessages = JsonMapper.ToObject<ResponseMetaChatAllStruct>(line.ToJson());
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the clan feed", e);
        }
    }
}
