using log4net;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used for picking a clan icon
/// </summary>
public class IconPicker : MonoBehaviour
{

	// Views
	[SerializeField]
	private Image iconItemTemplate;
	[SerializeField]
	private ScrollRect Scroll;

	[SerializeField]
	private RectTransform OverlayPrefab;
	private RectTransform OverlayInst;

	// Data
	private static readonly ILog Logger = LogManager.GetLogger(typeof(IconPicker));
	private GameObject[] iconInstances;

	private Action<byte> OnItemSelected;

    /// <summary>
    /// Only textures whose names are all digits are listed, ordered by their numeric value, so "2"
    /// comes before "10". The callback gets the position in that order, not the parsed name. A
    /// selectedIx of -1 picks the middle icon; any other out-of-range value selects nothing.
    /// Returns this picker's game object.
    /// </summary>
    public GameObject Init(int selectedIx, string resourceDirectory, Action<byte> onItemSelected)
    {
        OnItemSelected = onItemSelected;

        var sprites = Resources.LoadAll<Texture2D>(resourceDirectory);

        var visibleSpritesSorted =
            (from t in sprites
                where t.name.All(Char.IsDigit)
                orderby int.Parse(t.name)
                select t).ToArray();

        iconInstances = new GameObject[visibleSpritesSorted.Length];

        for (int icon_ix = 0; icon_ix < visibleSpritesSorted.Length; icon_ix++)
        {
            var tex = visibleSpritesSorted[icon_ix];
            var instance = Instantiate(iconItemTemplate);
            instance.transform.SetParent(Scroll.content, false);
            instance.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

            // IL2CPP-friendly for-loop; using icon_ix does not work below the UnityAction statement.
            var colorIx = icon_ix;
            instance.gameObject.GetComponent<Button>().onClick.AddListener(() => { OnIconSelected(colorIx); });

            iconInstances[icon_ix] = instance.gameObject;
        }

        // Hide template
        iconItemTemplate.gameObject.SetActive(false);

        OverlayInst = Instantiate(OverlayPrefab);
        OverlayInst.transform.SetParent(Scroll.content, false);
        OverlayInst.gameObject.SetActive(false);

        // Example: 9 icons give index 4. 0 icons give 0, which fails the range check below, so
        // nothing is selected.
        if (selectedIx == -1)
            selectedIx = iconInstances.Length / 2;

        if (selectedIx >= 0 && selectedIx < iconInstances.Length)
        {
            OnIconSelected(selectedIx);
            SnapTo(iconInstances[selectedIx].GetComponent<RectTransform>());
        }
        return gameObject;
    }

	/// Set the display selection
	private void OnIconSelected(int ix)
	{
		Logger.InfoFormat("Icon selected: {0}", ix);

		// Update data
		OnItemSelected( (byte) ix);

		var rectTransform = iconInstances[ix].GetComponent<RectTransform>();
		OverlayInst.sizeDelta = rectTransform.sizeDelta;
		OverlayInst.position = rectTransform.position;
		// worldPositionStays keeps the overlay over the icon after reparenting. As a child of the
		// icon it then scrolls along with it.
		OverlayInst.transform.SetParent(iconInstances[ix].transform, true);
		OverlayInst.gameObject.SetActive(true);
	}

	/// Snap to a particular element
	private void SnapTo(RectTransform target)
	{
		// Find the ScrollRect's RectTransform
		var scrollRectTransform = Scroll.content.GetComponent<RectTransform>();

		// Check that both RectTransforms are valid
		if (target == null || scrollRectTransform == null)
			return;

		// Force canvas to update; such that our calculations are correct
		Canvas.ForceUpdateCanvases();

		// Calculate the vector
		scrollRectTransform.anchoredPosition =
			(Vector2)Scroll.transform.InverseTransformPoint(scrollRectTransform.position) -
			(Vector2)Scroll.transform.InverseTransformPoint(target.position);

		// Set the velocity to zero to stop movement after locating
		Scroll.velocity = Vector2.zero;

	}
}
