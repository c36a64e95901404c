using TMPro;
using UnityEngine;

/// <summary>
/// The versus screen shown while a battle is being joined: the opponent's name.
/// </summary>
public class NewMatchmakingController : MonoBehaviour
{
	public TextMeshProUGUI OtherName;
}
