/*
 * Puts the league name passed to Init into the panel's label.
 */
using TMPro;
using UnityEngine;

public class AwaitingLeaguePlacementPnl : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI LeagueNameLabel;

	public void Init(string leagueName)
	{
		LeagueNameLabel.text = leagueName;
	}
}
