using UnityEngine.UI;
using I2.Loc;
using System.Linq;
using UnityEngine;
using Data;
using Zeus.Simulation;
using System;

/// <summary>
/// The FrontendCardReference is a simple, easily editable list of data pertaining
/// to the given card. This should be kept lightweight and should not do much work at all,
/// and should try to delegate any expensive tasks to the cached result lists, or
/// the CardDefinitionManager in order to embrace fast loading times.
/// </summary>
public class FrontendCardReference
{
    public static Color COLOR_COMMON = new Color(41f/255f, 171f/255f, 226f/255f);    // #29ABE2FF
    public static Color COLOR_RARE   = new Color(117f/255f, 203f/255f, 129f/255f);   // #75CB81FF
    public static Color COLOR_EPIC   = new Color(245f/255f, 140f/255f, 106f/255f);   // #F58C6AFF
    public static Color COLOR_MYTHIC = new Color(166f/255f, 77f/255f, 198f/255f);    // #A64DC6FF

	public int Id { get; set; }
	public string FID { get; set; }
	public int Level { get; set; }
	public long Qty { get; set; }
	public int ElixirCost {get; set;}
    public bool Disabled { get; private set; }
    public MetaID IID;

    public string CardType 	{ get; set; }
    public int TypeSortVal 	{ get; set; }

	public int RaritySortVal { get; set; }
    public int NextLevelCost 	{ get; set; }
    public int NextLevelCardsNeeded { get; set; }
    public int DiscoveryArena   { get; set; } 
    public string ImagePath { get; set; }
    public string Rarity {get;set;}
	public string FriendlyName { get; set; }
	public MetaCard metaCard { get; private set; }


	/// <summary>
	/// A null definition leaves every field at its default, including through the friendlyId
	/// constructor.
	/// </summary>
	public FrontendCardReference(CardDefinition definition, bool isPlayerOwned = true)
	{
		if (definition == null)
			return;

		if (isPlayerOwned)
		{
			var card = MonoSingletonAuto<ProfileManager>.Instance.CardByFriendlyID(definition.cardType, definition.friendlyID);
			if (card != null)
				isUnlocked = true;
			else
				isUnlocked = false;
			SetBaseStats(definition, card);
		}
		else
		{
			SetBaseStats(definition);
		}
	}
    public FrontendCardReference()
    {
        
    }

	public FrontendCardReference(string friendlyId) : this(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(friendlyId))
	{

	}

    /// <summary>
    /// A card passed in directly is always treated as unlocked.
    /// </summary>
    public FrontendCardReference(MetaCard Card)
		{
            var definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(Card.FID);
            isUnlocked = true;
            SetBaseStats(definition, Card);
        }

    public bool isUnlocked;
    public bool isNewCard;
    public bool isPopularCard;

    public bool isMaxLevel()
	{
		return NextLevelCardsNeeded == 0;
	}

	/// <summary>
	/// Only the owned-card constructors pass a MetaCard, so metaCard, IID, Qty and isNewCard come
	/// from the profile only on that path.
	/// </summary>
	private void SetBaseStats(CardDefinition definition, MetaCard card = null)
	{
		var castedDef = definition as GameCardDefinition;
		metaCard = card;	
		if (card != null)
		{
			IID = card.IID;
			Qty = Mathf.FloorToInt(card.VS);
		}

		FID = definition.friendlyID;
        CardType = definition.cardType;

        // Maybe done dynamically, but this is flexible and it should be safe.
        switch (CardType.ToLower())
        {
            case "hero":
                TypeSortVal = (int)GameCardDefinition.TYPE.hero;
                break;
            case "tower":
                TypeSortVal = (int)GameCardDefinition.TYPE.tower;
                break;
            case "creep":
                TypeSortVal = (int)GameCardDefinition.TYPE.creep;
                break;
            default:
                // Any other type, commodities included, sorts after the three unit types.
                TypeSortVal = 3;
                break;
        }

		isNewCard = MonoSingletonAuto<ProfileManager>.Instance.NewCards.Contains(card);

		if (castedDef != null)
		{
			var baseCard = castedDef.GetBaseCard();
			
			Level = castedDef.level;
            
			Disabled = baseCard.disabled;
            FriendlyName =  baseCard.friendlyName;
			DiscoveryArena = baseCard.discoveryArena;
			// Fallback when the rarity is missing or not one of the four handled below. An owned
			// card with no levelUpCost then needs 999999 cards, so isMaxLevel() reads false.
			int cardsNeeded = 999999;

			if (baseCard.rarity != null)
			{
				// Note: Enum sucks for this kind of string parsing because of capitalization etc.
				switch (baseCard.rarity.ToLower())
				{
					case "common":
                        RaritySortVal = (int)GameCardDefinition.RARITY.common;
						// The meta-const tables are indexed by the card's level, so every level a
						// definition can hold needs an entry in each table.
						cardsNeeded = MetaConstsManager.metaConsts.newTotalMaxCommonCards[castedDef.level];
						break;
					case "rare":
                        RaritySortVal = (int)GameCardDefinition.RARITY.rare;
						cardsNeeded = MetaConstsManager.metaConsts.newTotalMaxRareCards[castedDef.level];
						break;
					case "epic":
                        RaritySortVal = (int)GameCardDefinition.RARITY.epic;
						cardsNeeded = MetaConstsManager.metaConsts.newTotalMaxEpicCards[castedDef.level];
						break;
					case "mythic":
                        RaritySortVal = (int)GameCardDefinition.RARITY.mythic;
						cardsNeeded = MetaConstsManager.metaConsts.newTotalMaxMythicCards[castedDef.level];
						break;
				}

				Rarity= baseCard.rarity;
			}
			if (definition.levelUpCost != null)
			{
				var costs = definition.levelUpCost;
				// Entries are "key:amount". For example, "commodityGold:250" sets NextLevelCost to
				// 250, and an entry keyed by this card's own friendlyID sets the cards needed. A
				// later duplicate key overwrites an earlier one, and int.Parse throws on a
				// non-numeric amount.
				foreach(var cost in costs)
				{
					string[] split = cost.Split(':');

					if (split[0] == "commodityGold")
						NextLevelCost = int.Parse(split[1]);

					if (split[0] == definition.friendlyID)
						NextLevelCardsNeeded = int.Parse(split[1]);
				}
			}
			else if(card != null)
			{
				// With no cost list and no owned card, NextLevelCardsNeeded stays 0, so
				// isMaxLevel() reports true.
				NextLevelCardsNeeded = cardsNeeded;
			}
		}

        //build specifics
        switch (definition.cardType)
        {
            case "hero":
                BuildHeroCard((HeroCardDefinition)definition);
                break;
            case "creep":
                BuildCreepCard((CreepCardDefinition)definition);
                break;
            case "tower":
                BuildTowerCard((TowerCardDefinition)definition);
                break;
            case "commodity":
		        BuildCommodityCard((CommodityCardDefinition)definition, card);
		        break;
        }
    }

