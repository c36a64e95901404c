/*
 * Runs the client side of one match at a time and connects the server's simulation to what the
 * player sees and does. Initialise builds a ClientState around the given ServerConnection,
 * registers this object as the connection's simulation event handler, hooks up UI and lane
 * callbacks, and starts asset preloading. From then on the server calls the public On... handlers,
 * which update the shared ClientState, spawn or change views through ViewManager and BeamManager,
 * and refresh GameplayUI. Player input from cards and lanes is checked against flow state, spawn
 * rules and elixir before being sent back as requests. Update drives the connection every frame
 * and, once synchronised, runs local collision ticks and connection-quality handling.
 */
using UnityEngine;
using Zeus.Simulation;
using Zeus.Simulation.Debugging;
using Zeus.Messaging;
using Zeus.UI;
using Zeus.Simulation.Data;
using System.Collections;
using System.Collections.Generic;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Navigation;
using System.Linq;
using System;
using Zeus.Gameplay;
using UnityEngine.SceneManagement;
using ZeusServer.ZeusSimulation.Rules.Taunts;
using Assets.Scripts.Analytics;
using Random = System.Random;
using Assets.Scripts.Simulator.Network;
using Dravetor.Simulation;
using Tutorial;
using UI.Screens;
using GridVector = Zeus.Simulation.GridVector;
using CardData = Zeus.Simulation.CardData;

namespace Zeus {
	/// <summary>
	/// Initialise fetches ViewManager and BeamManager with GetComponent, and these attributes
	/// ensure both exist on the same GameObject.
	/// </summary>
	[RequireComponent(typeof(ViewManager))]
	[RequireComponent(typeof(BeamManager))]
	public class GameManager : MonoBehaviour, ISimulationEventHandler, IFlowStateMachine {
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(GameManager));
		
		/// <summary>
		/// Update branches on these values. In Startup it does nothing; in Paused it pauses the
		/// client state; in WaitingForReconnect it runs a timeout; in Synchronised it runs the
		/// simulation. The other values only gate handlers such as OnGameOver, OnCancelJoinGame and
		/// OnClientDisconnected.
		/// </summary>
		public enum FlowState {
			Startup,
			ConnectingToServer,
			WaitingForOtherPlayers,
			Preloading,
			Synchronised,
			GameOver,
			Disconnected,
			WaitingForReconnect,
			Paused
		}
		
		/// <summary>
		/// Accumulates match analytics: deck score, matchmaking tries, preload times, tower loss
		/// and kill times, and hero ability counts. It is sent at match start and again at game
		/// over.
		/// </summary>
		private readonly MatchAccountData MatchAnalyticData = new MatchAccountData();
		/// <summary>
		/// Set from realtimeSinceStartup when the deck preload completes. Tower loss and destroy
		/// times are stored as seconds elapsed since this moment.
		/// </summary>
		private float MatchStartedTime;
		/// <summary>
		/// Set by OnRejoinGame and reported in the game-over analytics so a reconnected match can
		/// be told apart.
		/// </summary>
		private bool wasReconnect;
		/// <summary>
		/// Wall-clock time up to which local collision ticks have been run. OnClientSynchronised
		/// resets it to now, and UpdateSimulationTicks moves it forward only in whole ticks.
		/// </summary>
		private DateTime lastClientUpdate;
		/// <summary>
		/// Number of seconds Update stays in WaitingForReconnect before it gives up and calls
		/// LeaveGameplay.
		/// </summary>
		private const float ReconnectTimeOutThresholdSeconds = 5;
		/// <summary>
		/// Id of the card picked by tapping, where -1 means none. OnLaneSelected treats -1 as a
		/// hero ability drop rather than a card.
		/// </summary>
		private int currentlySelectedCard = -1;
		/// <summary>
		/// sideClashEnded and introEnded are set by two separate events. Whichever one arrives
		/// second triggers SetupTowerButtons.
		/// </summary>
		private bool sideClashEnded;
		private bool introEnded;
		/// <summary>
		/// Set by the ForceSpawnPoint tutorial message and used up by the next valid lane drop,
		/// which then snaps to the tutorial step's position.
		/// </summary>
		private bool forceSpawnPoint;
		
		private AnalyticsFPSCounter analyticsFPSCounter = new AnalyticsFPSCounter();

		/// <summary>
		/// Hidden by Initialise and OnContinueFromGameOver, and shown again by BringInIntro.
		/// </summary>
		public GameObject setDressing;

		#region Fields
		private LoadingUI loadingScreen;
		private FlowState currentFlowState = FlowState.Startup;
		private ServerConnection serverConnection;
		private Faction playersFaction;
		/// <summary>
		/// Created anew by each Initialise call. Nearly every handler dereferences it, so handlers
		/// and Update's non-Startup branches depend on Initialise having run first.
		/// </summary>
		private ClientState state;
		/// <summary>
		/// Set to true when a card drag begins and cleared once a troop request is sent for that
		/// card.
		/// </summary>
		private bool isCurrentCardUnspent;
		private ViewManager viewManager;
		private BeamManager beamManager;
		/// <summary>
		/// Hero id for the local player's faction, picked in OnPreloadAssetsStart and handed to the
		/// UI in OnClientSynchronised.
		/// </summary>
		private int heroId;
		[SerializeField]
		private GameplayUI gameplayUI;
		/// <summary>
		/// A 40 by 24 texture, created only when heatMapOverlay is assigned. The collision loop
		/// rewrites it on every local tick.
		/// </summary>
		private Texture2D heatmapOverlayTexture;
		private IDesignDataLite designDataContainer = new DesignDataLite();
		private bool isRejoining;
		/// <summary>
		/// Last connection quality seen. UpdateConnectionState uses it to pick which transition
		/// handler runs, and that handler then replaces it with the current quality.
		/// </summary>
		private ServerConnectionQuality.QualityType currentConnectionState;
		private ScaleWithCamera gameplayCamera;
		/// <summary>
		/// Raised by OnBlast so that the next frame runs at least one collision tick. This lets the
		/// single-tick blast act before RemoveSingleTickCombatants clears it.
		/// </summary>
		private bool forceCollisionUpdate;
		/// <summary>
		/// True only while paused. It stops a Critical connection quality from ending gameplay.
		/// </summary>
		private bool ignoreConnectionIssues;
		private float waitingForReconnectTimer;
		/// <summary>
		/// When true, every local tick also draws navigation debug arrows through
		/// ShowNavDirections.
		/// </summary>
		private bool showNavDirections;
		#endregion Fields

		#region Serialized fields
		public MeshRenderer heatMapOverlay;
		/// <summary>
		/// Invoked with the tower id and plot id after OnTowerDeath has removed a tower that
		/// existed in the state.
		/// </summary>
		public Action<int, int> onTowerDestroyed;
		#endregion

		#region Properties
		public FlowState CurrentFlowState {
			get { return currentFlowState; }
			set { currentFlowState = value; }
		}

		/// <summary>
		/// Entry 0 of the GameData table, or a default GameData if that entry is missing. It is
		/// passed to the ClientState constructor in Initialise.
		/// </summary>
		GameData GameSetup { get; set; }

