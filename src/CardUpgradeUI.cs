/*
 * Plays a card level-up screen: Init fills it with the card's art, current level, card count and
 * up to three stats, and passes the stat count to the animator. Public methods each perform one
 * stage: counting the card total down, showing the final level, playing effects and ticking a stat
 * from its old value to its new one. Any mouse release skips ahead by running the animator very
 * fast and writing final stat values directly. Init blocks back-button escape, and Close restores
 * it before returning to the previous screen.
 */
using Data;
using DG.Tweening;
using log4net;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Simulation;
using Zeus.UI;

public class CardUpgradeUI : ScreenBase {
	private static readonly ILog Logger = LogManager.GetLogger(typeof(CardUpgradeUI));

	[Header("Animator Properties")]
	public Animator animator;
	public string StartDisplayStatsTrigger = "DisplayStats";
	public float statTickUpDuration = 0.5f;
	public float cardTickDownDuration = 0.5f;

	[Header("Scene References")]
	public Image CardArt;
	public Image LevelIndicator;
	public Sprite[] LevelIndicatorRarities;
	public TextMeshProUGUI LevelIndicatorText;
	public TextMeshProUGUI CardCountLabel;
	public TextMeshProUGUI CardNameLabel;
	public ParticleSystem[] FXLayers;
	public StatPanelItem[] StatPanelItems;

	private int finalLevel;

	private FrontendCardReference cardBeforeReference;
	private FrontendCardReference cardAfterReference;
	/// <summary>
	/// One ticker per stat slot; slots past statCount stay null, and ticking and skipping both
	/// check for null.
	/// </summary>
	private StatValueTicker[] stat = new StatValueTicker[3];
	private long InitialCardQuantity;
	[SerializeField] private SpriteAtlasMap cardSprites;
	private bool isHero;
	private bool isSkipping;
	private string upgradeSound = "ui_upgrade";
	public bool CanSkip = true;

	public void Init(long Qty, GameCardDefinition cardBefore, GameCardDefinition cardAfter, string cardName) {
		// Escape stays blocked until Close re-enables it.
		UIManager.canEsacpeWithBack = false;

		FrontendCardReference cardBefore_frontend = new FrontendCardReference( cardBefore, true );
		cardBeforeReference = cardBefore_frontend;
		cardAfterReference = new FrontendCardReference( cardAfter, true );

		int levelCurrent = cardBefore.level;
		int cardLevelAfter = cardAfter.level;

		CardArt.sprite = cardSprites.GetSpriteByName(cardBefore_frontend.ImagePath);
		// Levels are zero-based and shown plus one; e.g. level 2 displays "3", and finalLevel
		// follows the same rule.
		LevelIndicatorText.text = LocalisationManager.Instance.FormatIntToString(levelCurrent + 1);
		CardNameLabel.text = cardName;
		finalLevel = cardLevelAfter + 1;
		LevelIndicator.sprite = LevelIndicatorRarities[cardBefore_frontend.RaritySortVal];

		InitialCardQuantity = Qty;
		// Shows owned over needed, e.g. 12/10.
		CardCountLabel.text = string.Format(@"{0}/{1}", Qty, cardBefore_frontend.NextLevelCardsNeeded);

		// Levels is indexed by the zero-based level of each card definition.
		var cardData = DataStore.Instance.CardLookupTable[cardBefore.GetBaseCard().id];
		var cardBeforeLevel = cardData.Levels[levelCurrent];
		var cardAfterLevel = cardData.Levels[cardLevelAfter];

		// A mismatch is only logged; labels and icons still come from the before level's stat
		// names.
		if (cardBeforeLevel.StatVisualsPrimary != cardAfterLevel.StatVisualsPrimary
		   || cardBeforeLevel.StatVisualsSecondary != cardAfterLevel.StatVisualsSecondary
		   || cardBeforeLevel.StatVisualsTertiary != cardAfterLevel.StatVisualsTertiary) {
			Logger.ErrorFormat("Level {0} and {1} of Card {2} have a different primary, secondary or tertiary stat", cardBeforeLevel, cardAfterLevel, cardData.Id);
		}

		Fabric.EventManager.Instance.PostEvent(upgradeSound);

		isHero = cardData.CardType == CardData.Type.Hero;

		int statCount = 0;

		// Each stat name that is set and has a visual entry adds one to statCount.
		if (!string.IsNullOrEmpty(cardBeforeLevel.StatVisualsPrimary) &&
			cardBeforeLevel.StatVisuals.ContainsKey(cardBeforeLevel.StatVisualsPrimary)) {
			statCount++;
		}
		if (!string.IsNullOrEmpty(cardBeforeLevel.StatVisualsSecondary) &&
			cardBeforeLevel.StatVisuals.ContainsKey(cardBeforeLevel.StatVisualsSecondary)) {
			statCount++;
		}
		if (!string.IsNullOrEmpty(cardBeforeLevel.StatVisualsTertiary) &&
			cardBeforeLevel.StatVisuals.ContainsKey(cardBeforeLevel.StatVisualsTertiary)) {
			statCount++;
		}

		// Every stat panel starts fully transparent.
		foreach (var statPanelItem in StatPanelItems)
			statPanelItem.GetComponent<CanvasGroup>().alpha = 0f;

		if (statCount > 0) {
			stat[0] = StatValueTicker.FindStatValueTickerForValue(cardBeforeLevel.StatVisuals[cardBeforeLevel.StatVisualsPrimary],
																  cardAfterLevel.StatVisuals[cardAfterLevel.StatVisualsPrimary]);
			// A ticker value at t = 0 is the starting value.
			RenderStat(cardBeforeLevel.StatVisualsPrimary, stat[0].GetValue(0), StatPanelItems[0]);
		}
		if (statCount > 1) {
			stat[1] = StatValueTicker.FindStatValueTickerForValue(cardBeforeLevel.StatVisuals[cardBeforeLevel.StatVisualsSecondary],
																  cardAfterLevel.StatVisuals[cardAfterLevel.StatVisualsSecondary]);
			RenderStat(cardBeforeLevel.StatVisualsSecondary, stat[1].GetValue(0), StatPanelItems[1]);
		}
		if (statCount > 2) {
			stat[2] = StatValueTicker.FindStatValueTickerForValue(cardBeforeLevel.StatVisuals[cardBeforeLevel.StatVisualsTertiary],
																  cardAfterLevel.StatVisuals[cardAfterLevel.StatVisualsTertiary]);
			RenderStat(cardBeforeLevel.StatVisualsTertiary, stat[2].GetValue(0), StatPanelItems[2]);
		}

		animator.SetInteger(@"StatCount", statCount);
	}

