using System;

/// <summary>What reaching an arena gives ("friendlyID:amount" each).</summary>
[Serializable]
public class ArenaRewardCardDefinition : CardDefinition
{
    public int arena;

    public string[] rewards;
}
