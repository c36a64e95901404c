/*
 * Renders one clan-feed card request: the card image, the requester line, the viewer's owned
 * count, a received/requested progress bar and a donate button. Either Init overload fills it: one
 * reads a server chat message through the ChatIndices.CardRequests slots, the other builds the
 * viewer's own new request locally with nothing received yet. Both end in the private Init, which
 * sets the UI and donation state and prepares a static coin stream that every entry shares.
 * UpdateMessage tweens the counter and bar from the last shown received count. OnDonatePressed
 * checks the limits, plays coins and asks the server to donate, while CheckRewards and
 * AcceptReward claim what the viewer is owed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fabric;
using log4net;
using TMPro;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Zeus.Views;
using BindingFlags = System.Reflection.BindingFlags;

public class CardRequestEntry : ClanFeedEntry
{
	/// <summary>
	/// Compared with ServerDataManager.Instance.GetErrorString() in the donate callback to pick
	/// which localised message, if any, the player sees.
	/// </summary>
	public const string DONATION_LIMIT_REACHED_ERR = "donationLimitReached";
	public const string DAILY_DONATION_LIMIT_ERR = "dailyDonationLimitReached";
	public const string PLAYER_HAS_LEFT_THE_CLAN = "playerHasLeftTheClan";

	[SerializeField]
	private Image CardImage;

	[SerializeField]
	private TextMeshProUGUI OwnedCardCount;

	[SerializeField]
	private TextMeshProUGUI ProgressText;

	[SerializeField]
	private Text RequestedText;

	[SerializeField]
	private Button DonateButton;

	[SerializeField]
	private Sprite EnabledButtonSprite;

	[SerializeField]
	private Sprite DisabledButtonSprite;

	[SerializeField]
	private Slider ProgressBar;

	[SerializeField]
	private Animator progressBarAnimator;

	[SerializeField]
	private Transform currencyStartPoint;

	[SerializeField]
	private AnimatedCoin coinObject;

	[SerializeField]
	private SpriteAtlasMap cardSprites;

	[Header("Coin Animation")]
	[Space(10)]
	[SerializeField]
	private int coinNumberAll = 20;

	[SerializeField]
	private float currencyTravelTimeAll = 0.1f;

	[SerializeField]
	private float currencyStreamTimeAll = 0.1f;

	/// <summary>
	/// Both tweens are kept so UpdateMessage can Kill a running one before it starts a new one,
	/// which stops two tweens writing the same bar or text at once.
	/// </summary>
	private DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions> progressTweener;

	private DG.Tweening.Tween cardCounterTween;

	/// <summary>
	/// Stays "common" until a card definition supplies a rarity, and is the key for every
	/// CardLimits.GetLimit lookup and every CanDonateCards call here.
	/// </summary>
	private string cardRarity = "common";

	/// <summary>
	/// The received count last put on screen; UpdateMessage starts its tweens from this value and
	/// then replaces it with the new count.
	/// </summary>
	private int TotalReceivedOld;
	private string cardFriendlyID;

	private int coinStreamsExpected;

	/// <summary>
	/// The viewer's donations to this request: seeded from TroopDonateCard's CollectedRanks at the
	/// slot whose Collection entry equals the message ID, raised by one on each donate press, and
	/// capped by donationsMax.
	/// </summary>
	private int totalDonations;

	private int donationsMax;

	private MetaCard TroopRequestCard;
	private MetaCard TroopDonateCard;

	/// <summary>
	/// Static, so the first entry to initialise launches the stream and every later entry reuses
	/// it.
	/// </summary>
	private static CurrencyStreamDynamic currencyStream;

	private static readonly ILog Logger = LogManager.GetLogger(typeof(CardRequestEntry));

	/// <summary>
	/// The requested total is rebuilt as the received slot plus the donated slot, so received 3 and
	/// donated 5 display as 3/8.
	/// </summary>
	public override ClanFeedEntry Init(ResponseMetaChatMsgStruct msg, Action<string> ShowErrMessageCallback)
	{
		base.Init(msg, ShowErrMessageCallback);

		string requesterUsername = msg.Name;

		int totalReceived = msg.Ints[ChatIndices.CardRequests.TotalReceivedIndex];
		int totalDonated = msg.Ints[ChatIndices.CardRequests.TotalDonatedIndex];

		string unlockableGroupFriendlyID = string.Empty;

		cardFriendlyID = (string)msg.Strs[ChatIndices.CardRequests.RequestedCardIndex];

		GameCardDefinition rgcd = CardDefinitionManager.Instance.CardDefinition<GameCardDefinition>(cardFriendlyID);
		// With no definition the card name stays empty and cardRarity keeps whatever value it held
		// before.
		if (rgcd != null)
		{
			unlockableGroupFriendlyID = LocalisationManager.Instance.LookupString(rgcd.friendlyName);
			cardRarity = rgcd.rarity;
		}

		// Runs before the UI is filled, so it may already start a claim or deactivate the object.
		CheckRewards(msg);

		int totalRequest = totalReceived + totalDonated;

		return Init(requesterUsername, unlockableGroupFriendlyID, GetOwnedCardsString(cardFriendlyID), totalReceived, totalRequest, msg.ProfileID);
	}

	/// <summary>
	/// Builds the viewer's own request before the server sends it back. ProfileID is set to the
	/// viewer so the donate button hides, received is 0, senderID is null and the requested total
	/// is the first cardsToRequest limit for the rarity.
	/// </summary>
	public ClanFeedEntry Init(string cardFriendlyID)
	{
		gameObject.SetActive(true);
		this.cardFriendlyID = cardFriendlyID;

		Message.ProfileID = ProfileManager.Instance.GetAnalID();

		int totalRequested = 0;
		int idx = 0;

		string unlockableGroupFriendlyID = string.Empty;

		CardLimits cardToRequest = FriendsManager.Instance.GetSocialSettings().cardsToRequest[idx];

		// If the definition is null, reading rgcd.friendlyName throws; the exception is logged and
		// the entry still shows, with an empty name and a requested total of 0.
		try
		{
			GameCardDefinition rgcd = CardDefinitionManager.Instance.CardDefinition<GameCardDefinition>(cardFriendlyID);
			unlockableGroupFriendlyID = LocalisationManager.Instance.LookupString(rgcd.friendlyName);
			cardRarity = rgcd.rarity;
			totalRequested = cardToRequest.GetLimit(cardRarity);
		}
		catch (Exception)
		{
			Logger.WarnFormat("Failed to initialize the CardRequestEntry: {0}", cardFriendlyID);
		}

		return Init(ProfileManager.Instance.GetProfile().Name, unlockableGroupFriendlyID, GetOwnedCardsString(cardFriendlyID), 0, totalRequested, null);
	}

	/// <summary>
	/// Looks the sprite up through the definition whose ID is the card name plus "_0", so "X"
	/// becomes "X_0". On any exception the old sprite stays and a warning is logged.
	/// </summary>
	private void SetCardSprite(string cardName)
	{
		try
		{
			GameCardDefinition rcd = CardDefinitionManager.Instance.CardDefinition<GameCardDefinition>(cardName + "_0");
			FrontendCardReference fcr = new FrontendCardReference(rcd.friendlyID);
			CardImage.sprite = cardSprites.GetSpriteByName(fcr.ImagePath);
		}
		catch (Exception)
		{
			Logger.WarnFormat("Failed to initialise the card request entry: {0}", cardFriendlyID);
		}
	}

	/// <summary>
	/// Fills the localised owned-cards text with the owned quantity and NextLevelCardsNeeded, both
	/// formatted by the localisation manager.
	/// </summary>
	private string GetOwnedCardsString(string cardFriendlyID)
	{
		var ownedCards = ClanFeedManager.Instance.GetOwnedCards(cardFriendlyID);
		return LocalisationManager.Instance.LookupString("social.clans.owned.cards",
			LocalisationManager.Instance.FormatIntToString(ownedCards.Qty),
			LocalisationManager.Instance.FormatIntToString(ownedCards.NextLevelCardsNeeded));
	}

	private ClanFeedEntry Init(string playerName, string cardName, string ownedCards, int totalReceived, int totalRequested, MetaID senderID)
	{
		RequestedText.text = LocalisationManager.Instance.LookupString("social.clans.requested.card2", playerName);
		OwnedCardCount.text = ownedCards;

		// Clamped so the bar never goes past full: 12 of 10 fills the bar while the text still
		// reads "12/10".
		ProgressBar.value = Math.Min(totalReceived / (float)(totalRequested), 1);
		ProgressText.text = $"{totalReceived}/{totalRequested}";

		TotalReceivedOld = totalReceived;

		SetCardSprite(cardFriendlyID);
		// The remaining amount, requested minus received, is what CanDonateCards receives here.
		SetDonationButtonActive(ClanFeedManager.Instance.CanDonateCards(totalRequested - totalReceived, senderID, Message.InternalID, cardRarity, cardFriendlyID));

		CardLimits cardsToDonate = FriendsManager.Instance.GetSocialSettings().cardsToDonate[0];

		// Must run before the loop below, because it is what sets TroopDonateCard.
		RefreshMiscCards();

		donationsMax = cardsToDonate.GetLimit(cardRarity);
		// If several slots match, the last one wins; if none matches, totalDonations keeps its
		// earlier value.
		if (TroopDonateCard != null)
		{
			for (int i = 0; i < TroopDonateCard.Collection.Length; i++)
			{
				if (TroopDonateCard.Collection[i] == Message.InternalID)
				{
					totalDonations = TroopDonateCard.CollectedRanks[i];
				}
			}
		}

		if (currencyStream == null)
		{
			currencyStream = CurrencyStreamDynamic.Launch();
		}

		// Re-initialised on every Init with the current gold, so the coins fly toward the present
		// gold counter and value.
		currencyStream.Initialise(GlobalMenuController.Instance.CoinTargetTransform, coinObject,
		                          ProfileManager.Instance.Gold(), GlobalMenuController.Instance.GoldValue);

		return this;
	}

	public override ClanFeedEntry UpdateMessage(ResponseMetaChatMsgStruct msg)
	{
		base.UpdateMessage(msg);

		cardFriendlyID = (string)msg.Strs[ChatIndices.CardRequests.RequestedCardIndex];

		OwnedCardCount.text = GetOwnedCardsString(cardFriendlyID);

		SetCardSprite(cardFriendlyID);

		int totalReceived = msg.Ints[ChatIndices.CardRequests.TotalReceivedIndex];
		int totalDonated = msg.Ints[ChatIndices.CardRequests.TotalDonatedIndex];
		int totalRequested = totalReceived + totalDonated;

		// The local copy is read and written by the tween's closures. With old 2, new 5 and
		// requested 8, the text counts "2/8" up to "5/8" over 1.5 seconds.
		int animatedCounter = TotalReceivedOld;

		ProgressText.text = String.Empty;

		if (cardCounterTween != null)
		{
			cardCounterTween.Kill();
		}

		cardCounterTween = DOTween.To(() => { return animatedCounter; }, x =>
		{
			animatedCounter = x;
			ProgressText.text = x + "/" + totalRequested;
		}, totalReceived, 1.5f);

		// The bar first snaps, unclamped, to the old count over the new total, then tweens to the
		// clamped new ratio, so the animation starts from the last shown amount.
		ProgressBar.value = TotalReceivedOld / (float)(totalRequested);

		float progressAfter = Math.Min(totalReceived / (float)(totalRequested), 1);

		if (progressTweener != null)
		{
			progressTweener.Kill();
		}

		progressTweener = DOTween.To(() => { return ProgressBar.value; }, x => { ProgressBar.value = x; }, progressAfter, 1.5f);

		// Stored only after both tweens are set up, so the next update animates from this point.
		TotalReceivedOld = totalReceived;

		SetDonationButtonActive(ClanFeedManager.Instance.CanDonateCards(totalDonated, msg.ProfileID, Message.InternalID, cardRarity, cardFriendlyID));

		// Only checked while active, because AcceptReward may call StartCoroutine, which Unity
		// does not run on an inactive object.
		if (gameObject.activeSelf)
		{
			CheckRewards(msg);
		}

		return this;
	}

	/// <summary>
	/// Checks run in order: the viewer owns at least one copy, then CanDonateCards and the local
	/// count against donationsMax, then an owned instance is resolved for its IID. Coins play and
	/// totalDonations rises before the server replies.
	/// </summary>
	public void OnDonatePressed()
	{
		int idx = 0;

		CardLimits cardsToDonate = FriendsManager.Instance.GetSocialSettings().cardsToDonate[idx];
		CardLimits goldPerCard = FriendsManager.Instance.GetSocialSettings().goldPerCard;

		int totalDonated = Message.Ints[ChatIndices.CardRequests.TotalDonatedIndex];

		if (ClanFeedManager.Instance.GetOwnedCards(cardFriendlyID).Qty <= 0)
		{
			ShowErrMessageCallback(LocalisationManager.Instance.LookupString("social.clans.not.enough.cards"));
			return;
		}

		if (!ClanFeedManager.Instance.CanDonateCards(totalDonated, Message.ProfileID, Message.InternalID, cardRarity, cardFriendlyID) ||
			totalDonations >= donationsMax)
		{
			ShowErrMessageCallback(LocalisationManager.Instance.LookupString("social.clans.donation.limit", cardsToDonate.GetLimit(cardRarity)));
			return;
		}

		MetaID cardID = null;

		try
		{
			CardDefinition cardDef = CardDefinitionManager.Instance.CardDefinition(cardFriendlyID);
			MetaCard card = ProfileManager.Instance.CardLikeFriendlyID(cardDef.cardType, cardDef.friendlyID);
			FrontendCardReference fcr = card == null ? null : new FrontendCardReference(card);

			if (card == null || fcr.Qty < 1)
			{
				Logger.InfoFormat("Not enough cards to donate: {0}", cardFriendlyID);
				ShowErrMessageCallback("Not enough cards to donate");
				return;
			}

			cardID = fcr.IID;
		}
		catch (Exception)
		{
			Logger.InfoFormat("Failed to find a card definition: {0}", Message.InternalID);
			return;
		}

		Logger.InfoFormat("Donating card on the message: {0}", Message.InternalID);

		// The gold-per-card value for this rarity is passed as both counts, with the coins
		// starting at currencyStartPoint.
		currencyStream.AddCurrency(currencyStartPoint, goldPerCard.GetLimit(cardRarity), goldPerCard.GetLimit(cardRarity));

		currencyStream.PlayAniamtion();

		totalDonations++;

		// When err is true, the failure is only logged. Otherwise the server's error string
		// separates limit errors and a departed requester, which show a message and grey the
		// button, from success, which asks ClansUI to poll and sends a donate analytics event.
		ProfileManager.Instance.RequestCartelDonateTroops(cardID, Message.InternalID, delegate(bool err)
			{
				if (err)
				{
					Logger.WarnFormat("Failed to donate the card: {0}", RequestedText.text);
				}
				else if (DONATION_LIMIT_REACHED_ERR == ServerDataManager.Instance.GetErrorString() ||
				    DAILY_DONATION_LIMIT_ERR == ServerDataManager.Instance.GetErrorString())
				{
					// donationLimitReached shows the per-request limit from cardsToDonate; the
					// daily error shows dailyDonationsLimit from the social settings.
					ShowErrMessageCallback(DONATION_LIMIT_REACHED_ERR == ServerDataManager.Instance.GetErrorString()
						? LocalisationManager.Instance.LookupString("social.clans.donation.limit", cardsToDonate.GetLimit(cardRarity))
						: LocalisationManager.Instance.LookupString("social.clans.daily.donation.limit", FriendsManager.Instance.GetSocialSettings().dailyDonationsLimit));
					SetDonationButtonActive(false);
				}
				else if (PLAYER_HAS_LEFT_THE_CLAN == ServerDataManager.Instance.GetErrorString())
				{
					ShowErrMessageCallback(LocalisationManager.Instance.LookupString("social.clans.daily.donation.playerleft"));
					SetDonationButtonActive(false);
				}
				else
				{
				ClansUI clansUI = FindObjectOfType<ClansUI>();

				if (clansUI != null)
				{
					clansUI.ForcePoll();
				}

				cardFriendlyID = (string)Message.Strs[ChatIndices.CardRequests.RequestedCardIndex];

				GameCardDefinition rgcd = CardDefinitionManager.Instance.CardDefinition<GameCardDefinition>(cardFriendlyID);
				CardLimits currency = FriendsManager.Instance.GetSocialSettings().goldPerCard;
				int goldFromCard = currency.GetLimit(cardRarity);

				// The value passed as rarity is the definition's friendlyID, together with the
				// gold for the card and the requester's ProfileID.
				String rarity = rgcd.friendlyID;
				AnalyticsEvents.ClanEvent evt = AnalyticsEvents.ClanEvent.ClanInteractionDonate(rarity, goldFromCard, Message.ProfileID);
				UserAcquisition.Instance.trackEvent(UserAcquisitionEvent.ClanInteraction);

				Analytics.Instance.Send(evt);
			}
			});
	}

	/// <summary>
	/// Checks run in order and stop at the first match. The requester, matched by GetAnalID, claims
	/// cards not yet claimed. Otherwise a viewer whose AdminID is in RewardedPlayers claims gold.
	/// Otherwise an invalid entry is hidden.
	/// </summary>
	private void CheckRewards(ResponseMetaChatMsgStruct msg)
	{
		if (ProfileManager.Instance.GetAnalID().Equals(msg.ProfileID) && msg.CardsNotClaimed)
		{
			Logger.InfoFormat("[CARD REQUESTS/DONATIONS] [{0}] Claiming the donated cards...", Message.InternalID);

			AcceptReward(true);

			return;
		}

		if (msg.RewardedPlayers != null && msg.RewardedPlayers.Contains(ProfileManager.Instance.AdminID()))
		{
			Logger.InfoFormat("[CARD REQUESTS/DONATIONS] [{0}] Claiming the gold reward...", Message.InternalID);

			AcceptReward(false);

			return;
		}

		if (!IsValid())
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Blocks a second claim while one is in flight. It is cleared only when the claim succeeds;
	/// after err or the two listed server errors it stays set, and this entry skips later claims.
	/// </summary>
	private bool acceptRewardSent;

	private void AcceptReward(bool claimingCards)
	{
		if (acceptRewardSent)
		{
			return;
		}

		acceptRewardSent = true;

		ProfileManager.Instance.RequestCartelAcceptReward(claimingCards, Message.InternalID, delegate(bool err)
			{
				if (err)
				{
					Logger.WarnFormat("[CARD REQUESTS/DONATIONS] [{0}] Failed to accept the reward", Message.InternalID);
					return;
				}

				if (ClanFeedManager.NOT_CLAN_MEMBER_ERR == ServerDataManager.Instance.GetErrorString())
				{
					Logger.WarnFormat("[CARD REQUESTS/DONATIONS] [{0}] Failed to accept the reward: player is not a member of this clan", Message.InternalID);
					return;
				}

				if (ClanFeedManager.CHAT_MSG_NOT_FOUND_ERR == ServerDataManager.Instance.GetErrorString())
				{
					Logger.WarnFormat("[CARD REQUESTS/DONATIONS] [{0}] Failed to accept the reward: chat message not found", Message.InternalID);
					return;
				}

				if (claimingCards)
				{
					// The analytics name is the card ID plus the received count, so 4 cards of "X"
					// send "X_4".
					string CardName = cardFriendlyID + "_" + Message.Ints[ChatIndices.CardRequests.TotalReceivedIndex];
					AnalyticsEvents.ClanEvent evt = AnalyticsEvents.ClanEvent.ClanInteractionReceived(CardName, null);
					Analytics.Instance.Send(evt);
				}

				// The decks are fetched before the owned text and sprite are redrawn.
				ProfileManager.Instance.FetchDecks();

				OwnedCardCount.text = GetOwnedCardsString(cardFriendlyID);
				SetCardSprite(cardFriendlyID);

				acceptRewardSent = false;

				// A request that is no longer valid animates out after a delay instead of
				// vanishing at once.
				if (!IsValid())
				{
					StartCoroutine(WaitAndPlayHideAnimation());
				}
			});
	}

	/// <summary>
	/// Waits for the coin stream and travel times, 0.2 seconds with the defaults, so the coins land
	/// before the entry hides.
	/// </summary>
	private IEnumerator WaitAndPlayHideAnimation()
	{
		yield return new WaitForSeconds(currencyStreamTimeAll + currencyTravelTimeAll);
		PlayHideAnimation();
	}

	/// <summary>
	/// Only swaps the background sprite, never interactable, so OnDonatePressed rechecks the limits
	/// on every press. The button is hidden outright when the viewer is the requester.
	/// </summary>
	public void SetDonationButtonActive(bool value)
	{
		var buttonBackground = DonateButton.gameObject.GetComponent<Image>();

		if (buttonBackground != null)
		{
			buttonBackground.sprite = value ? EnabledButtonSprite : DisabledButtonSprite;
		}

		DonateButton.gameObject.SetActive(!ProfileManager.Instance.GetAnalID().Equals(Message.ProfileID));
	}

	/// <summary>
	/// Valid while the requester is still in the clan, the donated slot is above 0, and the message
	/// is younger than requestTroopTimeoutSec. With a timeout of 3600, a message 3601 seconds old
	/// is invalid.
	/// </summary>
	public override bool IsValid()
	{
		int totalDonated = Message.Ints[ChatIndices.CardRequests.TotalDonatedIndex];
		return ClansManager.Instance.IsClanMember(Message.ProfileID) && totalDonated > 0 &&
		(Message.TimeStamp.SpanFromServer().TotalSeconds < FriendsManager.Instance.GetSocialSettings().requestTroopTimeoutSec);
	}

	public void RefreshMiscCards()
	{
		TroopRequestCard = ProfileManager.Instance.FindCard("miscTroopRequest");
		TroopDonateCard = ProfileManager.Instance.FindCard("miscTroopDonate");
	}
}
