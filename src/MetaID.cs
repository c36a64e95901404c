using System;
using System.Globalization;
using System.Threading;

/// <summary>
/// The backend's id of a profile, card, message, cartel... A string; two ids are the same when their strings are.
/// </summary>
public class MetaID : IEquatable<MetaID>
{
    private static long lastFreeID;

    private readonly string id;

    public MetaID(string id)
    {
        this.id = id ?? string.Empty;
    }

    public MetaID(long id) : this(id.ToString(CultureInfo.InvariantCulture))
    {
    }

    /// <summary>The id's string (what a request carries).</summary>
    public string Value
    {
        get { return id; }
    }

    /// <summary>True when the id names something (the backend sends an empty id for none).</summary>
    public bool Valid()
    {
        return id.Length != 0;
    }

    /// <summary>A new id that no other card of this client has, for cards made on the client only.</summary>
    public static MetaID DebugFreeID()
    {
        return new MetaID("debug" + Interlocked.Increment(ref lastFreeID).ToString(CultureInfo.InvariantCulture));
    }

    public static implicit operator MetaID(string id)
    {
        return id == null ? null : new MetaID(id);
    }

    public static implicit operator string(MetaID id)
    {
        return ReferenceEquals(id, null) ? null : id.id;
    }

    public static bool operator ==(MetaID a, MetaID b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        {
            return false;
        }
        return string.Equals(a.id, b.id, StringComparison.Ordinal);
    }

    public static bool operator !=(MetaID a, MetaID b)
    {
        return !(a == b);
    }

    public bool Equals(MetaID other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as MetaID);
    }

    public override int GetHashCode()
    {
        return StringComparer.Ordinal.GetHashCode(id);
    }

    public override string ToString()
    {
        return id;
    }
}
