using System;
using System.Collections;
using System.Collections.Generic;
using log4net;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zeus.UI
{
	/// <summary>
	/// The frontend's screen manager. Screens are prefabs under Resources "UIScreensTemp/&lt;name&gt;" holding a
	/// ScreenBase; one is shown at a time under UIRoot. ShowNewScreen stops the current screen (waiting for its exit
	/// animation), destroys it and shows the new one; the screens shown before are kept by name for
	/// ShowPreviousScreen (the back button). The navbar opens its screens with OpenFromNavbar, which starts a new
	/// history. Screens reach the manager through the UIState's handlers it registers.
	/// On start it shows the home screen ("NewStartupUI"), unless the tutorial's step prevents the frontend from
	/// loading: then the tutorial's battle is launched straight away.
	/// </summary>
	public class UIManager : MonoBehaviour
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(UIManager));

		public delegate void OnScreenLoaded(ScreenBase screen);

		public const string ScreenResourcePath = "UIScreensTemp/";
		public const string HomeScreenName = "NewStartupUI";

		/// <summary>Whether the back key may leave the current screen (the tutorial turns it off while it runs).</summary>
		public static bool canEsacpeWithBack = true;

		public UIState state = new UIState();

		/// <summary>The name of the screen shown (once it has loaded: isLoadingScreen tells of one on its way).</summary>
		public string currentScreen = string.Empty;

		/// <summary>The parent of the screens, popups and tutorial overlays; the manager's own transform when not set.</summary>
		public Transform UIRoot;

		public Camera UIWorldCamera;

		public AtypicalScreenTypes screenType = AtypicalScreenTypes.none;

		public bool enableBackButton = true;

		/// <summary>The navbar's object: told which item to highlight (SetNavItem) as screens change.</summary>
		public GameObject Navbar;

		/// <summary>The screen shown first.</summary>
		public string firstScreen = HomeScreenName;

		/// <summary>The navbar item of each screen the navbar opens; other screens keep the item shown, or hide the navbar.</summary>
		private static readonly Dictionary<string, string> navItems = new Dictionary<string, string>
		{
			{ HomeScreenName, "Home" },
			{ "Store UI", "Shop" },
			{ "DeckSelectionUI", "Deck" },
			{ "SocialTabs/EventsUI", "Event" },
			{ "SocialTabs/SocialUI", "Social" },
			{ "SocialTabs/FriendsScreenRoot", "Social" },
			{ "ClansUI", "Social" },
		};

		private const int ScreenHistoryLength = 10;

		private readonly List<string> history = new List<string>();
		private readonly Queue<string> screenHistory = new Queue<string>();
		private ScreenBase currentScreenObject;
		private string screenLoading;
		private bool loadingScreen;
		private bool moveLocked;
		private bool handlersRegistered;

		private Action updateBackendData;
		private Action<string> updateNavbar;
		private Action<string, OnScreenLoaded> navigateToScreen;
		private Action<OnScreenLoaded> navigateBack;

		/// <summary>The last screens shown, oldest first (for analytics).</summary>
		public Queue<string> ScreenHistory
		{
			get { return screenHistory; }
		}

		private void Awake()
		{
			if (UIRoot == null)
			{
				UIRoot = transform;
			}
			if (state == null)
			{
				state = new UIState();
			}
			RegisterHandlers();
			canEsacpeWithBack = TutorialController.Instance == null || TutorialController.Instance.isTutorialFinished();
		}

		private IEnumerator Start()
		{
			if (Navbar != null)
			{
				Navbar.GetComponent<NavbarController>().Setup();
			}
			yield return EnterFrontend();
		}

		/// <summary>Back from a battle: once its scenes have gone, the frontend comes in again from the first screen.</summary>
		public void ReturnFromGame()
		{
			StartCoroutine(ReturnFromGameRoutine());
		}

		private IEnumerator ReturnFromGameRoutine()
		{
			// The screen left for the battle goes once the frontend is back: a step waiting for the home screen waits for the new one.
			currentScreen = string.Empty;
			while (SceneManager.GetSceneByName("Gameplay").isLoaded || SceneManager.GetSceneByName("GameLauncher").isLoaded)
			{
				yield return null;
			}
			history.Clear();
			yield return EnterFrontend();
		}

		private IEnumerator EnterFrontend()
		{
			// Let the tutorial's step set its flags before choosing what to show.
			yield return null;

			TutorialController tutorial = TutorialController.Instance;
			if (tutorial != null && tutorial.CheckFlags(TutorialController.StateFlags.PreventFrontendLoad))
			{
				Logger.Info("[UIManager] The tutorial prevents the frontend: launching the tutorial's battle");
				yield return LaunchTutorialGame();
			}
			else if (string.IsNullOrEmpty(currentScreen) && !string.IsNullOrEmpty(firstScreen))
			{
				ShowNewScreen(firstScreen);
			}
		}

		private IEnumerator LaunchTutorialGame()
		{
			SendNavItem("Hidden");

			// Load game launch scene
			if (!SceneManager.GetSceneByName("GameLauncher").isLoaded)
			{
				yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
			}

			// Start the tutorial's game in the client
			GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();
			if (controller == null)
			{
				Logger.Error("[UIManager] No GameLaunchFlowController in the GameLauncher scene");
				yield break;
			}
			controller.JoinTutorialGame();
		}

		private void OnDestroy()
		{
			UnregisterHandlers();
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Escape) && enableBackButton && canEsacpeWithBack && !moveLocked && !loadingScreen
				&& (PopupManager.Instance == null || PopupManager.Instance.CurrentPopup == null) && history.Count > 1)
			{
				ShowPreviousScreen();
			}
		}

		#region Handlers
		private void RegisterHandlers()
		{
			if (handlersRegistered)
			{
				return;
			}
			updateBackendData = UpdateBackendData;
			updateNavbar = SendNavItem;
			navigateToScreen = ShowNewScreen;
			navigateBack = ShowPreviousScreen;

			state.AddHandler(UIState.EventKeys.UpdateBackendData, updateBackendData);
			state.AddHandler(UIState.EventKeys.UpdateNavbar, updateNavbar);
			state.AddHandler(UIState.EventKeys.NavigateToScreen, navigateToScreen);
			state.AddHandler(UIState.EventKeys.NavigateBack, navigateBack);
			handlersRegistered = true;
		}

		private void UnregisterHandlers()
		{
			if (!handlersRegistered)
			{
				return;
			}
			state.RemoveHandler(UIState.EventKeys.UpdateBackendData, updateBackendData);
			state.RemoveHandler(UIState.EventKeys.UpdateNavbar, updateNavbar);
			state.RemoveHandler(UIState.EventKeys.NavigateToScreen, navigateToScreen);
			state.RemoveHandler(UIState.EventKeys.NavigateBack, navigateBack);
			handlersRegistered = false;
		}

		private void UpdateBackendData()
		{
			if (ProfileManager.ValidInstance())
			{
				state.UserProfile = ProfileManager.Instance.GetProfile();
			}
		}

		private void SendNavItem(string item)
		{
			if (Navbar != null && !string.IsNullOrEmpty(item))
			{
				Navbar.SendMessage("SetNavItem", item, SendMessageOptions.DontRequireReceiver);
			}
		}
		#endregion

		#region Screens
		public bool isLoadingScreen()
		{
			return loadingScreen;
		}

		/// <summary>Stops the current screen and shows the named one; onScreenLoaded is called once it has started.</summary>
		public void ShowNewScreen(string screenName, OnScreenLoaded onScreenLoaded = null)
		{
			if (string.IsNullOrEmpty(screenName))
			{
				return;
			}
			if (history.Count == 0 || history[history.Count - 1] != screenName)
			{
				history.Add(screenName);
			}
			SwitchTo(screenName, onScreenLoaded);
		}

		/// <summary>Goes back to the screen shown before the current one (the home screen when there is none).</summary>
		public void ShowPreviousScreen(OnScreenLoaded onScreenLoaded = null)
		{
			if (history.Count > 0)
			{
				history.RemoveAt(history.Count - 1);
			}
			string previous = history.Count > 0 ? history[history.Count - 1] : HomeScreenName;
			if (history.Count == 0)
			{
				history.Add(previous);
			}
			SwitchTo(previous, onScreenLoaded);
		}

		/// <summary>Opens a top-level screen from the navbar: the history starts again from the home screen.</summary>
		public void OpenFromNavbar(string screenName, OnScreenLoaded onScreenLoaded = null)
		{
			if (screenName == currentScreen && !loadingScreen)
			{
				RestoreMove();
				return;
			}
			history.Clear();
			if (screenName != HomeScreenName)
			{
				history.Add(HomeScreenName);
			}
			history.Add(screenName);
			SwitchTo(screenName, onScreenLoaded);
		}

		/// <summary>Removes the current screen without showing another.</summary>
		public void DestroyScreen()
		{
			if (currentScreenObject != null)
			{
				Destroy(currentScreenObject.gameObject);
				currentScreenObject = null;
			}
		}

		/// <summary>Stops swipes and the back key from leaving the current screen (until RestoreMove or the next screen).</summary>
		public void PreventMove()
		{
			moveLocked = true;
		}

		public void RestoreMove()
		{
			moveLocked = false;
		}

		private void SwitchTo(string screenName, OnScreenLoaded onScreenLoaded)
		{
			loadingScreen = true;
			screenLoading = screenName;
			screenHistory.Enqueue(screenName);
			while (screenHistory.Count > ScreenHistoryLength)
			{
				screenHistory.Dequeue();
			}
			StartCoroutine(LoadScreen(screenName, onScreenLoaded));
		}

		private IEnumerator LoadScreen(string screenName, OnScreenLoaded onScreenLoaded)
		{
			ScreenBase leaving = currentScreenObject;
			if (leaving != null)
			{
				leaving.StopScreen(true);
				while (leaving != null && !leaving.ReadyToExit)
				{
					yield return null;
				}
				if (leaving != null && leaving == currentScreenObject)
				{
					DestroyScreen();
				}
			}
			// The new screen comes in a later frame (its prefab loads meanwhile), while isLoadingScreen tells so.
			yield return null;

			// Another screen was asked for meanwhile: that one is shown instead.
			if (screenLoading != screenName)
			{
				yield break;
			}

			GameObject prefab = Resources.Load<GameObject>(ScreenResourcePath + screenName);
			ScreenBase screen = null;
			if (prefab != null)
			{
				GameObject instance = Instantiate(prefab, UIRoot, false);
				instance.name = screenName;
				screen = instance.GetComponent<ScreenBase>();
				if (screen == null)
				{
					Destroy(instance);
				}
			}

			if (screen == null)
			{
				Logger.Error("[UIManager] No screen named " + screenName);
				loadingScreen = false;
				RestoreMove();
				yield break;
			}

			currentScreenObject = screen;
			currentScreen = screenName;
			screen.SetupScreen(state, this);
			screen.StartScreen();

			string navItem;
			if (!screen.EnableNavbarOnStart)
			{
				SendNavItem("Hidden");
			}
			else if (navItems.TryGetValue(screenName, out navItem))
			{
				SendNavItem(navItem);
			}

			loadingScreen = false;
			RestoreMove();
			Logger.Info("[UIManager] Screen " + screenName + " shown");

			if (onScreenLoaded != null)
			{
				onScreenLoaded(screen);
			}
		}
		#endregion
	}
}
