/*
 * Shows a castle chest slot whose state follows key quest 0. Each UpdateSubView pass hides the
 * slot when locked. Otherwise it reads the quest's progress into the quantities and state, then
 * switches labels, key slider, sprites, animator flag and particles to match. Pressing the slot
 * opens the events screen on a fixed tab instead of opening the chest.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using System;
using Zeus.UI;

public class KeyedChestController : ChestController
{
    public Slider KeySlider;
    public TextMeshProUGUI KeyText;
    public LocalisedTextMeshPro ToOpenLabel;
    public LocalisedTextMeshPro OpenLabel;
    public LocalisedTextMeshPro NextLabel;
    public GameObject ReadyParticles;
    public Sprite AvailableSprite;
    public Sprite UnavailableSprite;
    public Animator chestAnimator;

    protected override ChestType GetChestType()
    {
        return ChestType.CastleChest;
    }

    protected override void UpdateSubView()
    {
        // A Locked chest hides the whole slot and skips the rest of the view update.
        if (State == ChestState.Locked)
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);

            TimeSpan timeLeftOnChest = UnlockTime - ProfileManager.Instance.GetServerTime();

            if (State == ChestState.Locked && timeLeftOnChest.TotalSeconds <= 0)
            {
                State = ChestState.Unlocking;
            }

            // Runs before the quest is read, so it compares quantities left from the previous
            // update.
            if (State == ChestState.Unlocking && QtyObtained == QtyRequired)
                State = ChestState.Unlocked;

            // Particles are turned off first and turned back on at the end only for Unlocked, so
            // leaving that state clears them.
            if (ReadyParticles != null)
                ReadyParticles.SetActive(false);

            // When quest 0 exists it sets the state. Claimed becomes Collected, progress at or
            // above target becomes Unlocked, and anything else becomes Unlocking; for example, 3
            // of 5 is Unlocking. Its refresh time becomes UnlockTime.
            Quest keyQuest = QuestManager.Instance.getQuest(0);
            if (keyQuest != null)
            {
                QtyObtained = keyQuest.Progress;
                QtyRequired = keyQuest.TargetAmount;
                State = keyQuest.Claimed ? ChestState.Collected : keyQuest.Progress >= keyQuest.TargetAmount ? ChestState.Unlocked : ChestState.Unlocking;
                UnlockTime = keyQuest.getRefreshTime();
            }

            LegacyChestIcon.enabled = true;
            // Collected has no case, so labels, slider and sprites keep their earlier settings,
            // and only the icon is enabled.
            switch (State)
            {
                case ChestState.Locked:
                    ConstraintText = "{0}";
                    UsesTime = true;
                    KeySlider.gameObject.SetActive(false);
                    NextLabel.gameObject.SetActive(true);
                    Constraints.gameObject.SetActive(true);
                    if (ToOpenLabel != null)
                        ToOpenLabel.gameObject.SetActive(false);
                    OpenLabel.gameObject.SetActive(false);
                    Background.sprite = ChestSlotNormal;
                    LegacyChestIcon.sprite = UnavailableSprite;
                    break;
                case ChestState.Unlocking:
                    if (ToOpenLabel != null)
                        ToOpenLabel.gameObject.SetActive(true);
                    OpenLabel.gameObject.SetActive(false);
                    NextLabel.gameObject.SetActive(false);
                    Constraints.gameObject.SetActive(false);
                    // With 3 of 5 keys this shows "3/5" and a slider at 3 out of 5.
                    KeyText.text = QtyObtained + "/" + QtyRequired;
                    KeySlider.gameObject.SetActive(true);
                    KeySlider.maxValue = QtyRequired;
                    KeySlider.value = QtyObtained;
                    Background.sprite = ChestSlotNormal;
                    LegacyChestIcon.sprite = AvailableSprite;
                    break;
                case ChestState.Unlocked:
                    if (ToOpenLabel != null)
                        ToOpenLabel.gameObject.SetActive(false);
                    OpenLabel.gameObject.SetActive(true);
                    NextLabel.gameObject.SetActive(false);
                    Constraints.gameObject.SetActive(false);
                    KeySlider.gameObject.SetActive(false);
                    Background.sprite = ChestSlotReady;
                    LegacyChestIcon.sprite = AvailableSprite;
                    break;
            }

            if (chestAnimator != null)
            {
                // The readyToOpen flag is set only once the animator is initialized; otherwise
                // this pass skips it.
                if (chestAnimator.isInitialized)
                {
                    chestAnimator.SetBool("readyToOpen", State == ChestState.Unlocked);
                }
            }


            if (State == ChestState.Unlocked && ReadyParticles != null)
                ReadyParticles.SetActive(true);
        }
    }

    public event Action OnOpen;

    /// <summary>
    /// Ignores the chest state. Once the events screen is shown, the callback selects tab index 3
    /// on the first EventsUI found.
    /// </summary>
    public override void OnPressed()
    {
        UIManager manager = FindObjectOfType<UIManager>();
        manager.ShowNewScreen("SocialTabs/EventsUI", delegate (ScreenBase sceenBase) {
            EventsUI eventsUI = FindObjectOfType<EventsUI>();
            eventsUI.OnTabSelected(3);
        });
    }
}