		public ClientState State {
			get { return state; }
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// Prepares the optional heatmap overlay and the FPS counter, and subscribes to the
		/// gameplay camera's intro-ended event.
		/// </summary>
		private void Start() {
			SetDesignData();
			CurrentFlowState = FlowState.Startup;
			
			if (heatMapOverlay != null) {
				// Point filtering and clamping make each of the 40 by 24 cells show as a sharp
				// block with no bleeding at the borders.
				heatmapOverlayTexture = new Texture2D(40, 24, TextureFormat.ARGB32, false);
				heatmapOverlayTexture.filterMode = FilterMode.Point;
				heatmapOverlayTexture.wrapMode = TextureWrapMode.Clamp;
				heatMapOverlay.material.mainTexture = heatmapOverlayTexture;

				// Worked through: width is 20.8, so the centre x is -10.4 + 10.4 = 0, and the
				// centre y is -5.2 + 21.6 / 2, about 5.6. This puts the quad's lower-left corner
				// at (-10.4, -5.2), at depth 18.
				float width = 8 * 2.6f;
				float height = 21.599998f;

				Vector3 scale = new Vector3(width, height);											// scale values for the w=40 and h=24 overlay texture
				heatMapOverlay.gameObject.transform.localScale = scale;
				Vector3 position = new Vector3(-10.4f + width / 2, -5.2f + height / 2, 18);			// offsets the camera viewport with anchor set to middle of the sprite
				heatMapOverlay.gameObject.transform.position = position;
			}
			analyticsFPSCounter.Init();
			// A ScaleWithCamera must already be in the scene here, because its intro event is
			// subscribed on the next line without a null check.
			gameplayCamera = FindObjectOfType<ScaleWithCamera>();
			gameplayCamera.OnIntroEnded += OnCameraIntroEnded;
		}
		
		/// <summary>
		/// OnBlast shakes the camera when a blast's mass is at least this value. With 30, a blast
		/// of mass 30 shakes the camera and one of 29.9 does not.
		/// </summary>
		public float blastMassToTriggerShake = 30;

		/// <summary>
		/// Takes the shared design data from the data store, loads entry 0 as the game setup with a
		/// default fallback, and gives the same container to the UI. It runs both in Start and in
		/// Initialise, so each match reads the current data.
		/// </summary>
		private void SetDesignData() {
			designDataContainer = Data.DataStore.Instance.GameData;
			
			GameData gameData = designDataContainer.GetDatabaseEntry<GameData>(0);
			GameSetup = gameData == null ? new GameData() : gameData;
			
			gameplayUI.DesignData = designDataContainer;
		}
		
		/// <summary>
		/// This setter and the ones below only write into MatchAnalyticData, which is sent later
		/// with the match start and game over events.
		/// </summary>
		public void SetDeckScoreData(int deckScore) {
			MatchAnalyticData.SetDeckScoreData(deckScore);
		}
		
		public void SetMatchMakingData(int attempts, float time) {
			MatchAnalyticData.SetMatchmakingTries(attempts, time);
		}
		
		public MatchAccountData GetMatchAccountData() {
			return MatchAnalyticData;
		}
		
		public void NotifyPreloadTimes(float ownDeckMillis, float allMillis) {
			MatchAnalyticData.SetPreloadTimes(ownDeckMillis, allMillis);
		}

		/// <summary>
		/// The connection is updated in every state except Startup, including Paused, GameOver and
		/// Disconnected. Only Synchronised advances the timer display, the client state and the
		/// collision ticks, and that happens before connection quality is checked, so a Critical
		/// quality ends gameplay only after the frame's simulation work.
		/// </summary>
		private void Update() {
			if(currentFlowState == FlowState.Startup) {
				return;
			}
			if(serverConnection != null) {
				serverConnection.Update();
			}
			if(CurrentFlowState == FlowState.Paused) {
				// Pause is called on the client state every frame for as long as the flow state is
				// Paused, not just once.
				state.Pause();
			} else if(CurrentFlowState == FlowState.WaitingForReconnect) {
				waitingForReconnectTimer += Time.deltaTime;
				// The timer grows by Time.deltaTime each frame. At 60 frames per second, the 5
				// second limit is reached after about 300 frames.
				if(waitingForReconnectTimer >= ReconnectTimeOutThresholdSeconds) {
					LeaveGameplay();
				}
			} else if(currentFlowState == FlowState.Synchronised) {
				UpdateGameTimerDisplay();
				analyticsFPSCounter.NotifyFrame();
				state.Update();
				UpdateSimulationTicks();
				UpdateConnectionState();
			}
		}

		public void OnFactionWallHealthChanged(int damage, Faction faction, int health) {
		}

		/// <summary>
		/// ViewManager applies the damage to the view and returns the health fraction, which the UI
		/// then uses to fill the bar.
		/// </summary>
		private void UpdateCombatantHealth(int combatantId, bool isDamage, int health) {
			float healthPercent = viewManager.CombatantTakesDamage(combatantId, isDamage, health);
			gameplayUI.UpdateHealthBar(combatantId, healthPercent, health, isDamage);
		}

		/// <summary>
		/// The switch is keyed on the previous quality, and each branch reads the new quality and
		/// changes the overlays only for that transition. Critical has no branch here; it is acted
		/// on only below, where it ends gameplay unless connection issues are being ignored during
		/// a pause.
		/// </summary>
		private void UpdateConnectionState() {
			switch (currentConnectionState) {
			case ServerConnectionQuality.QualityType.Okay: UpdateOkayConnectionState(); break;
			case ServerConnectionQuality.QualityType.Slow: UpdateSlowConnectionState(); break;
			case ServerConnectionQuality.QualityType.Bad: UpdateBadConnectionState(); break;
			}

			if (currentConnectionState != ServerConnectionQuality.QualityType.Okay) {
				// Logs on every frame while the quality is anything other than Okay.
				logger.InfoFormat ("currentConnectionState: {0}", currentConnectionState);
			}
			if (ignoreConnectionIssues == false && currentConnectionState == ServerConnectionQuality.QualityType.Critical) {
				LeaveGameplay ();
			}
		}

		/// <summary>
		/// From Bad, a move to Okay hides the issues overlay, and a move to Slow swaps it for the
		/// slow-connection banner. Staying Bad, or going to Critical, changes no overlay.
		/// </summary>
		private void UpdateBadConnectionState() {
			currentConnectionState = state.ConnectionQuality;
			if (currentConnectionState == ServerConnectionQuality.QualityType.Okay) {
				gameplayUI.HideConnectionIssuesOverlay ();
			} else if (currentConnectionState == ServerConnectionQuality.QualityType.Slow) {
				gameplayUI.HideConnectionIssuesOverlay ();
				gameplayUI.ShowSlowConnection ();
			}
		}

		/// <summary>
		/// From Slow, a move to Okay hides the banner, and a move to Bad replaces the banner with
		/// the full connection-issues overlay.
		/// </summary>
		private void UpdateSlowConnectionState() {
			currentConnectionState = state.ConnectionQuality;
			if (currentConnectionState == ServerConnectionQuality.QualityType.Okay) {
				gameplayUI.HideSlowConnection ();
			} else if (currentConnectionState == ServerConnectionQuality.QualityType.Bad) {
				gameplayUI.HideSlowConnection ();
				gameplayUI.ShowConnectionIssuesOverlay ();
			}
		}

		/// <summary>
		/// From Okay, a move to Slow shows the banner. A move to Bad hides the banner first and
		/// then shows the issues overlay, so at most one of the two is visible.
		/// </summary>
		private void UpdateOkayConnectionState() {
			currentConnectionState = state.ConnectionQuality;
			if (currentConnectionState == ServerConnectionQuality.QualityType.Slow) {
				gameplayUI.ShowSlowConnection ();
			} else if (currentConnectionState == ServerConnectionQuality.QualityType.Bad) {
				gameplayUI.HideSlowConnection ();
				gameplayUI.ShowConnectionIssuesOverlay ();
			}
		}

		/**
		 * Events from server->client:
		 *    Following methods are called by the serverConnection when the server reports a simulation change in order to apply the update in the client
		 */
		public void OnTroopDeath(int troopId, DeathContext ctx) {
			// The view and health bar are removed first. The lookup that follows only logs when
			// the id is not a troop, and removal from the state, along with any beam starting at
			// this troop, goes ahead either way. KillPlayerTroops also uses this path at game
			// over.
			viewManager.TroopDies(troopId, ctx);
			gameplayUI.RemoveHealthBar(troopId);
			
			// The as-cast also yields null when the id belongs to a combatant that is not a troop,
			// so that case is logged too.
			if(state.GetCombatant(troopId) as SimTroopLite == null) {
				logger.Error("Troop could not be removed, cause not found: " + troopId);
			}

			state.RemoveTroop(troopId);
			beamManager.RemoveAndDestroyBeam(troopId);
		}
		
		/// <summary>
		/// The spell UI is triggered only when the view exists and its ground effect is enabled.
		/// </summary>
		public void OnTargetedSpellApplied(int spellId) {
			var view = viewManager.ApplyTargetedSpell(spellId);
			if (view != null && view.IsGroundEffectEnabled) {
				gameplayUI.TriggerSpellCastUIForSpell(spellId);
			}
		}
		
		/// <summary>
		/// Only troops record attack state; other combatant ids are ignored. When an attack stops,
		/// DidAttackLastTick is set so the troop remembers it attacked on the tick that just ended.
		/// </summary>
		public void OnCombatantAttackChanged(int id, bool isAttacking) {
			ISimCombatant combatant = state.GetCombatant(id);
			SimTroopLite troop = combatant as SimTroopLite;
			
			if(troop != null) {
				troop.IsAttacking = isAttacking;
				if(!isAttacking) {
					troop.DidAttackLastTick = true;
				}
			}
		}

		/// <summary>
		/// A positive value shows the matching boost effect, and zero or a negative value hides it.
		/// Ids that are not troops are ignored silently, while an unknown bonus type is logged.
		/// </summary>
		public void OnBonusUpdated(int combatantId, BonusType bonusType, float value) {
			ISimCombatant combatant = state.GetCombatant(combatantId);
			SimTroopLite troop = combatant as SimTroopLite;
			
			if(troop != null) {
				switch(bonusType) {
					case BonusType.Damage:
						troop.DamageModifierBonus = value;
						if(value > 0) {
							viewManager.ShowDamageBoostEffect(combatantId);
						} else {
							viewManager.DisableDamageBoostEffect(combatantId);
						}
						break;
					case BonusType.MoveSpeed:
						troop.SpeedBonus = value;
						if(value > 0) {
							viewManager.ShowSpeedBoostEffect(combatantId, playersFaction);
						} else {
							viewManager.DisabeSpeedBoostEffect(combatantId);
						}
						break;
					default:
						logger.Error("Unkown buff type: " + bonusType);
						break;
				}
			}
		}

		public void OnTroopAttackEnded(int troopId) {
			viewManager.TroopAttackEnded(troopId);
		}

		/// <summary>
		/// The attacker id can belong to a troop or to a castle obstacle. Only the troop path
		/// passes the simulated object on to the view; anything else is logged as a warning.
		/// </summary>
		public void OnTroopAttackStarted(int troopId, int victimID) {
			ISimCombatant combatant = state.GetCombatant(troopId);
			SimTroopLite troop = combatant as SimTroopLite;
			SimObstacleLite castle = combatant as SimObstacleLite;
			if(troop != null)
			{
				viewManager.OnTroopAttackStarted(troopId, victimID, troop);
			}
			else if(castle != null)
			{
				viewManager.OnCastleAttackStarted(troopId, victimID);
			}
			else
			{
				logger.WarnFormat("Failed to process OnTroopAttackStarted message for id={0}, victim={1}", troopId, victimID);
			}
		}

		/// <summary>
		/// The simulated troop is updated first and then its view plays the pounce. The view lookup
		/// result is used without a null check.
		/// </summary>
		public void OnPounceStarted(int troopId, GridVector pounceTargetPosition) {
			ISimCombatant combatant = state.GetCombatant(troopId);
			SimTroopLite troop = combatant as SimTroopLite;
			
			if(troop != null) {
				troop.PounceTo(pounceTargetPosition);
				
				SimTroopView troopView = viewManager.GetView<SimTroopView>(troopId);
				troopView.Pounce(false);
			} else {
				logger.WarnFormat("Failed to process OnPounceStarted message for id={0}", troopId);
			}
		}

		/// <summary>
		/// Only the simulated troop's pounce target changes here; the view is not touched.
		/// </summary>
		public void OnUpdatePounceTarget(int troopId, GridVector pounceTargetPosition) {
			ISimCombatant combatant = state.GetCombatant(troopId);
			SimTroopLite troop = combatant as SimTroopLite;
			
			if(troop != null) {
				troop.UpdatePounceTarget(pounceTargetPosition);
			} else {
				logger.WarnFormat("Failed to process OnPounceStarted message for id={0}", troopId);
			}
		}

		/// <summary>
		/// These guards make pause and resume idempotent. A second pause message cannot overwrite
		/// FlowStateBeforePause with Paused, and a resume outside Paused does nothing.
		/// </summary>
		public void OnGamePaused() {
			if(CurrentFlowState == FlowState.Paused) {
				return;
			}
			
			PauseClientState();
		}

		/// <summary>
		/// The flow state to return to when the game resumes. PauseClientState captures it and
		/// ResumeClientState restores it.
		/// </summary>
		private FlowState FlowStateBeforePause = FlowState.Synchronised;

		public void OnGameResumed() {
			if(CurrentFlowState != FlowState.Paused) {
				return;
			}
			
			ResumeClientState();
		}

		/// <summary>
		/// Removes the health bar, then the view, then the state entry, mirroring the order used
		/// for troop deaths.
		/// </summary>
		public void OnObstacleDestroyed(int obstacleId) {
			gameplayUI.RemoveHealthBar(obstacleId);
			viewManager.ObstacleDestroyed(obstacleId);
			state.RemoveObstacle(obstacleId);
		}

		/// <summary>
		/// Reacts only to the local faction's hero power. The card entry's CardId is then used to
		/// look up the spell data, and a missing card or a missing spell both abort with the same
		/// message.
		/// </summary>
		public void OnInteractiveCardSpawned(Faction combatantFaction, int cardID, int level) {
			if (combatantFaction != playersFaction) {
				return;
			}

			CardData cardData = designDataContainer.GetDatabaseEntry<CardData>(cardID);
			if(cardData == null) {
				logger.ErrorFormat("Can't spawn Hero power, unknown card ID {0}", cardID);
				return;
			}

			SpellData heroPowerData = designDataContainer.GetDatabaseEntry<SpellData>(cardData.CardId);
			if(heroPowerData == null) {
				logger.ErrorFormat("Can't spawn Hero power, unknown card ID {0}", cardID);
				return;
			}

			// The second argument is true when the local player is Player2. Every world-position
			// conversion in this class uses that flag to mirror the board for the Player2 side.
			Vector3 castlePosition = state.GetCastleWorldPosition(
				playersFaction,
				playersFaction == Faction.Player2);
			gameplayUI.OnInteractiveCardSpawned(combatantFaction, cardData, level, designDataContainer, castlePosition);
		}

		public void OnInteractiveCardChargeUpdate(
			int spellChargeAccumulated,
			int maxSpellCharge,
			Faction faction,
			HeroPowerState heroPowerState) {
			// Charge and state updates from the opponent are ignored. Markers are redrawn only
			// when the state reports that they changed, and a move to ChangeToUnavailable also
			// clears any markers left on screen.
			if (faction == playersFaction) {
				state.UpdateHeroChargeFromServer(spellChargeAccumulated, maxSpellCharge);
				bool markersUpdated = state.UpdateHeroPowerStateFromServer(heroPowerState);

				if (markersUpdated) {
					gameplayUI.UpdateHeroPowerState(heroPowerState);
				}

				if (heroPowerState == HeroPowerState.ChangeToUnavailable) {
					gameplayUI.CleanUpHeroPowerMarkers();
				}
			}
		}
		
		public void OnCardCurrencyChanged(Faction faction, float currentCurrency) {
			if(faction == playersFaction) {
				state.UpdateCardCurrencyFromServer(currentCurrency);
			}
		}
		
		/// <summary>
		/// Charge and drain beams are keyed and removed by origin id alone, while lightning beams
		/// are removed by their origin and destination pair.
		/// </summary>
		public void ShowChargeBeamEffect(int originID, int destinationID) {
			beamManager.ShowChargeBeam(originID, destinationID, viewManager);
		}
		
		public void StopChargeBeamEffect(int origin) {
			beamManager.RemoveAndDestroyBeam(origin);
		}
		
		public void ShowDrainBeamEffect(int originID, int destinationID) {
			beamManager.ShowDrainBeam(originID, destinationID, viewManager);
		}
		
		public void StopDrainBeamEffect(int origin) {
			beamManager.RemoveAndDestroyBeam(origin);
		}
		
		public void ShowLightningBeamEffect(int originID, int destinationID) {
			beamManager.ShowLightningBeam(originID, destinationID, viewManager, playersFaction);
		}
		
		public void StopLightningBeamEffect(int originId, int destinationID) {
			beamManager.RemoveAndDestroyLightningBeam(originId, destinationID);
		}

		/// <summary>
		/// Only draws for the local faction reach the UI. The castle position is passed along so
		/// the UI can place the new card relative to it.
		/// </summary>
		public void OnDrawnCard(CardData nextCardID, Faction factionOfDraw, int cardLevel) {
			if (factionOfDraw == playersFaction) {
				Vector3 castlePosition = state.GetCastleWorldPosition(
				                             playersFaction,
				                             playersFaction == Faction.Player2);
				gameplayUI.AddDrawnCard(nextCardID, cardLevel, castlePosition);
			}
		}
		
		public void OnReportCardError(ZeusSimulation.ActionResponse response, int cardId) {
			//  do nothing currently
		}

		public void OnMissilePrelaunch(int combatantId, GridVector initialPosition, GridVector targetPosition, int targetId) {
			viewManager.MissilePrelaunch(combatantId, initialPosition, targetPosition, targetId, playersFaction);
		}
		
		/// <summary>
		/// Troops report the tick count they actually apply, and other combatants keep the
		/// requested count. Seconds equal TimeDeltaMillis times ticks divided by 1000; for example,
		/// a 50 ms tick and 40 ticks give 2 seconds. Ids with no troop view are skipped.
		/// </summary>
		public void ShowFreezeSpell(int[] victimIds, GridVector origin, GridVector destination, int freezeForTicks, float radius) {
			foreach (int id in victimIds) {
				ISimCombatant combatant = state.GetCombatant(id);
				SimTroopLite troop = combatant as SimTroopLite;
				
				int freezeFor = freezeForTicks;
				if(troop != null) {
					freezeFor = troop.Freeze(freezeForTicks);
				}

				float freezeTime = ActionCommandQueue.TimeDeltaMillis * freezeFor / 1000.0f;
			
				SimTroopView troopView = viewManager.GetView<SimTroopView>(id);
				if (troopView == null) {
					continue;
				}
				troopView.PausedForSeconds = freezeTime;
			}
		}

		public void OnCombatantMoved(int id, GridVector position, GridVector targetPosition) {
		}
		
		/// <summary>
		/// Stores the server's position and target for the combatant in the client state.
		/// </summary>
		public void OnUpdateTargetCombatant(int id, GridVector position, int target) {
			state.UpdateTroop(id, position, target);
		}
		
		/// <summary>
		/// Checks the Damage bit in the modifier flags so the health bar can show damage and
		/// healing differently.
		/// </summary>
		public void OnHealthChanged(int id, int currentHealth, int modifierFlags) {
			bool isDamage = Hitpoints.IsMessageFlagOn(modifierFlags, Hitpoints.DamageContext.Damage);
			UpdateCombatantHealth(id, isDamage, currentHealth);
		}
		
		public void OnPlayerHealthChanged(int health, Faction faction, int damage) {
			OnFactionWallHealthChanged(damage, faction, health);
		}

		public void OnMissileLaunched(string viewPrefab, int combatantId, int targetId, float launchMillis, float impactMillis, GridVector targetPosition) {
			viewManager.SpawnMissile(viewPrefab, combatantId, targetId, launchMillis, impactMillis, targetPosition, playersFaction == Faction.Player2);
		}

		/// <summary>
		/// Resolves the card id to design data and hands it to OnDrawnCard, which filters by
		/// faction.
		/// </summary>
		public void OnDrawCard(int nextCardId, Faction faction, int cardLevel) {
			CardData nextCard = designDataContainer.GetDatabaseEntry<CardData>(nextCardId);
			OnDrawnCard(nextCard, faction, cardLevel);
		}

		/// <summary>
		/// The camera shakes before the state lookup, so it shakes even when the tower is unknown.
		/// A missing tower aborts before any view, UI, analytics or callback work. Otherwise the
		/// loss or kill time is recorded in seconds since the match started, depending on which
		/// side owned the tower.
		/// </summary>
		public void OnTowerDeath(int towerId, int plotId) {
			gameplayCamera.TriggerSmallShake();
			
			SimTowerLite tower = state.RemoveTower(towerId, plotId);
			if(tower == null) {
				logger.ErrorFormat("Trying to remove tower ({0}) but it's not found in the state.", towerId);
				return;
			}
			bool isPlayerFaction = tower.faction == playersFaction;
			
			Vector3 shieldTarget = gameplayUI.GetWorldSpaceShieldTarget(isPlayerFaction);
			viewManager.TowerDies(towerId, shieldTarget);
			gameplayUI.PunchShield(isPlayerFaction, 2.1f);
			gameplayUI.RemoveHealthBar(towerId);

			if(isPlayerFaction) {
				MatchAnalyticData.towerLostTimes.Add(Time.realtimeSinceStartup - MatchStartedTime);
				gameplayUI.RemoveTowerUpgradeButton(towerId);
			}
			else {
				MatchAnalyticData.towerDestroyedTimes.Add(Time.realtimeSinceStartup - MatchStartedTime);
			}
			if(onTowerDestroyed != null) {
				onTowerDestroyed(towerId, plotId);
			}
			beamManager.RemoveAndDestroyBeam(towerId);
		}

		/// <summary>
		/// Expects the spell id to exist in design data, because ProjectileAssetName is read
		/// without a check. The server-client delta is passed through, and the returned view
		/// decides whether the ground effect marker is shown.
		/// </summary>
		public void OnTargetedSpellCast(int id, GridVector originPosition, GridVector targetPosition, Faction faction, GridVector effectRadius, SpellProjectileType projectileType, long timeToImpactMillis, float chargeDuration, int spellId, int cost) {
			SpellData spellData = designDataContainer.GetDatabaseEntry<SpellData>(spellId);
			string projectileName = spellData.ProjectileAssetName;
			TargetedSpellView spell = viewManager.CastTargetedSpell(
				id,
				originPosition,
				targetPosition,
				faction,
				effectRadius,
				this.playersFaction == Faction.Player2,
				projectileType,
				timeToImpactMillis,
				serverConnection.ServerClientDelta,
				chargeDuration,
				playersFaction,
				projectileName,
				gameplayCamera /* LightningStrike use camera to trigger shake*/,
				state.SpawnRules);
			
			Vector3 position = MapHelper.GridToWorldPosition(targetPosition, playersFaction == Faction.Player2);
			Vector3 radiusInUnity = MapHelper.GridToWorld(effectRadius);
			gameplayUI.ShowSpellCastUIForSpell(id, position, radiusInUnity, faction, spell.IsGroundEffectEnabled, cost);
		}

		/// <summary>
		/// The view is spawned first, and the simulated tower added to the state is then attached
		/// to it. The health bar starts full and is corrected only when the reported health
		/// differs; for example, 600 of 1000 hit points gives 0.6.
		/// </summary>
		public void OnSpawnedTower(Faction towerFaction, GridVector towerPosition, int towerId, int plotId, int dataId, int level, string skin, int health) {
			TowerData towerData = designDataContainer.GetDatabaseEntry<TowerData>(dataId);
			
			bool isReversed = playersFaction == Faction.Player2;

			bool belongsToPlayer = towerFaction == playersFaction;

			var tower = viewManager.SpawnTower(towerFaction, towerPosition, towerId, plotId, towerData, level, belongsToPlayer, isReversed, skin);
			tower.Tower = state.AddTower(towerId, towerData, level, towerPosition, plotId, towerFaction);
			tower.State = state;

			gameplayUI.InstantiateHealthBarInWorldForTowers(belongsToPlayer, towerId, tower.healthBarLocator, false, belongsToPlayer, towerData[level].HitpointsData.Hitpoints, level);
			
			int totalHealth = towerData[level].HitpointsData.Hitpoints;

			if (health != totalHealth) {
				var normalisedHealth = (float) health / totalHealth;
				gameplayUI.UpdateHealthBar(towerId, normalisedHealth, health, false);
			}
		}

		/// <summary>
		/// Which list the plot goes into depends on the obstacle data's faction compared with the
		/// player's faction. The isEnemyObjective flag is stored on the plot but does not choose
		/// the list.
		/// </summary>
		public void OnSpawnedPlot(int plotId, GridVector plotPosition, bool isEnemyObjective, int obstacleDataId) {
			var data = designDataContainer.GetDatabaseEntry<ObstacleData>(obstacleDataId);
			var plot = new SimPlotLite(plotId, isEnemyObjective, plotPosition, state, data.Faction, data);
			
			List<SimPlotLite> currentList = (data.Faction == playersFaction) ? state.Plots : state.EnemyPlots;
			currentList.Add(plot);
		}

		/// <summary>
		/// The obstacle always enters the state. A health bar is created only when ViewManager
		/// returns a view, and it is corrected from full health in the same way as for towers.
		/// </summary>
		public void OnSpawnedBaseItem(int id, int dataId, int level, GridVector position, int health) {
			bool reversed = playersFaction == Faction.Player2;
			Vector3 pos = MapHelper.GridToWorldPosition(position, reversed);

			ObstacleData data = designDataContainer.GetDatabaseEntry<ObstacleData>(dataId);
			SimObstacleLite simObstacle = state.AddObstacle(id, data.Faction, data, position);
			bool isPlayer = data.Faction == playersFaction;

			SimObstacleView obstacleView = viewManager.SpawnObstacle(id, simObstacle, pos, reversed, data, level, state.MyHero, state.EnemyHero, designDataContainer, isPlayer);

			if (obstacleView != null) {
				int fullHealth = data[level].HitpointsData.Hitpoints;
				
				gameplayUI.InstantiateHealthBarInWorldForTowers(isPlayer, id, obstacleView.HealthBarLocator, false, isPlayer, fullHealth, level);

				
				if (health != fullHealth) {
					var normalisedHealth = (float) health / fullHealth;
					gameplayUI.UpdateHealthBar(id, normalisedHealth, health, false);
				}
			}
		}

		/// <summary>
		/// Returns the client's predicted card currency instead of the last value the server sent.
		/// </summary>
		private float GetCurrentElixir() {
			return state.GetPredictedCardCurrency();		//	Predict on the client on what the delayed server value will probably be.
		}

		/// <summary>
		/// Each reference's data field is filled from design data by its Id before the hand goes to
		/// the state and the UI, and the next card is filled the same way.
		/// </summary>
		public void OnPlayerHandUpdated(CardReference[] hand, CardReference next) {
			// resolve the references going to the GameplayUI.
			for(int i = 0; i < hand.Length; ++i) {
				CardReference card = hand[i];
				card.data = designDataContainer.GetDatabaseEntry<CardData>(card.Id);
			}
			
			next.data = designDataContainer.GetDatabaseEntry<CardData>(next.Id);
			state.UpdateHand(hand, next, designDataContainer);

			Vector3 castlePosition = 
				state.GetCastleWorldPosition(playersFaction, playersFaction == Faction.Player2);
			gameplayUI.SetUnitSelectionButtons(hand, next, playersFaction, designDataContainer, castlePosition);
		}
		
		/// <summary>
		/// Returns early for unknown ids, so no freeze view is shown for them. Only troops are
		/// frozen in the state, but any known combatant gets the view effect.
		/// </summary>
		public void ShowFreezeSpellCast(int id, int ticksCastTime) {
			ISimCombatant combatant = state.GetCombatant(id);
			if(combatant == null) {
				return;
			}
			
			SimTroopLite troop = combatant as SimTroopLite;
			
			if(troop != null) {
				troop.Freeze(ticksCastTime);
			}
			
			viewManager.ShowFreezeSpellCast(id);
		}

		/// <summary>
		/// effectDuration is in ticks, and it is turned into seconds as ticks times TimeDeltaMillis
		/// divided by 1000 for the UI countdown. isOpponent tells the UI which side cast the spell.
		/// </summary>
		public void OnShowGroundEffect(int instanceId, int spellId, Faction ownerFaction, GridVector position, GridVector radius, int effectDuration, int elixirCost) {
			bool reversed = playersFaction == Faction.Player2;
			bool isOpponent = playersFaction != ownerFaction;

			SpellData spellData = designDataContainer.GetDatabaseEntry<SpellData>(spellId);
			
			viewManager.ShowGroundEffect(reversed, position, radius, effectDuration, spellData.ActivatedAssetName);
			
			float duration = effectDuration * ActionCommandQueue.TimeDeltaMillis / 1000.0f; 
			Vector3 pos = MapHelper.GridToWorldPosition(position, reversed);

			gameplayUI.ShowSpellCastUIForSpell(instanceId, pos, MapHelper.GridToWorld(radius), ownerFaction, spellData.ShowAoeMarker, elixirCost);
			gameplayUI.TriggerDurationForSpell(instanceId, isOpponent, duration);
		}

		/// <summary>
		/// Runs only if the followed troop still has a view. Both the effect and its UI holder are
		/// parented to the troop and centred on it, so they move with it and go away with its
		/// transform.
		/// </summary>
		public void OnShowGroundFollowEffect(int id, Faction faction, GridVector range, int followTargetId, int spellId) {
			SpellData spellData = designDataContainer.GetDatabaseEntry<SpellData>(spellId);
				
			SimTroopView troop = viewManager.GetView<SimTroopView>(followTargetId);
			
			if (troop != null) {
				GameObject spellView = viewManager.ShowGroundFollowEffect(range, spellData.ActivatedAssetName);
				GameObject spellHolder = gameplayUI.ShowSpellCastUIForNonCardSpell(id, troop.transform.position, MapHelper.GridToWorld(range), troop.transform);
				gameplayUI.TriggerDurationForFollowSpell(id, faction != playersFaction, troop.gameObject);

				// Make Follow Spell a child of the troop
				spellView.transform.SetParent(troop.transform);
				spellView.transform.localPosition = Vector3.zero; // reset to center

				// Make holder a child of the troop
				spellHolder.transform.SetParent(troop.transform);
				spellHolder.transform.localPosition = Vector3.zero; // reset to center
			}
		}

		public void OnUpdatePlayerScores(int player1Score, int player2Score) {
			// SetScore's first argument means the local player's score slot. For example, when
			// playing as Player2, player1Score goes to the opponent slot and player2Score to the
			// local one.
			bool player1IsMyFaction = playersFaction == Faction.Player1;
			gameplayUI.SetScore(player1IsMyFaction, player1Score);
			gameplayUI.SetScore(!player1IsMyFaction, player2Score);
		}
		
		/// <summary>
		/// Rebuilds a tower that had already been destroyed, for example after rejoining. The view
		/// is spawned and given a SimTowerLite that is never added to the state, then forced into
		/// its destroyed look and made to die at once.
		/// </summary>
		public void OnUpdateDestroyedTowers(int towerId, int dataId, Faction towerFaction, GridVector towerPosition, int plotId, int level, string skin) {
			TowerData towerData = designDataContainer.GetDatabaseEntry<TowerData>(dataId);

			bool isReversed = playersFaction == Faction.Player2;
			
			bool belongsToPlayer = towerFaction == playersFaction;

			var tower = viewManager.SpawnTower(towerFaction, towerPosition, towerId, plotId, towerData, level, belongsToPlayer, isReversed, skin);
			tower.Tower = new SimTowerLite(state, towerId, towerData, level, towerPosition, plotId, towerFaction);
			
			tower.UpdateViewBasedOnHealth(-1, DestructableTowerView.UpdateHealthOptions.UpdateView);
			tower.Die();
		}

		/// <summary>
		/// Hero animations are skipped whenever the hero power is not available in the client
		/// state.
		/// </summary>
		public void OnPlayHeroAnimation(Faction faction, string name) {
			if(!state.IsHeroPowerAvailable) { return; }
			
			viewManager.TriggerHeroAnimation(faction != playersFaction, name);
		}

		public void OnSummonSpellCast(int id, Faction faction, int ticks, GridVector position) {
			viewManager.OnSummonSpellCast(id, faction != playersFaction, ticks, position, playersFaction == Faction.Player2);
		}

		/// <summary>
		/// The UI handlers are removed before being added, so calling Initialise again for a later
		/// match leaves exactly one subscription of each. The server connection events are only
		/// added.
		/// </summary>
		private void RegisterCallbacks() {
			gameplayUI.onCardSelected          -= OnCardSelected;
			gameplayUI.onCardDragBegun         -= OnCardDragBegun;
			gameplayUI.onInteractiveCardDragBegun -= OnInteractiveCardDragBegun;
			gameplayUI.onCardCancelled         -= OnCardCancelled;
			gameplayUI.onCardDeselected        -= OnCardDeselected;
			gameplayUI.onTauntTriggered        -= OnTauntTriggered;

			gameplayUI.onCardSelected          += OnCardSelected;
			gameplayUI.onCardDragBegun         += OnCardDragBegun;
			gameplayUI.onInteractiveCardDragBegun += OnInteractiveCardDragBegun;
			gameplayUI.onCardCancelled         += OnCardCancelled;
			gameplayUI.onCardDeselected        += OnCardDeselected;
			gameplayUI.onTauntTriggered        += OnTauntTriggered;

			serverConnection.OnSynchronised += OnClientSynchronised;
			serverConnection.OnDisconnected += OnClientDisconnected;

			viewManager.SetUpLane(OnLaneSelected, OnLaneDraggedOnto, OnLaneInitialTouch);
		}

		private void OnInteractiveCardDragBegun(int cardId) {
			OnCardDragBegun(cardId);
		}

		/// <summary>
		/// Cancelling is allowed only while connecting or waiting for other players. Disconnecting
		/// then returns the flow state to Startup.
		/// </summary>
		private void OnCancelJoinGame() {
			if(CurrentFlowState != FlowState.WaitingForOtherPlayers && CurrentFlowState != FlowState.ConnectingToServer) {
				return;
			}

			serverConnection.Disconnect();
			CurrentFlowState = FlowState.Startup;
		}

		/// <summary>
		/// The base line is column 0 for Player1 and the last column for Player2. The heatmap's x
		/// scale is negated only when its sign does not match the faction, so Player2 always ends
		/// up negative and Player1 positive, however many times this runs.
		/// </summary>
		private void AssignFaction(Faction assignedFaction) {
			playersFaction         = assignedFaction;
			state.PlayersFaction   = assignedFaction;
			state.MyBaseLineX = playersFaction == Faction.Player1 ? 0 : ZeusSimulation.playingFieldSize - 1;
			if (heatMapOverlay != null) {
				var scale = heatMapOverlay.gameObject.transform.localScale;       //flip heatmap horizontally if needed, to match the players perspective
				var isReversed = (playersFaction == Faction.Player2 && scale.x > 0) || (playersFaction == Faction.Player1 && scale.x < 0);
				scale.x *= isReversed ? -1 : 1;
				heatMapOverlay.gameObject.transform.localScale = scale;
			}
		}

		/// <summary>
		/// Clears the client state and UI for the next match and reloads the game setup with the
		/// same fallback as SetDesignData.
		/// </summary>
		private void Reset() {
			state.Reset();
			gameplayUI.Reset(designDataContainer);

			currentlySelectedCard = -1;
			
			GameData gameData = designDataContainer.GetDatabaseEntry<GameData>(0);
			GameSetup = gameData == null ? new GameData() : gameData;
		}

		#region Card dragging
		/// <summary>
		/// An id of -1 is ignored. Otherwise the card is remembered so a later lane tap can play
		/// it, and the same drag setup as a real drag is run.
		/// </summary>
		private void OnCardSelected(int cardId) {
			if (cardId == -1) return;
			currentlySelectedCard = cardId;
			OnCardDragBegun(cardId);
		}

		/// <summary>
		/// Enables the lane collider so drops register, shows where the card may be placed under
		/// the current spawn rules, and disables tower buttons until DeselectCard turns them back
		/// on.
		/// </summary>
		private void OnCardDragBegun(int cardId) {
			if (cardId == -1) return;

			CardData card             = designDataContainer.GetDatabaseEntry<CardData>(cardId);
			isCurrentCardUnspent = true;

			viewManager.inputLane.EnableCollider();
			viewManager.VisualiseValidSpawnArea(card.PlacementRule, playersFaction, state.SpawnRules);
			gameplayUI.DisableTowerButtons();
		}

		/// <summary>
		/// Undoes OnCardDragBegun: it clears the selection, switches off the spawn visuals and
		/// re-enables the tower buttons.
		/// </summary>
		private void DeselectCard() {
			currentlySelectedCard = -1;
			viewManager.SwitchOffSpawning();
			gameplayUI.EnableTowerButtons();
		}

		private void OnCardCancelled() {
			DeselectCard();
		}

		private void OnCardDeselected() {
			DeselectCard();
		}

		/// <summary>
		/// The index must be a defined TauntType and must not be one of the error types before a
		/// request is sent. Anything else is logged and dropped.
		/// </summary>
		private void OnTauntTriggered(int tauntIndex) {
			if(Enum.IsDefined(typeof(TauntType), tauntIndex) == false) {
				logger.ErrorFormat("Tried to send undefinied taunttype with id {0}. Ignoring", tauntIndex);
				return;
			}

			TauntType type = (TauntType)tauntIndex;
			if(type.IsError()) {
				logger.ErrorFormat("Tried to send error taunt type with id {0}. Ignoring", tauntIndex);
				return;
			}

			serverConnection.RequestTaunt(type);
		}

		/// <summary>
		/// Acts only in GameOver. It clears every view, hides the set dressing and resets state and
		/// UI, ready for another Initialise.
		/// </summary>
		private void OnContinueFromGameOver() {
			if (CurrentFlowState != FlowState.GameOver) return;

			CurrentFlowState = FlowState.Startup;

			viewManager.CleanUpRemainingViews(ViewManager.ViewCleanupOption.All);

			if(setDressing)
				setDressing.SetActive(false);

			Reset();
		}

		/// <summary>
		/// Runs only from Synchronised, and it switches to GameOver straight away, so a repeated
		/// game-over message does nothing. The losing side's troops go through OnTroopDeath, and
		/// the analytics are completed and sent once.
		/// </summary>
		public void OnGameOver(GameOver_v2 gameOver) {
			if(CurrentFlowState == FlowState.Synchronised) {
				gameplayUI.CleanUpSpawnMarkers();
				beamManager.CleanupBeams(state);
				viewManager.CleanUpSpells();
				CurrentFlowState = FlowState.GameOver;
				gameplayUI.RemoveAllHealthBars();

				// close the other team
				Faction winner = gameOver.Result.WinningFaction();
				KillPlayerTroops(winner.Enemy());
				viewManager.HideHero(winner.Enemy(), playersFaction);
				
				// dismiss the island
				viewManager.DismissWithOutro(gameOver.Result, playersFaction, gameOver.WasTimeOut);

				gameplayUI.OpenGameOverUI(gameOver, playersFaction);

				MatchAnalyticData.SetFPS(analyticsFPSCounter);
				MatchAnalyticData.SetGameover(state, gameOver.Result, !gameOver.WasTimeOut, wasReconnect);
				
				Analytics.Instance.Send(AnalyticsEvents.Gameplay.MatchAccount(MatchAnalyticData));
				UserAcquisition.Instance.trackEvent(UserAcquisitionEvent.MatchEnded);
			}
		}

		/// <summary>
		/// Ids are collected first, because OnTroopDeath removes troops from state.Troops and the
		/// collection must not change while it is being enumerated.
		/// </summary>
		private void KillPlayerTroops(Faction loser) {
			
			List<int> troopsToKill = new List<int>();
			
			foreach (KeyValuePair<int, SimTroopLite> troopEntry in state.Troops) {
				SimTroopLite troop = troopEntry.Value;
				if (troop.Faction == loser) {
					troopsToKill.Add(troop.Id);
				}
			}
			
			foreach (int id in troopsToKill) {
				OnTroopDeath(id, DeathContext.Damage);
			}
		}
		#endregion Card dragging

		#region Level Stuff
		/// <summary>
		/// Called when the asset bundles load successfully. The first hero id is always the local
		/// faction's hero and the second is the opponent's. Exceptions are logged rather than
		/// rethrown, so a failure here does not escape the callback.
		/// </summary>
		private void OnPreloadDeckComplete(GameLaunchFlowController.GameManagerInfo info) {
			try {
				MatchStartedTime = Time.realtimeSinceStartup;
				viewManager.SetupBackground(playersFaction == Faction.Player1 ? info.player1HeroId : info.player2HeroId, playersFaction == Faction.Player1 ? info.player2HeroId : info.player1HeroId, isRejoining);
				SetupLevel();
			}
			catch(Exception e) {
				Debug.LogException(e);
			}
		}
		/// <summary>
		/// A disconnect during a live match leaves gameplay. Once already Disconnected or in
		/// GameOver, it only tells the game-over UI that the game has finished.
		/// </summary>
		private void OnClientDisconnected(string message) {
			logger.InfoFormat ("Client Disconnected in {0} state. Reason: {1}", currentFlowState, message);
			if(currentFlowState != FlowState.Disconnected && currentFlowState != FlowState.GameOver) {
				LeaveGameplay();
			} else {
				OnGameFinished();
			}
		}

		/// <summary>
		/// Setting Disconnected stops the Synchronised work in Update and the timeout in
		/// WaitingForReconnect, so this runs once per exit path. The actual return happens in a
		/// coroutine.
		/// </summary>
		private void LeaveGameplay() {
			logger.Info("Leaving Gameplay");
			gameplayUI.HideSlowConnection();
			gameplayUI.ShowConnectionIssuesOverlay();
			currentFlowState = FlowState.Disconnected;
			StartCoroutine(CommenceGameReturn());
		}

		/// <summary>
		/// If no GameLaunchFlowController is present, the launcher scene is loaded additively and
		/// searched again before LeaveGame is called.
		/// </summary>
		private IEnumerator CommenceGameReturn() {
			logger.Info("Commencing Game Return");
			GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();
			if(controller == null) {
				yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
				controller = FindObjectOfType<GameLaunchFlowController>();
			}
			controller.LeaveGame(true);
		}

		/// <summary>
		/// Asks the connection for a soft reconnect and then yields for one frame.
		/// </summary>
		private IEnumerator DoSoftReconnect() {
			serverConnection.TrySoftReconnect();
			yield return null;
		}

		/// <summary>
		/// A one-shot handler: it unsubscribes itself, requests the player assignment again, and
		/// resets the known quality to Okay so the next overlay transitions start from a clean
		/// state.
		/// </summary>
		private void OnRejoinDuringGameplay() {
			logger.Info("OnRejoinGameplay");
			serverConnection.RequestAssignPlayerForRejoin();
			serverConnection.OnRejoinedGame -= OnRejoinDuringGameplay;
			gameplayUI.HideConnectionIssuesOverlay();
			currentConnectionState = ServerConnectionQuality.QualityType.Okay;
		}

		/// <summary>
		/// Order matters. The state has to exist before AssignFaction writes into it. The
		/// connection must be stored before RegisterCallbacks subscribes to it. The flow state must
		/// be WaitingForOtherPlayers before OnPreloadAssetsStart, which checks for it. The success
		/// callback is registered before preloading starts.
		/// </summary>
		public void Initialise(GameLaunchFlowController.GameManagerInfo info, AssetBundleLoadingStatus assetBundleStatus, ServerConnection serverConnection) {
			// so things are set correctly if this is called for the latter matches
			SetDesignData();

			if(setDressing) {
				setDressing.SetActive(false);
			}

			gameplayUI.HideConnectionIssuesOverlay();
			CurrentFlowState = FlowState.WaitingForOtherPlayers;
			this.serverConnection = serverConnection;
			this.serverConnection.SimulationEventHandler = this;
			state = new ClientState(serverConnection, GameSetup);
			gameplayUI.SetClientState(state);
			viewManager = GetComponent<ViewManager>();
			beamManager = GetComponent<BeamManager>();

			RegisterCallbacks();

			isRejoining = info.isRejoining;

			AssignFaction(info.playerFaction);

			// A failure while filling analytics is logged and does not stop the match setup.
			try {
				MatchAnalyticData.SetGameManagerInfo(info, designDataContainer, playersFaction);
			}
			catch(Exception e) {
				logger.Error("Failed to log analytics data: ", e);
			}

			assetBundleStatus.RegisterOnSuccess(loadedBundles => 
			{
				OnPreloadDeckComplete(info);
			});
			OnPreloadAssetsStart(info, assetBundleStatus);
		}

		/// <summary>
		/// Runs only when the flow state is WaitingForOtherPlayers and moves it to Preloading.
		/// Crash-log breadcrumbs are placed around the preload call so a crash inside it can be
		/// located.
		/// </summary>
		private void OnPreloadAssetsStart(GameLaunchFlowController.GameManagerInfo info, AssetBundleLoadingStatus status) {
			if(CurrentFlowState == FlowState.WaitingForOtherPlayers) {
				loadingScreen = null;
				
				logger.DebugFormat("Entering Preloading State");
				CurrentFlowState = FlowState.Preloading;

				gameplayUI.playerFaction = playersFaction;
				
				heroId = playersFaction == Faction.Player1 ? info.player1HeroId : info.player2HeroId;
				
				HeroSetup(info.player1HeroId, info.player2HeroId);
				
				MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Start Preload Assets");
				MonoSingletonAuto<AssetLoader>.Instance.Preload(playersFaction, info, status);
				MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Finish Preload Assets");
			}
		}

        /// <summary>
        /// Passes the opponent and arena to the UI and also records them for analytics.
        /// </summary>
        public void SetOpponentDetails(GameLaunchFlowController.OpponentDetails opponent, ArenaDefinition arenaDefinition) {
			gameplayUI.SetOpponentDetails(opponent, arenaDefinition);
			MatchAnalyticData.SetArenaData(opponent, arenaDefinition);
		}

		/// <summary>
		/// With the island clash, the view manager reports its end through OnSideClashEnded.
		/// Without it, the bridges are shown directly and the camera is told to skip its intro.
		/// </summary>
		public void BringInIntro(bool doIslandClash = true) {
			if (setDressing) {
				setDressing.SetActive(true);
			}
			viewManager.ShowBackgrounds();
			if(doIslandClash) {
				viewManager.BringInIntro(OnSideClashEnded, gameplayCamera);
				gameplayUI.PlayBattleTextAnimation();
			} else {
				viewManager.ShowBridges();
				gameplayCamera.TriggerSkipIntro();
			}
			gameplayUI.BringInTopPanel();
		}

		/**
		   Fires on the ITickSynchronisationHandler from the ServerConnection only
		 **/
		public void OnClientSynchronised() {
			// Hand, hero and panel setup run only when synchronising for the first time, not when
			// coming back from WaitingForReconnect or when already synchronised. The state start,
			// timer setup and analytics below run on every call.
			if(currentFlowState != FlowState.WaitingForReconnect && CurrentFlowState != FlowState.Synchronised) {
				logger.DebugFormat("Entering Synchronised State");
				CardReference[] hand = state.MyHand.ToArray();
				CardReference next = state.MyNextCard;
				Vector3 castlePosition = 
					state.GetCastleWorldPosition(playersFaction, playersFaction == Faction.Player2);

				gameplayUI.SetUnitSelectionButtons(hand, next, playersFaction, designDataContainer, castlePosition);
				gameplayUI.SetHero(heroId);
				
				// Without a tutorial the side panel always appears. In a tutorial, its flags can
				// hide the side panel, the hand together with the mana bar, or the hero power.
				if (TutorialController.Instance == null) {
					gameplayUI.BringInSidePanel();
				} else {
					bool isHideGameUI = TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideGameUI);
					if (!isHideGameUI) {
						gameplayUI.BringInSidePanel();
					}
					bool isHideHand = TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideHand);
					if (isHideHand) {
						gameplayUI.HideHand();
						gameplayUI.HideManaProgress();
					}
					bool isHideHeroAbility = TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideHeroAbility);
					if (isHideHeroAbility) {
						gameplayUI.HideHeroPower();
					}
				}
			}

			CurrentFlowState = FlowState.Synchronised;
			// Resets the local tick clock, so collision catch-up starts from this moment and does
			// not replay the time spent before sync.
			lastClientUpdate = DateTime.Now;
			
			state.Start();

			GameTimerUI gameTimerUI = gameplayUI.GetComponent<GameTimerUI>();
			gameTimerUI.Init(designDataContainer, 0, state);

			Analytics.Instance.Send(AnalyticsEvents.Gameplay.MatchStart(MatchAnalyticData));
			UserAcquisition.Instance.trackEvent(UserAcquisitionEvent.MatchStarted);
			serverConnection.SendAnalyticsData(MatchAnalyticData);
		}
		
		private void HeroSetup(int player1HeroId, int player2HeroId) {
			//	Note to the reader of this code.
			//	Yes, the naming of the hero ids and the faction is confusing.
			//	What you need to keep in mind is that the hero id fields describe
			//	the heroes which are assigned to the faction
			//	and not the heroes assigned to the player.
			//	Slightly counter intuitive, but that's how we have
			//	always done it.

			state.MyHero = playersFaction == Faction.Player1 ? player1HeroId : player2HeroId;
			state.EnemyHero = playersFaction == Faction.Player1 ? player2HeroId : player1HeroId;
		}
		
		/// <summary>
		/// Only clears any selected card and its spawn visuals.
		/// </summary>
		private void SetupLevel() {
			DeselectCard();
		}
		
		/// <summary>
		/// Clears the selection and gives the card button back to the UI. Every path that ends a
		/// drop calls this.
		/// </summary>
		private void ReleaseCard(int cardId) {
			DeselectCard();
			gameplayUI.ReleaseCard(cardId);
		}
		
		void UpdateHeroPowerState(HeroPowerState state) {
			gameplayUI.UpdateHeroPowerState(state);
		}

		/// <summary>
		/// An unknown data id is logged and the spawn is dropped before anything is added to the
		/// state. Otherwise the troop goes into the state first and its view is spawned from it.
		/// </summary>
		public void OnSpawnedTroop(Faction troopFaction, int troopId, GridVector troopPosition, int level, int dataId, int health, int sourceId) {
			UnitData data = designDataContainer.GetDatabaseEntry<UnitData>(dataId);
			if(data == null) {
				logger.ErrorFormat("Server tried to Spawn troop {0} with dataId {1} but no design data was found", troopId, dataId);
				return;
			}

			bool isPlayerFaction = troopFaction == playersFaction;

			var simTroop = state.AddTroop(troopId, data, level, troopPosition, troopFaction);
			
			SimTroopView troopView = viewManager.SpawnTroop(troopId, simTroop, playersFaction, isPlayerFaction, troopPosition, data, level, sourceId, state, gameplayCamera.transform, gameplayCamera);

			bool isShielded = data.Shielded;

			// Uses the last entry of LevelData. A health bar is made only when that entry has
			// hitpoints, and its full health is passed to the UI along with the troop's level.
			var weakestLevelData = data[data.LevelData.Length - 1];
				
			if (weakestLevelData.Hitpoints != null) {
				int weakestFullHealth = weakestLevelData.HitpointsData.Hitpoints;
				gameplayUI.InstantiateHealthBarInWorld(isPlayerFaction, troopId, troopView.healthBarLocator, true, level, isShielded, data.DeployedHero, weakestFullHealth);
				
				// Full health counts as 0 when the current level has no hitpoint data. The bar is
				// corrected only when the reported health differs from full.
				int fullHealth = data[level].HitpointsData == null ? 0 : data[level].HitpointsData.Hitpoints;
				if (health != fullHealth) {
					var normalisedHealth = (float) health / fullHealth;
					gameplayUI.UpdateHealthBar(troopId, normalisedHealth, health, false);
				}
			}

			if (data.DeployedHero) {
				// Worked through: an InitialTimeDelay of 2000 gives a shake intensity of 2000
				// times 0.0005, which is 1.0.
				float intensity = data.InitialTimeDelay * 0.0005f;    // map from milli-seconds to intensity
				gameplayCamera.TriggerSmallShake(intensity);
			}
		}
		
		public void OnShowCountdownClock(Faction faction, GridVector position, int ticks, int elixirCost) {
			Vector3 gridPoint = MapHelper.GridToWorldPosition(position, playersFaction == Faction.Player2);
			// The value is divided by 1000 to get seconds, so 3000 becomes a 3 second clock.
			float durationSeconds = ticks / 1000.0f;
			bool belongsToPlayer = faction == playersFaction;
			gameplayUI.SpawnUnitClockCountdown(gridPoint, belongsToPlayer, durationSeconds);
			
			// The elixir-spent popup is shown only for the local player's own plays that cost
			// something.
			if(belongsToPlayer && elixirCost > 0) {
				gameplayUI.SpawnElixirSpent(gridPoint, elixirCost);
			}
		}
		
		public void OnTowerSpawnedTroops(int towerId) {
			viewManager.OnTowerSpawnsTroops(towerId);
		}

		/// <summary>
		/// Clears the state and only the simulated views, keeping backgrounds and other scenery,
		/// and marks the match as reconnected for analytics.
		/// </summary>
		public void OnRejoinGame() {
			state.Reset();
			viewManager.CleanUpRemainingViews(ViewManager.ViewCleanupOption.SimulatedElementsOnly);
			wasReconnect = true;
		}
		#endregion Level Stuff

		/**
		 * Commands from input to Server:
		 *    The following Methods send the player's action commands to the server to change the simulation state.
		 **/
		private void RequestNewTroop(GridVector gridPosition, int cardId) {
			// The UI updates its available cards as soon as the request is sent, without waiting
			// for the server's reply.
			serverConnection.RequestPlayCard(cardId, gridPosition);
			gameplayUI.UpdateAvailableCards(cardId);
			if(isCurrentCardUnspent) {
				isCurrentCardUnspent = false;
			}
		}

		private void RequestNewTargetedSpell(CardData card, Vector3 worldPosition, UnitSelectionButton.AbilityType playableAbilityType, SpawnRulesData.PlacementType placementType) {
			// The drop point is mapped to the grid and snapped to a valid position for the
			// placement rule. A card ability also updates the hand, while a hero ability only
			// sends its request.
			var requestedGridVector = MapHelper.WorldToGridPosition(worldPosition, playersFaction == Faction.Player2);
			var targetPosition = state.SpawnRules.GetValidPosition(requestedGridVector, placementType, playersFaction);
			if (playableAbilityType == UnitSelectionButton.AbilityType.CardAbility) {
				gameplayUI.UpdateAvailableCards(card.Id);
				serverConnection.RequestPlayCard(card.Id, targetPosition);
			} else {
				serverConnection.RequestHeroAbility(card.Id, targetPosition);
			}
		}
		
		private IEnumerator ResumeGameByPlayingACard(Vector3 worldPosition, int cardId, UnitSelectionButton.AbilityType playableAbilityType) {
			// Sends a resume request with no delay, waits 0.2 seconds, and then handles the drop
			// again through OnLaneDraggedOnto.
			SendResumeRequest(0);
			yield return new WaitForSeconds(0.2f);		//	Let Camera Focus back on player.
			OnLaneDraggedOnto(worldPosition, cardId, playableAbilityType);
		}

		private void OnLaneDraggedOnto(Vector3 worldPosition, int cardId, UnitSelectionButton.AbilityType playableAbilityType) {
			// While paused, only the card the tutorial expects can resume the game. Any other drop
			// falls through to the checks below and is released.
			if(CurrentFlowState == FlowState.Paused && TutorialController.ExpectedCardToResume(cardId)) {
				StartCoroutine(ResumeGameByPlayingACard(worldPosition, cardId, playableAbilityType));
				return;
			}

			if(CurrentFlowState == FlowState.Synchronised) {
				GridVector gridPosition = MapHelper.WorldToGridPosition(worldPosition, playersFaction == Faction.Player2);

				// Only during an unfinished tutorial: the drop snaps to the current step's snap
				// position, and the flag is cleared so that only one drop is affected.
				if (forceSpawnPoint == true && TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile())) {
					var unitSnappingTutorialStep = (IUnitSnappingTutorialStep) TutorialController.Instance.CurrentStepObject;
					gridPosition = new GridVector(unitSnappingTutorialStep.SnapPosition.x, unitSnappingTutorialStep.SnapPosition.y);
					worldPosition = MapHelper.GridToWorldPosition(gridPosition, playersFaction == Faction.Player2);
					forceSpawnPoint = false;
				}

				// A drop is acted on only if it lands on the field, the card id is valid, and the
				// predicted elixir covers the card's cost. Every failure releases the card without
				// any message.
				bool isPositionOnField = state.SpawnRules.IsPositionOnField(gridPosition, playersFaction);

				if (isPositionOnField) {
					if(designDataContainer.IsValidCardId(cardId)) {
						CardData card = designDataContainer.GetDatabaseEntry<CardData>(cardId);
						bool canAffordCard = state.CanAffordCard(card.Cost);
	
						if ( canAffordCard ) {
							// Troops and targeted spells send different requests. Other card types
							// are released without sending anything.
							switch(card.CardType) {
								case CardData.Type.Troop:
									PlayTroopCard(card, worldPosition);
									break;
								case CardData.Type.TargetedSpell:
									RequestNewTargetedSpell(card, worldPosition, playableAbilityType, card.PlacementRule);
									break;
								default:
									ReleaseCard(cardId);
									break;
							}
							ReleaseCard(cardId);
						} else {
							ReleaseCard(cardId); //	Out of Elixir		Release card silently
						}
					} else {
						ReleaseCard(cardId); //	Invalid card		Release card silently
					}
				} else {
					ReleaseCard(cardId); //	Not on field.	Release card silently.
				}
			} else {
				Debug.Log("Not in Sync, can't carry out action");
				ReleaseCard(cardId);
			}
		}

		private void PlayTroopCard(CardData card, Vector3 worldPosition) {

			// Like targeted spells, a troop drop is snapped by the card's placement rule before
			// the request is sent.
			var requestedGridVector = MapHelper.WorldToGridPosition(worldPosition, playersFaction == Faction.Player2);
			var targetPosition = state.SpawnRules.GetValidPosition(requestedGridVector, card.PlacementRule, playersFaction);

			RequestNewTroop(targetPosition, card.Id);
		}

		private void OnLaneInitialTouch(Lane lane, UnityEngine.EventSystems.PointerEventData eventData) {
			// if we have a selected card then this card was triggered by a lane-tap.
			// -> handle same as a normal swipe-down
			UnitSelectionButton selectedButton = gameplayUI.GetSelectedButton();
			if (selectedButton != null) {
				Canvas canvasOfCards = CardDragHandler.FindInParents<Canvas>(selectedButton.gameObject);
				lane.SetCardButton(selectedButton, canvasOfCards.transform, eventData, playersFaction);
			}
		}
		
		private void OnLaneSelected(Vector3 worldPosition) {
			// the eventData is only needed for the touch-dragging, do not pass-in here
			var abilityType = currentlySelectedCard == -1 ? UnitSelectionButton.AbilityType.HeroSpellAbility : UnitSelectionButton.AbilityType.CardAbility;
			OnLaneDraggedOnto(worldPosition, currentlySelectedCard, abilityType);
		}

		/// <summary>
		/// Most values map to a server event in SendTutorialMessage. ForceSpawnPoint only sets a
		/// local flag, and GameStarted, CardPlayed and TowerDestroyed hit the default case and do
		/// nothing there.
		/// </summary>
		public enum TutorialMessage {
			FullyChargeHeroPower,
			StartTimer,
			BotUsesHeroPower,
			ShowTauntGoblins,
			SetupTutorial3DeckOrder,
			KillRemainingTaunters,
			ShowTauntGoblins2,
			SetupTutorial4DeckOrder,
			SetupTutorial5DeckOrder,
			SpawnGoblins,
			KillOwnTroops,
			SpawnGoblins2,
			ForceSpawnPoint,
			GameStarted,
			CardPlayed,
			TowerDestroyed
		}

		public void SendTutorialMessage(TutorialMessage messageType) {
			switch (messageType) {
				case TutorialMessage.FullyChargeHeroPower:
					serverConnection.SendEmptyEvent(Types.Event.TutorialQAFillHeroCharge);
					break;
				case TutorialMessage.StartTimer:
					serverConnection.SendEmptyEvent(Types.Event.TutorialQAStartTimer);
					break;
				case TutorialMessage.BotUsesHeroPower:
					serverConnection.SendEmptyEvent(Types.Event.TutorialQABotUsesHeroPower);
					break;
				case TutorialMessage.ShowTauntGoblins:
					serverConnection.SendEmptyEvent(Types.Event.TutorialQAShowTauntGoblins);
					break;
				case TutorialMessage.SetupTutorial3DeckOrder:
					serverConnection.SendEmptyEvent(Types.Event.TutorialSetup3DeckOrder);
					break;
				case TutorialMessage.SetupTutorial4DeckOrder:
					serverConnection.SendEmptyEvent(Types.Event.TutorialSetup4DeckOrder);
					break;
				case TutorialMessage.SetupTutorial5DeckOrder:
					serverConnection.SendEmptyEvent(Types.Event.TutorialSetup5DeckOrder);
					break;
				case TutorialMessage.KillRemainingTaunters:
					serverConnection.SendEmptyEvent(Types.Event.TutorialKillRemainingTaunters);
					break;
				case TutorialMessage.ShowTauntGoblins2:
					serverConnection.SendEmptyEvent(Types.Event.TutorialQAShowTauntGoblins2);
					break;
				case TutorialMessage.SpawnGoblins:
					serverConnection.SendEmptyEvent(Types.Event.TutorialQASpawnGoblins);
					break;
				case TutorialMessage.SpawnGoblins2:
					serverConnection.SendEmptyEvent(Types.Event.TutorialQASpawnGoblins2);
					break;
				case TutorialMessage.KillOwnTroops:
					serverConnection.SendEmptyEvent(Types.Event.TutorialQAKillOwnTroops);
					break;
				// This message is handled locally: the next valid lane drop will snap to the
				// tutorial position.
				case TutorialMessage.ForceSpawnPoint:
					forceSpawnPoint = true;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Sends both multipliers to the server and keeps the player's own value in the client
		/// state.
		/// </summary>
		public void SendTutorialElixirMultiplierMessage(float playerElixirMultiplier, float botElixirMultiplier) {
			serverConnection.SendTutorialElixirMultiplier(playerElixirMultiplier, botElixirMultiplier);
			state.MyElixirMultiplier = playerElixirMultiplier;
		}

		/// <summary>
		/// Only sends the request. The pause itself happens when the server calls OnGamePaused.
		/// </summary>
		public void SendPauseGameRequest(int delayMs) {
			serverConnection.SendPauseRequest(playersFaction, delayMs);
		}
		
		/// <summary>
		/// Saves the current flow state so resume can restore it, and turns off connection-loss
		/// handling while paused.
		/// </summary>
		private void PauseClientState() {
			FlowStateBeforePause = currentFlowState;
			currentFlowState = FlowState.Paused;
			ignoreConnectionIssues = true;
			
			gameplayUI.OnGameplayPaused();
		}

		public void SendResumeRequest(int delayMs) {
			serverConnection.SendResumeRequest(playersFaction, delayMs);
		}
		
		/// <summary>
		/// Restores the saved flow state, resumes the client state and turns connection-loss
		/// handling back on.
		/// </summary>
		private void ResumeClientState() {
			currentFlowState = FlowStateBeforePause;
			state.Resume();
			ignoreConnectionIssues = false;
			
			gameplayUI.OnGameplayResumed();
		}

		public void NotifyTutorialTimerEnabled() {
			state.NotifyTutorialTimerEnabled();
		}

		public void UpdateGameTimerDisplay() {
			int displayMinutes = 0;
			int displaySeconds = 0;

			// GetTimeDisplay fills the minutes and seconds through ref and returns whether the
			// timer should be visible at all.
			bool shouldShowTimer = state.GetTimeDisplay(ref displayMinutes, ref displaySeconds);
			if(shouldShowTimer) {
				gameplayUI.ShowTimer();
				gameplayUI.UpdateTime(displayMinutes, displaySeconds);
			} else {
				gameplayUI.HideTimer();
			}
		}

		/// <summary>
		/// A debug aid that samples the navigation map on a grid starting at (17.5, 10) with steps
		/// of 25 in x and 20 in y. It draws a 10-unit arrow along each flow direction, blue for the
		/// local faction and red for the enemy, and each line lasts 0.1 seconds.
		/// </summary>
		private void ShowNavDirections(ClientState state, Faction playersFaction, NavMapDebug.HeatMapOverlayMode overlayMode) {
			NavigationMap navMap = NavMapDebug.GetNavMap(overlayMode, state, playersFaction);
			for(float y = 10; y < ZeusSimulation.playingFieldHeight; y += 20) {
				for(float x = 17.5f; x < ZeusSimulation.playingFieldSize; x += 25) {
					GridVector startPos = new GridVector(x, y);
					GridVector directionVec = navMap.CalculateVector(startPos);
					
					GridVector endPos = directionVec.Normalised() * 10;
					bool reversed = playersFaction == Faction.Player2;
					Vector3 worldStart = MapHelper.GridToWorldPosition(startPos, reversed);
					Vector3 worldEnd = MapHelper.GridToWorldPosition(startPos + endPos, reversed);
					
					Debug.DrawLine(worldStart, worldEnd, Color.blue, 0.1f);
				}
			}
			navMap = NavMapDebug.GetNavMap(overlayMode, state, playersFaction.Enemy());
			for(float y = 10; y < ZeusSimulation.playingFieldHeight; y += 20) {
				for(float x = 17.5f; x < ZeusSimulation.playingFieldSize; x += 25) {
					GridVector startPos = new GridVector(x, y);
					GridVector directionVec = navMap.CalculateVector(startPos);
					
					GridVector endPos = directionVec.Normalised() * 10;
					bool reversed = playersFaction == Faction.Player2;
					Vector3 worldStart = MapHelper.GridToWorldPosition(startPos, reversed);
					Vector3 worldEnd = MapHelper.GridToWorldPosition(startPos + endPos, reversed);
					
					Debug.DrawLine(worldStart, worldEnd, Color.red, 0.1f);
				}
			}
		}

		private void UpdateSimulationTicks() {
			TimeSpan timeSinceLastClientUpdate = DateTime.Now - lastClientUpdate;
			// Elapsed milliseconds are divided by the tick length using integer division, then
			// clamped to between 0 and 10. For example, with a 40 ms tick and 130 ms elapsed, 3
			// ticks run and the clock advances 120 ms, so the remaining 10 ms carries over to the
			// next frame.
			int ticks = (int)timeSinceLastClientUpdate.TotalMilliseconds / ActionCommandQueue.TimeDeltaMillis;
			
			ticks = Mathf.Clamp(ticks, 0, 10);

			// After a blast, at least one tick runs even if less than a full tick has passed.
			if(forceCollisionUpdate) {
				if(ticks < 1) {
					ticks = 1;
				}
				
				forceCollisionUpdate = false;
			}
			
			for(int i = 0; i < ticks; ++i) {
				CollisionResolver.DetectCollisions(state);
				CollisionResolver.UpdatePositionsOfCollidedCombatants(state);
				NavMapDebug.WriteToTexture(heatmapOverlayTexture, state, playersFaction, NavMapDebug.HeatMapOverlayMode.GroundHeat);
				if (showNavDirections) {
					ShowNavDirections(state, playersFaction, NavMapDebug.HeatMapOverlayMode.GroundHeat);
				}
			}
			
			// Single-tick combatants such as blasts are removed after the loop, which is why
			// OnBlast forces at least one tick first.
			state.RemoveSingleTickCombatants();
			
			// The clock advances only by whole ticks that were run. When more than 10 ticks are
			// owed, the rest is caught up over later frames instead of being dropped.
			if(ticks > 0) {
				lastClientUpdate += new TimeSpan(0, 0, 0, 0, ticks * ActionCommandQueue.TimeDeltaMillis);
			}
		}

		public void NotifyInvalidHeroPowerRequest() {
		}

		public void OnSyncTicks(int ticks) {
			state.SyncTimerTicks(ticks);
		}

		/// <summary>
		/// Counts hero ability uses separately for the local player and the opponent.
		/// </summary>
		public void OnHeroAbilityUsed(HeroAbilityUsed msg) {
			if (msg.Faction == playersFaction) {
				MatchAnalyticData.heroAbilityUsed++;
			} else {
				MatchAnalyticData.opponentHeroAbilityUsed++;
			}
		}

		#region ISimulationEventHandler implementation

		public void OnTaunt(TauntResponse msg) {
			// A stored player preference turns off all incoming taunts. When it is set, nothing is
			// shown.
			if(PlayerPrefsHelper.ReadBool(TauntTypeExtensions.PLAYER_PREFS_KEY, false)) { return; }

			TauntType type = (TauntType)msg.Id;
			if(type.IsError()) {
				gameplayUI.ShowTauntError(type);
			} else {
				// The hero shown beside the taunt is picked by the faction that sent it.
				int heroId = msg.Faction == playersFaction ? state.MyHero : state.EnemyHero;
				gameplayUI.ShowTaunt(type, msg.Faction, heroId);
			}
		}

		#endregion
		
		public void OnTowerActivated(int towerId) {
			viewManager.ActivateTower(towerId);
			gameplayUI.UpdateTowerActivation();
		}

		public void OnCastleActivated(int castleId) {
			viewManager.ActivateCastle(castleId);
		}

		/// <summary>
		/// The blast is added to the state as a combatant that lasts one tick, and the next frame
		/// is forced to run a collision tick so it can push nearby combatants.
		/// </summary>
		public void OnBlast(Faction faction, GridVector position, GridVector radius, GridVector knockBackRadius, float mass, CollisionResolver.CollisionLayer layer) {
			BlastEntity blast = new BlastEntity(faction, position, radius, knockBackRadius, mass, layer);
			state.AddSingleTickCombatant(blast);
			forceCollisionUpdate = true;

			if(mass >= blastMassToTriggerShake) {
				gameplayCamera.TriggerSmallShake();
			}
		}

		/// <summary>
		/// Sent when a tower upgrade button is pressed; SetupTowerButtons hands this method to the
		/// UI as the callback.
		/// </summary>
		public void RequestTowerUpgrade(int towerId, int pathId) {
			serverConnection.RequestTowerUpgrade(towerId, pathId);
		}
		
		//	check both the side clash and the first intro sequence is finished
		private void OnSideClashEnded() {
			sideClashEnded = true;
			if(introEnded) {
				SetupTowerButtons();
			}
		}
		private void OnCameraIntroEnded() {
			introEnded = true;
			if(sideClashEnded) {
				SetupTowerButtons();
			}
		}

		/// <summary>
		/// Takes the tower views owned by the player and gives them to the UI together with the
		/// upgrade request callback.
		/// </summary>
		private void SetupTowerButtons() {
			List<SimTowerView> playerTowerViews = viewManager.TowerViews
				.Select(towerViewKvp => towerViewKvp.Value as SimTowerView)
				.Where(towerView => towerView.IsOwnedByPlayer).ToList();
			gameplayUI.SetupTowerButtons(playerTowerViews, RequestTowerUpgrade);
		}

		public void OnTowerUpgrade(int towerId, int durationMillis) {
			// When the timer ends, the UI calls the view manager's remove method, which clears the
			// upgrade effect started on the next line.
			gameplayUI.ShowTowerUpgradeTimer(towerId, durationMillis, viewManager.RemoveTowerUpgradeEffect);
			viewManager.ShowTowerUpgradeEffect(towerId);
		}

		/// <summary>
		/// Only tells the game-over screen that the game has finished. OnClientDisconnected calls
		/// it once the match is already over or disconnected.
		/// </summary>
		public void OnGameFinished() {
			gameplayUI.gameOverUi.NotifyGameFinished();
		}
		#endregion Methods
	}
}