	private void BuildTowerCard(TowerCardDefinition definition)
	{
		TowerCardDefinition baseCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<TowerCardDefinition>(string.IsNullOrEmpty( definition.baseID) ?definition.friendlyID
            :definition.baseID);

        Id = baseCard.id;


        CardData gameData = DataStore.Instance.GameData.AllCards.FirstOrDefault(h => h.Id == Id);
		TowerData tower = DataStore.Instance.GameData.AllTowers.FirstOrDefault(h => h.Id == gameData.CardId);

		ImagePath = "Cards_" + tower.Name.Replace(" ", "_");
    }

    private void BuildCreepCard(CreepCardDefinition definition)
    {
        CreepCardDefinition baseCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(string.IsNullOrEmpty(definition.baseID) ? definition.friendlyID : definition.baseID);
        Id = baseCard.id;

		CardData gameData = DataStore.Instance.CardLookupTable[this.Id];
		ElixirCost = gameData.Cost;

        ImagePath = gameData.Name.Replace(" ", "_"); 
    }

    private void BuildHeroCard(HeroCardDefinition definition)
	{
		var baseCard = definition.GetBaseCard();
        Id = baseCard.id;
        
		CardData gameData = DataStore.Instance.GameData.AllCards.FirstOrDefault(h => h.Id == Id);
		HeroData hero = DataStore.Instance.GameData.AllHeroes.FirstOrDefault(h => h.Id == gameData.CardId);

		ImagePath = "Cards_" + hero.Name.Replace(" ", "_");
	}
	
	private void BuildCommodityCard(CommodityCardDefinition definition, MetaCard card)
	{

		// Runs after the shared stats, so -1 replaces the definition's level and Qty replaces the
		// floored VS value.
		Level = -1;
		if (card != null)
			Qty = card.Value;

        switch (definition.friendlyID)
        {


            case "commodityGem":

                ImagePath = "GemPack1";
				FriendlyName = "currency.gem.plural";
				RaritySortVal = (int) GameCardDefinition.RARITY.rare ;
				Rarity= "Rare";

                break;
            case "commodityGold":
                ImagePath = "CoinPack1";
				FriendlyName = "currency.coin.plural";
				RaritySortVal = (int) GameCardDefinition.RARITY.common ;
				Rarity= "Common";
                

                break;
            case "commodityBattleChip":
                ImagePath = "BattleChipsPack1";
			
				FriendlyName = "commodity.battle.chips";
				RaritySortVal = (int)GameCardDefinition.RARITY.common;
				Rarity = "Common";
 
                break;
        }
	}

    public override bool Equals(object obj)
    {
        var FCR = obj as FrontendCardReference;
        if (FCR == null)
            return false;

        // Instances are compared by IID only when both have one; otherwise the Id from the Build*
        // methods decides.
        if (IID != null && FCR.IID != null)
            return IID.Equals(FCR.IID);

        return Id.Equals(FCR.Id);
    }

   	public override string ToString()
	{
		return string.Format("Card ID: {0}, Level: {1}, Quantity: {2}", Id, Level, Qty);
	}

	public string GetRarityText()
	{
		var displayRarity = string.Empty;
		// An unrecognised rarity yields an empty string rather than a coloured label.
		switch (Rarity.ToLower())
		{
			case "common":
				displayRarity = string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGB(COLOR_COMMON), LocalisationManager.Instance.LookupString("deck.popup.rarity1"));
				break;
			case "rare":
				displayRarity = string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGB(COLOR_RARE), LocalisationManager.Instance.LookupString("deck.popup.rarity2"));
				break;
			case "epic":
				displayRarity = string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGB(COLOR_EPIC), LocalisationManager.Instance.LookupString("deck.popup.rarity3"));
				break;
			case "mythic":
				displayRarity = string.Format("<color=#{0}>{1}</color>", ColorUtility.ToHtmlStringRGB(COLOR_MYTHIC), LocalisationManager.Instance.LookupString("deck.popup.rarity4"));
				break;
		}
		return displayRarity;
	}
}
