using TMPro;
using UnityEngine;

/// <summary>The gap row of a leaderboard between the top players and those around the player: how many ranks it hides.</summary>
public class BlankLeaderboardItem : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI HiddenCountLabel;

	public void Init(int hiddenCount)
	{
		HiddenCountLabel.text = LocalisationManager.Instance.FormatIntToString(hiddenCount);
	}
}
