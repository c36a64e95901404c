using System.Collections.Generic;

/// <summary>
/// The debug menu's list of battle servers, each a name and its host: "Matchmaking" goes through the matchmaker,
/// "Localhost" to a game server on this machine. The home screen selects the one saved by its index.
/// </summary>
public static class DebugMenuController
{
    private static readonly List<KeyValuePair<string, string>> addresses = new List<KeyValuePair<string, string>>
    {
        new KeyValuePair<string, string>("Matchmaking", "matchmaking"),
        new KeyValuePair<string, string>("Localhost", "localhost"),
    };

    /// <summary>The index of the server of that name, or -1.</summary>
    public static int IndexForAddress(string name)
    {
        return addresses.FindIndex(a => a.Key == name);
    }

    /// <summary>The server at that index (name and host); empty ones when there is none.</summary>
    public static KeyValuePair<string, string> AddressForIndex(int index)
    {
        if (index < 0 || index >= addresses.Count)
        {
            return new KeyValuePair<string, string>(string.Empty, string.Empty);
        }
        return addresses[index];
    }
}
