/// <summary>
/// Meta card subtype that adds nothing to its base class.
/// </summary>
public class GachaCard : MetaCard
{
}
