public partial class GameCardDefinition
{
    /// <summary>The kinds of game card, in their sort order.</summary>
    public enum TYPE
    {
        hero,
        tower,
        creep
    }

    /// <summary>The rarities, in their sort order.</summary>
    public enum RARITY
    {
        common,
        rare,
        epic,
        mythic
    }
}
