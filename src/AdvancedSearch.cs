/*
 * Launch loads the prefab and fills the controls from the shared AdvancedSearchFilters instance.
 * The region is written to those filters as soon as RegionSelect answers; the other filters are
 * written only when the player searches. A search disables the button until the backend answers.
 * On success the popup closes and then runs the caller's callback; on error the button is
 * re-enabled and the popup stays open.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The clan search's filter popup: the player picks the filters (AdvancedSearchFilters) and searches; once the
/// backend has sent the clans found (ProfileManager.GetCartelOverviews) the popup closes and tells the search window.
/// </summary>
public class AdvancedSearch : AbstractPopupController
{
    const string prefabPath = "UIScreensTemp/Popup/Clans/AdvancedSearchPopup";

    [SerializeField] private TextMeshProUGUI RegionLabel;
    [SerializeField] private Slider MinMembersSlider;
    [SerializeField] private Slider MinTrophiesSlider;
    [SerializeField] private Toggle OpenOnlyToggle;
    [SerializeField] private Button SearchButton;

    /// <summary>
    /// Runs after a successful search, once the popup has started closing.
    /// </summary>
    private Action onSearchDone;

    public static AdvancedSearch Launch(Action onSearchDone)
    {
        var popup = Instantiate(Resources.Load<AdvancedSearch>(prefabPath));
        popup.onSearchDone = onSearchDone;
        popup.CanExitWithNoResponse = true;
        // Runs before the popup is shown, so the controls already hold the stored filters.
        popup.Init();
        return popup;
    }

    private void Init()
    {
        var filters = AdvancedSearchFilters.Instance;
        // An unset filter is stored as Any (-1) and is clamped to 0 on the slider. A search then
        // stores that 0 rather than Any.
        MinMembersSlider.value = Mathf.Max(0, filters.minMembers);
        MinTrophiesSlider.value = Mathf.Max(0, filters.minTrophies);
        OpenOnlyToggle.isOn = filters.openOnly;
        ShowRegion();
    }

    private void ShowRegion()
    {
        int region = AdvancedSearchFilters.Instance.region;
        // Any maps to the World label; any other value is cast back to ClanRegion. For example, -1
        // looks up "common.region.World".
        RegionLabel.text = LocalisationManager.Instance.LookupString("common.region." + (region == AdvancedSearchFilters.Any ? ClanRegion.World : (ClanRegion)region));
    }

    public void RegionButtonPressed()
    {
        // The chosen region goes into the shared filters at once, before any search.
        PopupManager.LaunchPopup(RegionSelect.Launch(delegate (ClanRegion change)
        {
            // the whole world is no filter
            AdvancedSearchFilters.Instance.region = change == ClanRegion.World ? AdvancedSearchFilters.Any : (int)change;
            ShowRegion();
        }), false);
    }

    public void SearchButtonPressed()
    {
        var filters = AdvancedSearchFilters.Instance;
        // Slider values are floats, and rounding stores whole numbers, so 12.6 becomes 13.
        filters.minMembers = Mathf.RoundToInt(MinMembersSlider.value);
        filters.minTrophies = Mathf.RoundToInt(MinTrophiesSlider.value);
        filters.openOnly = OpenOnlyToggle.isOn;
        filters.advancedSearchDisabled = false;

        // Stops a second request while this one is pending.
        SearchButton.interactable = false;
        // Old overviews are cleared first, so only this search's results remain.
        MonoSingletonAuto<ProfileManager>.Instance.ClearCartelOverwiews();
        MonoSingletonAuto<ProfileManager>.Instance.RequestFindClansAdvanced(filters.GetRequestArgs(), filters.searchQuery, delegate (bool error)
        {
            // A destroyed popup compares equal to null, so an answer that arrives after it closed
            // touches no control.
            if (this == null)
            {
                return;
            }
            // The button is re-enabled on both outcomes, so after an error the player can search
            // again.
            SearchButton.interactable = true;
            if (!error)
            {
                CloseButtonPressed();
                if (onSearchDone != null)
                {
                    onSearchDone();
                }
            }
        });
    }
}
