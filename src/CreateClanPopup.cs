/*
 * Runs a popup that either creates a new clan or edits an existing one. Launch instantiates the
 * prefab, and Init then fills the fields with defaults or from the given MetaCartel. The type,
 * language, region and badge buttons update the stored choices, most of them through sub-popups.
 * CommitButtonPressed chooses CreateClan or EditClan by Mode. Each gathers the inputs into a
 * ClanCreationStruct, validates it, asks for confirmation and then sends the request through
 * ClansManager. The outcome is reported through OnComplete.
 */
using UnityEngine;
using TMPro;
using Zeus.UI;
using UI.Screens;
using UnityEngine.UI;

public class CreateClanPopup : AbstractPopupController
{
    private const string prefabPath = "UIScreensTemp/SocialTabs/CreateClanPopup";

    [SerializeField] private TextMeshProUGUI Title;
    [SerializeField] private GameObject CreatePannelRoot;
    [SerializeField] private TMP_InputField ClanNameInput;
    [SerializeField] private TextMeshProUGUI ClanTypeLabel;
    /// <summary>
    /// Create mode keeps the value set in the inspector, while Edit mode overwrites it from the
    /// clan.
    /// </summary>
    [SerializeField] private LocalisationManager.SupportedLanguage ClanLanguage;
    [SerializeField] private Image LanguageLabel;
    [SerializeField] private TMP_InputField ClanDescriptionInput;
    [SerializeField] private TextMeshProUGUI RegionLabel;

    [SerializeField] private TextMeshProUGUI CreateButtonLabel;

    [SerializeField] private RectTransform BadgePreviewContainer;
    [SerializeField] private ClanBadge ClanBadgePrefab;

    [SerializeField] private SpriteAtlasMap ClanLanguageSprites;


    private ClanBadge clanBadgePreview;
    private ClanRegion ClanRegion;
    /// <summary>
    /// This toggles only between AnyoneCanJoin and Locked.
    /// </summary>
    private MetaCartel.Accessibility AccessType = MetaCartel.Accessibility.AnyoneCanJoin;

    public OnClanEditDel OnComplete;

    /// <summary>
    /// Called with the request's error flag and the exact data that was submitted.
    /// </summary>
    public delegate void OnClanEditDel(bool Error, ClanCreationStruct Data);

    public enum PopupMode
    {
        Create,
        Edit
    }

    private PopupMode Mode;
    private MetaCartel Clan;

    public static CreateClanPopup Launch()
    {
        CreateClanPopup popup = Instantiate(Resources.Load<CreateClanPopup>(prefabPath));
		MonoSingleton<GlobalMenuController>.Instance.RenderOverPopup(false);

        return popup;
    }

    public void Init(PopupMode mode, OnClanEditDel onComplete, MetaCartel clanToEdit = null)
    {
        // Edit mode requires a non-null clanToEdit, since SetEditInitValues reads it directly.
        if (mode == PopupMode.Create)
            SetCreateInitValues();
        else
            SetEditInitValues(clanToEdit);

        Clan = clanToEdit;
        OnComplete = onComplete;
        Mode = mode;
        Title.text = Mode == PopupMode.Create ? LocalisationManager.Instance.LookupString("social.clans.create") : LocalisationManager.Instance.LookupString("social.clans.edit");
    }

    private void SetCreateInitValues()
    {
        // When the player has fewer gems than the cost, the color tag makes the cost render red.
        // For example, with a cost of 100 and 50 gems the argument becomes " <sprite
        // name=IconCurrencyHard> <color=red> 100".
        string currency =
            (MonoSingletonAuto<ProfileManager>.Instance.Gems() < MetaConstsManager.metaConsts.cartelCostToCreate)
                ? " <sprite name=IconCurrencyHard> <color=red> "
                : "<sprite name=IconCurrencyHard>";

        string buttonText =
            LocalisationManager.Instance.LookupString("social.clans.create.label", currency + MetaConstsManager.metaConsts.cartelCostToCreate);

        CreateButtonLabel.text = buttonText;
        Title.text = LocalisationManager.Instance.LookupString("social.clans.create");
        AccessType = MetaCartel.Accessibility.AnyoneCanJoin;
        ClanTypeLabel.text = LocalisationManager.Instance.LookupString("social.clans.type.open");
        RegionLabel.text = LocalisationManager.Instance.LookupString("common.region.Any");
        // The label uses the "Any" key while the stored region is World.
        ClanRegion = ClanRegion.World;

        clanBadgePreview = Instantiate(ClanBadgePrefab);
        clanBadgePreview.Init(-1);
        clanBadgePreview.SetAndStretchToParentSize(BadgePreviewContainer);
    }

