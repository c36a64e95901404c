using System.Linq;
using UnityEngine;

/// <summary>
/// The arenas of the ladder, in order. Each arena has a trophy card (TrophyCardDefinition "trophyArena&lt;n&gt;",
/// n its index) that the player holds once the arena is reached: the arenas are the ArenaDefinition assets under
/// Resources "Arenas".
/// </summary>
public class ArenaController
{
    private const string TrophyPrefix = "trophyArena";
    private const string ArenasPath = "Arenas";

    private static ArenaController m_inst;

    public static ArenaController Instance
    {
        get
        {
            if (m_inst == null)
            {
                m_inst = new ArenaController();
            }
            return m_inst;
        }
    }

    private ArenaDefinition[] arenas;

    /// <summary>All arenas, by index.</summary>
    public ArenaDefinition[] GetArenas()
    {
        if (arenas == null || arenas.Length == 0)
        {
            arenas = LoadArenas();
        }
        return arenas;
    }

    /// <summary>The arena of that index, or null.</summary>
    public ArenaDefinition GetArenaById(int index)
    {
        return GetArenas().FirstOrDefault(a => a.index == index);
    }

    /// <summary>The furthest arena the player has reached (the highest one whose trophy card the profile holds), or null.</summary>
    public ArenaDefinition GetFurthestArena()
    {
        int furthest = -1;
        foreach (MetaCard card in MonoSingletonAuto<ProfileManager>.Instance.Cards("trophy"))
        {
            int index = ArenaIndex(card.FID);
            if (index > furthest)
            {
                furthest = index;
            }
        }
        return furthest < 0 ? null : GetArenaById(furthest);
    }

    private static ArenaDefinition[] LoadArenas()
    {
        return Resources.LoadAll<ArenaDefinition>(ArenasPath).OrderBy(a => a.index).ToArray();
    }

    // "trophyArena3" (or a levelled "trophyArena3_0") -> 3; -1 for another card
    private static int ArenaIndex(string friendlyID)
    {
        if (string.IsNullOrEmpty(friendlyID) || !friendlyID.StartsWith(TrophyPrefix))
        {
            return -1;
        }
        string digits = new string(friendlyID.Substring(TrophyPrefix.Length).TakeWhile(char.IsDigit).ToArray());
        int index;
        return int.TryParse(digits, out index) ? index : -1;
    }
}
