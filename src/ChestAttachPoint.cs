using log4net;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Views;

/// <summary>
/// A place in a screen or popup that shows a chest: it spawns the chest's view prefab
/// ("Chests/Prefabs/" + the definition's view, as the game-over and chest viewer screens do) as its child.
/// </summary>
public class ChestAttachPoint : MonoBehaviour
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ChestAttachPoint));

    [SerializeField]
    private GameObject shadow;

    private GameObject chestObject;
    private ChestView chestView;

    public ChestView ChestView
    {
        get { return chestView; }
    }

    /// <summary>Shows the chest of that friendly ID.</summary>
    public void AttachChest(string chestFriendlyID)
    {
        if (string.IsNullOrEmpty(chestFriendlyID))
        {
            ClearChestOnly();
            return;
        }
        var chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(chestFriendlyID);
        if (chestDef == null)
        {
            Logger.ErrorFormat("AttachChest: no chest definition {0}", chestFriendlyID);
            ClearChestOnly();
            return;
        }
        AttachChest(chestDef);
    }

    /// <summary>Shows that chest in place of the one shown; bringIn plays its drop-in effect.</summary>
    public void AttachChest(ChestCardDefinition chestDef, bool bringIn = true)
    {
        ClearChestOnly();
        if (chestDef == null)
        {
            return;
        }
        var chestPrefab = Resources.Load<GameObject>("Chests/Prefabs/" + chestDef.view);
        if (chestPrefab == null)
        {
            Logger.ErrorFormat("AttachChest: no chest prefab {0}", chestDef.view);
            return;
        }
        GameObject chest = Instantiate<GameObject>(chestPrefab);
        chestObject = chest;
        chest.SetActive(true);
        chest.transform.SetParent(transform);
        chest.transform.localPosition = Vector3.zero;
        chest.transform.localScale = Vector3.one;
        chest.transform.localEulerAngles = Vector3.zero;
        chestView = chest.GetComponent<ChestView>();
        if (chestView != null)
        {
            chestView.Init(chestDef);
            if (bringIn)
            {
                chestView.BringIn(false);
            }
        }
    }

    /// <summary>Hides the point's own shadow under the chest (for a place that draws its own).</summary>
    public void DisableShadow()
    {
        if (shadow != null)
        {
            shadow.SetActive(false);
        }
    }

    /// <summary>Removes the chest shown, leaving the point's own images as they are.</summary>
    public void ClearChestOnly()
    {
        if (chestObject != null)
        {
            Destroy(chestObject);
            chestObject = null;
        }
        chestView = null;
    }

    /// <summary>Shows nothing: no chest and no image.</summary>
    public void Clear()
    {
        ClearChestOnly();
        foreach (var image in GetComponentsInChildren<Image>())
        {
            image.enabled = false;
        }
    }
}
