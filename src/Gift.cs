
/// <summary>
/// Sorts a card friendly ID into a CardType: any ID containing "chest", in any case, is CHEST;
/// exactly commodityGold or commodityGem gives COINS or GEMS; anything else is OTHER_CARDS. Gift
/// holds one received gift's sender, card and claim data and classifies itself with this.
/// </summary>
internal static class CardTypeExt
{
    public static CardType From(string cardFriendlyID)
    {
        if (cardFriendlyID.ToLower().Contains("chest"))
        {
            return CardType.CHEST;
        }

        if (cardFriendlyID.Equals("commodityGold") )
        { 
            return CardType.COINS;
        }

        if (cardFriendlyID.Equals("commodityGem"))
        {
            return CardType.GEMS;
        }

        return CardType.OTHER_CARDS;
    }
}

public class Gift
{
    public MetaID associatedMessageID;
    public string senderID = string.Empty;
    public string senderIcon = string.Empty;
    public string senderClan= string.Empty;
    public bool systemGift;
    public string cardName;
    public long cardCount;
    public string cardSprite;
    public bool isChest;
    public string cardFriendlyID;
    public string reason;
    public MetaUTF8String senderName;
    public ServerTime claimDate;

    public CardType GetGiftType()
    {
        return CardTypeExt.From(cardFriendlyID);
    }
}
