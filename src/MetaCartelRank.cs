/// <summary>
/// Ranks run from Leader at zero to Unknown at five, following declared order.
/// </summary>
public enum MetaCartelRank
{
    Leader,
    CoLeader,
    Elder,
    Member,
    Banished,
    Unknown
}
