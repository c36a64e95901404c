/*
 * Shows a category: its header comes from a localisation key (or the raw name when the key is
 * empty), and its items go under ItemRoot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CategoryRenderer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI Header;
    [SerializeField] private RectTransform ItemRoot;

    public void SetHeader(string localisationKey, string categoryName)
    {
        Header.text = string.IsNullOrEmpty(localisationKey) ? categoryName : LocalisationManager.Instance.LookupString(localisationKey);
    }

    public void AttachItem(Transform item)
    {
        // Passing false keeps the item's local position, rotation and scale rather than its world
        // placement.
        item.SetParent(ItemRoot, false);
    }

    public virtual void Render()
    {
        // Rebuilds the layout now rather than at the end of the frame, so items attached just
        // before are already placed.
        LayoutRebuilder.ForceRebuildLayoutImmediate(ItemRoot);
    }
}
