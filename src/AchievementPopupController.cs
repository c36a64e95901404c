/*
 * Popup that lists every achievement chain as a row and offers either a sign-in or the platform's
 * own achievements view. Launch instantiates the prefab from Resources and calls Setup. Setup
 * refreshes the achievement parameters, creates one AchievementEntityController per category and
 * parents each into the scroll layout. Rows call back into CloseButton and SetScroll to lock the
 * popup while a reward is being collected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class AchievementPopupController : AbstractPopupController
{
    private const string prefabPath = "UIScreensTemp/Popup/AchievementsPopup";

    [SerializeField]
    VerticalLayoutGroup ScrollGroup;

    [SerializeField]
    AchievementEntityController AchievementEntityPrefab;

    public Sprite GooglePlayIcon;

    [SerializeField]
    Image SocialIcon;
    [SerializeField]
    TextMeshProUGUI PlatformName;
    [SerializeField]
    LocalisedTextMeshPro SocialButtonLabel;

    [SerializeField]
    ScrollRect ScrollComponent;

    public Button CloseButton;

    public static AchievementPopupController Launch()
    {
        AchievementPopupController s = Instantiate(Resources.Load<AchievementPopupController>(prefabPath));
        s.Setup();
        MonoSingleton<GlobalMenuController>.Instance.RenderOverPopup(true);
        return s;
    }

    public void Setup()
    {
        // The categories must already be loaded; a null array throws in the loop below.
        AchievementChain[] AchievementCategories = AchievementManager.Instance.AchievementCategories;

        // Refreshed once here, before any row is built, so every row reads current values.
        AchievementManager.Instance.InformationMananager.UpdateValues();

        foreach (AchievementChain category in AchievementCategories)
        {
            AchievementEntityController ach = Instantiate(AchievementEntityPrefab);
            ach.Setup(category, this);
            ach.transform.parent = ScrollGroup.gameObject.transform;
        }

        SetupSocialComponent();
    }

    private void SetupSocialComponent()
    {
        SocialIcon.sprite = GooglePlayIcon;
        PlatformName.text = LocalisationManager.Instance.LookupString("settings.subtitle.googleGames");

        // The label uses the same test as SocialButtonPressed, so the button does what its label
        // says.
        ProfileManager.ProfilePermutationEnum permState = MonoSingletonAuto<ProfileManager>.Instance.GetProfilePermutationEnum();

        // Show sign in button if account is not available, OR google account available but profile is not linked!
        if ((permState == ProfileManager.ProfilePermutationEnum.AuthAccountLinkedProfNotLinked ||
            permState == ProfileManager.ProfilePermutationEnum.NoAuthAccountProfNotLinked) ||
            !MonoSingleton<EPSUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            SocialButtonLabel.LocalisedKey = "options.signIn";
        }
        else
        {
            SocialButtonLabel.LocalisedKey = "achievement.ui.show";
        }
    }

    /// <summary>
    /// Updates the achievement button's badge, if such a button exists in the scene, before the
    /// base close runs.
    /// </summary>
    public override void CloseButtonPressed()
    {
        MonoSingleton<GlobalMenuController>.Instance.RenderOverPopup(true);

        AchievementButtonController controller = FindObjectOfType<AchievementButtonController>();

        if (controller != null)
        {
            controller.SetBadgeState();
        }
        base.CloseButtonPressed();
    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    public void SocialButtonPressed()
    {
        // Show sign in button if account is not available, OR google account available but profile is not linked!
        if ((MonoSingletonAuto<ProfileManager>.Instance.GetProfilePermutationEnum() == ProfileManager.ProfilePermutationEnum.AuthAccountLinkedProfNotLinked ||
             MonoSingletonAuto<ProfileManager>.Instance.GetProfilePermutationEnum() == ProfileManager.ProfilePermutationEnum.NoAuthAccountProfNotLinked) ||
            !MonoSingleton<EPSUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            SocialLogin();
        }
        else
        {
            AchievementManager.Instance.ShowNativeAchievements();
        }
    }

    /// <summary>
    /// Repeats the caller's test, so a direct call does nothing once the user is signed in and
    /// linked.
    /// </summary>
    private void SocialLogin()
    {
        // if we are either not registered OR (linked account % no profile)
        if ((MonoSingletonAuto<ProfileManager>.Instance.GetProfilePermutationEnum() == ProfileManager.ProfilePermutationEnum.AuthAccountLinkedProfNotLinked ||
             MonoSingletonAuto<ProfileManager>.Instance.GetProfilePermutationEnum() == ProfileManager.ProfilePermutationEnum.NoAuthAccountProfNotLinked) ||
            !MonoSingleton<EPSUnitySocialHelper>.Instance.IsUserAuthenticated())
        {
            MonoSingleton<EPSUnitySocialHelper>.Instance.SignIn((authenticated, timeout, id) =>
            {
                // If we authenticated, issue a reload so we can link accounts.
                if (authenticated)
                {
                    SceneManager.LoadScene(0);
                    CloseButtonPressed();
                }
            });
        }
    }

    /// <summary>
    /// A row turns this off during a collect and back on when its ceremony ends.
    /// </summary>
    public void SetScroll(bool active)
    {
        ScrollComponent.vertical = active;
    }
}
