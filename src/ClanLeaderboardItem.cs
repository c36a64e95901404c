/*
 * Fills one clan leaderboard row from a LeaderboardUIEntry: the rank, clan name, trophy count and
 * a freshly instantiated badge, with a distinct background and a white name when the row is the
 * viewer's own clan.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClanLeaderboardItem : MonoBehaviour
{
    [SerializeField]
    private Text NameLabel;

    [SerializeField]
    private TextMeshProUGUI PositionLabel;

    [SerializeField]
    private TextMeshProUGUI TrophiesCountLabel;

    [SerializeField]
    private Image BackgroundImg;

    [SerializeField]
    private RectTransform ClanBadgeContainer;

    [SerializeField]
    private ClanBadge ClanBadgePrefab;

    [Space(10)]
    [Header("Sprites")]
    [SerializeField]
    private Sprite PlayersClanEntryBackground;

    public LeaderboardUIEntry entry;

    /// <summary>
    /// Meant to be called once per row: each call instantiates another badge under
    /// ClanBadgeContainer, and the own-clan styling is only applied here, never reverted.
    /// </summary>
    public void Init(LeaderboardUIEntry e)
    {
        entry = e;

        PositionLabel.text = LocalisationManager.Instance.FormatRelativePosition(LocalisationManager.Instance.FormatIntToString(e.position));
        NameLabel.text = e.clanName;
        TrophiesCountLabel.text = LocalisationManager.Instance.FormatIntToString(e.trophiesCount);

        ClanBadge badge = Instantiate(ClanBadgePrefab);
        badge.Init(e.clanIcon);
        badge.SetAndStretchToParentSize(ClanBadgeContainer);

        if (e.ownClan)
        {
            BackgroundImg.sprite = PlayersClanEntryBackground;
            NameLabel.color = Color.white;
        }
    }
}
