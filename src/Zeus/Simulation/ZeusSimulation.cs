/*
 * Runs one match as a tick-driven simulation on top of ActionCommandQueue. Setup goes in this
 * order: the constructor, then SetPlayerHeroes (CreateLevel reads the hero ids), then CreateLevel
 * to build obstacles and nav maps, then SpawnInitial to place towers, and SetPlayerDecks to deal
 * cards. Reset replaces the shared ZeusGameState, so level setup placed before it is lost. Queued
 * commands reach ExecuteActionCommand, which spends cards, spawns troops or casts spells into the
 * state. UpdateSimulation resolves combat, ticks the state and drains deferred spawns, and every
 * change is reported to the ICombatEventListener.
 */
using System;
using System.Collections.Generic;
using ZeusServer.ZeusSimulation.Rules;
using System.Linq;
using Zeus.Messaging;
using Zeus.Simulation.Data;
using Zeus.Simulation.Navigation;
using ZeusServer.GameServer.Sockets;
using ZeusServer.ZeusSimulation.Navigation;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	public class ZeusSimulation : ActionCommandQueue
	{
		/// <summary>
		/// Shared across every simulation instance and used for the pause, spawn and error messages
		/// below.
		/// </summary>
		static private readonly log4net.ILog logger = log4net.LogManager.GetLogger (typeof(ZeusSimulation));
		/// <summary>
		/// Width in grid units. CreateNewState puts Player1's baseline at x = 0 and Player2's at x
		/// = 999. GetZone centres its bridge band of x 475 to 524 on x = 500.
		/// </summary>
		public static readonly int playingFieldSize = 1000;
		/// <summary>
		/// GetZone splits upper and lower lanes at y = 240, which is half of this height.
		/// </summary>
		public static readonly int playingFieldHeight = 480;
		readonly IDesignDataLite designData;
		readonly int gameDataID;
		/// <summary>
		/// Replaced wholesale by CreateNewState, so nothing should keep a reference across Reset.
		/// </summary>
		ZeusGameState state;
		readonly CombatResolver combatResolver = new CombatResolver ();
		readonly ICombatEventListener combatListener;
		/// <summary>
		/// Filled once in the constructor with 100 values. Each faction walks through it with its
		/// own RandomIndex in GetRandomNumber.
		/// </summary>
		int[] randomNumbers;
		public int Player1HeroId { get; set; }
		public int Player2HeroId { get; set; }
		/// <summary>
		/// Scratch list reused by SpawnTroops to hold one spawn group. It is cleared at the end of
		/// each call.
		/// </summary>
		readonly List<SimTroop> troopBuffer = new List<SimTroop> ();
		/// <summary>
		/// Keyed by the attacking faction: the objectives read from Player1's obstacles are stored
		/// under Player2, and the reverse. Both keys exist only after CreateLevel has run for both
		/// factions.
		/// </summary>
		readonly Dictionary<Faction, List<GridVector>> factionToObjectivePositions = new Dictionary<Faction, List<GridVector>> ();
		private readonly INavMapDefiner mapDefiner = new DiagonalMapDefiner ();

		bool towersDisabled;
		bool simulationPaused;

		public bool IsSimulationPaused ()
		{
			return simulationPaused;
		}

		/// <summary>
		/// Order matters: the random table is filled and a fresh state is built before the
		/// tower-death callback is wired to the combat resolver.
		/// </summary>
		public ZeusSimulation (IDesignDataLite designData, int gameDataID, ICombatEventListener listener)
		{
			this.designData = designData;
			this.gameDataID = gameDataID;
			this.combatListener = listener;
			GenerateRandomNumbers ();
			CreateNewState ();
			RegisterCallbacks ();
		}

		public ICombatEventListener CombatEventListener {
			get { return combatListener; }
		}

		private void RegisterCallbacks ()
		{
			combatResolver.onTowerDeath += OnTowerDeath;
		}

		/// <summary>
		/// Removes the dead tower's position from the target list of the faction that attacks it,
		/// using the same enemy-keyed layout that CreateObstacleMap built. The indexer lookup
		/// throws if CreateLevel has not populated that key yet.
		/// </summary>
		private void OnTowerDeath (GridVector position, Faction towerFaction, ObstacleData.Type obstacleType)
		{
			List<GridVector> objectivePositions = factionToObjectivePositions[towerFaction.Enemy ()];
			if (objectivePositions.Contains (position)) {
				objectivePositions.Remove (position);
			}
			GetSpawnRules ().NotifyTowerDied (towerFaction, obstacleType);
		}

		/// <summary>
		/// Builds a new state from the configured GameData and fixes each faction's baseline at
		/// opposite edges of the field.
		/// </summary>
		void CreateNewState ()
		{
			GameData gameData = designData.GetDatabaseEntry<GameData> (gameDataID);
			state = new ZeusGameState (gameData);
			FactionData p1 = state.GetFaction (Faction.Player1);
			FactionData p2 = state.GetFaction (Faction.Player2);
			p1.BaseLineX = 0;
			p2.BaseLineX = playingFieldSize - 1;
		}

		/// <summary>
		/// Discards the old state entirely, then marks the game started and restores each faction's
		/// starting health and card currency from GameData.
		/// </summary>
		public override void Reset ()
		{
			GameData gameData = designData.GetDatabaseEntry<GameData> (gameDataID);
			CreateNewState ();
			state.NotifyGameStarted ();
			ResetFaction (Faction.Player1, gameData.StartingHealth, gameData.StartingCardCurrency);
			ResetFaction (Faction.Player2, gameData.StartingHealth, gameData.StartingCardCurrency);
		}

		/// <summary>
		/// The maps are looked up in AllMaps by hero id, so Player1HeroId and Player2HeroId must be
		/// set first. GenerateNavMaps needs both factions' objective lists, so it runs last.
		/// </summary>
		public void CreateLevel (ZeusMatchProperties properties)
		{
			HeroData heroPlayer1 = designData.AllHeroes.Find (x => x.Id == Player1HeroId);
			HeroData heroPlayer2 = designData.AllHeroes.Find (x => x.Id == Player2HeroId);
			CreateObstacleMap (designData.AllMaps [Player1HeroId].ObstacleItems, Faction.Player1, heroPlayer1, properties);
			CreateObstacleMap (designData.AllMaps [Player2HeroId].ObstacleItems, Faction.Player2, heroPlayer2, properties);
			GenerateNavMaps ();
		}

		public ZeusGameState GetZeusState ()
		{
			return state;
		}

		public SpawnRules GetSpawnRules ()
		{
			return GetZeusState ().GetSpawnRules ();
		}

		public FactionData GetFaction (Faction faction)
		{
			return state.GetFaction (faction);
		}

		/// <summary>
		/// Returns a refused ElixirSpent with 0 extra ticks when the faction has no data. Otherwise
		/// it defers to the private overload that checks currency and the grace period.
		/// </summary>
		public ElixirSpent SpendCardCurrencyForType (Faction faction, int id)
		{
			FactionData factionData = state.GetFaction (faction);
			return factionData == null ? new ElixirSpent (false, 0) : SpendCardCurrencyForType (factionData, faction, id);
		}

		public ElixirSpent TryCastHeroAbility (Faction faction)
		{
			FactionData factionData = state.GetFaction (faction);
			return factionData == null ? new ElixirSpent (false, 0) : TrySpentHeroPower (factionData, faction);
		}

		/// <summary>
		/// A cast succeeds in two cases: when charge is full, or when the shortfall is below the
		/// grace period counted in ticks. In the grace case the charge becomes negative by the
		/// shortfall, and the shortfall is returned so the caller can account for it. For example,
		/// max 100, accumulated 95, grace 1000 ms and 100 ms ticks give 10 ticks; 5 &lt; 10, so
		/// charge becomes -5 and the result is (true, 5). Every path reports the charge to the
		/// listener.
		/// </summary>
		public ElixirSpent TrySpentHeroPower (FactionData factionData, Faction faction)
		{
			if (factionData.IsHeroDeployed)
			{
				combatListener.OnInteractiveCardChargeUpdate ( factionData.SpellChargeAccumulated, factionData.MaxSpellCharge, faction, HeroPowerState.NotAvailable);
				return new ElixirSpent (false, 0);
			}
			if (factionData.SpellChargeAccumulated >= factionData.MaxSpellCharge)
			{
				factionData.SpellChargeAccumulated = 0;
				HeroPowerState state = factionData.IsHeroDeployed && !factionData.chargeWhilstDeployed ? HeroPowerState.Unavailable : HeroPowerState.Available;
				combatListener.OnInteractiveCardChargeUpdate (factionData.SpellChargeAccumulated, factionData.MaxSpellCharge, faction, state );
				return new ElixirSpent (true, 0);
			}

			int missingCharge = factionData.MaxSpellCharge - factionData.SpellChargeAccumulated;
			// check if we are missing less ticks than the grace period gives.
			GameData gameData = designData.GetDatabaseEntry<GameData> (gameDataID);
			// The shortfall is measured in charge units and compared directly with this tick
			// count.
			int gracePeriodTicks = (int) (gameData.HeroAbilityGracePeriod / ActionCommandQueue.TimeDeltaMillis);
			if (missingCharge < gracePeriodTicks)
			{
				// own "missing ticks" to get to ready state and then return casting true with the "missing" ticks.
				factionData.SpellChargeAccumulated -= factionData.MaxSpellCharge;
				HeroPowerState state = factionData.IsHeroDeployed && !factionData.chargeWhilstDeployed ? HeroPowerState.Unavailable : HeroPowerState.Available;
				combatListener.OnInteractiveCardChargeUpdate (factionData.SpellChargeAccumulated, factionData.MaxSpellCharge, faction, state);
				return new ElixirSpent (true, missingCharge);
			}
			HeroPowerState state2 = factionData.IsHeroDeployed && !factionData.chargeWhilstDeployed ? HeroPowerState.Unavailable : HeroPowerState.Available;
			combatListener.OnInteractiveCardChargeUpdate (factionData.SpellChargeAccumulated, factionData.MaxSpellCharge, faction,state2 );
			return new ElixirSpent (false, 0);
		}

		/// <summary>
		/// Returns the first matching plot in AllPlots enumeration order, or null when none has
		/// that type and faction.
		/// </summary>
		public SimPlot GetPlotOfType (ObstacleData.Type t, Faction faction)
		{
			foreach (var simPlot in state.AllPlots.Values)
			{
				if (simPlot.ObstacleDefinition.ObstacleType == t &&
					simPlot.faction == faction)
				{
					return simPlot;
				}
			}
			return null;
		}

		/// <summary>
		/// Both decks are built with the same hand size, shuffle flag and hero-card flag.
		/// </summary>
		public void SetPlayerDecks (
			CardReference[] player1Deck, 
			CardReference[] player2Deck, 
			int handSize, 
			bool shuffle, 
			int player1HeroId, 
			int player2HeroId, 
			int player1HeroLevel, 
			int player2HeroLevel,
			bool addHeroCard)
		{
			SetDeckFromIds (GetFaction (Faction.Player1), player1Deck, handSize, shuffle, player1HeroId, player1HeroLevel, addHeroCard);
			SetDeckFromIds (GetFaction (Faction.Player2), player2Deck, handSize, shuffle, player2HeroId, player2HeroLevel, addHeroCard);
		}

		// Design data lite

		public JsonDataType GetDatabaseEntry<JsonDataType> (int id) where JsonDataType : JsonData
		{
			return designData.GetDatabaseEntry<JsonDataType> (id);
		}

		public enum Zone
		{
			UpperPlayer1,
			LowerPlayer1,
			UpperBridge,
			LowerBridge,
			UpperPlayer2,
			LowerPlayer2
		}


		/// <summary>
		/// Lanes split at y &lt; 240 and columns at x &lt; 475 and x &lt; 525. For example, (500,
		/// 300) falls in UpperBridge and (100, 10) in LowerPlayer1.
		/// </summary>
		public static Zone GetZone (GridVector position)
		{
			return position.y < 240 ? position.x < 475 ? Zone.LowerPlayer1 : position.x < 525 ? Zone.LowerBridge : Zone.LowerPlayer2 : position.x < 475 ? Zone.UpperPlayer1 : position.x < 525 ? Zone.UpperBridge : Zone.UpperPlayer2;
		}

		/// <summary>
		/// A direct attack is allowed within one zone, or between the upper and lower zones of the
		/// same player half. A bridge zone only matches itself.
		/// </summary>
		public static bool BeelineAttacksAllowed (Zone attacker, Zone target)
		{
			if (attacker == target) return true;
			if (attacker == Zone.UpperPlayer1 && target == Zone.LowerPlayer1) return true;
			if (attacker == Zone.LowerPlayer1 && target == Zone.UpperPlayer1) return true;
			if (attacker == Zone.UpperPlayer2 && target == Zone.LowerPlayer2) return true;
			if (attacker == Zone.LowerPlayer2 && target == Zone.UpperPlayer2) return true;
			return false;
		}

		/// <summary>
		/// True when a zone in either player's half targets the bridge zone on its own upper or
		/// lower side.
		/// </summary>
		public static bool BridgeTargeting (Zone attacker, Zone target)
		{
			if (attacker == Zone.UpperPlayer1 && target == Zone.UpperBridge) return true;
			if (attacker == Zone.LowerPlayer1 && target == Zone.LowerBridge) return true;
			if (attacker == Zone.UpperPlayer2 && target == Zone.UpperBridge) return true;
			if (attacker == Zone.LowerPlayer2 && target == Zone.LowerBridge) return true;
			return false;
		}

		/// <summary>
		/// The allowed pairs mirror each other by faction. A bridge attacker may target its own
		/// faction's half on the same side, and an attacker in the enemy half may target the bridge
		/// on the same side. An Unassigned faction always gets false.
		/// </summary>
		public static bool NavMapReversalAllowed (Zone attacker, Zone target, Faction attackerFaction)
		{
			if (attackerFaction == Faction.Player1)
			{
				if (attacker == Zone.UpperBridge && target == Zone.UpperPlayer1) return true;
				if (attacker == Zone.LowerBridge && target == Zone.LowerPlayer1) return true;
				if (attacker == Zone.UpperPlayer2 && target == Zone.UpperBridge) return true;
				if (attacker == Zone.LowerPlayer2 && target == Zone.LowerBridge) return true;
			}
			if (attackerFaction == Faction.Player2)
			{
				if (attacker == Zone.UpperBridge && target == Zone.UpperPlayer2) return true;
				if (attacker == Zone.LowerBridge && target == Zone.LowerPlayer2) return true;
				if (attacker == Zone.UpperPlayer1 && target == Zone.UpperBridge) return true;
				if (attacker == Zone.LowerPlayer1 && target == Zone.LowerBridge) return true;
			}
			return false;
		}

		#region ActionCommands
		/// <summary>
		/// While paused nothing advances, though commands still reach ExecuteActionCommand, so a
		/// resume command can still be handled. Deferred spawns queued during this tick are placed
		/// after combat and the state tick. They are skipped if the tick ends the game, and they
		/// may be placed anywhere rather than only in territory.
		/// </summary>
		protected override void UpdateSimulation ()
		{
			if (simulationPaused) return;
			combatResolver.ResolveCombat (this, combatListener, state);
			bool gameEnded = state.Tick (combatListener);
			if (gameEnded)
				return;
			while (state.DeferredTroopSpawns.Count > 0)
			{
				var queuedSpawn = state.DeferredTroopSpawns.Dequeue ();
				UnitData data = designData.GetDatabaseEntry<UnitData> (queuedSpawn.Id);
				SpawnTroops (queuedSpawn.Faction, queuedSpawn.Level, data, queuedSpawn.Count, queuedSpawn.Position, queuedSpawn.SourceId, queuedSpawn.ElixerCost, SpawnRulesData.PlacementType.Anywhere);
			}
		}

		/// <summary>
		/// Command types not listed here are ignored without any response.
		/// </summary>
		protected override void ExecuteActionCommand (ActionCommand command)
		{
			switch (command.GetActionType ())
			{
				case ActionCommand.Type.SpawnTroop:
					PerformSpawnTroopAction ((PlayTroopCardAction)command);
					break;
				case ActionCommand.Type.CastTargetedSpell:
					PerfromCastTargetedSpellAction ((PlaySpellCardAction)command);
					break;
				case ActionCommand.Type.ReturnCardToDeck:
					PerformReturnCardToDeckAction ((ReturnCardToDeckAction)command);
					break;
				case ActionCommand.Type.PauseGameplay:
					PerformPauseSimulation ((PauseSimulationAction)command);
					break;
				case ActionCommand.Type.ResumeGameplay:
					PerformUnpauseSimulation ((ResumeSimulationAction)command);
					break;
			}
		}

		/// <summary>
		/// Idempotent: a second pause does nothing and does not notify the listener again.
		/// </summary>
		void PerformPauseSimulation (PauseSimulationAction command)
		{
			if (simulationPaused)
				return;
			simulationPaused = true;

			logger.WarnFormat ("Simulation PAUSED");
			combatListener.OnGamePaused ();
		}

		/// <summary>
		/// Only a real transition from paused notifies the listener.
		/// </summary>
		void PerformUnpauseSimulation (ResumeSimulationAction command)
		{
			if (!simulationPaused)
				return;
			simulationPaused = false;

			logger.WarnFormat ("Simulation RESUMED");
			combatListener.OnGameResumed ();
		}

		void PerformReturnCardToDeckAction (ReturnCardToDeckAction command)
		{
			ReturnCardToDeck (combatListener, command.faction, command.cardID);
		}

		/// <summary>
		/// When drawCard is set, the spell came from the hand and a replacement is drawn. Otherwise
		/// it is reported to the listener as a hero ability use.
		/// </summary>
		void PerfromCastTargetedSpellAction (PlaySpellCardAction command)
		{
			CastTargetedSpellFromCard (command.faction, command.cardData.Id, command.level, command.position);
			if (command.drawCard)
			{
				DrawnNewCard (command.faction);
			}
			else
			{
				combatListener.OnHeroAbilityUsed (command.cardData.Id, command.faction, command.level);
			}
		}

		/// <summary>
		/// The card must be in the faction's hand and be a troop card. Otherwise the command is
		/// logged and dropped without drawing. The spawn level comes from the card's Levels entry
		/// at the held card level.
		/// </summary>
		private void PerformSpawnTroopAction (PlayTroopCardAction command)
		{
			FactionData factionData = GetFaction (command.faction);
			List<CardReference> hand = factionData.Hand;
			CardReference cardRef = hand.FirstOrDefault (c => c.Id == command.cardData.Id);
			if (cardRef == null)
			{
				logger.ErrorFormat ("Player {0} tried to spawn card {1} but its not in his hand {2}", command.faction, command.cardData.Id, string.Join (",", hand.Select (c => c.Id.ToString ()).ToArray ()));
				return;
			}

			if (cardRef.data.CardType != CardData.Type.Troop)
			{
				logger.ErrorFormat ("Broken Action command. Tried to spawn card via spawn troop that is not a troop");
				return;
			}
			UnitData unitData = this.designData.GetDatabaseEntry<UnitData> (cardRef.data.CardId);
			ActionResponse response = SpawnTroops (command.faction, cardRef.data.Levels[cardRef.Level].SpawnLevel, unitData, 
				cardRef.data.SpawnAmount, command.position, 0, cardRef.data.Cost, SpawnRulesData.PlacementType.SpawnInTerritory);
			if (response == ActionResponse.Okay)
			{
				// The secondary group spawns at the same spot with source 0 and cost 0, so any
				// countdown clock for it shows no elixir cost.
				if (cardRef.data.SecondarySpawnAmount > 0)
				{
					UnitData unitSecondaryData = this.designData.GetDatabaseEntry<UnitData> (cardRef.data.SecondaryCardId);
					int sourceId = 0;
					int elixerCost = 0;
					SpawnTroops (command.faction, cardRef.data.Levels[cardRef.Level].SecondarySpawnLevel, unitSecondaryData, 
						cardRef.data.SecondarySpawnAmount, command.position, sourceId, elixerCost, SpawnRulesData.PlacementType.SpawnInTerritory);
				}
				DrawnNewCard (command.faction);
			}
			else
			{
				// A card is drawn on this path as well. The listener is also told to refresh the
				// deck.
				DrawnNewCard (command.faction);
				if (combatListener != null)
				{
					combatListener.UpdatePlayerDeck (command.faction);
				}
			}
		}
		#endregion

		/// <summary>
		/// Uses an unseeded System.Random, so the table differs between simulation instances.
		/// </summary>
		private void GenerateRandomNumbers ()
		{
			System.Random rand = new System.Random();
			const int randomMax = 100;
			randomNumbers = new int[randomMax];
			for (int i = 0; i < randomMax; ++i) {
				randomNumbers[i] = rand.Next();
			}
		}

		/// <summary>
		/// Only layer-0 items owned by faction f are built. Tower types become SimPlots, enemy
		/// objectives become nav objectives, and everything else goes through AddCastle. The
		/// objective list is stored under f's enemy.
		/// </summary>
		private void CreateObstacleMap (MapData.MapItem[] obstacles, Faction f, HeroData hero, ZeusMatchProperties properties)
		{
			List<GridVector> objectivePositions = new List<GridVector> (obstacles.Length);

			foreach (MapData.MapItem item in obstacles)
			{
				if (item.layerId != 0)
					continue;

				ObstacleData obstacle = designData.GetDatabaseEntry<ObstacleData>(item.obstacleId);
				if (obstacle == null || obstacle.Faction != f)
					continue;

				logger.Debug ("Spawning : " + obstacle.ObstacleType + "with id: " + obstacle.Id + " for " + f.GetName());

				//Actual position
				GridVector gridPos = new GridVector(item.x, item.y);
				// With a field size of 1000 the plot size is 1 and halfway is 0, so the in-game
				// position equals the map grid position. For example, item (12, 30) stays at (12,
				// 30).
				int plotSize = playingFieldSize / 1000;
				int halfway = plotSize / 2;
				GridVector plotHalfway = new GridVector(halfway, halfway);
				GridVector ingamepos = (gridPos* plotSize) + plotHalfway;

				//The simulation Id we want for this item.
				int newId = state.IssueID();

				SimObstacle buildItem = null;
				int towerId = 0;
				// Default skin for tower types that match none of the three branches below.
				string towerSkin = "Bow Tower 1";
				if (obstacle.ObstacleType.IsFrontTower())
				{
					towerId = hero.FrontTowerId;
					towerSkin = hero.FrontTowerViewPrefab;
				}
				else if (obstacle.ObstacleType == ObstacleData.Type.TowerPlotBackTop)
				{
					towerId = hero.BackTowerId;
					towerSkin = hero.BackTowerTopViewPrefab;
				}
				else if (obstacle.ObstacleType == ObstacleData.Type.TowerPlotBackBottom)
				{
					towerId = hero.BackTowerId;
					towerSkin = hero.BackTowerBottomViewPrefab;
				}
				if (obstacle.ObstacleType.IsTower())
				{
					buildItem = new SimPlot(this, newId, ingamepos, obstacle, false, towerId, towerSkin);
					state.AllPlots[newId] = (SimPlot) buildItem;
				}
				else if (obstacle.IsEnemyObjective)
				{
					buildItem = new SimObstacle(this, newId, obstacle, 0, obstacle.Faction, ingamepos);
					state.NavObjectives[newId] = buildItem;
				}
				else
				{
					int heroLevel = 0;
					// Only the Castle type gets the match's hero level. Other obstacles in this
					// branch are built at level 0.
					if (obstacle.ObstacleType == ObstacleData.Type.Castle)
					{
						heroLevel = properties.GetHeroLevel (f);
					}
					buildItem = new SimObstacle (this, newId, obstacle, heroLevel, obstacle.Faction, ingamepos);
					state.AddCastle (buildItem);
				}

				if (obstacle.IsEnemyObjective)
				{
					objectivePositions.Add (ingamepos);
				}
			}

			factionToObjectivePositions [f.Enemy ()] = objectivePositions;
		}

		/// <summary>
		/// Plot ownership and listener notifications happen first. Towers are then spawned on front
		/// and back plots using the tower ids and levels from the match properties.
		/// </summary>
		public void SpawnInitial (ZeusMatchProperties properties)
		{
			SetupPlotOwnership ();

			foreach (var simplot in state.AllPlots.Values)
			{
				int towerId = -1;
				int cardLevel = 1;
				if (simplot.ObstacleDefinition.ObstacleType.IsFrontTower ())
				{
					towerId = properties.getFrontTowerID (simplot.faction);
					cardLevel = properties.getFrontTowerLevel (simplot.faction);
				}
				else if (simplot.ObstacleDefinition.ObstacleType.IsBackTower ())
				{
					towerId = properties.getBackTowerID (simplot.faction);
					cardLevel = properties.getBackTowerLevel (simplot.faction);
				}
				else
				{
					continue;
				}

				if (towersDisabled)
				{
					continue;
				}
				CardData towerCardData = designData.GetDatabaseEntry<CardData> (towerId);
				// The referenced card must exist and be a Tower card. Its CardId, not the card's
				// own id, selects the TowerData that SpawnTower loads.
				if (towerCardData == null || towerCardData.CardType != CardData.Type.Tower)
				{
					logger.Error ("Failed to spawn tower: " + towerCardData);
					continue;
				}

				SpawnTower (simplot.faction, towerCardData.CardId, cardLevel, simplot.position, simplot.id, simplot.Skin);
				GetSpawnRules ().NotifyTowerSpawned (simplot.faction, simplot.ObstacleDefinition.ObstacleType);
			}

			// After all towers have been spawned, their links need to be setup
			foreach (var stower in state.AllTowers.Values)
			{
				// Linking is a second pass because a back tower needs its front tower to exist
				// already.
				if (stower.BackTowerRules != null)
				{
					stower.BackTowerRules.LinkWithFrontTower (this);
				}
			}

			// Castles with back-tower rules are linked the same way and additionally flagged as
			// hero towers.
			foreach (var castle in state.AllCastles.Values)
			{
				if (castle.BackTowerRules != null)
				{
					castle.BackTowerRules.LinkWithFrontTower (this);
					castle.BackTowerRules.HeroTower = true;
				}
			}

		}

		/// <summary>
		/// The two hero ids are stored for CreateLevel. Each faction's hero level and hero spell id
		/// are set on the current state, so a later Reset loses them.
		/// </summary>
		public void SetPlayerHeroes (int player1HeroId, int player2HeroId, int player1HeroLevel, int player2HeroLevel)
		{
			Player1HeroId = player1HeroId;
			Player2HeroId = player2HeroId;

			logger.InfoFormat ("Player1Hero: {0}, Player2Hero: {1}, Player1HeroLevel: {2}, Player2HeroLevel: {3}",
				player1HeroId, player2HeroId, player1HeroLevel, player2HeroLevel);


			HeroData heroPlayer1 = designData.AllHeroes.Find (x => x.Id == player1HeroId);
			HeroData heroPlayer2 = designData.AllHeroes.Find (x => x.Id == player2HeroId);
			FactionData p1 = state.GetFaction (Faction.Player1);
			p1.HeroLevel = player1HeroLevel;
			p1.HeroSpellId = heroPlayer1.EnableSpell;

			FactionData p2 = state.GetFaction (Faction.Player2);
			p2.HeroLevel = player2HeroLevel;
			p2.HeroSpellId = heroPlayer2.EnableSpell;
		}

		/// <summary>
		/// Only announces each hero's spell card and level to the listener. No state is changed
		/// here.
		/// </summary>
		public void SpawnHeroPowers (int player1HeroId, int player2HeroId, int player1HeroLevel, int player2HeroLevel)
		{
			HeroData heroPlayer1 = designData.AllHeroes.Find (x => x.Id == player1HeroId);
			HeroData heroPlayer2 = designData.AllHeroes.Find (x => x.Id == player2HeroId);
			combatListener.OnInteractiveCardSpawned (Faction.Player1, heroPlayer1.EnableSpell, player1HeroLevel);
			combatListener.OnInteractiveCardSpawned (Faction.Player2, heroPlayer2.EnableSpell, player2HeroLevel);
		}

		/// <summary>
		/// When the deck is not empty, this advances the faction's index into the shared random
		/// table. The listener is then given the faction's NextCard after the draw, which is not
		/// necessarily the card just drawn. A null draw is logged but does not stop the
		/// notification.
		/// </summary>
		private void DrawnNewCard (Faction faction)
		{
			FactionData factionData = GetFaction (faction);
			GetRandomNumber(factionData.Deck.Count, factionData);
			CardReference newCardRef = factionData.DrawFromDeck ();
			if (newCardRef == null)
			{
				logger.Error("Drawn a null card in to the hand");
			}

			if (combatListener != null)
			{
				combatListener.OnDrawnCard(factionData.NextCard.data, faction, factionData.NextCard.Level);
			}
		}

		/// <summary>
		/// Rebuilds each faction's plot list from the plots' obstacle definitions. Castles go into
		/// each faction's Bases, and every plot, castle and nav objective is announced to the
		/// listener. Plots with any other faction are announced but owned by no one.
		/// </summary>
		private void SetupPlotOwnership ()
		{
			FactionData factionOne = GetFaction (Faction.Player1);
			FactionData factionTwo = GetFaction (Faction.Player2);
			factionOne.ClearPlots();
			factionTwo.ClearPlots();
			foreach (var plot in state.AllPlots.Values)
			{
				if (plot.ObstacleDefinition.Faction == Faction.Player1)
				{
					factionOne.AddPlot (plot);
				}
				else if (plot.ObstacleDefinition.Faction == Faction.Player2)
				{
					factionTwo.AddPlot (plot);
				}
				if (combatListener != null)
				{
					combatListener.OnSpawnedPlot (plot);
				}
			}

			foreach (var plot in state.AllCastles.Values)
			{
				switch (plot.ObstacleDefinition.Faction)
				{
					case Faction.Player1:
						factionOne.Bases.Add (plot);
						break;
					case Faction.Player2:
						factionTwo.Bases.Add (plot);
						break;
				}
				if (combatListener != null)
				{
					combatListener.OnSpawnBaseItem (plot);
				}
			}

			foreach (var navObjective in state.NavObjectives.Values)
			{
				if (combatListener != null)
				{
					combatListener.OnSpawnBaseItem (navObjective);
				}
			}
		}

		/// <summary>
		/// Resets health, card currency and plot ownership only. Deck, hand and troops are left to
		/// other setup calls.
		/// </summary>
		private void ResetFaction (Faction faction, int startingHealth, float startingCardCurrency)
		{
			FactionData factionData = state.GetFaction (faction);
			factionData.Health = startingHealth;
			factionData.CardCurrency = startingCardCurrency;
			factionData.ClearPlots ();
		}

		/// <summary>
		/// Each CardReference in the input array has its data filled in place. Ids with no card
		/// data are logged and left out. The optional hero card is appended before shuffling, so it
		/// can land anywhere. The hand is cleared and handSize + 1 cards are drawn; for example,
		/// handSize 4 gives five draws.
		/// </summary>
		private void SetDeckFromIds (FactionData faction, CardReference[] cards, int handSize, bool shuffle, int heroId, int heroLevel, bool addHeroCard)
		{
			int count = cards.Length;
			List<CardReference> newDeck = new List<CardReference>();

			for (int i = 0; i < count; i++)
			{
				CardReference cardRef = cards [i];
				cardRef.data = designData.GetDatabaseEntry<CardData> (cardRef.Id);
				if (cardRef.data == null)
				{
					logger.Error ("Could not find card data for cardID: " + cardRef.Id);
					continue;
				}
				newDeck.Add(cardRef);
			}

			if (addHeroCard)
			{
				int heroCardId = designData.GetDatabaseEntry<HeroData> (heroId).SpawnHeroCardId;
				CardReference heroCard = new CardReference () { Id = heroCardId, Level = heroLevel, Qty = 1, data = designData.GetDatabaseEntry<CardData> (heroCardId)};

				newDeck.Add (heroCard);
			}

			faction.Deck = shuffle ? ShuffleDeck (newDeck) : newDeck;

			faction.ClearHand ();
			for (int i = 0; i < handSize + 1; i++)
			{ 
				faction.DrawFromDeck ();
			}
		}

		/// <summary>
		/// An in-place Fisher-Yates shuffle that returns the same list. For example, with 3 cards
		/// it first swaps slot 2 with a random slot 0 to 2, then slot 1 with slot 0 or 1. It uses
		/// its own unseeded Random, not the per-faction table.
		/// </summary>
		List<CardReference> ShuffleDeck (List<CardReference> deck)
		{
			System.Random rand = new System.Random();
			int n = deck.Count;
			while(n > 1)
			{
				n--;
				int k = rand.Next(n + 1);
				CardReference cardData = deck[k];
				deck[k] = deck[n];
				deck[n] = cardData;
			}
			return deck;
		}

		/// <summary>
		/// Returns table[RandomIndex] % range, then advances the index, wrapping at 100. For
		/// example, index 99 reads the last value and the index becomes 0. A range of 0 or less
		/// returns 0 without advancing.
		/// </summary>
		private int GetRandomNumber(int range, FactionData responsibleFaction)
		{
			if (range <= 0)
			{
				return 0;
			}

			int next = randomNumbers[responsibleFaction.RandomIndex];
			next %= range;
			responsibleFaction.RandomIndex++;
			responsibleFaction.RandomIndex %= randomNumbers.Length;
			return next;
		}

		/// <summary>
		/// Maps 1 to Player1 and 2 to Player2. Any other id gives Unassigned.
		/// </summary>
		private Faction PlayerIdToFaction(int id)
		{
			Faction faction = Faction.Unassigned;

			if (id == 1)
			{
				faction = Faction.Player1;
			}
			else if (id == 2)
			{
				faction = Faction.Player2;
			}

			return faction;
		}

		/// <summary>
		/// Places quantity troops at positions from PositioningHelper, which must return at least
		/// quantity entries. Each troop's positionOffset is set relative to the group's average
		/// position. For example, troops at (10, 20) and (14, 20) give a centre of (12, 20) and
		/// offsets (-2, 0) and (2, 0). The listener gets the countdown clock, when the unit has a
		/// delay and shows one, and then each troop with sourceId.
		/// </summary>
		public ActionResponse SpawnTroops(
			Faction troopFaction, 
			int unitLevel, 
			UnitData troopData, 
			int quantity, 
			GridVector position, 
			int sourceId,
			int elixerCost, 
			SpawnRulesData.PlacementType placementType)
		{
			if (combatListener != null && troopData.InitialTimeDelay > 0 && troopData.ShowSpawnClock)
			{
				combatListener.OnShowCountdownClock (troopFaction, position + troopData.ClockOffset, troopData.InitialTimeDelay, elixerCost);
			}

			// Player2 spawns are laid out toward the right, Player1 spawns toward the left.
			bool toRight = troopFaction == Faction.Player2;
			GridVector[] standardPositions = PositioningHelper.GenerateStandardPositions (position, quantity, toRight, troopFaction, true, state.GetSpawnRules (), placementType);
			GridVector center = GridVector.zero;
			for (int i = 0; i < quantity; i++)
			{
				GridVector standardPos = standardPositions[i];
				SimTroop spawnedTroop = new SimTroop(
					this, 
					troopData, unitLevel, 
					troopData.InitialTimeDelay, 
					standardPos, 
					troopFaction, 
					state.IssueID()) {unitData = troopData };
				
				AddTroopToState (spawnedTroop);
				center += spawnedTroop.position;
				troopBuffer.Add (spawnedTroop);
			}
			// Guards the average against dividing by zero when nothing was spawned.
			if (quantity != 0)
			{
				center /= quantity;
			}

			foreach (SimTroop unit in troopBuffer)
			{
				unit.positionOffset = unit.position - center;
				if (combatListener != null)
				{
					combatListener.OnSpawnedTroop (unit, sourceId);
				}
			}

			troopBuffer.Clear ();
			
			return ActionResponse.Okay;
		}

		/// <summary>
		/// Fails when the plot id is unknown or the plot already holds a tower. On success the
		/// tower gets a fresh simulation id, keeps the plotId, and is attached to the plot.
		/// </summary>
		private ActionResponse SpawnTower (Faction faction, int towerId, int cardLevel, GridVector position, int plotId, string towerSkin)
		{
			SimPlot plot = null;
			if (!state.AllPlots.TryGetValue (plotId, out plot))
			{
				logger.WarnFormat ("tried to spawn {0} on plot {1} by {2}, but plot was not found", towerId, plotId, faction);
				return ActionResponse.InvalidPlacementOnUnknownPlot;
			}

			if (!plot.HasTower ())
			{
				TowerData towerData = designData.GetDatabaseEntry<TowerData>(towerId);
				SimTower spawnedTower = new SimTower(
					this, plotId, 
					towerData, 
					cardLevel, 
					towerSkin, 
					position, 
					faction, 
					state.IssueID());
				
				AddTowerToState (spawnedTower, faction);
				plot.UpdateCurrentTower (spawnedTower);
				if (combatListener != null)
				{
					combatListener.OnSpawnedTower (spawnedTower);
				}
			}
			else
			{
				logger.WarnFormat ("tried to spawn {0} on plot {1} by {2}, but it already has a tower", towerId, plotId, faction);
				return ActionResponse.InvalidPlacementOnOccupiedPlot;
			}

			return ActionResponse.Okay;
		}

		public enum ActionResponse
		{
			Okay,
			NoTargetFound,
			UnknownCard,
			WrongCardType,
			Error,
			InvalidPlacementOnUnknownPlot, // Player tried to place a tower on a plot that doesn't exist
			InvalidPlacementOnOccupiedPlot // Player tried to place a tower on a plot that is occupied
		}

		/// <summary>
		/// Card ids rejected by the design data are ignored silently, with no response and no log.
		/// </summary>
		public void CastTargetedSpellFromCard (
			Faction faction, int cardId, int cardLevel, GridVector targetPosition)
		{
			if (designData.IsValidCardId (cardId))
			{
				CardData cardData = designData.GetDatabaseEntry<CardData> (cardId);
				CastSpell (faction, cardData.CardId, cardLevel, targetPosition, cardData.Cost);
			}
		}

		/// <summary>
		/// Loads the spell's data for the given level and builds the spell through SpellFactory at
		/// the target position. The spell is registered in the state. Only spells that are
		/// projectiles are announced to the listener.
		/// </summary>
		public void CastSpell (
			Faction faction,
			int spellId,
			int spellLevel,
			GridVector targetPosition,
			int cost)
		{
			var spellData = designData.GetDatabaseEntry<SpellData> (spellId) [spellLevel];
			ISpell spell = SpellFactory.CreateSpell (spellData, faction, targetPosition, state, spellId, 0);
			AddSpellToState (spell);
			var projectile = spell as ISpellProjectile;
			if (combatListener != null && projectile != null)
			{
				combatListener.OnCastTargetedSpell (projectile);
			}
		}

		/// <summary>
		/// Same registration as CastSpell, but the spell is bound to a source and target combatant
		/// and nothing is sent to the listener.
		/// </summary>
		public void CastCombatantSpell(Faction faction, int spellId, int spellLevel, SimCombatant source, SimCombatant target, int cost)
		{
			var spellData = designData.GetDatabaseEntry<SpellData> (spellId) [spellLevel];
			ISpell spell = SpellFactory.CreateCombatantSpell(spellData, faction, source, target, state, spellId, 0);
			AddSpellToState (spell);
		}

		/// <summary>
		/// Builds a spell that follows the combatant with the given id, then registers it like the
		/// others.
		/// </summary>
		public void CastSpellAura(Faction faction, int spellId, int spellLevel, int combatantId)
		{
			logger.InfoFormat("CastSpellAura({0}, {1}, {2}, {3})", faction, spellId, spellLevel, combatantId);
			var spellData = designData.GetDatabaseEntry<SpellData> (spellId) [spellLevel];

			ISpell spell = SpellFactory.CreateFollowingSpell(spellData, faction, combatantId, state, spellId);
			AddSpellToState (spell);
		}

		private void ReturnCardToDeck (ICombatEventListener eventListener, Faction faction, int cardId)
		{
			FactionData factionData = GetFaction (faction);
			logger.DebugFormat ("Faction {0} returning card to deck: {1}, deck size: {2}", faction, cardId, factionData.Deck.Count);
			factionData.ReturnCardToDeck (eventListener, cardId);
		}

		/// <summary>
		/// The spell joins its faction's active list when that faction exists. It is always stored
		/// in the global map by ID, replacing any entry with the same ID.
		/// </summary>
		private void AddSpellToState (ISpell spell)
		{
			FactionData factionData = state.GetFaction (spell.Faction);
			if (factionData != null)
			{
				factionData.ActiveTargetedSpells.Add (spell);
			}
			state.AllTargetedSpells [spell.ID] = spell;
		}

		/// <summary>
		/// Same pattern as AddSpellToState: the troop goes into the faction list when one exists
		/// and always into the state.
		/// </summary>
		private void AddTroopToState (SimTroop spawnedTroop)
		{
			FactionData factionData = state.GetFaction (spawnedTroop.faction);
			if (factionData != null)
			{
				factionData.Troops.Add (spawnedTroop);
			}
			state.AddTroop (spawnedTroop);
		}

		private void AddTowerToState (SimTower spawnedTower, Faction faction)
		{
			FactionData factionData = state.GetFaction (faction);
			if (factionData != null)
			{
				factionData.Towers.Add (spawnedTower);
			}
			state.AddTower (spawnedTower);
		}

		/// <summary>
		/// The card is paid at once when currency covers the cost. Otherwise it is still paid if
		/// growth over the grace period covers the shortfall, and currency goes negative. For
		/// example, cost 5, currency 4.2, growth 0.05 and grace 30 give 1.5 ≥ 0.8, so currency
		/// drops to -0.8 and the result is (true, 16). Anything else is refused without changing
		/// currency.
		/// </summary>
		private ElixirSpent SpendCardCurrencyForType (FactionData factionData, Faction faction, int id)
		{
			CardData card = designData.GetDatabaseEntry<CardData> (id);

			int cost = card.Cost;
			if (factionData.CardCurrency >= cost) //if they can pay immediately, all good here
			{
				// On the immediate path the listener hears the value both before and after the
				// deduction.
				combatListener.OnCardCurrencyChanged (faction, factionData.CardCurrency);
				factionData.CardCurrency -= cost;
				logger.DebugFormat ("Faction {0} spent {1} elixir, now: {2}", faction, cost, factionData.CardCurrency);
				combatListener.OnCardCurrencyChanged (faction, factionData.CardCurrency);
				return new ElixirSpent (true, 0); //do not add anything to end of round
			}
			GameTimer timer = state.GetGameTimer ();
			GameData gameData = designData.GetDatabaseEntry<GameData> (gameDataID);
			float elixirCostMissing = cost - factionData.CardCurrency;
			float elixirValueIncreaseInGracePeriod = gameData.CardCurrencyGracePeriod * timer.GetCurrentCardCurrencyGrowth ();
			if (elixirValueIncreaseInGracePeriod >= elixirCostMissing)//if they are so close to the needed amount, they still pay immediately
			{
				// The shortfall divided by growth, truncated, gives how many ticks the negative
				// balance represents.
				int ticksToEndOfRound = (int) (elixirCostMissing / timer.GetCurrentCardCurrencyGrowth ());
				factionData.CardCurrency -= cost;
				combatListener.OnCardCurrencyChanged (faction, factionData.CardCurrency);
				return new ElixirSpent (true, ticksToEndOfRound); //add the missing amount to end of round
			}
			return new ElixirSpent (false, 0); //denied
		}

		/// <summary>
		/// Each faction gets two heat maps aimed at its target line: one that includes the gap
		/// regions as extra input and one built without them. Player1's target line comes from
		/// objectives on Player2's side.
		/// </summary>
		void GenerateNavMaps ()
		{
			GridVector[] p1TargetLine = factionToObjectivePositions [Faction.Player1].ToArray ();
			GridVector[] p2TargetLine = factionToObjectivePositions [Faction.Player2].ToArray ();
			GridRect[] allGaps = new GridRect[SpawnRulesData.GapRegions.Length];
			for (int i = 0; i < SpawnRulesData.GapRegions.Length; i++)
			{
				allGaps[i] = SpawnRulesData.GapRegions[i].Bounds;
			}
			state.GetNavMap (Faction.Player1, false).GenerateHeatMap (p1TargetLine, allGaps, mapDefiner);
			state.GetNavMap (Faction.Player1, true).GenerateHeatMap (p1TargetLine, null, mapDefiner);
			state.GetNavMap (Faction.Player2, false).GenerateHeatMap (p2TargetLine, allGaps, mapDefiner);
			state.GetNavMap (Faction.Player2, true).GenerateHeatMap (p2TargetLine, null, mapDefiner);
		}

		/// <summary>
		/// Affects only the current state, so a Reset returns it to whatever ZeusGameState defaults
		/// to.
		/// </summary>
		public void SetNoTimeLimit ()
		{
			state.IsTimedGame = false;
		}

		public void EnableTimeLimit ()
		{
			state.IsTimedGame = true;
		}

		public bool IsHeroDeployed (Faction faction)
		{
			return GetFaction (faction).IsHeroDeployed;
		}
	}
}
