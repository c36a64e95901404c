using System;

/// <summary>A currency or other counted good of the profile (commodityGold, commodityGem...).</summary>
[Serializable]
public class CommodityCardDefinition : CardDefinition
{
}
