using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The versus screen shown while a battle is being joined: the player's and the opponent's names and avatars.
/// </summary>
public class NewMatchmakingController : MonoBehaviour
{
	public TextMeshProUGUI PlayerName;
	public TextMeshProUGUI OtherName;
	public Image PlayerAvatar;
	public Image OtherAvatar;

	public void Show(string playerName, string otherName)
	{
		if (PlayerName != null)
		{
			PlayerName.text = playerName;
		}
		if (OtherName != null)
		{
			OtherName.text = otherName;
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
