/// <summary>
/// Lists four gift kinds, valued zero to three in declaration order.
/// </summary>
public enum GiftType
{
    COINS,
    CHEST,
    GEMS,
    OTHER_CARDS
}
