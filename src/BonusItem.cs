/*
 * Shows the black market bonus item: its reward card or chest, a row of progress stamps, and one
 * of three state panels (in progress, ready, collected). Init builds the view from data and
 * UpdateData animates later changes. When the item is ready, Claim asks BlackMarketManager to
 * claim it, then pulls the chest's gacha and opens the gacha screen with the reward IDs.
 */
using log4net;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Zeus.UI;

public class BonusItem : MonoBehaviour
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(BonusItem));

    [SerializeField] private TextMeshProUGUI Name;
    [SerializeField] private TextMeshProUGUI Quantity;
    [SerializeField] private Image ItemImage;
    [SerializeField] private ChestAttachPoint ChestPoint;
    [SerializeField] private Image ChestShadow;
    [SerializeField] private GameObject ProgressStatePanel;
    [SerializeField] private GameObject ReadyStatePanel;
    [SerializeField] private GameObject CollectedStatePanel;
    [SerializeField] private Animator itemAnimator;
    [SerializeField] private Animator[] StampAnimators;

    BlackMarketBonusItem data;

    TweenerCore<float, float, FloatOptions> progressTweener;

    public void Init(BlackMarketBonusItem data, SpriteAtlasMap cardSprites)
    {
        this.data = data;

        // The three panels are exclusive: progress when unclaimed and below total, ready when at
        // or above total and unclaimed, collected when claimed.
        ProgressStatePanel.SetActive(!data.Claimed && data.ProgressCurrent < data.ProgressTotal);
        ReadyStatePanel.SetActive(data.ProgressCurrent >= data.ProgressTotal && !data.Claimed);
        CollectedStatePanel.SetActive(data.Claimed);
        bool status = data.ProgressCurrent >= data.ProgressTotal && !data.Claimed;
        if (status)
        {
            itemAnimator.SetTrigger("ReadyToCollect");
        }
        else if (data.Claimed)
        {
            itemAnimator.SetTrigger("Collected");
        }

        Quantity.text = string.Format("x{0}", data.Qty);
        // Stamps are lit for the first ProgressCurrent slots; progress 3 with 5 stamps lights
        // stamps 0 to 2.
        for (int i = 0; i < StampAnimators.Length; i++)
        {
            if (i < data.ProgressCurrent)
                StampAnimators[i].SetTrigger("EnableStamp");
        }

        // Any CardFID containing "chest", in any letter case, is drawn as a 3D chest at the attach
        // point; anything else uses a sprite from the card atlas.
        var it = data.CardFID.ToLower().Contains("chest");

        ItemImage.gameObject.SetActive(!it);
        ChestPoint.gameObject.SetActive(it);
        ChestShadow.gameObject.SetActive(it);

        if (it)
        {
            var cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(data.CardFID);

            ChestPoint.AttachChest(cardDef, false);
            ChestPoint.DisableShadow();

            Name.text = LocalisationManager.Instance.LookupString(cardDef.localisedName); 
        }
        else
        {
            CardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(data.CardFID);
            FrontendCardReference frontCardRef = new FrontendCardReference(cardDef, true);

            ItemImage.sprite = cardSprites.GetSpriteByName(frontCardRef.ImagePath);

            Name.text = LocalisationManager.Instance.LookupString(frontCardRef.FriendlyName);
        }
    }

    public void PlayPulseAnimation()
    {
        itemAnimator.SetTrigger("ItemRefreshed");
    }

    /// <summary>
    /// Unlike Init, it fires "AnimateStamp" so earned stamps play their animation instead of just
    /// appearing.
    /// </summary>
    public void UpdateData(BlackMarketBonusItem data)
    {
        this.data = data;

        // if the collected already, just switch to collected state
        if (data.Claimed)
        {
            CollectedStatePanel.SetActive(true);
            ProgressStatePanel.SetActive(false);
            ReadyStatePanel.SetActive(false);

            itemAnimator.SetTrigger("Collected");
        }

        // play animator to active correct stamp
        for (int i = 0; i < StampAnimators.Length; i++)
        {
            if (i < data.ProgressCurrent)
                StampAnimators[i].SetTrigger("AnimateStamp");
        }

        var playAnimation = data.ProgressCurrent >= data.ProgressTotal && !data.Claimed;
        ProgressStatePanel.SetActive((data.ProgressCurrent < data.ProgressTotal));
        ReadyStatePanel.SetActive(playAnimation);
        // Fires ReadyToCollect only when complete and unclaimed; every other case fires
        // ItemUpdated.
        itemAnimator.SetTrigger(playAnimation ? "ReadyToCollect" : "ItemUpdated");
    }

    /// <summary>
    /// Ignored unless the item is complete and unclaimed; OpenChest runs only after the server
    /// accepts the claim.
    /// </summary>
    public void Claim()
    {
        var status = data.ProgressCurrent >= data.ProgressTotal && !data.Claimed;
        if (status)
        {
            BlackMarketManager.Instance.ClaimBonusItem(OpenChest);
        }
    }

    private void OpenChest()
    {
        // Needs the claimed card in the profile to get its instance ID for the pull; without it
        // the method stops quietly.
        MetaCard chestCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(data.CardFID);
        if (chestCard == null)
            return;

        MonoSingletonAuto<ProfileManager>.Instance.RequestPullRegularGacha(chestCard.IID, false, false,
        delegate (bool error)
        {
            if (!error)
                OnGatchaDataReceived();
            else
                Logger.Warn("Failed to fetch gacha rewards from the server ...");
        });
    }

    private void OnGatchaDataReceived()
    {
        // The top bar shows what the chest gave.
        MonoSingleton<GlobalMenuController>.Instance.UpdateBackendControlledData();
        // Reward IDs come from the profile's last raw rewards; without them no analytics are sent
        // and no screen opens.
        var rawCardIds = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;

        if ((rawCardIds == null))
        {
            Logger.Warn("Failed to load chest rewards...");
            return;
        }

        BlackMarketManager.Instance.OnBonusChestOpened(data.CardFID, rawCardIds);

        UIManager uiManager = FindObjectOfType<UIManager>();

        uiManager.ShowNewScreen("GachaScreenUI", delegate (ScreenBase sceenBase)
        {
            // Set inside the screen callback, so it only becomes true once the gacha screen is
            // shown.
            BlackMarketManager.Instance.TransitionToGachaScreen = true;

            GachaScreenUI gachaScreenUI = FindObjectOfType<GachaScreenUI>();

            var chestCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(data.CardFID) as ChestCardDefinition;

            gachaScreenUI.StartGachaSequence(chestCardDefinition, rawCardIds);
        });
    }
}
