/*
 * One map option in a toggle group, which raises onMapChosen with its MapData when switched on.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapItemUI : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private Text text;

    public event System.Action<Zeus.Simulation.MapData> onMapChosen;

    private Zeus.Simulation.MapData mapData;

    public void Setup(ToggleGroup toggleGroup, Zeus.Simulation.MapData data, bool isOn)
    {
        mapData = data;
        toggle.group = toggleGroup;
        toggle.isOn = isOn;
        text.text = mapData.Name;
    }

    public void OnToggle(bool isToggled)
    {
        // Fires only when turned on, so being deselected by the group raises nothing.
        if (isToggled && onMapChosen != null)
        {
            onMapChosen(mapData);
        }
    }
}
