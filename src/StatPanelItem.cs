/*
 * One row of a stat panel: icon, label and value, plus an upgrade indicator that SetUpgradable
 * shows with its text and SetNotUpgradable hides.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatPanelItem : MonoBehaviour
{
	public Image Icon;
	public Image Background;
	public TextMeshProUGUI Label;
	public TextMeshProUGUI Value;

	[SerializeField] private GameObject UpgradeIndicator;
	[SerializeField] private TextMeshProUGUI UpgradeLabel;

	public void SetUpgradable(string upgradeText)
	{
		UpgradeIndicator.SetActive(true);
		UpgradeLabel.text = upgradeText;
	}

	public void SetNotUpgradable()
	{
		UpgradeIndicator.SetActive(false);
	}
}
