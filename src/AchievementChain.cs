using System;

/// <summary>
/// A category of the achievements popup, as listed in AchievementCategories.JSON: up to three achievements (bronze,
/// silver, gold) that are completed one after the other.
/// </summary>
[Serializable]
public class AchievementChain
{
    /// <summary>The AchievementTemplate ids of the stages, first stage first.</summary>
    public string[] Stages;
}
