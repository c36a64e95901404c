/*
 * Builds a tower's upgrade menu. Init wires each upgrade-path button to report the tower id and
 * path index and shows each path's cost. It also makes the main button toggle the path list and
 * places the widget over the tower on screen. Opening raises onMainOpened, and closing goes
 * through ClosePathButtons, which raises onMainClosed.
 */
using UnityEngine;
using UnityEngine.UI;
using Zeus;
using static UnityEngine.Debug;

public class TowerUpgradeButton : MonoBehaviour {
    [SerializeField]
    Button mainButton = null;
    [SerializeField]
    GameObject upgradePathButtonContainer = null;
    [SerializeField]
    Button[] upgradeButtons = null;

    public SimTowerView View { get; private set; }

    public event System.Action<TowerUpgradeButton> onMainOpened;
    public event System.Action onMainClosed;

    public void Init(SimTowerView view, System.Action<int, int> onUpgradeButtonPressed, Canvas canvas) {
        View = view;
        for (int i = 0; i < upgradeButtons.Length; i++) {
            var index = i; //store a reference to index so we don't end up having the last index in the action below
            var button = upgradeButtons[i];
            button.onClick.AddListener(delegate {
                if (onUpgradeButtonPressed == null) { return; }
                onUpgradeButtonPressed(View.TowerId, index);
                upgradePathButtonContainer.SetActive(false);
            });
            var p = button.GetComponent<TowerUpgradePathButton>();
            // Path button i shows the cost of the tower's upgrade i, so the order of the buttons
            // array must match the upgrade order.
            p.Cost = view.Tower.GetUpgrade(i).Cost;
        }
        mainButton.onClick.AddListener(delegate {
            bool open = upgradePathButtonContainer.activeSelf;
            upgradePathButtonContainer.SetActive(!open);
            if (!open && onMainOpened != null) {
                onMainOpened(this);
                // The list is shown again after onMainOpened runs, so it ends up open whatever the
                // handler hid.
                upgradePathButtonContainer.SetActive(true);
            } else {
                ClosePathButtons();
            }
        });
        upgradePathButtonContainer.SetActive(false);

        var transformRect = transform as RectTransform;
        if (transformRect == null) {
            return;
        }

        var rectTransform = canvas.GetComponent<RectTransform>();
        var uiPosition = Camera.main.WorldToViewportPoint(View.transform.position);
        // Maps viewport coordinates (0..1) to anchored positions centred on the canvas: on an
        // 800-wide canvas, viewport x 0.75 gives 0.75*800 - 400 = 200.
        var newPosition = new Vector2(uiPosition.x * rectTransform.sizeDelta.x - rectTransform.sizeDelta.x * 0.5f,
                                      uiPosition.y * rectTransform.sizeDelta.y - rectTransform.sizeDelta.y * 0.5f);
        transformRect.anchoredPosition = newPosition;
    }

    public void ClosePathButtons() {
        upgradePathButtonContainer.SetActive(false);
        if (onMainClosed != null) {
            onMainClosed();
        }
    }
}
