/// <summary>
/// A clan (cartel) as the backend sends it: its id, name, motto, badge, who may join, language and region, how
/// many members it holds and the trophies (battle chips) its members hold together.
/// </summary>
public class MetaCartel
{
    /// <summary>Who may join: anyone (open), or only those the clan invites or accepts (locked).</summary>
    public enum Accessibility
    {
        AnyoneCanJoin = 0,
        InviteOnly = 1,

        // the names of the same two kinds in other parts of the client
        Open = AnyoneCanJoin,
        Locked = InviteOnly
    }

    public MetaID InternalID;

    public MetaUTF8String Name;

    public MetaUTF8String Motto;

    /// <summary>The clan badge, packed as ClanBadge reads it.</summary>
    public long Icon;

    public Accessibility Access;

    /// <summary>A LocalisationManager.SupportedLanguage.</summary>
    public int Language;

    /// <summary>A ClanRegion.</summary>
    public int Region;

    public int NumMembers;

    public long Trophies;

    /// <summary>The clan's score (its level in the clan list).</summary>
    public long Score;

    public ServerTime Created;
}