    private void SetEditInitValues(MetaCartel clanToEdit)
    {
        CreateButtonLabel.text = LocalisationManager.Instance.LookupString("common.okay");
        Title.text = LocalisationManager.Instance.LookupString("social.clans.edit");
        AccessType = clanToEdit.Access;
        ClanTypeLabel.text = LocalisationManager.Instance.LookupString((clanToEdit.Access == MetaCartel.Accessibility.AnyoneCanJoin) ? "social.clans.type.open" : "social.clans.type.invite");
        // The key is built from the enum's name, e.g. World gives "common.region.World".
        RegionLabel.text = LocalisationManager.Instance.LookupString("common.region." + (ClanRegion)clanToEdit.Region);
        ClanRegion = (ClanRegion)clanToEdit.Region;

        clanBadgePreview = Instantiate(ClanBadgePrefab);
        clanBadgePreview.Init(clanToEdit.Icon);
        clanBadgePreview.SetAndStretchToParentSize(BadgePreviewContainer);

        ClanLanguage = (LocalisationManager.SupportedLanguage)clanToEdit.Language;
        LanguageLabel.sprite = ClanLanguageSprites.GetSpriteByName(ClansManager.Instance.GetLanguageLabel(ClanLanguage));
        ClanNameInput.text = clanToEdit.Name;
        ClanDescriptionInput.text = clanToEdit.Motto;
    }

    public void CommitButtonPressed()
    {
        switch (Mode)
        {
            case PopupMode.Create:
                CreateClan();
                break;

            case PopupMode.Edit:
                EditClan();
                break;
        }
    }

    public void CreateClan()
    {
        ClanCreationStruct clanData = FetchInputFields();

        // The input fields are passed along with the data. On failure it returns without any
        // request or cost check.
        if (!ClanCreationStruct.ValidateClanInfo(clanData, ClanNameInput, ClanDescriptionInput))
            return;

        // Only creation is checked against the gem cost, and only after validation passes.
        if (MonoSingletonAuto<ProfileManager>.Instance.Gems() < MetaConstsManager.metaConsts.cartelCostToCreate)
        {
            InsufficientGems();
            return;
        }

        GenericPopup confirm =
            GenericPopup.LaunchTwoButtonSimpleTextPopup(
                LocalisationManager.Instance.LookupString("social.clans.create.title"),
                LocalisationManager.Instance.LookupString("social.clans.create.body", ClanNameInput.text),
                LocalisationManager.Instance.LookupString("common.yes"), "Cancel");
        // clanData is captured now, so edits to the inputs after the confirm appears are not sent.
        confirm.SetPrimaryButtonAction(delegate { createClan(clanData); });
        // The confirm stays open after Yes. createClan's callback closes all popups instead.
        confirm.DontCloseOnPrimaryFunction = true;
        PopupManager.LaunchPopup(confirm, false);
    }

    public void EditClan()
    {
        ClanCreationStruct clanData = FetchInputFields();

        if (!ClanCreationStruct.ValidateClanInfo(clanData, ClanNameInput, ClanDescriptionInput))
            return;

        GenericPopup confirm =
            GenericPopup.LaunchTwoButtonSimpleTextPopup(LocalisationManager.Instance.LookupString("social.clans.info.edit.title")
                , LocalisationManager.Instance.LookupString("social.clans.info.edit.body"),
                LocalisationManager.Instance.LookupString("common.yes"), "Cancel");
        confirm.SetPrimaryButtonAction(delegate
        {
            ClansManager.Instance.RequestEditClan(clanData,
                delegate (bool error)
                {
                    // Unlike the create path, a missing OnComplete is tolerated here.
                    if (OnComplete != null)
                        OnComplete(error, clanData);
                });
        });
        // Whenever the confirm popup closes, this popup's own close runs as well.
        confirm.OnPopupClosing += CloseButtonPressed;
        PopupManager.LaunchPopup(confirm, false);
    }

