using System;

/// <summary>
/// Spans between a <see cref="ServerTime"/> and the backend's clock now. A missing time (null) is now.
/// </summary>
public static class ServerTimeExtensions
{
    /// <summary>How long ago the time was (negative when it is still to come).</summary>
    public static TimeSpan SpanFromServer(this ServerTime time)
    {
        return time == null ? TimeSpan.Zero : ServerTime.Now() - time.Time();
    }

    /// <summary>How long until the time (negative when it has passed).</summary>
    public static TimeSpan SpanToServer(this ServerTime time)
    {
        return time == null ? TimeSpan.Zero : time.Time() - ServerTime.Now();
    }

    /// <summary>How far the time is from now, either way.</summary>
    public static TimeSpan AbsSpanFromServer(this ServerTime time)
    {
        return time.SpanFromServer().Duration();
    }
}
