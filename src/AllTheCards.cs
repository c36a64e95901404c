using System;

/// <summary>
/// The card catalogue as the backend serves it (AllTheCards2.JSON): one array per kind of card definition.
/// </summary>
[Serializable]
public class AllTheCards
{
    public CreepCardDefinition[] creepCardDefinitions;

    public DeckCardDefinition[] deckCardDefinitions;

    public CommodityCardDefinition[] commodityCardDefinitions;

    public OfferCardDefinition[] offerCardDefinitions;

    public MiscCardDefinition[] miscCardDefinitions;

    public ArenaRewardCardDefinition[] arenaRewardCardDefinitions;

    public ChestCardDefinition[] chestCardDefinitions;

    public HeroCardDefinition[] heroCardDefinitions;

    public TowerCardDefinition[] towerCardDefinitions;

    public PlayerCardDefinition[] playerCardDefinitions;

    public TrophyCardDefinition[] trophyCardDefinitions;
}
