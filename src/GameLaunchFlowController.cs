using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zeus;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using CardData = Zeus.Simulation.CardData;

/// <summary>
/// Takes the player from the frontend into a battle and back. It lives in the additive "GameLauncher" scene, which
/// the frontend loads before calling JoinTutorialGame, JoinGame or JoinMatchmaking: it loads the battle scene
/// ("Gameplay", holding the GameManager), makes the connection (the local tutorial game, or the realtime game
/// server), asks for a seat with the player's deck, initialises the GameManager once the match's decks are known, and
/// tells the game the preload is done. LeaveGame unloads the battle and returns to the frontend.
/// </summary>
public class GameLaunchFlowController : MonoBehaviour
{
	private static readonly ILog logger = LogManager.GetLogger(typeof(GameLaunchFlowController));

	public const string LauncherSceneName = "GameLauncher";
	public const string GameplaySceneName = "Gameplay";

	/// <summary>Who the player meets, as the matchmaker (or the tutorial) names them.</summary>
	[Serializable]
	public class OpponentDetails
	{
		public string Name;
		public string Avatar;
		public string AnalyticsID;
		public int DeckScore;
		public int Rank;
	}

	/// <summary>What the GameManager needs to know of the match before it starts: both decks and heroes, and the player's side.</summary>
	public class GameManagerInfo
	{
		public CardReference[] player1Deck;
		public CardReference[] player2Deck;
		public int player1HeroId;
		public int player2HeroId;
		public int player1HeroLevel;
		public int player2HeroLevel;
		public Faction playerFaction;
		public bool isRejoining;
	}

	/// <summary>The matchmaker's average wait in seconds (0 when not known).</summary>
	public int WaitSeconds;

	private ServerConnection connection;
	private GameManager gameManager;
	private Faction playerFaction = Faction.Player1;
	private bool gameManagerInitialised;
	private bool isJoining;
	private bool isTutorial;
	private bool isPreloadComplete;
	private int arenaIndex;
	private float joinStartTime;
	private AsyncOperation gameplayLoading;

	public ServerConnection Connection { get { return connection; } }

	public GameManager GameManager { get { return gameManager; } }

	#region Joining
	/// <summary>The tutorial's battle: the game runs in the client (ZeusTutorialGame) against the current step's bot.</summary>
	public void JoinTutorialGame()
	{
		if (isJoining)
		{
			return;
		}
		isTutorial = true;
		StartCoroutine(LaunchGame(() => new TutorialServerConnection(Data.DataStore.Instance.GameData), null, 0));
	}

	/// <summary>A battle on the realtime game server at the debug settings' address (host:port).</summary>
	public void JoinGame(int arenaIndex)
	{
		Join(Data.DataStore.Instance.DebugSettings.RealtimeServerAddress, arenaIndex);
	}

	/// <summary>A battle found by the matchmaker; the stand-in servers have no matchmaker: the game server of the server settings is joined directly.</summary>
	public void JoinMatchmaking(int arenaIndex)
	{
		Join(MonoSingletonAuto<ServerDataManager>.Instance.GameServerAddress(), arenaIndex);
	}

	private void Join(string address, int arenaIndex)
	{
		if (isJoining)
		{
			return;
		}
		this.arenaIndex = arenaIndex;
		// The tutorial's arenas match the player with the tutorial's bot, in the client: its wagered battle
		// (TutorialStepGameplayStub, showing the bot's name) is joined as the step showing the arenas ends.
		Tutorial.TutorialController tutorial = Tutorial.TutorialController.Instance;
		isTutorial = tutorial != null && (tutorial.CheckFlags(Tutorial.TutorialController.StateFlags.ShowTutorialArenas)
			|| tutorial.CheckFlags(Tutorial.TutorialController.StateFlags.ShowBotNameOnIntro));
		if (isTutorial)
		{
			StartCoroutine(LaunchGame(() => new TutorialServerConnection(Data.DataStore.Instance.GameData), null, arenaIndex));
			return;
		}
		StartCoroutine(LaunchGame(() => new ServerConnection(), address, arenaIndex));
	}

	/// <summary>The player gave up waiting for a match: back to the frontend.</summary>
	public void CancelMatchmaking()
	{
		if (gameManagerInitialised)
		{
			return;
		}
		logger.Info("Matchmaking cancelled");
		LeaveGame(false);
	}

	/// <summary>The matchmaking screen has gone: the battle can come in.</summary>
	public void UIExited()
	{
		if (gameManager != null && gameManagerInitialised)
		{
			gameManager.BringInIntro(!isTutorial);
			if (isTutorial)
			{
				connection.InformPreloadComplete();
			}
		}
	}

	/// <summary>Back to the frontend after a battle (or a lost connection).</summary>
	public void LeaveGame(bool disconnected)
	{
		logger.InfoFormat("Leaving the game (disconnected: {0})", disconnected);
		StopAllCoroutines();
		if (connection != null)
		{
			connection.Disconnect();
			connection = null;
		}
		gameManagerInitialised = false;
		isJoining = false;
		Zeus.UI.UIManager uiManager = FindObjectOfType<Zeus.UI.UIManager>();
		if (uiManager != null)
		{
			uiManager.ReturnFromGame();
		}
		StartCoroutine(UnloadBattle());
	}

