/// <summary>
/// Holds a single achievement identifier as a compile-time string constant.
/// </summary>
public static class GPGSIds
{
    public const string achievement_example_achievement = "ACHIEVEMENT_ID_PLACEHOLDER";
}
