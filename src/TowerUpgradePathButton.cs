/*
 * Write-only cost that displays the given value as text on the path button's label.
 */
using TMPro;
using UnityEngine;

public class TowerUpgradePathButton : MonoBehaviour {
    [SerializeField]
    TextMeshProUGUI elixirCostLabel = null;

    public int Cost {
        set { elixirCostLabel.text = value.ToString(); }
    }
}
