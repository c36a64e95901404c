/// <summary>The scene partitions (root objects) that ZALVATIA.SceneManager keeps objects under.</summary>
public enum PartitionID
{
    Persistent,
    SceneGroups,
    Skins
}
