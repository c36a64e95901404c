/// <summary>
/// How an achievement template tests its Params against the player's values (AchievementManager.EvaluateEvent).
/// </summary>
public enum CompareType
{
    NoCondition,
    GreaterThan,
    Equals,
    IsTrue,
    IsFalse
}
