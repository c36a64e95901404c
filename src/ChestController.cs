using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// ----------------------------------------------------------------------------
/// <summary>
/// A chest slot of the home screen. The screen sets the slot's chest, state and
/// unlock time and calls UpdateView; each kind of chest shows itself in
/// UpdateSubView. Once shown, the slot refreshes every second so its timer
/// counts down and a chest whose time is up turns ready. A tap calls OnPressed.
/// </summary>
public abstract class ChestController : MonoBehaviour
{
    public enum ChestState
    {
        Empty,
        Locked,
        Unlocking,
        Unlocked,
        Collected,
        Inactive,
    }

    public enum ChestType
    {
        RegularChest,
        FreeChest,
        CastleChest,
    }

    private const float RefreshInterval = 1f;

    public Image Background;
    public Image LegacyChestIcon;
    public ChestAttachPoint ChestIconAttachPoint;
    public TextMeshProUGUI Constraints;

    public Sprite ChestSlotNormal;
    public Sprite ChestSlotProgress;
    public Sprite ChestSlotReady;

    [NonSerialized]
    public MetaCard Chest;
    [NonSerialized]
    public ChestState State;
    [NonSerialized]
    public DateTime UnlockTime;
    [NonSerialized]
    public bool CanUnlock;
    [NonSerialized]
    public int QtyObtained;
    [NonSerialized]
    public int QtyRequired;

    // When set, Constraints shows the time left until UnlockTime through ConstraintText ("{0}").
    protected bool UsesTime;
    protected string ConstraintText = string.Empty;
    protected string timeString = string.Empty;

    private bool viewShown;
    private float nextRefresh;

    protected abstract ChestType GetChestType();

    protected abstract void UpdateSubView();

    public abstract void OnPressed();

    public void UpdateView()
    {
        viewShown = true;
        nextRefresh = Time.time + RefreshInterval;
        UpdateSubView();
        UpdateTime();
    }

    protected virtual void UpdateTime()
    {
        TimeSpan remaining = UnlockTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
        if (remaining < TimeSpan.Zero)
        {
            remaining = TimeSpan.Zero;
        }
        timeString = LocalisationManager.Instance.MakeTime(remaining, true);

        if (UsesTime)
        {
            Constraints.text = string.Format(ConstraintText, timeString);
        }
    }

    private void Update()
    {
        if (viewShown && Time.time >= nextRefresh)
        {
            UpdateView();
        }
    }
}