	public void Update() {
		// Either button's release skips the ceremony.
		if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)) {
			SkipCeremony();
		}
	}

	protected void RenderStat(string stat, string value, StatPanelItem panel) {
		// The icon comes from the last dotted part of the stat name; e.g. "stats.attack" loads
		// StatIcons/attack.
		string[] statParts = stat.Split('.');

		panel.Icon.sprite = Resources.Load<Sprite>(@"StatIcons/" + statParts[statParts.Length - 1]);
		panel.Label.text = LocalisationManager.Instance.LookupString(stat);
		panel.Value.text = value;
	}

	public void TriggerFX() {
		FXLayers[0].Play(true);
	}

	public void FireHapticFeedback() {

	}

	public void StartCardWithdrawal() {
		int animatedCounter = cardBeforeReference.NextLevelCardsNeeded;
		CardCountLabel.text = string.Empty;
		// Counts from the cards needed down to 0 over 1.5 s, showing each step against the needed
		// total.
		DOTween.To(() => animatedCounter, (x) => { animatedCounter = x; CardCountLabel.text = x.ToString() + @"/" + cardBeforeReference.NextLevelCardsNeeded; }, 0, 1.5f);
	}

	public void TickStat(int statIndex) {
		// No new tick starts once skipping has begun.
		if (!isSkipping) {
			StartCoroutine(TickStatUp(statIndex));
		}
	}

	private IEnumerator TickStatUp(int statIndex) {
		float startTime = Time.time;
		float endTime = startTime + statTickUpDuration;

		while (Time.time <= endTime) {
			// t runs from 0 to about 1 over statTickUpDuration; after the loop the final value and
			// its increase are written in green.
			float t = (Time.time - startTime) / statTickUpDuration;

			if (stat[statIndex] != null)
				StatPanelItems[statIndex].Value.text = stat[statIndex].GetValue(t);

			yield return new WaitForEndOfFrame();
		}

		if (stat[statIndex] != null) {
			StatPanelItems[statIndex].Value.text = stat[statIndex].GetValue(1) + @" <color=green>+" + stat[statIndex].GetIncrease() + @"</color>";
		}
	}

	public void StartDisplayStats() {
		animator.SetTrigger(StartDisplayStatsTrigger);
		// Switches the label to the level after the upgrade.
		LevelIndicatorText.text = LocalisationManager.Instance.FormatIntToString(finalLevel);
	}

	public void SkipCeremony() {
		if (!CanSkip)
			return;
		
		if (!isSkipping) {
			// Speed 100 plays the rest of the animation almost instantly.
			animator.speed = 100f;

			isSkipping = true;
			// Running ticks are stopped before their final values are written directly, so they
			// cannot overwrite them.
			StopAllCoroutines();

			for (int i = 0; i < StatPanelItems.Length; i++) {
				if (stat[i] != null) {
					StatPanelItems[i].Value.text = stat[i].GetValue(1) + @" <color=green>+" + stat[i].GetIncrease() + @"</color>";
				}
			}
		}
	}

	public void Close() {
		UIManager.canEsacpeWithBack = true;

		// Brings the global menu back over 0.4 s before returning to the previous screen.
		MonoSingleton<GlobalMenuController>.Instance.BringIn(0.4f);

		FindObjectOfType<UIManager>().ShowPreviousScreen();
	}
}
