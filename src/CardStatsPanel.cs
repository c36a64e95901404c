using TMPro;
using UnityEngine;

/// <summary>
/// The small panel a pressed hand card shows with its damage and health.
/// </summary>
public class CardStatsPanel : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI damageValue;
	[SerializeField] private TextMeshProUGUI healthValue;
	[SerializeField] private GameObject healthRow;

	public void SetDamageValue(string damage)
	{
		if (damageValue != null)
		{
			damageValue.text = damage;
		}
	}

	public void SetHealthValue(string health)
	{
		if (healthValue != null)
		{
			healthValue.text = health;
		}
		if (healthRow != null)
		{
			healthRow.SetActive(health != "0");
		}
	}
}
