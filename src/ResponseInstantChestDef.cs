/// <summary>
/// Server reply describing a chest granted immediately and its reward IDs.
/// </summary>
public class ResponseInstantChestDef
{
    /// <summary>
    /// The identifier of the Chest to be rewarded.
    /// </summary>
    public string Chest;

    /// <summary>
    /// The reward IDs that are given as the result of claiming the chest.
    /// </summary>
    public string[] Rewards;
}
