using System.Collections.Generic;

/// <summary>
/// Extra parameters sent with an analytics event: Analytics.Send adds each entry to the event's parameters. Callers
/// pass none as <c>(IAnalyticsPayload)null</c>.
/// </summary>
public class IAnalyticsPayload : Dictionary<string, object>
{
}
