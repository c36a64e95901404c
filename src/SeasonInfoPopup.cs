/*
 * Opens the season info popup from a prefab loaded by resource path and fills its scroll list with
 * one row per season tier, in definition order; call Launch, then Init.
 */
using UnityEngine;

public class SeasonInfoPopup : AbstractPopupController
{
    private const string prefabPath = "UIScreensTemp/SocialTabs/SeasonInfoPopup";

    [SerializeField] private SeasonInfoItem seasonItemPrefab;
    [SerializeField] private GameObject seasonInfoScroll;

    public static SeasonInfoPopup Launch()
    {
        SeasonInfoPopup go =
            (SeasonInfoPopup) Instantiate(Resources.Load<SeasonInfoPopup>(prefabPath));
        go.CanExitWithNoResponse = true;
        return go;
    }

    public void Init()
    {
        foreach (var tier in SeasonsManager.Instance.definition.tiers)
        {
            SeasonInfoItem item = Instantiate(seasonItemPrefab);
            item.Init(tier);
            item.transform.SetParent(seasonInfoScroll.gameObject.transform, false);
        }

        // The template is hidden only after cloning, so the clones keep its active state and stay
        // visible.
        seasonItemPrefab.gameObject.SetActive(false);
    }
}
