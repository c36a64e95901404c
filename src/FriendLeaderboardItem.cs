/*
 * Shows one row of the friends leaderboard from a LeaderboardUIEntry. Init keeps the entry, writes
 * the localised rank and trophy numbers and the player name, loads the avatar from Resources, and
 * then picks the background and the medal frame. LeaderboardsUI.OpenProfile reads the public menu
 * anchors and the button to place a context menu for this row.
 */
using ZALVATIA;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendLeaderboardItem : MonoBehaviour
{
	public RectTransform contextMenuParent;

	public RectTransform contextMenuContainer;

	public Button button;

	[SerializeField]
	private Text NameLabel;

	[SerializeField]
	private TextMeshProUGUI PositionLabel;

	[SerializeField]
	private TextMeshProUGUI TrophiesCountLabel;

	[SerializeField]
	private Image BackgroundImg;

	[SerializeField]
	private Image PlayerIcon;

	[SerializeField]
	private Image FrameImg;

	[Space(10f)]
	[Header("Sprites")]
	[SerializeField]
	private Sprite FrameGold;

	[Space(10f)]
	[Header("Sprites")]
	[SerializeField]
	private Sprite FrameSilver;

	[Space(10f)]
	[Header("Sprites")]
	[SerializeField]
	private Sprite FrameBronze;

	[SerializeField]
	private Sprite PlayerEntryBackground;

	public LeaderboardUIEntry entry;

	/// <summary>
	/// Ranks 1, 2 and 3 get the gold, silver and bronze frame sprites. Any other rank hides the
	/// frame object, so rank 4 shows no frame. A null playerIcon leaves the existing avatar sprite
	/// in place. Only the current player's row changes background and name colour.
	/// </summary>
	public void Init(LeaderboardUIEntry e)
	{
		entry = e;
		PositionLabel.text = LocalisationManager.Instance.FormatIntToString(e.position);
		NameLabel.text = e.playerName;
		TrophiesCountLabel.text = LocalisationManager.Instance.FormatIntToString(e.trophiesCount);
		if (e.playerIcon != null)
		{
			PlayerIcon.sprite = Resources.Load<Sprite>(e.playerIcon);
		}
		if (e.currentPlayer)
		{
			BackgroundImg.sprite = PlayerEntryBackground;
			NameLabel.color = Color.white;
		}
		switch (e.position)
		{
		case 1:
			FrameImg.sprite = FrameGold;
			break;
		case 2:
			FrameImg.sprite = FrameSilver;
			break;
		case 3:
			FrameImg.sprite = FrameBronze;
			break;
		default:
			FrameImg.gameObject.SetActive(false);
			break;
		}
	}
}
