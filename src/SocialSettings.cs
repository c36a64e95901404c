/// <summary>
/// The backend's social limits (its "SocialSettings" line): clan name and motto lengths, chat length and refresh,
/// card donations and requests, and the gold a gift or a donated card pays. The defaults hold until one comes.
/// </summary>
public class SocialSettings
{
    public int cartelNameMin = 3;

    public int cartelNameMax = 20;

    public int cartelMottoMax = 128;

    public int maxChatMessageLength = 140;

    public int clanChatUpdateFreqSlowSec = 30;

    public int requestTroopTimeoutSec = 8 * 60 * 60;

    public int dailyDonationsLimit = 40;

    public int coinsPerGift = 10;

    public int friendSignInRewardCoins = 50;

    /// <summary>The gold a member earns for each card donated, by the card's rarity.</summary>
    public CardLimits goldPerCard = new CardLimits(5, 50, 500, 0);

    /// <summary>How many friends (and friend requests sent) a player may have.</summary>
    public int maxFriends = 100;

    /// <summary>By clan level: how many cards of each rarity a member may donate.</summary>
    public CardLimits[] cardsToDonate = new CardLimits[] { new CardLimits(10, 1, 0, 0) };

    /// <summary>By clan level: how many cards of each rarity a member may request.</summary>
    public CardLimits[] cardsToRequest = new CardLimits[] { new CardLimits(10, 1, 0, 0) };
}
