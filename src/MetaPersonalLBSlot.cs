/// <summary>One player's row of a leaderboard.</summary>
public class MetaPersonalLBSlot
{
    public MetaID ProfileID;

    public MetaUTF8String Name;

    public MetaUTF8String Avatar;

    public long Value;
}