    private ClanCreationStruct FetchInputFields()
    {
        var clanData = new ClanCreationStruct
        {
                Name = ClanNameInput.text,
                Icon = clanBadgePreview.data.ToLong(),
                Language = (int)ClanLanguage,
                Access = AccessType,
                Region = (int)ClanRegion,
                Description = ClanDescriptionInput.text,
        };

        return clanData;
    }

    #region Responses
    private void createClan(ClanCreationStruct data)
    {
        ClansManager.Instance.RequestClanCreation(data, delegate (bool error)
        {
            // OnComplete must have been set through Init. It is called before the popups close, on
            // error or success.
            OnComplete(error, data);
            // This closes the confirm and this popup together.
            PopupManager.Instance.CloseAllPopups();

            if (!error)
            {
                // The top bar shows the gems the clan took.
                MonoSingleton<GlobalMenuController>.Instance.UpdateBackendControlledData();
                // The ceremony shows the submitted badge and name, not values fetched back from
                // the server.
                ShowClanCreationCeremony(data.Icon, data.Name);
            }
        });
    }
    #endregion

    #region DoneCeremony:)
    void ShowClanCreationCeremony(long badge, string name)
    {
        ClanCreationCeremony ceremony = ClanCreationCeremony.Launch();
        ceremony.Init(badge, name);

        PopupManager.LaunchPopup(ceremony, false);
    }
    #endregion

    #region Ahh Dammit
    private void InsufficientGems()
    {
        GenericPopup insufficientGems = GenericPopup.LaunchTwoButtonPopup(
            LocalisationManager.Instance.LookupString("social.clans.notenoughgems.title"),
            LocalisationManager.Instance.LookupString("social.clans.notenoughgems.body", MetaConstsManager.metaConsts.cartelCostToCreate),
            "OK",
            "Cancel");
        insufficientGems.SetPrimaryButtonAction(delegate
        {
            //Store
            StoreUI.interaction_context = "create_clan_popup.notenoughgems";
            // The context is set before the store opens. The callback runs once the screen is
            // shown and scrolls to the gems category.
            GameObject.FindObjectOfType<UIManager>().ShowNewScreen("Store UI", delegate (ScreenBase b) { GameObject.FindObjectOfType<StoreUI>().ScrollToCategory("gems"); });
        });

        PopupManager.LaunchPopup(insufficientGems, false);
    }
    #endregion

    #region Clan Type
    public void ClanTypeButtonPressed()
    {
        // Each press flips the access, e.g. AnyoneCanJoin becomes Locked and the label switches to
        // the invite text.
        AccessType = AccessType == MetaCartel.Accessibility.AnyoneCanJoin ? MetaCartel.Accessibility.Locked : MetaCartel.Accessibility.AnyoneCanJoin;
        ClanTypeLabel.text = AccessType == MetaCartel.Accessibility.AnyoneCanJoin ? LocalisationManager.Instance.LookupString("social.clans.type.open") : LocalisationManager.Instance.LookupString("social.clans.type.invite");
    }
    #endregion

    #region Clan Language
    public void ClanLanguageButtonPressed()
    {
		PopupManager.LaunchPopup(LanguagesPopup.LaunchPopup((change) =>
		{
			// The chosen language is stored for FetchInputFields, and the label sprite is looked
			// up again from it.
			ClanLanguage = change;
			LanguageLabel.sprite = ClanLanguageSprites.GetSpriteByName(ClansManager.Instance.GetLanguageLabel(ClanLanguage));
		}), false);
    }

    #endregion

    #region Clan Region
    public void ClanRegionButtonPressed()
    {
        PopupManager.LaunchPopup(RegionSelect.Launch(delegate (ClanRegion change)
        {
            ClanRegion = change;
            RegionLabel.text = LocalisationManager.Instance.LookupString("common.region." + ClanRegion);
        }), false);
    }
    #endregion

    #region Badge Construct
    public void SelectBadgePressed()
    {
        // The current badge is passed in as a long. The callback reinitialises the preview with
        // the long it returns.
        ClanBadgeConstructPopup badgeConstructPopup = ClanBadgeConstructPopup.Create(clanBadgePreview.data.ToLong(), delegate(long icon)
        {
            clanBadgePreview.Init(icon);
        });

        PopupManager.LaunchPopup(badgeConstructPopup, false);
    }
    #endregion

    public override void Close()
    {
        // Close destroys this popup's object directly.
        Destroy(gameObject);
    }

    public override void CloseButtonPressed()
    {
        base.CloseButtonPressed();
    }
}
