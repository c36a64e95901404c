/// <summary>
/// Plain class with no members, so it carries no data or behavior.
/// </summary>
public class AnalyticsManager {
    
}
