/*
 * Builds a scrollable strip of color swatches, one per entry in ClanBadge.CLAN_BADGE_COLORS, and
 * marks the chosen swatch with a single overlay object. Init clones the swatch template, gives
 * each clone's button a listener that passes the clone's index to OnColorSelected, and creates the
 * overlay hidden. It then selects and scrolls to the starting index. OnColorSelected reports the
 * index through the stored callback and moves the overlay onto that swatch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using log4net;
using UnityEngine.Events;

public class ColorPicker : MonoBehaviour
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof (ColorPicker));

    [SerializeField] private Image colorItemTemplate;
    [SerializeField] private ScrollRect Scroll;
    [SerializeField] private RectTransform OverlayPrefab;
    private RectTransform OverlayInst;
    private GameObject[] colorInstances;
    private Action<byte> OnItemSelected;

    public GameObject Init(int selectedIx, Action<byte> onItemSelected)
    {
        colorInstances = new GameObject[ClanBadge.CLAN_BADGE_COLORS.Length];

        OnItemSelected = onItemSelected;

        for (int colorIx = 0;
            colorIx < ClanBadge.CLAN_BADGE_COLORS.Length;
            colorIx++)
        {
            var itemInstance = Instantiate(colorItemTemplate);
            colorInstances[colorIx] = itemInstance.gameObject;

            itemInstance.color =
                new Color(ClanBadge.CLAN_BADGE_COLORS[colorIx].r,
                ClanBadge.CLAN_BADGE_COLORS[colorIx].g,
                ClanBadge.CLAN_BADGE_COLORS[colorIx].b);
            itemInstance.gameObject.transform.SetParent(Scroll.content, false);

            // A C# for loop shares one variable across iterations, so without this copy every
            // listener would see the final value, Length, which is out of range.
            var colorIx2 = colorIx;
            itemInstance.gameObject.GetComponent<Button>().onClick.AddListener(() => OnColorSelected(colorIx2));
        }

        colorItemTemplate.gameObject.SetActive(false);

        OverlayInst = Instantiate(OverlayPrefab);
        OverlayInst.transform.SetParent(Scroll.content,false);
        OverlayInst.gameObject.SetActive(false);

        // -1 means no prior choice, so the middle swatch is used, e.g. 9 colors gives 9 / 2 = 4 by
        // integer division.
        if (selectedIx == -1)
        {
            selectedIx = ClanBadge.CLAN_BADGE_COLORS.Length / 2;
        }

        // The starting selection goes through the same path as a click, so the callback also fires
        // once during Init.
        OnColorSelected(selectedIx);

        SnapTo(colorInstances[selectedIx].GetComponent<RectTransform>());

        return this.gameObject;
    }

    private void OnColorSelected(int ix)
    {
        Logger.InfoFormat("Color selected: {0}", ix);
        OnItemSelected((byte) ix);

        var iconRT = colorInstances[ix].GetComponent<RectTransform>();
        // The overlay is sized and placed over the swatch first. Reparenting with
        // worldPositionStays true keeps that placement and makes it move with the swatch.
        OverlayInst.sizeDelta = iconRT.sizeDelta;
        OverlayInst.position = iconRT.position;
        OverlayInst.transform.SetParent(colorInstances[ix].transform, true);
        OverlayInst.gameObject.SetActive(true);
    }

    private void SnapTo(RectTransform target)
    {
        var content = Scroll.content.GetComponent<RectTransform>();
        if ((target == null) || (content == null))
        {
            return; // Do nothing if the target or scroll or content is null
        }

        // Force Canvas Update else it could not work sometime
        Canvas.ForceUpdateCanvases();

        // Both points are taken into the scroll rect's local space. The result is the negative of
        // the target's offset from the content, e.g. a target 300 units right of the content gives
        // (-300, 0).
        content.anchoredPosition =
            (Vector2) Scroll.transform.InverseTransformPoint(content.position)
            - (Vector2) Scroll.transform.InverseTransformPoint(target.position);

        // Stop the scroll view
        Scroll.velocity = Vector2.zero;
    }

}
