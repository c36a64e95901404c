using System;

/// <summary>
/// Which achievements an event re-evaluates, as listed in AchievementTriggers.JSON.
/// </summary>
[Serializable]
public class AchievementTrigger
{
    /// <summary>The AchievementEvent.EventId that triggers the evaluation.</summary>
    public string EVENT_ID;

    /// <summary>The AchievementTemplate ids to evaluate.</summary>
    public string[] ACHIEVEMENT_IDS;
}
