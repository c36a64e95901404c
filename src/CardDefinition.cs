using System;

/// <summary>
/// What every card of the catalogue (AllTheCards) has: its friendly id, its kind ("creep", "hero", "chest"...)
/// and, for cards that level up, the card it becomes and what that costs ("friendlyID:amount" each).
/// </summary>
[Serializable]
public class CardDefinition
{
    public string friendlyID;

    public string cardType;

    public string levelUpID;

    public string[] levelUpCost;

    /// <summary>Shares the base strings through the global string cache (many cards repeat them).</summary>
    protected void PoolBaseStrings()
    {
        friendlyID = GlobalStringCache.String(friendlyID, typeof(CardDefinition), "friendlyID");
        cardType = GlobalStringCache.String(cardType, typeof(CardDefinition), "cardType");
        levelUpID = GlobalStringCache.String(levelUpID, typeof(CardDefinition), "levelUpID");
    }
}
