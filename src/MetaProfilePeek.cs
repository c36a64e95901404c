/// <summary>
/// Another player's profile as the backend sends it for a peek (ProfileManager.RequestPeekProfile, then
/// ProfileManager.ProfilePeek): what the profile popup and the add-friend popup show of a player (name, avatar,
/// clan, trophies, the cards of the deck and the battle stats) and the id a friend request or a report is sent to.
/// </summary>
public class MetaProfilePeek
{
    /// <summary>The player's id on the backend (the one friend requests and reports name).</summary>
    public string AdminID;

    public string Name;

    /// <summary>The avatar sprite's name (Resources).</summary>
    public string Avatar;

    /// <summary>The player's trophies (battle chips).</summary>
    public long ChipCount;

    /// <summary>The name of the player's clan, empty when the player is in none.</summary>
    public string CartelName;

    /// <summary>The card ids of the player's deck.</summary>
    public string[] Cards;

    public Profile.ProfileStats Stats;
}