	private IEnumerator LaunchGame(Func<ServerConnection> makeConnection, string address, int arena)
	{
		isJoining = true;
		joinStartTime = Time.realtimeSinceStartup;
		gameManagerInitialised = false;

		if (!SceneManager.GetSceneByName(GameplaySceneName).isLoaded)
		{
			gameplayLoading = SceneManager.LoadSceneAsync(GameplaySceneName, LoadSceneMode.Additive);
			yield return gameplayLoading;
		}

		gameManager = FindObjectOfType<GameManager>();
		if (gameManager == null)
		{
			logger.ErrorFormat("The battle scene {0} holds no GameManager", GameplaySceneName);
			isJoining = false;
			yield break;
		}

		// The tutorial's game is the battle step's, which starts once the step before it has ended.
		while (isTutorial && !AtTutorialBattle)
		{
			yield return null;
		}
		// The screen left for the battle is not current while it lasts: a step begun at its game over that waits for the
		// home screen (the arenas' TutorialStepExplainArenas) takes the one shown after it.
		Zeus.UI.UIManager uiManager = FindObjectOfType<Zeus.UI.UIManager>();
		if (uiManager != null)
		{
			uiManager.currentScreen = string.Empty;
		}

		connection = makeConnection();
		connection.OnFactionAssigned += faction => playerFaction = faction;
		connection.OnPreloadAssetsStart += OnPreloadAssetsStart;
		connection.OnJoinedGame += OnJoinedGame;
		connection.OnDisconnected += OnDisconnected;

		string host = "127.0.0.1";
		int port = 0;
		if (!string.IsNullOrEmpty(address))
		{
			string[] parts = address.Split(':');
			host = parts[0];
			if (parts.Length > 1)
			{
				int.TryParse(parts[1], out port);
			}
		}
		connection.TryConnect(host, port);
	}

	private static bool AtTutorialBattle
	{
		get
		{
			Tutorial.TutorialController tutorial = Tutorial.TutorialController.Instance;
			return tutorial != null && tutorial.CurrentStep < tutorial.Steps.Length && tutorial.Steps[tutorial.CurrentStep] is GameplayTutorialStep;
		}
	}

	// The seat's auth key is the one a matchmaker would hand out for the arena it matched: with no matchmaker, it
	// names the player and the arena joined ("uid#arena"), whose wager and prize the game server has the backend settle.
	private void OnJoinedGame()
	{
		PlayerDeck deck = GetPlayerDeck();
		connection.RequestAssignPlayer(deck.Cards, deck.HeroCardId, deck.HeroLevel, deck.FrontTowerId, deck.FrontTowerLevel, deck.BackTowerId, deck.BackTowerLevel, MonoSingletonAuto<ProfileManager>.Instance.GetUID() + "#" + arenaIndex);
	}

	private void OnDisconnected(string reason)
	{
		logger.WarnFormat("Connection to the game lost: {0}", reason);
		if (!gameManagerInitialised)
		{
			LeaveGame(true);
		}
	}

	/// <summary>The game told both decks: the GameManager takes over the connection and loads the battle's assets.</summary>
	private void OnPreloadAssetsStart(ServerMessageHandler.PreloadAssetsArguments args)
	{
		var info = new GameManagerInfo
		{
			player1Deck = args.Player1Deck,
			player2Deck = args.Player2Deck,
			player1HeroId = args.Player1HeroId,
			player2HeroId = args.Player2HeroId,
			player1HeroLevel = args.Player1HeroLevel,
			player2HeroLevel = args.Player2HeroLevel,
			playerFaction = playerFaction,
			isRejoining = args.IsRejoining,
		};

		var status = new AssetBundleLoadingStatus();

		gameManagerInitialised = true;
		isJoining = false;
		gameManager.SetMatchMakingData(0, Time.realtimeSinceStartup - joinStartTime);
		gameManager.Initialise(info, status, connection);
		gameManager.SetOpponentDetails(GetOpponentDetails(), GetArena());

		// The GameManager sets its level up on the same signal; the game is told on the next frame, out of the
		// message being handled now (the tutorial's game answers at once, in the same call).
		status.RegisterOnSuccess(loaded =>
		{
			gameManager.NotifyPreloadTimes(0f, (Time.realtimeSinceStartup - joinStartTime) * 1000f);
			isPreloadComplete = true;
		});
	}
	#endregion

	private void Update()
	{
		// Until the GameManager has the connection, the launcher keeps it running.
		if (connection != null && !gameManagerInitialised)
		{
			connection.Update();
		}

		if (isPreloadComplete && connection != null)
		{
			isPreloadComplete = false;
			// No matchmaking screen leaves before the tutorial's battle (UIExited): the battle comes in now. Another
			// battle comes in once the matchmaking screen has left (its exit animation's end calls UIExited).
			MatchmakingUIController matchmaking = FindObjectOfType<MatchmakingUIController>();
			if (matchmaking != null)
			{
				matchmaking.StartExit();
			}
			else if (isTutorial)
			{
				gameManager.BringInIntro(false);
			}
			// The tutorial's wagered battle starts once its matchmaking screen has left (its gold pot filled).
			if (!isTutorial || matchmaking == null)
			{
				connection.InformPreloadComplete();
			}
		}
	}

