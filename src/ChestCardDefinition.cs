using System;

/// <summary>A chest: how long it takes to unlock, what it is guaranteed to hold, how it looks.</summary>
[Serializable]
public class ChestCardDefinition : CardDefinition
{
    public int arena;

    public int season;

    public string view;

    public string localisedName;

    public int levelUpTime;

    public int incentivisedLevelUpTime;

    public int totalCards;

    public int minGold;

    public int maxGold;

    public float guaranteedRares;

    public float guaranteedEpics;

    public float guaranteedMythics;
}
