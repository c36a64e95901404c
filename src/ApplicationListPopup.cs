/*
 * Launch instantiates the prefab, and the caller must then call Init with the clans screen. Init
 * builds one entry per application from a hidden template and counts them. Each entry reports back
 * through ApplicationClosed, which lowers the count and shows the empty label at zero. It then
 * asks for the clan's details again and passes every remaining entry whether the clan still has
 * room. Entries receive ShowClanFull to display the capacity error.
 */
using System.Collections.Generic;
using TMPro;
using UI.Screens;
using UnityEngine;

/// <summary>
/// The list of applications to join the player's clan (ClanApplicationsManager.Applications), one ApplicationEntry
/// each, opened from the clan screen; an application can only be accepted while the clan has room.
/// </summary>
public class ApplicationListPopup : AbstractPopupController
{
    const string prefabPath = "UIScreensTemp/Popup/Clans/ApplicationListPopup";

    [SerializeField]
    private ApplicationEntry EntryTemplate;
    [SerializeField]
    private Transform EntryContainer;
    [SerializeField]
    private GameObject NoApplicationsLabel;
    [SerializeField]
    private TextMeshProUGUI ErrorLabel;

    private ClansUI clansUI;
    private List<ApplicationEntry> entries = new List<ApplicationEntry>();
    /// <summary>
    /// Applications not yet accepted or refused; starts at the number of entries.
    /// </summary>
    private int openApplications;

    public static ApplicationListPopup Launch()
    {
        var popup = Instantiate(Resources.Load<ApplicationListPopup>(prefabPath));
        popup.CanExitWithNoResponse = true;
        return popup;
    }

    public void Init(ClansUI ui)
    {
        clansUI = ui;
        // The template stays hidden; only its copies are shown.
        EntryTemplate.gameObject.SetActive(false);
        ErrorLabel.gameObject.SetActive(false);

        // Room is checked once for all entries here; later changes reach them through UpdateState.
        bool hasSpace = ClanHasSpace();
        foreach (var application in MonoSingletonAuto<ClanApplicationsManager>.Instance.Applications.Applications)
        {
            // false keeps the copy's layout relative to the container rather than its world
            // position.
            var entry = Instantiate(EntryTemplate, EntryContainer, false);
            entry.gameObject.SetActive(true);
            entry.Init(application, hasSpace, this, ShowClanFull);
            entries.Add(entry);
        }

        openApplications = entries.Count;
        NoApplicationsLabel.SetActive(openApplications == 0);
    }

    // An application was accepted or refused: the clan may have filled up.
    public void ApplicationClosed()
    {
        openApplications--;
        // <= 0 also covers calls made after the count has reached zero.
        if (openApplications <= 0)
        {
            NoApplicationsLabel.SetActive(true);
            if (clansUI != null)
            {
                clansUI.HideApplications();
            }
        }

        var cartel = MonoSingletonAuto<ProfileManager>.Instance.CartelData;
        if (cartel == null)
        {
            return;
        }
        // Room is rechecked only once the clan's details have come back; on an error the entries
        // keep their previous state.
        ClansManager.Instance.RequestClanDetails(cartel.InternalID, delegate (bool error)
        {
            // The popup may have been destroyed while the request was pending.
            if (error || this == null)
            {
                return;
            }
            bool hasSpace = ClanHasSpace();
            // Entries destroyed meanwhile compare equal to null and are dropped before
            // UpdateState.
            entries.RemoveAll(e => e == null);
            foreach (var entry in entries)
            {
                entry.UpdateState(hasSpace);
            }
        });
    }

    private bool ClanHasSpace()
    {
        var cartel = MonoSingletonAuto<ProfileManager>.Instance.CartelData;
        // There is room only while members are under the cap: with a cap of 30, 29 members has
        // room and 30 does not. Having no clan counts as no room.
        return cartel != null && cartel.NumMembers < MetaConstsManager.metaConsts.CartelMaxMembers;
    }

    private void ShowClanFull()
    {
        var cartel = MonoSingletonAuto<ProfileManager>.Instance.CartelData;
        ErrorLabel.gameObject.SetActive(true);
        // With no clan, the member count shows 0.
        ErrorLabel.text = LocalisationManager.Instance.LookupString("social.clans.info.capacity",
            cartel == null ? 0 : cartel.NumMembers, MetaConstsManager.metaConsts.CartelMaxMembers);
    }
}