	private IEnumerator UnloadBattle()
	{
		// A join given up early: the battle scene still loading is unloaded once it is in.
		if (gameplayLoading != null && !gameplayLoading.isDone)
		{
			yield return gameplayLoading;
		}
		if (SceneManager.GetSceneByName(GameplaySceneName).isLoaded)
		{
			yield return SceneManager.UnloadSceneAsync(GameplaySceneName);
		}
		gameManager = null;

		// Every launcher scene goes (the game over screen loads one more to reach this controller); this one ends the coroutine.
		for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
		{
			if (SceneManager.GetSceneAt(i).name == LauncherSceneName)
			{
				SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(i));
			}
		}
	}

	#region Decks
	private struct PlayerDeck
	{
		public CardReference[] Cards;
		public int HeroCardId;
		public int HeroLevel;
		public int FrontTowerId;
		public int FrontTowerLevel;
		public int BackTowerId;
		public int BackTowerLevel;
	}

	/// <summary>
	/// The player's battle deck, from the profile as the deck screen shows it: the active hero, the first towers and
	/// troops, each the design data's card of its catalogue id at the card's level. The tutorial's battles play the
	/// tutorial's deck (GetTutorialDeck).
	/// </summary>
	private PlayerDeck GetPlayerDeck()
	{
		if (isTutorial)
		{
			return GetTutorialDeck();
		}
		ProfileManager profile = MonoSingletonAuto<ProfileManager>.Instance;
		CardDefinitionManager catalogue = MonoSingletonAuto<CardDefinitionManager>.Instance;
		var deck = new PlayerDeck();

		GameCardDefinition hero = catalogue.CardDefinition<GameCardDefinition>(profile.GetActiveHeroCard().FID);
		deck.HeroCardId = hero.id;
		deck.HeroLevel = hero.level;

		GameCardDefinition[] towers = profile.GetCards("tower").Take(UI.Screens.DeckSelectionUI.DeckTowers)
			.Select(card => catalogue.CardDefinition<GameCardDefinition>(card.FID)).ToArray();
		deck.FrontTowerId = towers[0].id;
		deck.FrontTowerLevel = towers[0].level;
		deck.BackTowerId = towers[towers.Length - 1].id;
		deck.BackTowerLevel = towers[towers.Length - 1].level;

		deck.Cards = profile.GetCards("creep").Take(UI.Screens.DeckSelectionUI.DeckTroops)
			.Select(card => catalogue.CardDefinition<GameCardDefinition>(card.FID))
			.Select(card => new CardReference { Id = card.id, Level = card.level, Qty = 1, data = Data.DataStore.Instance.GameData.GetDatabaseEntry<CardData>(card.id) })
			.ToArray();
		return deck;
	}

	/// <summary>
	/// The tutorial's deck, from the design data: its hero card, the hero's two tower cards, and the troop and
	/// spell cards (a hero's own troop comes with its hero), at level 0.
	/// </summary>
	private PlayerDeck GetTutorialDeck()
	{
		IDesignDataLite design = Data.DataStore.Instance.GameData;
		var deck = new PlayerDeck();

		CardData heroCard = design.AllCards.FirstOrDefault(card => card.CardType == CardData.Type.Hero);
		HeroData hero = heroCard == null ? null : design.GetDatabaseEntry<HeroData>(heroCard.CardId);
		deck.HeroCardId = heroCard == null ? 0 : heroCard.Id;

		List<CardData> towerCards = design.AllCards.Where(card => card.CardType == CardData.Type.Tower).ToList();
		CardData frontTower = towerCards.FirstOrDefault(card => hero != null && card.CardId == hero.FrontTowerId) ?? towerCards.FirstOrDefault();
		CardData backTower = towerCards.FirstOrDefault(card => hero != null && card.CardId == hero.BackTowerId) ?? towerCards.LastOrDefault();
		deck.FrontTowerId = frontTower == null ? 0 : frontTower.Id;
		deck.BackTowerId = backTower == null ? 0 : backTower.Id;

		deck.Cards = design.AllCards
			.Where(card => (card.CardType == CardData.Type.Troop || card.CardType == CardData.Type.TargetedSpell) && !card.DeploysHero)
			.Select(card => new CardReference { Id = card.Id, Level = 0, Qty = 1, data = card })
			.ToArray();

		return deck;
	}

	private ArenaDefinition GetArena()
	{
		return ArenaController.Instance.GetArenaById(arenaIndex);
	}

	private OpponentDetails GetOpponentDetails()
	{
		return new OpponentDetails
		{
			Name = isTutorial ? "Tutorial Bot" : "Opponent",
			Avatar = string.Empty,
			AnalyticsID = isTutorial ? "tutorial_bot" : "unknown",
			DeckScore = -1,
			Rank = -1,
		};
	}
	#endregion
}
