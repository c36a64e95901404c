/*
 * Popup with two views: a scrolling list with one reward row per visible, non-tutorial arena, and
 * a static quest info panel. Launch builds it from a prefab and calls Init. Init shows the list,
 * hides the static panel and still starts the panel's setup. ShowQuestInfo and ShowScrollInfo
 * switch between the two views.
 */
using System.Linq;
using UnityEngine;
using Zeus.UI;
using LitJson;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuestScrollInfoPopup : AbstractPopupController
{
    private const string prefabPath = "UIScreensTemp/Popup/QuestInfoScrollPopup";

    [SerializeField]
    private QuestScrollInfoItem        questItemPrefab;
    [SerializeField]
    private GameObject                 seasonInfoScroll;
    [SerializeField]
    private Sprite[]                   ArenaHeaderSprites;
    [SerializeField]
    private Sprite[]                   ArenaNameSprites;
    [SerializeField]
    private Color[]                    ArenaNameColors;
    [SerializeField]
    private Color[]                    ArenaHeaderColors;
    [SerializeField]
    private GameObject                 ScrollInfoRoot;
    [SerializeField]
    private QuestInfoPopup             StaticInfoRoot;
    public static QuestScrollInfoPopup Launch()
    {
        var clone = Instantiate(Resources.Load<QuestScrollInfoPopup>(prefabPath));
        clone.CanExitWithNoResponse = true;
        clone.Init();
        return clone;
    }

    /// <summary>
    /// StaticInfoRoot.Setup is started on this popup because the panel's own object has just been
    /// deactivated. This lets its setup run while it is hidden.
    /// </summary>
    public void Init()
    {
        ScrollInfoRoot.SetActive(true);
        StaticInfoRoot.gameObject.SetActive(false);

        StaticInfoRoot.Init();
        StartCoroutine(StaticInfoRoot.Setup());
        
        var arenas                     = ArenaController.Instance.GetArenas();

        var arenaDefinitions = arenas.Where(definition => definition.isVisible).ToArray();
        
        // Each arena's index selects its header sprite and colours, so those arrays need an entry
        // for every index that is shown.
        foreach (var arena in arenaDefinitions)
        {
            if (!arena.isVisible || arena.isTutorial) 
                continue;

            var instance = Instantiate(questItemPrefab);
            instance.gameObject.SetActive(true);
            instance.Init(arena.index, arena, ArenaHeaderSprites[arena.index], ArenaNameColors[arena.index], ArenaHeaderColors[arena.index]);
            instance.transform.SetParent(seasonInfoScroll.gameObject.transform, false);
        }

        // The template row is hidden after all the clones are made. Each clone is activated on its
        // own so it stays visible whatever the template's state.
        questItemPrefab.gameObject.SetActive(false);
    }

    public void ShowQuestInfo()
    {
        ScrollInfoRoot.SetActive(false);
        StaticInfoRoot.gameObject.SetActive(true);
    }

    public void ShowScrollInfo()
    {
        ScrollInfoRoot.SetActive(true);
        StaticInfoRoot.gameObject.SetActive(false);
    }
}
