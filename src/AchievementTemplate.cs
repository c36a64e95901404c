using System;

/// <summary>
/// One achievement (one stage of an achievement chain), as listed in AchievementTemplates.JSON.
/// </summary>
[Serializable]
public class AchievementTemplate
{
    /// <summary>The achievement's id, also its id on the platform's game services.</summary>
    public string ID;

    /// <summary>The card the server gives for the achievement once it is collected: holding it means complete.</summary>
    public string AchievementCardID;

    /// <summary>The reward shown for collecting it, "commodity:amount" (e.g. "commodityGem:10").</summary>
    public string RewardCard;

    public string TitleLocalisationKey;
    public string DescLocalisationKey;

    /// <summary>How Params are tested; each param is a name from AchievementInformationManager or a plain value.</summary>
    public CompareType CompareMethod;
    public string[] Params;

    /// <summary>The steps to complete it; the progress is the value named by ProgressValue (or 1 once Params pass).</summary>
    public int MaxStages = 1;
    public string ProgressValue;
}
