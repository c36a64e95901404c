public static class GPGSIds
{
    // Token: 0x04000067RID: 103
    public const string achievement_example_achievement = "ACHIEVEMENT_ID_PLACEHOLDER";
}
