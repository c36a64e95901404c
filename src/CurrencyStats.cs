/// <summary>
/// The player's currencies at one moment (ProfileManager.FetchCurrencyStats), as the top bar shows them.
/// </summary>
public struct CurrencyStats
{
    public long Gold;
    public long Gems;
}
