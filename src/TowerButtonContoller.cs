/*
 * Holds the container and template for tower upgrade buttons and tracks which upgrade button is
 * open. Setup starts with the container hidden, and closing a main button clears the tracked open
 * button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Debug;

public class TowerButtonContoller : MonoBehaviour {
	[SerializeField]
	GameObject upgradeButtonContainer = null;
	[SerializeField]
	GameObject upgradeButtonTemplate = null;
	bool isEnabled = false;

	List<TowerUpgradeButton> upgradeButtons;
	/// <summary>
	/// Null means no upgrade menu is currently open.
	/// </summary>
	TowerUpgradeButton currentOpenUpgradeButton = null;

	public void Setup(List<Zeus.SimTowerView> towerViews,
	                  Action<int, int> requestTowerUpgrade) {
		upgradeButtonContainer.SetActive(false);
	}

	void OnMainButtonOpened(TowerUpgradeButton button) {
	}

	void OnMainButtonClosed() {
		currentOpenUpgradeButton = null;
	}

	public void RemoveUpgradeButton(int towerId) {
	}

	public void UpdateTowerActivation() {
	}

	public void Enable() {
	}

	public void Disable() {
	}
}
