/// <summary>
/// Card definition that names a gacha deck and a type string.
/// </summary>
public class GachaCardDefinition : CardDefinition
{
	public string gachaDeck;

	public string type;
}
