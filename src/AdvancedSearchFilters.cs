/// <summary>
/// The clan search's advanced filters (set in the AdvancedSearch popup) and its search text; while
/// advancedSearchDisabled the search is by name only. GetRequestArgs gives the filters as ProfileManager
/// .RequestFindClansAdvanced sends them.
/// </summary>
public class AdvancedSearchFilters
{
    /// <summary>A filter left at this value does not filter.</summary>
    public const int Any = -1;

    private static AdvancedSearchFilters m_inst;

    public static AdvancedSearchFilters Instance
    {
        get
        {
            if (m_inst == null)
            {
                m_inst = new AdvancedSearchFilters();
            }
            return m_inst;
        }
    }

    public string searchQuery = string.Empty;

    public bool advancedSearchDisabled = true;

    /// <summary>A ClanRegion, or Any.</summary>
    public int region = Any;

    public int minMembers = Any;

    public int minTrophies = Any;

    /// <summary>Only the clans anyone can join.</summary>
    public bool openOnly;

    /// <summary>region, minMembers, minTrophies, openOnly (1 or 0).</summary>
    public int[] GetRequestArgs()
    {
        return new int[] { region, minMembers, minTrophies, openOnly ? 1 : 0 };
    }
}
