/*
 * Drives the clan search tab: a list of recommended or searched clans and a side panel for the
 * player's own clan. Init stores the lock flag, clears the list and requests recommended clans for
 * the current language. It then fills the side panel according to whether the profile has a clan.
 * Every result path reads ProfileManager's cartel overview list after its request completes and
 * builds rows from a hidden template inside ContentScroll. SearchPressed uses the `searching` flag
 * to allow only one request at a time. It picks between redisplaying cached overviews, a plain
 * name search and an advanced search, depending on the input and on AdvancedSearchFilters.
 */
using System.Collections.Generic;
using TMPro;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class ClansSearchWindow : MonoBehaviour
{
    #pragma warning disable 0649

    [SerializeField] GameObject ContentScroll;
    [SerializeField] ScrollRect ContentScrollRect;
    [SerializeField] CanvasGroup ScrollCanvasGroup;
    [SerializeField] GameObject Spinner;

    [SerializeField] ClanBadge ClanBadgePrefab;
    [SerializeField] ClanPreviewClanEntry ClanPreviewTemplate;

    [SerializeField] GameObject SearchRoot;
    [SerializeField] TMP_InputField SearchContent;
    [SerializeField] GameObject SearchButton;
    [SerializeField] GameObject CancelSearchButton;
    [SerializeField] Animator animator;
    [SerializeField] GameObject LockedImage;
    [SerializeField] TextMeshProUGUI ReachXToUnlockLabel;

    [Space(10)]
    [Header("Left Pannel Clan Active")]
    [SerializeField] GameObject ClanActiveRoot;
    [SerializeField] RectTransform ClanIconContainer;
    /// <summary>
    /// Created anew each time SetClanDetails finds clan info.
    /// </summary>
    private ClanBadge clanIcon;
    [SerializeField] Text ClanName;
    [SerializeField] TextMeshProUGUI TrophyCount;
    [SerializeField] TextMeshProUGUI CurrentRank;
    [SerializeField] RectTransform ClanBackground;

    [Space(10)]
    [Header("Right Pannel No Clan")]
    [SerializeField] GameObject NoClanActiveRoot;

    [Space(10)]
    [Header("Right Pannel Innactive")]
    [SerializeField] GameObject ClansInnactiveRoot;

    [Space(10)]
    [Header("Error messages")]
    [SerializeField] TextMeshProUGUI CentralLabel;

    #pragma warning restore 0649

    private ClansRoot parentUI;
    /// <summary>
    /// Set by Init; when true, the list fetch is skipped and only the lock image is shown.
    /// </summary>
    private bool lockedState;
    /// <summary>
    /// True while a search request is pending; reset inside the request callbacks.
    /// </summary>
    private bool searching;

    public void Init(bool locked)
    {
        this.lockedState = locked;
        // Keeps the row template hidden so it never shows as an entry and Clear, which removes
        // only active children, leaves it alone.
        ClanPreviewTemplate.gameObject.SetActive(false);
        Clear();
        LoadClanLists();

        // A null CartelUID means the player has no clan, so the no-clan panel replaces the clan
        // details.
        if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID == null)
        {
            NoClanActiveRoot.SetActive(true);
            ClanActiveRoot.SetActive(false);
        }
        else
        {
            CurrentRank.text = string.Empty;
            // The rank text stays empty when no clan leaderboard data is loaded.
            if(MonoSingletonAuto<ProfileManager>.Instance.LBClans != null)
            {
                CurrentRank.text = LocalisationManager.Instance.FormatRelativePosition(MonoSingletonAuto<ProfileManager>.Instance.LBClans.OurClanPosition.ToString());
            }

            ClanActiveRoot.SetActive(true);
            NoClanActiveRoot.SetActive(false);
            SetClanDetails(); 

        }

        // Zeroes the background's bottom offset while keeping its left offset.
        Vector2 offset = new Vector2(ClanBackground.offsetMin.x, 0f);
        ClanBackground.offsetMin = offset;
        // Found by scene search; OpenClan does nothing if no ClansRoot exists.
        parentUI = FindObjectOfType<ClansRoot>();
    }

    private void LoadClanLists()
    {
        SearchRoot.SetActive(true);
        ContentScroll.SetActive(true);

        LockedImage.SetActive(lockedState);
        // The locked state leaves the list empty, because Init has already cleared it.
        if (lockedState)
            return;

        // The language enum value is sent as an integer code with the recommendation request.
        int langCode = (int)LocalisationManager.Instance.CurrentLanguage;
        MonoSingletonAuto<ProfileManager>.Instance.RequestRecommendedClans(langCode, (bool error) =>
        {
            ShowProgressSpinner(false);
            if (!error)
            {
                // On error the spinner is hidden but no rows or message are shown.
                PopulateClanOverview(MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews(), true);
            }
        });
    }

    void PopulateClanOverview(List<MetaCartel> clans, bool playFadeInAnimation = true)
    {
        foreach(MetaCartel cartel in clans)
        {
            ClanPreviewClanEntry view = Instantiate(ClanPreviewTemplate);
            view.Init(cartel);
            view.transform.SetParent(ContentScroll.gameObject.transform, false);
            view.gameObject.SetActive(true);
        }

        // The fade trigger is set even when the animator is left disabled.
        animator.enabled = playFadeInAnimation;
        animator.SetTrigger("StartFade");

        // An empty result shows the localised no-clans message in the central label.
        if(clans.Count == 0 && CentralLabel != null)
        {
            CentralLabel.gameObject.SetActive(true);
            CentralLabel.text = LocalisationManager.Instance.LookupString("social.clans.no.clans");
        }
        else
        {
            CentralLabel.gameObject.SetActive(false);
        }
    }

    void ShowProgressSpinner(bool val)
    {
        // Without a spinner, the animator and the scroll alpha are left untouched.
        if (Spinner == null)
            return;                     
                                           
        Spinner.gameObject.SetActive(val);
        animator.enabled = !val;
        ScrollCanvasGroup.alpha = val ? 1 : 0;
    }

    public void Clear()
    {
        List<GameObject> removing = new List<GameObject>();
        // Only active children are destroyed, so inactive ones such as a hidden template are kept.
        foreach (Transform child in ContentScroll.gameObject.transform)
        {
            if (child.gameObject.activeSelf)
            {
                removing.Add(child.gameObject);
            }
        }
        foreach (GameObject go in removing)
        {
            Destroy(go);
        }
        if (CentralLabel != null)
        {
            CentralLabel.gameObject.SetActive(false);
        }
    }

    public void AdvancedSearchPressed()
    {
        // Copies the typed text into the shared filters and turns advanced search on, so later
        // SearchPressed calls take the advanced branch.
        AdvancedSearchFilters.Instance.searchQuery = SearchContent.text;
        AdvancedSearchFilters.Instance.advancedSearchDisabled = false;

        // The popup calls OnAdvancedSearchPopupClosed, which rebuilds the list from the stored
        // overviews.
        AdvancedSearch newPopup = AdvancedSearch.Launch(OnAdvancedSearchPopupClosed);
        PopupManager.LaunchPopup(newPopup, false);
    }

    void OnAdvancedSearchPopupClosed()
    {
        Clear();
        PopulateClanOverview(MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews());
        ShowProgressSpinner(false);
    }

    public void SearchPressed()
    {
        // Presses are ignored while a request is pending.
        if (searching)
        {
            return;
        }

        searching = true;

        Clear();
        ShowProgressSpinner(true);

        string terms = SearchContent.text;

        // Empty or whitespace-only input redisplays the cached overviews without a request.
        if (string.IsNullOrEmpty(terms.Trim()))
        {
            PopulateClanOverview(MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews());
            ShowProgressSpinner(false);
            searching = false;

        }
        else if (AdvancedSearchFilters.Instance.advancedSearchDisabled)
        {
            // Empties the stored overviews before the request so rows from the previous search
            // cannot reappear.
            ClearSearchResults();
            MonoSingletonAuto<ProfileManager>.Instance.RequestFindClans(terms, (bool error) =>
            {
                // On error the spinner stays shown and the list stays empty, but `searching` is
                // still reset.
                if (!error)
                {
                    SearchButton.SetActive(false);
                    CancelSearchButton.SetActive(true);
                    PopulateClanOverview(MonoSingletonAuto<ProfileManager>.Instance.GetCartelOverviews());
                    ShowProgressSpinner(false);
                }

                searching = false;
            });

        }

        else
        {

            ClearSearchResults();
            // The typed terms replace the stored advanced query before the request.
            AdvancedSearchFilters.Instance.searchQuery = terms;
            MonoSingletonAuto<ProfileManager>.Instance.RequestFindClansAdvanced(AdvancedSearchFilters.Instance.GetRequestArgs(), AdvancedSearchFilters.Instance.searchQuery, (bool err) =>
            {
                if (!err)
                {
                    // Reuses the popup-closed handler to redraw the list and hide the spinner.
                    OnAdvancedSearchPopupClosed();
                }

                searching = false;
            });

        }
    }

    private void ClearSearchResults()
    {
        MonoSingletonAuto<ProfileManager>.Instance.ClearCartelOverwiews();
        Clear();
        ShowProgressSpinner(true);
    }

    public void CancelSearch()
    {
        Clear();
        SearchButton.SetActive(true);
        CancelSearchButton.SetActive(false);
        SearchContent.text = string.Empty;
        LoadClanLists();        // Refetches the recommended list, since none of these entries were fetched before

        // Switches back to plain name search for the next SearchPressed.
        AdvancedSearchFilters.Instance.advancedSearchDisabled = true;
    }

    public void NewSearchParamAdded()
    {
        // A changed search parameter brings back the Search button in place of Cancel.
        SearchButton.SetActive(true);
        CancelSearchButton.SetActive(false);
    }

    public void InfoButtonPressed()
    {
        // Opens the info popup with the player's own clan data and member rank.
        ClanMemberInfoPopup newPopup = ClanMemberInfoPopup.Launch(MonoSingletonAuto<ProfileManager>.Instance.CartelData, MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank);
        PopupManager.LaunchPopup(newPopup, false);
    }

    void SetClanDetails()
    {
        // Clan details and the badge are filled only when clan info is available.
        if (MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true) != null)
        {
            ClanName.text = MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true).Name;
            TrophyCount.text = LocalisationManager.Instance.FormatIntToString(MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true).Trophies, false);
            this.clanIcon = Instantiate<ClanBadge>(ClanBadgePrefab);
            clanIcon.Init(MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true).Icon);
            clanIcon.SetAndStretchToParentSize(ClanIconContainer);
        }
    }

    public void OpenClan()
    {
        if (parentUI != null)
        {
            // Switches to the member-clan tab through the non-forced path, so the rank gate
            // applies.
            parentUI.OnTabSelected(0);
        }
    }

    static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ClansSearchWindow));
}
