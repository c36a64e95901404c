/// <summary>
/// The navbar's buttons by their child index: Shop, Deck, Home, Social (clans), Event.
/// </summary>
public enum FrontEndUIType
{
    CLANS = 3,
    EVENTS = 4,
}
