using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The gifts waiting in the player's inbox (the post box's Gifts group): the game's own gifts (MsgTypeNewCard: the
/// card's friendly id, the count, the reason) and the gold friends sent (MsgTypeRequestedCard: the card's friendly
/// id, the count, then the sender's admin id, name, avatar and clan). Accepting one actions its message.
/// </summary>
public class GiftsManager
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(GiftsManager));

    private static GiftsManager m_inst;

    public static GiftsManager Instance
    {
        get
        {
            if (m_inst == null)
            {
                m_inst = new GiftsManager();
            }
            return m_inst;
        }
    }

    private List<Gift> gifts = new List<Gift>();

    /// <summary>The gifts as last fetched.</summary>
    public List<Gift> GetGifts()
    {
        return gifts;
    }

    /// <summary>Fetches the post box and gives its gifts (those last fetched when that fails).</summary>
    public void GetGifts(Action<List<Gift>> del)
    {
        MonoSingletonAuto<ProfileManager>.Instance.RequestPostBox(delegate (bool error)
        {
            if (error)
            {
                Logger.Warn("Failed to fetch the gifts");
            }
            else
            {
                gifts = MonoSingletonAuto<ProfileManager>.Instance.GetMessages(MetaMessage.InBoxGroup.Gifts)
                    .Where(m => !m.HasExpired())
                    .Select(ToGift)
                    .Where(g => g != null)
                    .ToList();
            }
            if (del != null)
            {
                del(gifts);
            }
        });
    }

    /// <summary>Claims one of the game's gifts; del is told once the backend gave it.</summary>
    public void OnClaimSystemGift(Gift gift, Action del)
    {
        AcceptGifts(new List<Gift> { gift }, delegate (bool error)
        {
            if (!error && del != null)
            {
                del();
            }
        });
    }

    /// <summary>Accepts a friend's gift; del is told once the backend gave it.</summary>
    public void OnAcceptFriendGift(Gift gift, Action del)
    {
        OnClaimSystemGift(gift, del);
    }

    public void OnAcceptAllGifts(List<Gift> acceptedGifts, ServerDataManager.ServerResponseDel del)
    {
        AcceptGifts(acceptedGifts, del);
    }

    /// <summary>Reports a gift of gold sent to another player (targetPlayerID) from a screen (context).</summary>
    public void SendExchangeAnalytic(string context, string targetPlayerID, string[] giftsReceived)
    {
        MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.SocialEvent(
            AnalyticsEvents.Standard.SocialInteractionTypes.Exchange, context, 0, targetPlayerID,
            new string[] { "commodityGold" }, giftsReceived));
    }

    private void AcceptGifts(List<Gift> accepted, ServerDataManager.ServerResponseDel del)
    {
        MetaID[] messageIDs = accepted.Select(g => g.associatedMessageID).ToArray();
        MonoSingletonAuto<ProfileManager>.Instance.RequestActionPost(messageIDs, delegate (bool error)
        {
            if (!error)
            {
                gifts.RemoveAll(g => messageIDs.Contains(g.associatedMessageID));
            }
            if (del != null)
            {
                del(error);
            }
        });
    }

    private static Gift ToGift(MetaMessage message)
    {
        bool systemGift = message.MsgType == MetaMessageType.MsgTypeNewCard;
        if (!systemGift && message.MsgType != MetaMessageType.MsgTypeRequestedCard)
        {
            return null;
        }
        if (message.Strs == null || message.Strs.Length < (systemGift ? 2 : 3))
        {
            Logger.WarnFormat("A gift message without its values: {0}", message.InternalID);
            return null;
        }

        string friendlyID = Str(message, 0);
        long count;
        long.TryParse(Str(message, 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out count);

        var gift = new Gift
        {
            associatedMessageID = message.InternalID,
            systemGift = systemGift,
            cardFriendlyID = friendlyID,
            cardCount = count,
            claimDate = message.ClaimDate
        };
        gift.isChest = gift.GetGiftType() == CardType.CHEST;

        CardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(friendlyID);
        var gameCard = definition as GameCardDefinition;
        switch (gift.GetGiftType())
        {
            case CardType.COINS:
                gift.cardName = "currency.coin.plural";
                break;
            case CardType.GEMS:
                gift.cardName = "currency.gem.plural";
                break;
            default:
                gift.cardName = gameCard != null ? gameCard.friendlyName : friendlyID;
                break;
        }
        gift.cardSprite = gameCard != null ? new FrontendCardReference(gameCard, false).ImagePath : friendlyID;

        if (systemGift)
        {
            gift.reason = Str(message, 2);
        }
        else
        {
            gift.senderID = Str(message, 2);
            gift.senderName = message.Strs.Length > 3 && message.Strs[3] != null ? message.Strs[3] : new MetaUTF8String(string.Empty);
            gift.senderIcon = Str(message, 4);
            gift.senderClan = Str(message, 5);
        }
        return gift;
    }

    private static string Str(MetaMessage message, int index)
    {
        return index < message.Strs.Length && message.Strs[index] != null ? message.Strs[index].text : string.Empty;
    }
}
