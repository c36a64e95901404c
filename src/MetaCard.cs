/// <summary>
/// One card the profile holds, as the backend sends it: its instance id (IID), its catalogue id (FID) and its
/// state. Which fields a card uses depends on its kind (a chest has LevelUpTime, a commodity a Value...).
/// </summary>
public class MetaCard
{
    public MetaID IID;

    public string FID;

    public long Value;

    /// <summary>Fragments held towards the next level (shown floored).</summary>
    public float VS;

    public float ValueStore;

    public int GenericInt;

    public ServerTime LevelUpTime;

    public ServerTime[] TimeStamps;

    public string[] Rewards;

    public MetaID[] Collection;

    public int[] CollectedRanks;

    public int[] X;

    public int[] Y;

    public int[] A;

    public int[] AssignedAmmos;

    /// <summary>The card's kind ("creep", "tower", "hero", "chest"...), from its catalogue entry.</summary>
    public string Type()
    {
        return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(FID).cardType;
    }
}
