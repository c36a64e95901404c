/// <summary>
/// Classifies items as hard currency, soft currency or plain item, numbered zero to two.
/// </summary>
public enum ItemType
{
    HardCurrency,
    SoftCurrency,
    Item
}
