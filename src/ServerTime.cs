using System;
using System.Globalization;

/// <summary>
/// A point in time on the backend's clock. The backend sends it as seconds since 1970-01-01 UTC; the client
/// compares it with the backend's clock (<c>ProfileManager.GetServerTime()</c>), not the device's.
/// </summary>
public class ServerTime
{
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private readonly DateTime time;

    public ServerTime(DateTime time)
    {
        this.time = ToUtc(time);
    }

    public ServerTime(long secondsSinceEpoch)
    {
        time = Epoch.AddSeconds(secondsSinceEpoch);
    }

    /// <summary>The time, UTC.</summary>
    public DateTime Time()
    {
        return time;
    }

    public bool IsInThePast()
    {
        return time < Now();
    }

    public bool IsInTheFuture()
    {
        return time > Now();
    }

    /// <summary>How long from the backend's clock now until this time (negative once past).</summary>
    public TimeSpan SpanToServer()
    {
        return time - Now();
    }

    /// <summary>How long since this time by the backend's clock (negative while still to come).</summary>
    public TimeSpan SpanFromServer()
    {
        return Now() - time;
    }

    /// <summary>The length of time between this time and the backend's clock now, either way.</summary>
    public TimeSpan AbsSpanFromServer()
    {
        return SpanFromServer().Duration();
    }

    /// <summary>The backend's clock now, UTC.</summary>
    internal static DateTime Now()
    {
        return ToUtc(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime());
    }

    private static DateTime ToUtc(DateTime time)
    {
        return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
    }

    public static implicit operator ServerTime(int secondsSinceEpoch)
    {
        return new ServerTime(secondsSinceEpoch);
    }

    public static implicit operator ServerTime(long secondsSinceEpoch)
    {
        return new ServerTime(secondsSinceEpoch);
    }

    public override string ToString()
    {
        return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
