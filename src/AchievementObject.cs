using System;
using System.Collections.Generic;

/// <summary>
/// The player's state of one achievement: whether it is collected and how far it has progressed.
/// </summary>
public class AchievementObject
{
    public AchievementObject(AchievementTemplate template)
    {
        Template = template;
    }

    public AchievementTemplate Template { get; private set; }

    public string Id
    {
        get { return Template.ID; }
    }

    /// <summary>The achievement was collected (the player holds its achievement card).</summary>
    public bool Complete;

    /// <summary>The achievement is shown in the achievements popup.</summary>
    public bool Visible = true;

    /// <summary>The progress found by the last UpdateProgress, at most Template.MaxStages.</summary>
    public int CurrentProgress { get; private set; }

    /// <summary>
    /// Reads the progress from the player's current values: the value named by Template.ProgressValue, or 1 once the
    /// template's condition holds when it has no progress value.
    /// </summary>
    public void UpdateProgress()
    {
        AchievementManager manager = AchievementManager.Instance;
        int progress = 0;

        if (string.IsNullOrEmpty(Template.ProgressValue))
        {
            progress = manager.EvaluateEvent(Template) ? 1 : 0;
        }
        else
        {
            manager.InformationMananager.UpdateValues();
            Dictionary<string, object> values = manager.InformationMananager.AchievementParameters;
            object value;
            if (!values.TryGetValue(Template.ProgressValue, out value) || value == null ||
                !int.TryParse(value.ToString(), out progress))
            {
                progress = 0;
            }
        }

        CurrentProgress = Math.Max(0, Math.Min(progress, Template.MaxStages));
    }
}
