/// <summary>
/// Tells whether a card is the placeholder by exact, ordinal IID comparison.
/// </summary>
public static class CardExtensions
{
    public static readonly string fakeCardIID = "fakecard";

    public static bool IsFakeCard(this MetaCard card)
    {
        return string.CompareOrdinal(card.IID, fakeCardIID) == 0;
    }
}
