/*
 * Shows the season's best score and the chest for the current tier, then cashes the season in for
 * rewards. Launch loads the prefab from Resources and fills its labels. The cash-in button plays
 * the reveal animation, clears the chip display and sends the cash-in request; a successful reply
 * stores the reward strings and sets responseReceived. Close does nothing until that flag is set,
 * then opens the gacha screen with the chest and rewards and destroys the popup.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;

[RequireComponent(typeof(Animator))]
public class SeasonCashInPopupController : AbstractPopupController
{
    const string prefabPath = "UIScreensTemp/Popup/SeasonCashInPopup";

    [SerializeField]
    TextMeshProUGUI HighestTotal;
    [SerializeField]
    ChestAttachPoint chestImageAttachPoint;
    [SerializeField]
    TextMeshProUGUI chestLabel;

    Animator prefabAnimator;
    ChestCardDefinition chestDef;

    bool responseReceived;
    string[] rewards;

    public static void TriggerPopup()
    {
        if (Application.isPlaying)
            PopupManager.LaunchPopup(Launch(true));
    }

    public static SeasonCashInPopupController Launch(bool debug = false)
    {
        var popup = Instantiate(Resources.Load<SeasonCashInPopupController>(prefabPath));

        // Calls the popup's own parameterless Instantiate below, not
        // UnityEngine.Object.Instantiate, which already ran on the line above.
        popup.Instantiate();

        // Debug data marks the response as received, so Close works without any server call;
        // TriggerPopup always takes this path.
        if (debug)
            popup.SetDebugData();

        return popup;
    }

    void SetDebugData()
    {
        responseReceived = true;
        // Rewards take an id:count form, the shape later passed to the gacha screen.
        rewards = new string[]
        {
            "commodityGold:250",
            "commodityBattleChip:50",
            "creepDragonFlame_0:8",
            "heroFireElf_0:3"
        };
    }

    void Instantiate()
    {
        HighestTotal.text = LocalisationManager.Instance.FormatIntToString(SeasonsManager.Instance.seasonInfo.CurrentHighScore);
        prefabAnimator = GetComponent<Animator>();

        // currentTier must index a tier; its reward id names the chest shown here and opened
        // later.
        var tier = SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier];
        chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(tier.reward);

        chestImageAttachPoint.AttachChest(chestDef, false);
        chestLabel.text = LocalisationManager.Instance.LookupString(chestDef.localisedName);
        
    }

    public void OnCashInButtonPressed()
    {
        //Get the animator to play the chest open animation
        prefabAnimator.SetTrigger("ShowReward");
        // Passes the player's current battle-chip count, converted to int.
        FindObjectOfType<GlobalMenuController>().KillChips((int)MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityBattleChip"));

        ProfileManager.Instance.RequestSeasonCashIn(err =>
        {
            // On error the popup is destroyed only if no rewards are held yet; with debug data it
            // stays open.
            if (!responseReceived)
                Destroy(gameObject);
        }, data =>
        {
            var obj = EPSJson.ToObject<Dictionary<string, object>>(data["DataObject"].ToString(), EPSJson.JsonLib.MiniJson);
            // Every Rewards element must be a string, or Cast throws once ToArray enumerates it.
            rewards = ((List<object>)obj["Rewards"]).Cast<string>().ToArray();
            responseReceived = true;
            Analytics.NotifySeasonOver();
        });
    }

    public override void Close()
    {
        // Ignored until a response arrives, so the popup stays open while the request is pending.
        if (!responseReceived)
            return;
        //Launch the gacha scene, with the definition and rewards
        var manager = FindObjectOfType<Zeus.UI.UIManager>();
        manager.PreventMove();
        manager.ShowNewScreen("GachaScreenUI", (ScreenBase sceenBase) =>
        {
            GachaScreenUI gachaScreenUIReference = FindObjectOfType<GachaScreenUI>();
            gachaScreenUIReference.StartGachaSequence(chestDef, rewards);
            Analytics.Instance.Send(AnalyticsEvents.Metagame.ChestOpened(chestDef.friendlyID, rewards, 0, "season_chest"));
        });
        Destroy(gameObject);
    }
}
