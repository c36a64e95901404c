/*
 * Shows an in-world countdown bar for a tower upgrade. Activate sets the duration, tower id and
 * callback. Each frame, Update then drains the bar from full to empty, and when the time runs out
 * it hides the bar and reports the tower id once.
 */
using System;
using UnityEngine;

public class TowerUpgradeBar : MonoBehaviour {
    [SerializeField]
    InWorldProgressBar upgradeBar = null;

    float activationDuration;
    float secondsActive;
    bool isActive;
    int towerId;

    event Action<int> onUpgradeEnded;

    void Update() {
        if (!isActive) return;
        secondsActive += Time.deltaTime;
        if (secondsActive < activationDuration) {
            // The fill falls linearly: with a 2000 ms duration, 0.5 s in gives 1 - 0.5/2 = 0.75.
            var currentFill = 1f - secondsActive / activationDuration;
            upgradeBar.SetFill(currentFill);
        } else {
            isActive = false;
            upgradeBar.gameObject.SetActive(false);
            if (onUpgradeEnded != null) {
                onUpgradeEnded(towerId);
            }
        }
    }

    public void Activate(int durationMillis, int towerId, Action<int> onUpgradeEndedCallback) {
        secondsActive = 0;
        activationDuration = durationMillis / 1000f;
        upgradeBar.gameObject.SetActive(true);
        isActive = true;
        onUpgradeEnded = onUpgradeEndedCallback;
        this.towerId = towerId;
    }
}
