/*
 * Defines analytics events as nested classes. Each event holds a name, a sample rate and two
 * dictionaries: user properties and event parameters. Every event is a static singleton: its
 * factory method writes the call's values into that instance's dictionaries and returns the same
 * object, so keys from an earlier call remain unless they are overwritten, removed or cleared.
 * GatherUserProperties fills the shared profile fields. Basic extends the Base set, and every
 * event class below Base except Technical builds on Basic. FromJson can replace an instance's
 * sample rate from a parsed configuration dictionary, and several classes expose a Values array
 * listing some of their instances.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Has no members of its own and only groups the nested event classes, so callers reach events as
/// AnalyticsEvents.Standard.SignUp(...) and the like.
/// </summary>
public class AnalyticsEvents 
{
	/// <summary>
	/// Carries the state every event shares. The constructor is protected, so instances only come
	/// from the subclasses' static fields.
	/// </summary>
	public class Base 
	{
		protected Base(string name, long sampleRate) {
			this.Name = name;
			this.SampleRate = sampleRate;
			// Both dictionaries are created once here and afterwards only mutated, never replaced.
			// Everything a factory or GatherUserProperties writes therefore builds up on the same
			// objects across calls.
			this.UserProperties = new Dictionary<string, object>();
			this.EventParameters = new Dictionary<string, object>();
		}

		public string Name {get; private set;}
		public long SampleRate {get; private set;}
		public Dictionary<string,object> UserProperties {get; private set;}
		public Dictionary<string,object> EventParameters {get; private set;}

		/// <summary>
		/// Only replaces SampleRate when the key is present with a non-null value; a missing key
		/// leaves the constructor's rate. The value is unboxed with a (long) cast, so a boxed int
		/// or double throws InvalidCastException, and a null json dictionary throws before any
		/// lookup.
		/// </summary>
		public virtual void FromJson(Dictionary<string, object> json) {
			object temp;
			json.TryGetValue("sampleRate", out temp);
			if(temp != null) {
				SampleRate = (long) temp;
			}
		}

		/// <summary>
		/// Writes the properties common to all events. Each key is reassigned on every call, so
		/// calling it again refreshes values instead of adding duplicates. Subclasses that override
		/// it call this first and then add their own keys.
		/// </summary>
		public virtual void GatherUserProperties() {
			UserProperties["lang"] = LocalisationManager.Instance.CurrentCultureCode();
			UserProperties["analytics_type"] = Analytics.Instance.Type;
			// Falls back to an empty string when no meta constants are loaded. This keeps the key
			// present with a string value instead of throwing.
			UserProperties["experiment_groups"] = MetaConstsManager.metaConsts != null ? MetaConstsManager.metaConsts.group.ToString() : string.Empty;
			// Both metaConsts and its experimentNames must be non-null before ToString is called;
			// otherwise the value is an empty string.
			UserProperties["experiment_names"] = MetaConstsManager.metaConsts != null && MetaConstsManager.metaConsts.experimentNames != null ? MetaConstsManager.metaConsts.experimentNames.ToString() : string.Empty;
			
			// Session time is stored as an event parameter, not a user property, even though it is
			// gathered here with the user properties.
			EventParameters["session_time"] = Analytics.Instance.SessionTime;

			UserProperties["user_name"] = ProfileManager.Instance.GetName();

			UserProperties["current_season"] = SeasonsManager.Instance.seasonInfo.SeasonIndex;
			UserProperties["furthest_season_rank"] = SeasonsManager.Instance.currentTier;
		}
	}

	/// <summary>
	/// Technical does not override GatherUserProperties, so a caller that gathers on these events
	/// gets only the Base set of user properties.
	/// </summary>
	public class Technical : Base 
	{
		protected Technical(string name, long sampleRate) : base (name, sampleRate) {
		}

		/// <summary>
		/// Sample rate 5 for all Technical events here, against 100 for most Basic-derived events.
		/// </summary>
		public static readonly Technical _Awake = new Technical("awake", 5);
		public static Technical Awake() {
			// Reachability is re-read on every call, so each returned instance reflects the
			// network state at that moment.
			_Awake.EventParameters["network_reach"] = Application.internetReachability;
			return _Awake;
		}

		public static readonly Technical _PostBoot = new Technical("post_boot", 5);
		public static Technical PostBoot() {
            return _PostBoot;
		}

		public static readonly Technical _PostLogin = new Technical("post_login", 5);
		/// <summary>
		/// login_status is always overwritten. server_error is written only when the server reports
		/// an error. After one failed login, a later successful call still carries the old
		/// server_error key, because nothing removes it.
		/// </summary>
		public static Technical PostLogin(string loginStatus) {
			_PostLogin.UserProperties["login_status"] = loginStatus;
			if(ServerDataManager.Instance.GetErrorType() != ServerDataManager.ErrorType.None) {
				_PostLogin.UserProperties["server_error"] = ServerDataManager.Instance.GetErrorType().ToString();
			}
			return _PostLogin;
		}
		
		public static readonly Technical _Dlc = new Technical("dlc", 5);
		/// <summary>
		/// error is optional. When it is null the key is left as it was, so a value from an earlier
		/// failed package can remain on the shared instance.
		/// </summary>
		public static Technical Dlc(string package, string error = null) {
			_Dlc.EventParameters["package"] = package;
			if(error != null) {
				_Dlc.EventParameters["error"] = error;
			}
			return _Dlc;
		}

		/// <summary>
		/// Lists the Awake, PostBoot and PostLogin instances. Code walking this array, for example
		/// to apply FromJson sample rates, sees only these three.
		/// </summary>
		public static readonly Technical[] Values = new Technical[] 
		{
			_Awake, _PostBoot, _PostLogin
		};
	}

	/// <summary>
	/// Adds identity, currency, clan, social, attribution, league and session data on top of the
	/// Base properties. Every event class that follows derives from it.
	/// </summary>
	public class Basic : Base {
		protected Basic(string name, long sampleRate) : base (name, sampleRate) {
		}

		public override void GatherUserProperties() {
			// Base runs first so the common keys are present before the Basic-specific ones are
			// added.
			base.GatherUserProperties();
			
			// user_id and player_id both take the same analytics ID.
			UserProperties["user_id"] = ProfileManager.Instance.GetAnalID(); //ANALYTICS ID
			UserProperties["player_id"] = ProfileManager.Instance.GetAnalID();
			UserProperties["dravetor_id"] = ProfileManager.Instance.AdminID();
			
			// The clan info is fetched once, and the null check below decides whether clan keys
			// carry real values.
			MetaCartel cartelInfo = ProfileManager.Instance.GetCartelInfo(true);
			if (cartelInfo != null) {
				UserProperties["clan_id"] = cartelInfo.InternalID.ToString();
				UserProperties["clan_name"] = cartelInfo.Name;
				UserProperties["clan_battlechips"] = cartelInfo.Trophies;
			}
			else {
				// Keys are set to null rather than removed. A player who leaves a clan therefore
				// reports null instead of keeping the previous clan's values.
				UserProperties["clan_id"] = null;
				UserProperties["clan_name"] = null;
				UserProperties["clan_battlechips"] = null;
			}
			
			ClanLeaderboard lbData = ProfileManager.Instance.LBClans;
			if (lbData != null) {
				UserProperties["clan_rank"] = lbData.OurClanPosition;
			}
			else {
				// clan_rank is also nulled when no leaderboard is loaded, for the same reason.
				UserProperties["clan_rank"] = null;
			}
			
			UserProperties["store"] = "GooglePlay";
			UserProperties["gp_games_id"] = EPSUnitySocialHelper.Instance.GetUserID();

			// Each of the two assignment keys makes its own Random() call, so the two values are
			// independent draws.
			UserProperties["user_sampling_assignment"] = ProfileManager.Instance.Random(); //RAND
			UserProperties["user_experiment_assignment"] = ProfileManager.Instance.Random(); //RAND

			UserProperties["client_version"] = ProfileManager.Instance.GetClientVersion();
			UserProperties["session_counter"] = ProfileManager.Instance.LoginCount();
			
			UserProperties["current_gem"] = ProfileManager.Instance.Gems();
			UserProperties["current_battlechip"] = ProfileManager.Instance.BattleChips();
			UserProperties["current_coin"] = ProfileManager.Instance.Gold();
			UserProperties["notif_allowed"] = EPSNotificationManager.Instance.HasUserPermission();
			UserProperties["app_language"] = Application.systemLanguage;

			// Sorts trophy cards by the integer parsed from FID after its first 11 characters.
			// This gives numeric order: suffixes 2 and 10 sort as 2, 10, whereas a string sort
			// would give 10, 2. An FID shorter than 11 characters throws
			// ArgumentOutOfRangeException, and a non-numeric suffix throws FormatException,
			// aborting the whole gather.
			System.Func<MetaCard, int> cardSelector = c => int.Parse(c.FID.Substring(11));
			System.Func<MetaCard, long> valueSelector = c => c.Value;
			// Produces one trophy value per card, in the suffix order above.
			long[] currentTrophiesPerArena = ProfileManager.Instance.Cards("trophy").OrderBy(cardSelector).Select(valueSelector).ToArray();
			UserProperties["current_trophies_per_arena"] = currentTrophiesPerArena;
			
			UserProperties["fb_id"] = EPSFacebookManager.UserId();
			EPSFacebookManager.UserProfile profile = EPSFacebookManager.LastUserProfile;
			// Each profile field falls back to an empty string when no profile is cached, so the
			// keys are always present.
			UserProperties["fb_name"] = profile != null ? profile.name : string.Empty;
			UserProperties["fb_gender"] = profile != null ? profile.gender : string.Empty;
			UserProperties["fb_location"] = profile != null ? profile.location : string.Empty;
			// -1 marks that no profile is cached, which keeps it apart from a real count of zero
			// friends.
			UserProperties["fb_num_friends"] = profile != null ? profile.numFriends : -1;
			UserProperties["fb_email"] = profile != null ? profile.email : string.Empty;

			UserAcquisitionAttribution attribution = UserAcquisition.getAttribution();	
			// Attribution fields follow the same pattern: an empty string when no attribution is
			// available.
			UserProperties["adjust_network"] = attribution != null ? attribution.network : string.Empty;
			UserProperties["adjust_trackerToken"] = attribution != null ? attribution.trackerToken : string.Empty;
			UserProperties["adjust_trackerName"] = attribution != null ? attribution.trackerName : string.Empty;
			UserProperties["adjust_campaign"] = attribution != null ? attribution.campaign : string.Empty;
			UserProperties["adjust_adgroup"] = attribution != null ? attribution.adgroup : string.Empty;
			UserProperties["adjust_creative"] = attribution != null ? attribution.creative : string.Empty;

			// League keys are written only for players with leagues unlocked. Otherwise nothing
			// here touches them, and values from an earlier gather stay on the instance.
			if (ProfileManager.Instance.GetProfile().LeaguesUnlocked) {
				if (LeaguesManager.Instance.ActiveLeague != null) {
					UserProperties["league_counter"] = LeaguesManager.Instance.LeagueOrdinal;
					UserProperties["league_rank"] = LeaguesManager.Instance.ActiveLeague.PlayerRank;
					LeaguesManager.Ranking ranking = null;
					// Rankings is indexed by PlayerRank - 1. With PlayerRank 3 and five rankings,
					// Rankings[2] is read and its GoldCollected reported. When the array is not
					// longer than PlayerRank, ranking stays null and league_coins is left as it
					// was.
					if (LeaguesManager.Instance.ActiveLeague.Rankings.Length > LeaguesManager.Instance.ActiveLeague.PlayerRank) {
						ranking = LeaguesManager.Instance.ActiveLeague.Rankings[LeaguesManager.Instance.ActiveLeague.PlayerRank - 1];
					}
					if (ranking != null) {
						UserProperties["league_coins"] = ranking.GoldCollected;
					}
				}
				
				// Builds a label from the profile's rank, for example rank 2 gives "League 2". It
				// is set even when there is no active league.
				UserProperties["league_type"] = "League " + ProfileManager.Instance.GetProfile().LeagueRank;
				if (ProfileManager.Instance.LBGlobal != null) {
					UserProperties["global_leaderboard_rank"] = ProfileManager.Instance.LBGlobal.OurPosition;
				}
			}
			
			// Counts friends by type; each Count call walks the whole friends list once.
			UserProperties["num_game_friends"] = FriendsManager.Instance.Friends.Count(fe => fe.friendType == FriendType.INGAME);
			UserProperties["num_fb_friends"] = FriendsManager.Instance.Friends.Count(fe => fe.friendType == FriendType.FACEBOOK);
			
			UserProperties["aaid"] = UserAcquisition.getGoogleAdId();
			
			// Reported in seconds as a double, taken from the cached in-app time.
			EventParameters["in_app_time"] = Analytics.Instance.GetInAppTime(cache: true).TotalSeconds;
			// Reports the instance's current SampleRate, which reflects any value applied through
			// FromJson.
			EventParameters["sampling_rate"] = SampleRate;

			UserProperties["current_trophies"] = ProfileManager.Instance.Trophies();
			var furthestArena = ArenaController.Instance.GetFurthestArena();
			// -1 stands for no furthest arena found.
			UserProperties["furthest_level"] = furthestArena != null ? furthestArena.index : -1;

			// Basic reports reachability as a user property. Technical.Awake puts the same value
			// into its event parameters instead.
			UserProperties["network_reach"] = Application.internetReachability;
		}
	}

	/// <summary>
	/// General account, store, purchase and social events. The enum drives which optional
	/// parameters a social event carries.
	/// </summary>
	public class Standard : Basic 
	{
		public enum SocialInteractionTypes
		{
			Exchange,
			InviteSentFb,
			InviteSentGame,
			InviteAcceptedFb,		
			InviteAcceptedGame
		}

		protected Standard(string name, long sampleRate) : base (name, sampleRate) {
		}

		public static readonly Standard _Gameserver = new Standard("gameserver_info_dont_send", 100);
		/// <summary>
		/// The only factory in this file that calls GatherUserProperties itself. This instance is
		/// not listed in Values.
		/// </summary>
		public static Standard GameServer() {
			_Gameserver.GatherUserProperties();
			return _Gameserver;
		}

		public static readonly Standard _FirstLaunch = new Standard("first_launch", 100);
		public static Standard FirstLaunch() {
            return _FirstLaunch;
		}
		
		public static readonly Standard _SessionAccount = new Standard("session_account", 100);
		/// <summary>
		/// Stores each argument as given. The ad dictionaries are reference types, so the event
		/// holds the caller's dictionaries, not snapshots. When getQuests returns null, no
		/// daily_quest keys are written.
		/// </summary>
		public static Standard SessionAccount(
			ulong startTime, ulong endTime, uint duration, int sessionCount, 
			string notifType, string notifContext, 
			Dictionary<string, int> adsRequested, Dictionary<string, int> adsStarted, 
			Dictionary<string, int> adsSeen, Dictionary<string, int> adsSeenWhy,
			int activeDay) {
				
				_SessionAccount.EventParameters["start_time"] = startTime;
				_SessionAccount.EventParameters["end_time"] = endTime;
				_SessionAccount.EventParameters["duration"] = duration;
				_SessionAccount.EventParameters["session_counter"] = sessionCount;
				_SessionAccount.EventParameters["notif_type"] = notifType;
				_SessionAccount.EventParameters["notif_context"] = notifContext;
				_SessionAccount.EventParameters["ads_requested"] = adsRequested;
				_SessionAccount.EventParameters["ads_started"] = adsStarted;
				_SessionAccount.EventParameters["ads_seen"] = adsSeen;
				_SessionAccount.EventParameters["ads_seen_why"] = adsSeenWhy;
				_SessionAccount.EventParameters["active_day"] = activeDay;
				Quest[] quests = QuestManager.Instance.getQuests();
				if (quests != null) {
					for (int i = 1; i < quests.Length; i++) {
						_SessionAccount.EventParameters["daily_quest_" + i] = quests[i].UID;
					}
				}

				return _SessionAccount;
		}
		
		public static readonly Standard _SignUp = new Standard("sign_up", 100);
		/// <summary>
		/// SignUp, PlatformSignUp and DeviceLinked each keep their own instance, so a context set
		/// on one never appears on another.
		/// </summary>
		public static Standard SignUp(string context) {
			_SignUp.EventParameters["context"] = context;
            return _SignUp;
		}
		
		public static readonly Standard _PlatformSignUp = new Standard("platform_sign_up", 100);
		public static Standard PlatformSignUp(string context) {
			_PlatformSignUp.EventParameters["context"] = context;
            return _PlatformSignUp;
		}

		public static readonly Standard _DeviceLinked = new Standard("device_linked", 100);
		public static Standard DeviceLinked(string context) {
			_DeviceLinked.EventParameters["context"] = context;
            return _DeviceLinked;
		}
		
		public static readonly Standard _StoreInteraction = new Standard("store_interaction", 100);
		/// <summary>
		/// Every parameter is overwritten on each call, so no key from a previous store interaction
		/// can linger.
		/// </summary>
		public static Standard StoreInteraction(
			string storeType,
			float timeSpent,
			string[] outcome,
			string context,
			bool blackMarketSeen
			) {
			_StoreInteraction.EventParameters["store_type"] = storeType;
			_StoreInteraction.EventParameters["time_spent"] = timeSpent;
			_StoreInteraction.EventParameters["outcome"] = outcome;
			_StoreInteraction.EventParameters["context"] = context;
			_StoreInteraction.EventParameters["blackmarket_seen"] = blackMarketSeen;
            return _StoreInteraction;
		}

		private static readonly Standard _AdWatched = new Standard("ad_watched", 100);
		/// <summary>
		/// reward is written only when a list is passed, so a null rewards argument leaves any
		/// earlier list on this instance.
		/// </summary>
		public static Standard AdWatched(string context, int goldEarned, int gemAdded, string adProvider, List<string> rewards = null) {
			_AdWatched.EventParameters["context"] = context;
			_AdWatched.EventParameters["gold_earned"] = goldEarned;
			_AdWatched.EventParameters["gem_added"] = gemAdded;
			_AdWatched.EventParameters["ad_provider"] = adProvider;
			if (rewards != null) {
				_AdWatched.EventParameters["reward"] = rewards;
			}

            return _AdWatched;
		}
		
		public static readonly Standard _IapConfirmed = new Standard("iap_confirmed", 100);
		/// <summary>
		/// With currencyCode "eur", currencyValue 4.99, currencyConverted true and convertedPrice
		/// 5.40, currency_code is "USD" and currency_value is 5.40, while currency_code_original is
		/// "EUR" and local_value is 4.99. A null currencyCode throws in ToUpperInvariant.
		/// </summary>
		public static Standard IapConfirmed(
			string productId,
			string platformId,
			string context,
			string currencyCode,
			decimal currencyValue,
			string saleActive,
			string transactionId,
			int quantity,
			string receiptSignature,
			string receipt,
			float conversionRate,
			string conversionFile,
			bool currencyConverted,
			decimal convertedPrice,
			int conversionErrorCode,
			int gemsAdded) {
			_IapConfirmed.EventParameters["product_id"] = productId;
			_IapConfirmed.EventParameters["platform_id"] = platformId;
			_IapConfirmed.EventParameters["context"] = context;
			_IapConfirmed.EventParameters["currency_code"] = currencyConverted ? "USD" : currencyCode.ToUpperInvariant();
			_IapConfirmed.EventParameters["currency_value"] = currencyConverted ? convertedPrice : currencyValue;
			_IapConfirmed.EventParameters["currency_code_original"] = currencyCode.ToUpperInvariant();
			_IapConfirmed.EventParameters["sale_active"] = saleActive;
			_IapConfirmed.EventParameters["transaction_id"] = transactionId;
			_IapConfirmed.EventParameters["quantity"] = quantity;
			_IapConfirmed.EventParameters["receipt_signature"] = receiptSignature;
			_IapConfirmed.EventParameters["receipt"] = receipt;
			_IapConfirmed.EventParameters["conversion_rate"] = conversionRate;
			_IapConfirmed.EventParameters["conversion_file"] = conversionFile;
			_IapConfirmed.EventParameters["currency_converted"] = currencyConverted;
			_IapConfirmed.EventParameters["local_value"] = currencyValue;
			_IapConfirmed.EventParameters["conversion_error_code"] = conversionErrorCode;
			_IapConfirmed.EventParameters["gem_added"] = gemsAdded; 
            return _IapConfirmed;
		}

		public static readonly Standard _CurrencySpent = new Standard("currency_spent", 100);
		/// <summary>
		/// Shares _CurrencySpent with CurrencySpent below. It removes gold_spent so an earlier
		/// spend does not show up on a gold purchase, which reports gold_earned instead.
		/// </summary>
		public static Standard CurrencySpent_GoldBought(string purchase, int gemCost, int goldEarned, int quantity, string context) {
			_CurrencySpent.EventParameters["purchase"] = purchase;
			_CurrencySpent.EventParameters["gold_earned"] = goldEarned;
			_CurrencySpent.EventParameters["gem_spent"] = gemCost;
			_CurrencySpent.EventParameters["quantity_purchased"] = quantity;
			if (_CurrencySpent.EventParameters.ContainsKey("gold_spent")) {
				_CurrencySpent.EventParameters.Remove("gold_spent");
			}
			_CurrencySpent.EventParameters["context"] = context;
			return _CurrencySpent;
		}
	
		/// <summary>
		/// The counterpart of CurrencySpent_GoldBought: it removes gold_earned so a spend event
		/// never carries gold from an earlier gold purchase.
		/// </summary>
		public static Standard CurrencySpent(string purchase, int goldCost, int gemCost, int quantity, string context) {
			_CurrencySpent.EventParameters["purchase"] = purchase;
			_CurrencySpent.EventParameters["gold_spent"] = goldCost;
			_CurrencySpent.EventParameters["gem_spent"] = gemCost;
			_CurrencySpent.EventParameters["quantity_purchased"] = quantity;
			if (_CurrencySpent.EventParameters.ContainsKey("gold_earned")) {
				_CurrencySpent.EventParameters.Remove("gold_earned");
			}
			_CurrencySpent.EventParameters["context"] = context;
			return _CurrencySpent;
		}

		public static readonly Standard _SocialEvent = new Standard("social_event", 100);
		/// <summary>
		/// Interaction types that report a context; for all others the context key is removed.
		/// </summary>
		private static SocialInteractionTypes[] SocialContextTypes = 
		new SocialInteractionTypes[] {
			SocialInteractionTypes.Exchange, SocialInteractionTypes.InviteSentFb, SocialInteractionTypes.InviteSentGame
		};
		/// <summary>
		/// Interaction types that report num_invites_sent; Exchange is the only one left out.
		/// </summary>
		private static SocialInteractionTypes[] SocialNumInvitesTypes = 
		new SocialInteractionTypes[] {
			SocialInteractionTypes.InviteSentFb, SocialInteractionTypes.InviteSentGame, SocialInteractionTypes.InviteAcceptedFb, SocialInteractionTypes.InviteAcceptedGame
		};
		/// <summary>
		/// The three type sets decide which keys stay. For InviteAcceptedFb, context and
		/// target_player_id are removed, and num_invites_sent plus the gift keys are written. For
		/// Exchange, context and target_player_id are kept and num_invites_sent is removed. The
		/// gift keys are always written, null included.
		/// </summary>
		public static Standard SocialEvent(SocialInteractionTypes interaction_type, string context, int num_invites_sent, string target_player_id = null, string[] gifts_sent = null, string[] gifts_received = null) {
			_SocialEvent.EventParameters["interaction_type"] = interaction_type.ToString();
			if (SocialContextTypes.Contains(interaction_type)) {
				_SocialEvent.EventParameters["context"] = context;
				} else {
				_SocialEvent.EventParameters.Remove("context");
			}
			if (SocialNumInvitesTypes.Contains(interaction_type)) {
				_SocialEvent.EventParameters["num_invites_sent"] = num_invites_sent;
				} else {
				_SocialEvent.EventParameters.Remove("num_invites_sent");
			}
			if (interaction_type == SocialInteractionTypes.Exchange || interaction_type == SocialInteractionTypes.InviteAcceptedGame || interaction_type == SocialInteractionTypes.InviteSentGame) {
				_SocialEvent.EventParameters["target_player_id"] = target_player_id;
				} else {
				_SocialEvent.EventParameters.Remove("target_player_id");
			}
			_SocialEvent.EventParameters["gift_sent"] = gifts_sent;
			_SocialEvent.EventParameters["gift_received"] = gifts_received;
            return _SocialEvent;
		}

		/// <summary>
		/// Lists the Standard instances other than _Gameserver and the private _AdWatched.
		/// </summary>
		public static readonly Standard[] Values = new Standard[] {
			_FirstLaunch,
			_SessionAccount,
			_SignUp,
			_PlatformSignUp,
			_DeviceLinked,
			_StoreInteraction,
			_IapConfirmed,
			_CurrencySpent,
			_SocialEvent
		};
	}
	
	/// <summary>
	/// Holds one instance whose step is chosen by a FunnelEvents value.
	/// </summary>
	public class Funnel : Basic {
		protected Funnel(string name, long sampleRate) : base (name, sampleRate) {
		}

		private static readonly Funnel _FunnelTrigger = new Funnel("tutorial_progress", 100);
		public static Funnel FunnelTrigger(FunnelEvents eventType) {
			_FunnelTrigger.EventParameters["event_index"] = (int)eventType;
			// Pads the numeric value to five digits and appends the member name. A member with
			// value 42 gives "00042_" followed by its name.
			_FunnelTrigger.EventParameters["step_name"] = string.Format("{0:00000}_{1}", (int)eventType, System.Enum.GetName(typeof(FunnelEvents), eventType));
			// Logs the built step name through Unity's console each time a funnel event is
			// triggered.
			Debug.Log("Triggering funnel event: " + _FunnelTrigger.EventParameters["step_name"]);
			return _FunnelTrigger;
		}

		public static readonly Funnel[] Values = new Funnel[] {
			_FunnelTrigger,
		};
	}

	/// <summary>
	/// Economy events such as chests, card upgrades, black market actions and rating. The black
	/// market events rebuild their parameters from scratch on every call.
	/// </summary>
	public class Metagame : Basic 
	{
		protected Metagame (string name, long sampleRate) : base (name, sampleRate) {
		}

		/// <summary>
		/// Used only by ExtractRewardsArray to report parse failures.
		/// </summary>
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Metagame));

		/// <summary>
		/// Returns the integer after the first colon of the first reward string that contains
		/// commodity. For example, "commodityGold:250" with "commodityGold" gives 250. No match
		/// returns 0. A null array, a missing second part or a non-numeric amount is caught, logged
		/// and also returns 0.
		/// </summary>
		private static int ExtractRewardsArray(string[] rewards, string commodity) {
			try {
				foreach (string name in rewards) {
					if (name.Contains(commodity)) {
						string[] rewardArray = name.Split(':');
						return int.Parse(rewardArray[1]);
					}
				}
			}
			catch (System.Exception e) {
				logger.Error("Failed to extract Gold amount", e);
			}
			return 0;
		}
		
		public static readonly Metagame _ChestOpened = new Metagame("chest_opened", 100);
		/// <summary>
		/// type, reward and context are always written. The skip-related keys are written in both
		/// branches, so no value from an earlier chest survives.
		/// </summary>
		public static Metagame ChestOpened(string type, string[] reward, int secondsSkipped, string context) {
			_ChestOpened.EventParameters["type"] = type;
			_ChestOpened.EventParameters["reward"] = reward;
			_ChestOpened.EventParameters["context"] = context;
			if (secondsSkipped > 0) {
				// Converts the skipped seconds into a TimeSpan so the gem cost comes from the same
				// pricing helper the game uses for time.
				var timeSpan = new System.TimeSpan(0, 0, secondsSkipped);
				int gemCost = CurrencyUtils.GetGemCostForTime(timeSpan);
				// Clamps the cost so a negative result from the helper is reported as 0.
				gemCost = System.Math.Max(gemCost, 0);
				_ChestOpened.EventParameters["gem_spent "] = gemCost;
				_ChestOpened.EventParameters["hurried"] = true;
				_ChestOpened.EventParameters["time_skipped "] = secondsSkipped;
			} else {
				_ChestOpened.EventParameters["gem_spent "] = 0;
				_ChestOpened.EventParameters["hurried"] = false;
				_ChestOpened.EventParameters["time_skipped "] = 0;
			}
			// Gold and gem amounts are parsed from the reward strings. Each falls back to 0 when
			// no matching entry is found.
			_ChestOpened.EventParameters["gold_earned"] = ExtractRewardsArray(reward, "commodityGold");
			_ChestOpened.EventParameters["gem_added"] = ExtractRewardsArray(reward, "commodityGem");
			return _ChestOpened;
		}

		public static readonly Metagame _CardUpgraded = new Metagame("card_upgraded", 100);
		public static Metagame CardUpgraded(string cardName, int cardLevel, int goldSpent, string cardType) {
			// Keeps only the part before the first underscore: "a_b_c" gives "a", and a name
			// without an underscore is kept whole.
			_CardUpgraded.EventParameters["card_name"] = cardName.Split('_')[0];
			_CardUpgraded.EventParameters["card_level"] = cardLevel;
			_CardUpgraded.EventParameters["gold_spent"] = goldSpent;
			_CardUpgraded.EventParameters["card_type"] = cardType;
			return _CardUpgraded;
		}

		/// <summary>
		/// This event is sent under the same name as Standard._CurrencySpent but is a separate
		/// instance with its own dictionaries.
		/// </summary>
		static readonly Metagame _BlackMarketItemPurchased = new Metagame("currency_spent", 100);
		public static Metagame BlackMarketPurchaseEvent(BlackMarketOffer update) {
			// The key for the cost depends on the currency. Clearing first ensures a gold purchase
			// never keeps gem_spent from an earlier gem purchase, and the reverse.
			_BlackMarketItemPurchased.EventParameters.Clear();
			_BlackMarketItemPurchased.EventParameters["purchase"] = update.CardFID_NoLvl();
			_BlackMarketItemPurchased.EventParameters["quantity_purchased"] = update.Qty;
			// Gold offers report gold_spent; any other currency reports gem_spent.
			_BlackMarketItemPurchased.EventParameters[(update.CurrencyType == CurrencyType.GOLD) ? "gold_spent" : "gem_spent"] = update.Cost;
			_BlackMarketItemPurchased.EventParameters["context"] = "blackmarket";
			return _BlackMarketItemPurchased;
		}
		
		/// <summary>
		/// Shares the reward_claimed name with the bonus event below, but each keeps its own
		/// dictionaries.
		/// </summary>
		static readonly Metagame _BlackMarketFreeItemClaimed = new Metagame("reward_claimed", 100);
		public static Metagame BlackMarketFreeItemClaimedEvent(BlackMarketOffer update) {
			_BlackMarketFreeItemClaimed.EventParameters.Clear();		
			_BlackMarketFreeItemClaimed.EventParameters["reward"] = update.CardFID_NoLvl();
			_BlackMarketFreeItemClaimed.EventParameters["quantity"] = update.Qty;
			_BlackMarketFreeItemClaimed.EventParameters["context"] = "blackmarket_free";

			CurrencyType t = CurrencyType.GEMS;
			// String.Split always returns at least one element, so the check passes. t ends as
			// GOLD exactly when the text before the first colon equals "commodityGold", and as
			// GEMS otherwise.
			string[] split = update.CardFID.Split(':');
			if (split.Length > 0) {
				bool gold = split[0].Equals("commodityGold");
				t = gold ? CurrencyType.GOLD : CurrencyType.GEMS;
			}

			_BlackMarketFreeItemClaimed.EventParameters[t == CurrencyType.GOLD ? "gold_earned" : "gem_added"] = update.Qty;
			return _BlackMarketFreeItemClaimed;
		}
		
		static readonly Metagame _BlackMarketBonusItemClaimed = new Metagame("reward_claimed", 100);
		/// <summary>
		/// Clears first, then adds a gold_earned or gem_added key only for commodity items. A card
		/// reward therefore carries neither currency key.
		/// </summary>
		public static Metagame BlackMarketBonusClaimedEvent(BlackMarketBonusItem bonusItem) {
			_BlackMarketBonusItemClaimed.EventParameters.Clear();		
			_BlackMarketBonusItemClaimed.EventParameters["reward"] = bonusItem.CardFID_NoLvl();
			_BlackMarketBonusItemClaimed.EventParameters["quantity"] = bonusItem.Qty;
			_BlackMarketBonusItemClaimed.EventParameters["context"] = "blackmarket_bonus";
			if (bonusItem.isCommodity()) {
				_BlackMarketBonusItemClaimed.EventParameters[bonusItem.GetCurrencyType() == CurrencyType.GOLD ? "gold_earned" : "gem_added"] = bonusItem.Qty;
			}
			return _BlackMarketBonusItemClaimed;
		}
		
		/// <summary>
		/// Reuses the purchase instance after clearing it, so a refresh is reported as a
		/// currency_spent event with a fixed purchase name. The cost and currency come from meta
		/// constants, which must be loaded.
		/// </summary>
		public static Metagame BlackMarketRefreshedEvent() {
			_BlackMarketItemPurchased.EventParameters.Clear();
			_BlackMarketItemPurchased.EventParameters["purchase"] = "blackmarket_refresh";
			_BlackMarketItemPurchased.EventParameters["quantity_purchased"] = 1;
			_BlackMarketItemPurchased.EventParameters["context"] = "blackmarket";
			_BlackMarketItemPurchased.EventParameters[(MetaConstsManager.metaConsts.blackMarketRefreshCurrency() == CurrencyType.GOLD) ? "gold_spent" : "gem_spent"] = MetaConstsManager.metaConsts.blackMarketRefreshCost();
			return _BlackMarketItemPurchased;
		}

		public static readonly Metagame _RateGame = new Metagame("rate_game", 100);
		public static Metagame RateGame(bool rateOutcome) {
			_RateGame.EventParameters["likeIt"] = rateOutcome;
			return _RateGame;
		}

		/// <summary>
		/// Lists the chest, card upgrade and rate instances; the black market instances are not
		/// included.
		/// </summary>
		public static readonly Metagame[] Values = new Metagame[] 
		{
			_ChestOpened,
			_CardUpgraded,
			_RateGame,
		};
	}

	/// <summary>
	/// Match and onboarding events. Both match factories read fields from a MatchAccountData object
	/// that the caller fills.
	/// </summary>
	public class Gameplay : Basic 
	{
		protected Gameplay(string name, long sampleRate) : base (name, sampleRate) {
		}
	
		public static readonly Gameplay _MatchAccount = new Gameplay("match_account", 100);
		/// <summary>
		/// Writes every key on each call, so nothing from a previous match survives.
		/// </summary>
		public static Gameplay MatchAccount(MatchAccountData data) {
			_MatchAccount.EventParameters["matchmaking_retries"] = data.matchmakingRetries;
			_MatchAccount.EventParameters["matchmaking_wait"] = data.matchmakingWait;
			_MatchAccount.EventParameters["hero"] = data.hero;
			_MatchAccount.EventParameters["hero_level"] = data.heroLevel;
			_MatchAccount.EventParameters["hero_ability_used"] = data.heroAbilityUsed;
			_MatchAccount.EventParameters["ave_card_level"] = data.aveCardLevel;
			_MatchAccount.EventParameters["ave_tower_level"] = data.avgTowerLevel;
			_MatchAccount.EventParameters["used_cards"] = data.usedCards;
			_MatchAccount.EventParameters["deck_score"] = data.deckScore;
			_MatchAccount.EventParameters["opponent_hero "] = data.opponentHero;
			_MatchAccount.EventParameters["opponent_hero_level"] = data.opponentHeroLevel;
			_MatchAccount.EventParameters["opponent_hero_abilitiy_used"] = data.opponentHeroAbilityUsed;
			_MatchAccount.EventParameters["opponent_ave_card_level"] = data.opponentAveCardLevel;
			_MatchAccount.EventParameters["opponent_ave_tower_level"] = data.opponentAvgTowerLevel;
			_MatchAccount.EventParameters["opponents_cards"] = data.opponentCards;
			_MatchAccount.EventParameters["opponent_deck_score"] = data.opponentDeckScore;
			_MatchAccount.EventParameters["opponent_id"] = data.opponentId;
			_MatchAccount.EventParameters["opponent_rank"] = data.opponentRank;
			_MatchAccount.EventParameters["current_arena"] = data.currentArena;
			_MatchAccount.EventParameters["chips_spent"] = data.chipsSpent;
			// chips_earned is computed by CalcChipsGained here, while MatchStart copies the
			// chipsEarned field directly.
			_MatchAccount.EventParameters["chips_earned"] = data.CalcChipsGained();
			_MatchAccount.EventParameters["preload_own"] = data.preloadOwn;
			_MatchAccount.EventParameters["preload_other"] = data.preloadOther;
			_MatchAccount.EventParameters["time_taken"] = data.timeTaken;
			_MatchAccount.EventParameters["outcome"] = data.outcome;
			_MatchAccount.EventParameters["towers_destroyed"] = data.towersDestroyed;
			_MatchAccount.EventParameters["time_towers_destroyed"] = data.towerDestroyedTimes;
			_MatchAccount.EventParameters["towers_lost"] = data.towersLost;
			_MatchAccount.EventParameters["time_towers_lost"] = data.towerLostTimes;
			_MatchAccount.EventParameters["was_reconnect"] = data.wasReconnect;
			_MatchAccount.EventParameters["fps_avg"] = data.fpsAvg;
			_MatchAccount.EventParameters["fps_cls"] = data.fpsCls;
			_MatchAccount.EventParameters["main_tower_destroyed"] = data.mainTowerDestroyed;
			_MatchAccount.EventParameters["main_tower_lost"] = data.mainTowerLost;
            return _MatchAccount;
		}
		
		public static readonly Gameplay _MatchStart = new Gameplay("match_start", 100);
		/// <summary>
		/// Reports a subset of the match-account keys; the result, tower and fps fields are not
		/// written.
		/// </summary>
		public static Gameplay MatchStart(MatchAccountData data) {
			_MatchStart.EventParameters["matchmaking_retries"] = data.matchmakingRetries;
			_MatchStart.EventParameters["matchmaking_wait"] = data.matchmakingWait;
			_MatchStart.EventParameters["preload_own"] = data.preloadOwn;
			_MatchStart.EventParameters["preload_other"] = data.preloadOther;
			_MatchStart.EventParameters["hero"] = data.hero;
			_MatchStart.EventParameters["hero_level"] = data.heroLevel;
			_MatchStart.EventParameters["ave_card_level"] = data.aveCardLevel;
			_MatchStart.EventParameters["ave_tower_level"] = data.avgTowerLevel;
			_MatchStart.EventParameters["used_cards"] = data.usedCards;
			_MatchStart.EventParameters["opponent_hero "] = data.opponentHero;
			_MatchStart.EventParameters["opponent_hero_level"] = data.opponentHeroLevel;
			_MatchStart.EventParameters["opponent_ave_card_level"] = data.opponentAveCardLevel;
			_MatchStart.EventParameters["opponent_ave_tower_level"] = data.opponentAvgTowerLevel;
			_MatchStart.EventParameters["opponents_cards"] = data.opponentCards;
			_MatchStart.EventParameters["opponent_id"] = data.opponentId;
			_MatchStart.EventParameters["opponent_rank"] = data.opponentRank;
			_MatchStart.EventParameters["current_arena"] = data.currentArena;
			_MatchStart.EventParameters["chips_spent"] = data.chipsSpent;
			_MatchStart.EventParameters["chips_earned"] = data.chipsEarned;
            return _MatchStart;
		}

		public static readonly Gameplay _TutorialProgress = new Gameplay("tutorial_progress", 100);
		public static Gameplay TutorialProgress() {
            return _TutorialProgress;
		}

		/// <summary>
		/// This event is created with a sample rate of 0, unlike the other Gameplay events.
		/// </summary>
		public static readonly Gameplay _Onboarding = new Gameplay("onboarding", 0);
		public static Gameplay Onboarding(string type, string[] action, string[] stage) {
			_Onboarding.EventParameters["type"] = type;
			_Onboarding.EventParameters["action"] = action;
			_Onboarding.EventParameters["stage"] = stage;
            return _Onboarding;
		}

		/// <summary>
		/// Lists the match-account, tutorial and onboarding instances; _MatchStart is not in it.
		/// </summary>
		public static readonly Gameplay[] Values = new Gameplay[] 
		{
			_MatchAccount,
			_TutorialProgress,
			_Onboarding
		};
	}

	/// <summary>
	/// The constructor is public, unlike the other event classes, so ClanEvent instances can also
	/// be created outside this file.
	/// </summary>
	public class ClanEvent : Basic {
		public ClanEvent (string name, long sampleRate) : base (name, sampleRate) {

		}

		/// <summary>
		/// Several instances share the names clan_account and clan_interaction but keep separate
		/// dictionaries. This way, for example, a donate event's gold_earned never appears on a
		/// request event.
		/// </summary>
		protected static ClanEvent _clanAccount = new ClanEvent("clan_account", 100);
		public static ClanEvent ClanAccount(string context, MetaCartel clanInfo, MetaCartelMember memberInfo) {
			_clanAccount.EventParameters["context"] = context;
			if (memberInfo != null) {
				// Membership duration is written only when member info is passed, in seconds.
				// Without member info, any earlier value stays on the instance.
				_clanAccount.EventParameters["membership_duration"] = memberInfo.Joined.AbsSpanFromServer().TotalSeconds;
			}
			return _clanAccount;
		}

		protected static ClanEvent _clanAccountCreate = new ClanEvent("clan_account", 100);
		public static ClanEvent ClanAccountCreate() {
			_clanAccountCreate.EventParameters["context"] = "create";
			// The gem cost comes from meta constants, which must be loaded when this is called.
			_clanAccountCreate.EventParameters["gem_spent"] = MetaConstsManager.metaConsts.cartelCostToCreate;
			return _clanAccountCreate;
		}

		protected static ClanEvent _clanInteractionDonate = new ClanEvent("clan_interaction", 100);
		public static ClanEvent ClanInteractionDonate(string cardsDonated, int goldEarned, string targetPlayerID) {
			_clanInteractionDonate.EventParameters["context"] = "donate_cards";
			_clanInteractionDonate.EventParameters["cards_donated"] = cardsDonated;
			_clanInteractionDonate.EventParameters["gold_earned"] = goldEarned;
			_clanInteractionDonate.EventParameters["target_player_id"] = targetPlayerID;
			return _clanInteractionDonate;
		}

		protected static ClanEvent _clanInteractionRequest = new ClanEvent("clan_interaction", 100);
		public static ClanEvent ClanInteractionRequest(string cardsRequested) {
			_clanInteractionRequest.EventParameters["context"] = "request_cards";
			_clanInteractionRequest.EventParameters["cards_requested"] = cardsRequested;
			return _clanInteractionRequest;
		}

		protected static ClanEvent _clanInteractionReceived = new ClanEvent("clan_interaction", 100);
		public static ClanEvent ClanInteractionReceived(string cardsReceived, string targetPlayerID) {
			_clanInteractionReceived.EventParameters["context"] = "receive_cards";
			_clanInteractionReceived.EventParameters["cards_received"] = cardsReceived;
			_clanInteractionReceived.EventParameters["target_player_id"] = targetPlayerID;
			return _clanInteractionReceived;
		}
	}

	/// <summary>
	/// Holds one event reporting an achievement type and its gem reward.
	/// </summary>
	public class AchievementEvent : Basic {
		protected AchievementEvent(string name, long sampleRate) : base(name, sampleRate) {
		}

		public static AchievementEvent _AchievementEvent = new AchievementEvent("achievement_earned", 100);
		public static AchievementEvent AchievementEarned(string type, long gem_earned) {
			_AchievementEvent.EventParameters["type"] = type;
			_AchievementEvent.EventParameters["gem_earned"] = gem_earned;
			return _AchievementEvent;
		}
	}

	/// <summary>
	/// Fixes the sample rate at 100 for every quest event through the constructor.
	/// </summary>
	public class QuestEvent : Basic {
		protected QuestEvent(string name) : base(name, 100) {
        }

		private static QuestEvent questComplete = new QuestEvent("daily_quest_complete");
		public static QuestEvent DailyQuestComplete(int goldEarned, int gemEarned, Quest quest) {
			questComplete.EventParameters["type"] = quest.analParams.Type;
			questComplete.EventParameters["reward"] = quest.Reward;
			questComplete.EventParameters["quest_id"] = quest.UID;
			questComplete.EventParameters["gold_earned"] = goldEarned;
			questComplete.EventParameters["gem_added"] = gemEarned;
			// daily_progress always reads the quest at index 0 from the quest manager, whatever
			// quest is passed in.
			questComplete.EventParameters["daily_progress"] = QuestManager.Instance.getQuest(0).Progress;
			questComplete.EventParameters["quest_slot"] = quest.getSlotIndex();
			return questComplete;
		}
		
		private static QuestEvent questReplaced = new QuestEvent("daily_quest_replaced");
		public static QuestEvent DailyQuestReplaced(bool paid, Quest quest) {
			questReplaced.EventParameters["type"] = quest.analParams.Type;
			questReplaced.EventParameters["reward"] = quest.Reward;
			questReplaced.EventParameters["quest_id"] = quest.UID;
			questReplaced.EventParameters["quest_slot"] = quest.getSlotIndex();
			// Stores whatever incrementSwapCount returns, and the call is made each time this
			// factory runs.
			questReplaced.EventParameters["times_replaced"] = quest.incrementSwapCount();
			questReplaced.EventParameters["context"] = paid ? "paid" : "free";
			return questReplaced;
		}
	}
}
