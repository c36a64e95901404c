/*
 * Launch instantiates the popup from its Resources prefab and lets it close with no response. The
 * caller then calls Init, which spawns a fresh badge from the prefab, colours it from the packed
 * icon, stretches it to fill BadgeContainer and sets the clan name.
 */
using TMPro;
using UnityEngine;

/// <summary>The popup that celebrates a clan just created: its badge and its name.</summary>
public class ClanCreationCeremony : AbstractPopupController
{
    const string prefabPath = "UIScreensTemp/Popup/Clans/ClanCreationCeremony";

    [SerializeField] private RectTransform BadgeContainer;
    [SerializeField] private ClanBadge ClanBadgePrefab;
    [SerializeField] private TextMeshProUGUI ClanNameLabel;
    [SerializeField] private Animator animator;

    public static ClanCreationCeremony Launch()
    {
        var popup = Instantiate(Resources.Load<ClanCreationCeremony>(prefabPath));
        popup.CanExitWithNoResponse = true;
        return popup;
    }

    public void Init(long badge, string clanName)
    {
        ClanBadge clanBadge = Instantiate(ClanBadgePrefab);
        clanBadge.Init(badge);
        clanBadge.SetAndStretchToParentSize(BadgeContainer);

        ClanNameLabel.text = clanName;

        // The Show trigger is optional: a prefab without an animator skips it.
        if (animator != null)
        {
            animator.SetTrigger("Show");
        }
    }
}
