/// <summary>
/// The rewarded adverts the game offers: each has its placement, its server string and its token card in
/// AdvertManager.
/// </summary>
public enum AdvertType
{
    FreeGold,
    TimeOffChest,
    FreeChest
}
