using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using log4net;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Boot
{
	/// <summary>
	/// The Boot scene's manager: brings the game up. It starts the engine layer and the managers, logs in to the
	/// backend, has every data loader fetch its files, reports what was loaded and who the player is, downloads the
	/// asset bundles the DLC file names, then loads the frontend scene (scene 1).
	/// </summary>
	public class BootManager : MonoBehaviour
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(BootManager));

		/// <summary>The support desk, for feedback and reports.</summary>
		public static Helpshift.HelpshiftSdk help;

		/// <summary>The frontend's scene index, loaded once the game is up.</summary>
		public const int FrontendScene = 1;

		/// <summary>The backend's refusal of a client too old for it.</summary>
		public const string UpdateRequiredError = "updateRequired";

		/// <summary>True once the player is logged in and every data file is loaded.</summary>
		public static bool IsBooted { get; private set; }

		/// <summary>
		/// The properties a support conversation is opened with: who the player is, and what it is about. The
		/// description is the conversation's first text, or (a report's) fields added to the issue's own.
		/// </summary>
		public static Dictionary<string, object> GatherGenericProperties(string conversationTag, string reason, string title, object description, string[] tags)
		{
			var customFields = new Dictionary<string, object>
			{
				{ "uid", MonoSingletonAuto<ProfileManager>.Instance.GetUID() },
				{ "name", MonoSingletonAuto<ProfileManager>.Instance.GetName() },
				{ "version", Application.version },
				{ "platform", Application.platform.ToString() },
				{ "reason", reason ?? string.Empty }
			};
			var properties = new Dictionary<string, object>
			{
				{ "conversationTag", conversationTag },
				{ "customIssueFields", customFields },
				{ "tags", tags ?? new string[0] }
			};
			if (title != null)
			{
				properties["title"] = title;
			}
			if (description is Dictionary<string, object> details)
			{
				foreach (KeyValuePair<string, object> detail in details)
				{
					customFields[detail.Key] = detail.Value;
				}
			}
			else if (description != null)
			{
				properties["conversationPrefillText"] = description;
			}
			return properties;
		}

		private IEnumerator Start()
		{
			Core.Init();
			help = Helpshift.HelpshiftSdk.getInstance();
			OptionsUIPopupController.ApplyAudioSettings();

			bool answered = false;
			bool failed = false;
			MonoSingletonAuto<ProfileManager>.Instance.RequestLogin(delegate(bool error)
			{
				failed = error;
				answered = true;
			});
			while (!answered)
			{
				yield return null;
			}
			if (failed)
			{
				logger.Error("[Boot] Login failed: " + MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
				// a client the backend no longer answers: its button opens the game's store page
				if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString().StartsWith(UpdateRequiredError))
				{
					PopupManager.LaunchPopup(UpdateRequiredPopupController.Launch().SetPrimaryButtonAction(RatingFilter.RequestReview));
				}
				yield break;
			}

			List<LoadTask> tasks = LoadTasks();
			foreach (LoadTask task in tasks)
			{
				task.Start();
			}
			answered = false;
			MonoSingletonAuto<ServerDataManager>.Instance.DrainRequestedDataFiles(null, delegate(bool error)
			{
				failed = error;
				answered = true;
			});
			while (!answered)
			{
				yield return null;
			}
			if (failed)
			{
				logger.Error("[Boot] Loading the data files failed: " + MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
				yield break;
			}

			MetaConstsManager.ConcreteABTests();
			logger.InfoFormat("[Boot] loaded: {0}", string.Join(", ", tasks.Select(t => t.Name).ToArray()));
			// the services: analytics (Amplitude), attribution (Adjust: the install), push (OneSignal), local notifications
			MonoSingletonAuto<Analytics>.Instance.Init();
			MonoSingletonAuto<Analytics>.Instance.SetUserId(MonoSingletonAuto<ProfileManager>.Instance.GetAnalID().ToString());
			MonoSingletonAuto<Analytics>.Instance.StartSession(true);
			MonoSingletonAuto<UserAcquisition>.Instance.Init();
			RemoteNotificationsManager.Instance.Init(delegate { });
			LocalNotificationsManager.Instance.Init();
			BlackMarketManager.Instance.LoadBlackMarket();
			// the offers' real-money products, whose purchases the app store reports to the PurchaseManager
			MonoSingletonAuto<IAPManager>.Instance.Init(MonoSingletonAuto<PurchaseManager>.Instance.PurchaseEventHandler,
				MonoSingletonAuto<OfferManager>.Instance.GetIAPIDs(), new string[0], new string[0]);
			IsBooted = true;

			AssetBundleManager.Instance.StartDownloadingManifest();
			AssetBundleManager.Instance.StartDownloadingAssets();
			while (!AssetBundleManager.Instance.IsBundlesFinished)
			{
				yield return null;
			}
			if (AssetBundleManager.Instance.DownloadError != null)
			{
				logger.Error("[Boot] Downloading the asset bundles failed: " + AssetBundleManager.Instance.DownloadError);
			}
			SceneManager.LoadScene(FrontendScene);
		}

		/// <summary>The data sources the game loads at start-up.</summary>
		private static List<LoadTask> LoadTasks()
		{
			CardDefinitionManager cards = MonoSingletonAuto<CardDefinitionManager>.Instance;
			LocalisationManager texts = MonoSingletonAuto<LocalisationManager>.Instance;
			DataStore design = MonoSingletonAuto<DataStore>.Instance;
			OfferContentManager offerContent = MonoSingletonAuto<OfferContentManager>.Instance;
			MetaPurchaseManager purchases = MonoSingletonAuto<MetaPurchaseManager>.Instance;
			OfferManager offers = MonoSingletonAuto<OfferManager>.Instance;
			Analytics analytics = MonoSingletonAuto<Analytics>.Instance;
			return new List<LoadTask>
			{
				new LoadTask("card catalogue", cards.EnumerateData, cards.LoadData),
				new LoadTask("tweaks", MetaConstsManager.EnumerateData, MetaConstsManager.LoadData),
				new LoadTask("texts", texts.EnumerateData, texts.LoadData),
				new LoadTask("design data", design.EnumerateData, design.LoadData),
				new LoadTask("offer content", offerContent.EnumerateData, offerContent.LoadData),
				new LoadTask("purchases", purchases.EnumerateData, purchases.LoadData),
				new LoadTask("offers", offers.EnumerateData, offers.LoadData),
				new LoadTask("analytics events", analytics.EnumerateData, analytics.LoadData),
				new LoadTask("achievements", AchievementManager.Instance.EnumerateData, AchievementManager.Instance.LoadData),
				new LoadTask("store layout", () => 1, StoreContentManager.Instance.LoadData),
				new LoadTask("loading tips", () => 1, LoadingTipsManager.Instance.LoadData)
			};
		}
	}
}
