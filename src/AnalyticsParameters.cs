/// <summary>
/// What the analytics events of a quest report about it: its type and its sub-type
/// (the sub-title parameters run together), filled in by Quest from its QuestData.
/// </summary>
public struct AnalyticsParameters
{
    public string Type;
    public string SubType;
}
