/*
 * Holds the client's running copy of a match, fed by server updates and read every frame. Troop,
 * tower and obstacle mirrors live in lookups, and the collision lists are built from them. Four
 * navigation heat maps are cached and rebuilt when towers, obstacles or the plot count change.
 * Elixir and timer values are stored with the server-clock moment each one arrived, so predictions
 * can extrapolate from those stamps through GetServerNow. That method subtracts the connection's
 * clock offset and all paused time, so pausing freezes every prediction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Simulator.Network;
using Tutorial;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Data;
using Zeus.Simulation.Navigation;
using ZeusServer.ZeusSimulation.Navigation;
using GridVector = Zeus.Simulation.GridVector;
using CardData = Zeus.Simulation.CardData;

namespace Zeus {
	/// <summary>
	/// The client's picture of the running battle, built from the server's messages by the GameManager: the
	/// troops, towers, castles and plots (the Sim*Lite mirrors), the navigation maps the troops walk between two
	/// server updates, the placement rules, the player's hand, elixir and hero charge (predicted between the
	/// server's updates), the game timer and the pause state. Shared with GameplayUI, ViewManager and the views.
	/// </summary>
	public class ClientState : ICollisionObjectState {
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ClientState));

		private readonly ServerConnection serverConnection;
		private readonly GameData gameSetup;
		/// <summary>
		/// The same definer instance is passed to every heat-map build in GenerateNavMaps.
		/// </summary>
		private readonly INavMapDefiner mapDefiner = new DiagonalMapDefiner();

		private readonly Dictionary<int, SimTroopLite> troops = new Dictionary<int, SimTroopLite>();
		private readonly List<SimTowerLite> towers = new List<SimTowerLite>();
		private readonly Dictionary<int, SimObstacleLite> obstacles = new Dictionary<int, SimObstacleLite>();
		/// <summary>
		/// This is a subset of obstacles. An obstacle whose type is Castle sits in both, and
		/// RemoveObstacle takes it out of both together.
		/// </summary>
		private readonly Dictionary<int, SimObstacleLite> castles = new Dictionary<int, SimObstacleLite>();
		/// <summary>
		/// Each entry is also in MovableCollisionCombatants. It is kept here so that
		/// RemoveSingleTickCombatants can take out only these entries.
		/// </summary>
		private readonly List<ICollisionEntity> singleTickCombatants = new List<ICollisionEntity>();
		/// <summary>
		/// These are the ids of plots whose tower was removed. GetObjectivePositions skips them,
		/// and AddTower drops the id again.
		/// </summary>
		private readonly HashSet<int> plotsWithoutTower = new HashSet<int>();

		private NavigationMap[] navMaps;
		/// <summary>
		/// Set by every tower or obstacle change. It is cleared only after GetNavMap rebuilds the
		/// maps.
		/// </summary>
		private bool navMapsDirty = true;
		/// <summary>
		/// Starts at -1 so the first GetNavMap rebuilds. Plots and EnemyPlots are public lists
		/// changed from outside, so their combined size is compared here instead of relying on a
		/// flag.
		/// </summary>
		private int navMapPlotCount = -1;

		private SpawnRules spawnRules = new SpawnRules();

		// Elixir: the last value the server sent, and when.
		private float cardCurrency;
		/// <summary>
		/// Stamped in server time through GetServerNow, not local time.
		/// </summary>
		private DateTime cardCurrencyUpdateTime;

		// Hero power
		private int heroCharge;
		private int maxHeroCharge;
		private HeroPowerState heroPowerState = HeroPowerState.NotAvailable;

		// Timer: ticks the server reported, and when (in server time).
		private int syncedTicks;
		private DateTime syncedTicksTime;
		private bool isStarted;
		private bool isTimerEnabled = true;

		// Pause: the server clock stands still while paused.
		private bool isPaused;
		private DateTime pausedAt;
		/// <summary>
		/// Adds up every finished pause, so GetServerNow can take paused time off the clock.
		/// </summary>
		private TimeSpan pausedTotal = TimeSpan.Zero;

		public ClientState(ServerConnection serverConnection, GameData gameSetup) {
			this.serverConnection = serverConnection;
			// A null setup is replaced by a default GameData, so later reads of its fields need no
			// null check.
			this.gameSetup = gameSetup ?? new GameData();

			Plots = new List<SimPlotLite>();
			EnemyPlots = new List<SimPlotLite>();
			MyHand = new List<CardReference>();
			MovableCollisionCombatants = new List<ICollisionEntity>();
			ImmovableCollisionCombatants = new List<ICollisionEntity>();
			MyElixirMultiplier = 1f;

			// Reset clears the lists created just above and reads gameSetup, so it has to come
			// after both.
			Reset();
		}

		#region Properties
		public Faction PlayersFaction { get; set; }
		public float MyBaseLineX { get; set; }
		public int MyHero { get; set; }
		public int EnemyHero { get; set; }
		public float MyElixirMultiplier { get; set; }

		public List<SimPlotLite> Plots { get; private set; }
		public List<SimPlotLite> EnemyPlots { get; private set; }

		public Dictionary<int, SimTroopLite> Troops { get { return troops; } }
		public List<SimTowerLite> Towers { get { return towers; } }
		public Dictionary<int, SimObstacleLite> Castles { get { return castles; } }
		public Dictionary<int, SimObstacleLite> Obstacles { get { return obstacles; } }

		public List<CardReference> MyHand { get; private set; }
		public CardReference MyNextCard { get; private set; }

		public SpawnRules SpawnRules { get { return spawnRules; } }

		public List<ICollisionEntity> MovableCollisionCombatants { get; private set; }
		public List<ICollisionEntity> ImmovableCollisionCombatants { get; private set; }

		public bool IsPaused { get { return isPaused; } }

		public bool IsHeroPowerAvailable {
			// The transitional ChangeToAvailable state already counts as available.
			get { return heroPowerState == HeroPowerState.Available || heroPowerState == HeroPowerState.ChangeToAvailable; }
		}

		public ServerConnectionQuality.QualityType ConnectionQuality {
			get {
				// With no connection or no quality tracker, the quality reads as Okay.
				if (serverConnection == null || serverConnection.ConnectionQuality == null) {
					return ServerConnectionQuality.QualityType.Okay;
				}
				return serverConnection.ConnectionQuality.CurrentQualityType;
			}
		}
		#endregion

		#region Lifecycle
		/// <summary>Forgets the battle: a new match (or a rejoin, which the server then rebuilds) starts empty.</summary>
		public void Reset() {
			troops.Clear();
			towers.Clear();
			obstacles.Clear();
			castles.Clear();
			singleTickCombatants.Clear();
			plotsWithoutTower.Clear();
			Plots.Clear();
			EnemyPlots.Clear();
			MovableCollisionCombatants.Clear();
			ImmovableCollisionCombatants.Clear();
			MyHand.Clear();
			MyNextCard = null;

			// The spawn rules and nav maps are replaced rather than cleared. The null array with
			// the dirty flag makes the next GetNavMap allocate and build fresh maps.
			spawnRules = new SpawnRules();
			navMaps = null;
			navMapsDirty = true;

			cardCurrency = gameSetup.StartingCardCurrency;
			cardCurrencyUpdateTime = GetServerNow();
			heroCharge = 0;
			maxHeroCharge = 0;
			heroPowerState = HeroPowerState.NotAvailable;

			syncedTicks = 0;
			syncedTicksTime = GetServerNow();
			isStarted = false;
			isPaused = false;
			pausedTotal = TimeSpan.Zero;
		}

		/// <summary>The match is synchronised: the timer starts.</summary>
		public void Start() {
			// Only the first call zeroes the ticks and restamps the clocks. Later calls only
			// recheck the tutorial flag.
			if (!isStarted) {
				isStarted = true;
				syncedTicks = 0;
				syncedTicksTime = GetServerNow();
				cardCurrencyUpdateTime = GetServerNow();
			}

			var tutorial = TutorialController.Instance;
			if (tutorial != null && tutorial.CheckFlags(TutorialController.StateFlags.NoTimeLimit)) {
				// Only NotifyTutorialTimerEnabled sets the timer back on.
				isTimerEnabled = false;
			}
		}

		/// <summary>Moves the mirrors on by the time since the last frame.</summary>
		public void Update() {
			if (isPaused) {
				return;
			}

			// The values are copied to a list so the dictionary can change during a troop's Update
			// without breaking the enumeration. Troops that are paused individually are skipped.
			foreach (var troop in troops.Values.ToList()) {
				if (!troop.Paused) {
					troop.Update();
				}
			}

			foreach (var tower in towers) {
				tower.Update();
			}
		}

		public void Pause() {
			if (isPaused) {
				return;
			}

			// Local UTC time. While paused, GetServerNow uses this moment as "now", so the server
			// clock stands still.
			pausedAt = DateTime.UtcNow;
			isPaused = true;

			foreach (var troop in troops.Values) {
				troop.Pause();
			}
			foreach (var tower in towers) {
				tower.Pause();
			}
			foreach (var obstacle in obstacles.Values) {
				obstacle.Pause();
			}
		}

		public void Resume() {
			if (!isPaused) {
				return;
			}

			// Example: a pause from T to T+5 s adds 5 s here. Server time then carries on from
			// where it stopped instead of jumping 5 s ahead.
			pausedTotal += DateTime.UtcNow - pausedAt;
			isPaused = false;

			foreach (var troop in troops.Values) {
				troop.Resume();
			}
			foreach (var tower in towers) {
				tower.Resume();
			}
			foreach (var obstacle in obstacles.Values) {
				obstacle.Resume();
			}
		}

		/// <summary>The server's clock as the client estimates it (standing still while the game is paused).</summary>
		public DateTime GetServerNow() {
			DateTime now = isPaused ? pausedAt : DateTime.UtcNow;
			TimeSpan delta = serverConnection == null ? TimeSpan.Zero : serverConnection.ServerClientDelta;
			// Example: a local time of T+10 s, a ServerClientDelta of 2 s and a pausedTotal of 3 s
			// give T+5 s.
			return now - delta - pausedTotal;
		}
		#endregion

		#region Combatants
		public SimTroopLite AddTroop(int id, UnitData data, int level, GridVector position, Faction faction) {
			var troop = new SimTroopLite(this, id, data, level, position, faction);
			// A troop added during a pause starts paused, matching what Pause did to the troops
			// that already existed.
			if (isPaused) {
				troop.Pause();
			}
			// The indexer replaces any troop already stored under this id.
			troops[id] = troop;
			AddSolidBodyCombatant(troop);
			return troop;
		}

		public void RemoveTroop(int id) {
			SimTroopLite troop;
			if (troops.TryGetValue(id, out troop)) {
				troops.Remove(id);
				RemoveSolidBodyCombatant(troop);
			}
		}

		/// <summary>The server's position and target of a troop.</summary>
		public void UpdateTroop(int id, GridVector position, int targetId) {
			SimTroopLite troop;
			// Updates for an unknown id are ignored.
			if (!troops.TryGetValue(id, out troop)) {
				return;
			}

			troop.UpdateCurrentPosition(position);
			troop.UpdateTargetId(targetId);
		}

		public SimTowerLite AddTower(int towerId, TowerData towerData, int level, GridVector position, int plotId, Faction faction) {
			var tower = new SimTowerLite(this, towerId, towerData, level, position, plotId, faction);
			// Any tower with the same id is taken out of the list first, so the list holds at most
			// one tower per id.
			towers.RemoveAll(t => t.Id == towerId);
			towers.Add(tower);
			AddSolidBodyCombatant(tower);

			// The plot counts as an objective again in the next nav-map build.
			plotsWithoutTower.Remove(plotId);
			SimPlotLite plot = FindPlot(plotId);
			if (plot != null) {
				// The spawn rules hear about the tower only when its plot is found in either plot
				// list.
				spawnRules.NotifyTowerSpawned(faction, plot.Data.ObstacleType);
			}
			navMapsDirty = true;
			return tower;
		}

		/// <summary>Takes a fallen tower out; its plot stops being an objective and its lane opens.</summary>
		public SimTowerLite RemoveTower(int towerId, int plotId) {
			SimTowerLite tower = towers.Find(t => t.Id == towerId);
			if (tower == null) {
				return null;
			}

			towers.Remove(tower);
			RemoveSolidBodyCombatant(tower);

			// A plotId of 0 falls back to the plot the tower recorded.
			int idOfPlot = plotId != 0 ? plotId : tower.IdOfPlot;
			plotsWithoutTower.Add(idOfPlot);
			SimPlotLite plot = FindPlot(idOfPlot);
			if (plot != null) {
				spawnRules.NotifyTowerDied(tower.faction, plot.Data.ObstacleType);
			}
			navMapsDirty = true;
			return tower;
		}

		public SimObstacleLite AddObstacle(int id, Faction faction, ObstacleData data, GridVector position) {
			var obstacle = new SimObstacleLite(this, id, faction, data, position);
			obstacles[id] = obstacle;
			// Castles are filed in both dictionaries, so GetCombatant finds them through
			// obstacles.
			if (data.ObstacleType == ObstacleData.Type.Castle) {
				castles[id] = obstacle;
			}
			AddSolidBodyCombatant(obstacle);
			navMapsDirty = true;
			return obstacle;
		}

		public void RemoveObstacle(int id) {
			SimObstacleLite obstacle;
			if (obstacles.TryGetValue(id, out obstacle)) {
				obstacles.Remove(id);
				castles.Remove(id);
				RemoveSolidBodyCombatant(obstacle);
				navMapsDirty = true;
			}
		}

		/// <summary>A troop, tower, castle or other obstacle by its id; null when the client doesn't know it.</summary>
		public ISimCombatant GetCombatant(int id) {
			// Lookup order is troops, then obstacles (castles included), then a linear scan of
			// towers.
			SimTroopLite troop;
			if (troops.TryGetValue(id, out troop)) {
				return troop;
			}

			SimObstacleLite obstacle;
			if (obstacles.TryGetValue(id, out obstacle)) {
				return obstacle;
			}

			foreach (var tower in towers) {
				if (tower.Id == id) {
					return tower;
				}
			}

			return null;
		}

		public SimObstacleLite GetCastle(Faction faction) {
			// Returns the first castle of the faction in dictionary order, or null.
			foreach (var castle in castles.Values) {
				if (castle.Faction == faction) {
					return castle;
				}
			}
			return null;
		}

		public SimObstacleLite GetEnemyCastle() {
			return GetCastle(PlayersFaction.Enemy());
		}

		/// <summary>Where a faction's castle stands on screen (the centre of the field while it isn't known).</summary>
		public Vector3 GetCastleWorldPosition(Faction faction, bool reversed) {
			SimObstacleLite castle = GetCastle(faction);
			if (castle == null) {
				// Vector3.zero while the castle is unknown.
				return Vector3.zero;
			}
			return MapHelper.GridToWorldPosition(castle.GetPosition(), reversed);
		}

		public void AddSingleTickCombatant(ICollisionEntity combatant) {
			// Goes into the movable list whatever its SolidBodyId.
			singleTickCombatants.Add(combatant);
			MovableCollisionCombatants.Add(combatant);
		}

		public void RemoveSingleTickCombatants() {
			foreach (var combatant in singleTickCombatants) {
				MovableCollisionCombatants.Remove(combatant);
			}
			singleTickCombatants.Clear();
		}

		private void AddSolidBodyCombatant(ICollisionEntity combatant) {
			// An entity with a SolidBodyId of 0 joins neither collision list.
			if (combatant.Collision.SolidBodyId == 0) {
				return;
			}

			if (combatant.Collision.IsImmovable) {
				ImmovableCollisionCombatants.Add(combatant);
			} else {
				MovableCollisionCombatants.Add(combatant);
			}
		}

		private void RemoveSolidBodyCombatant(ICollisionEntity combatant) {
			// Removes from both lists, so the caller need not know which list holds the entity.
			ImmovableCollisionCombatants.Remove(combatant);
			MovableCollisionCombatants.Remove(combatant);
		}

		private SimPlotLite FindPlot(int plotId) {
			// The player's own plots are searched before the enemy's.
			SimPlotLite plot = Plots.Find(p => p.Id == plotId);
			return plot ?? EnemyPlots.Find(p => p.Id == plotId);
		}
		#endregion

		#region Navigation
		/// <summary>
		/// The heat map a faction's troops walk between the server's updates, made as the server makes it: towards
		/// the other side's objectives (its plots still holding a tower, and its castle), around the gaps unless flying.
		/// </summary>
		public NavigationMap GetNavMap(Faction faction, bool isFlyer) {
			int plotCount = Plots.Count + EnemyPlots.Count;
			if (navMaps == null || navMapsDirty || plotCount != navMapPlotCount) {
				GenerateNavMaps();
				navMapPlotCount = plotCount;
				navMapsDirty = false;
			}

			// Player2 uses slots 2 and 3, and every other faction uses 0 and 1; flyers take the
			// odd slot. Example: a Player2 flyer gives 2 + 1 = 3.
			int index = (faction == Faction.Player2 ? 2 : 0) + (isFlyer ? 1 : 0);
			return navMaps[index];
		}

		private void GenerateNavMaps() {
			if (navMaps == null) {
				// The map objects are allocated once and reused by every later rebuild.
				navMaps = new NavigationMap[4];
				for (int i = 0; i < navMaps.Length; i++) {
					navMaps[i] = new NavigationMap(ZeusGameState.NAV_MAP_WIDTH, ZeusGameState.NAV_MAP_HEIGHT, ZeusSimulation.playingFieldSize, ZeusSimulation.playingFieldHeight, NavigationMap.ClearType.Empty);
				}
			}

			var gaps = new GridRect[SpawnRulesData.GapRegions.Length];
			for (int i = 0; i < gaps.Length; i++) {
				gaps[i] = SpawnRulesData.GapRegions[i].Bounds;
			}

			// Each faction's troops head for the other faction's objectives: Player1 walks to
			// Player2's objectives.
			GridVector[] player1Targets = GetObjectivePositions(Faction.Player2);
			GridVector[] player2Targets = GetObjectivePositions(Faction.Player1);

			navMaps[0].GenerateHeatMap(player1Targets, gaps, mapDefiner);
			// Flyer maps get null gaps, so the gap regions are not routed around.
			navMaps[1].GenerateHeatMap(player1Targets, null, mapDefiner);
			navMaps[2].GenerateHeatMap(player2Targets, gaps, mapDefiner);
			navMaps[3].GenerateHeatMap(player2Targets, null, mapDefiner);
		}

		private GridVector[] GetObjectivePositions(Faction owner) {
			var positions = new List<GridVector>();
			foreach (var plot in Plots.Concat(EnemyPlots)) {
				// A plot qualifies only when it belongs to the owner, is flagged as an enemy
				// objective and still has its tower.
				if (plot.Faction == owner && plot.IsEnemyObjective && !plotsWithoutTower.Contains(plot.Id)) {
					positions.Add(plot.Position);
				}
			}
			foreach (var obstacle in obstacles.Values) {
				if (obstacle.Faction == owner && obstacle.Data.IsEnemyObjective) {
					positions.Add(obstacle.GetPosition());
				}
			}
			return positions.ToArray();
		}
		#endregion

		#region Hand and elixir
		public void UpdateHand(CardReference[] hand, CardReference next, IDesignDataLite designData) {
			MyHand.Clear();
			foreach (var card in hand) {
				// Cards arriving without data are filled in from the design data by id. The card
				// objects are changed in place.
				if (card.data == null && designData != null) {
					card.data = designData.GetDatabaseEntry<CardData>(card.Id);
				}
				MyHand.Add(card);
			}

			if (next != null && next.data == null && designData != null) {
				next.data = designData.GetDatabaseEntry<CardData>(next.Id);
			}
			MyNextCard = next;
		}

		public void UpdateCardCurrencyFromServer(float currentCurrency) {
			cardCurrency = currentCurrency;
			cardCurrencyUpdateTime = GetServerNow();
		}

		public float GetCurrentCardCurrency() {
			return cardCurrency;
		}

		public float GetMaxCardCurrency() {
			return gameSetup.MaxCardCurrency;
		}

		/// <summary>The elixir the server probably holds now: the last value plus the growth since (the server's messages lag).</summary>
		public float GetPredictedCardCurrency() {
			// Before Start the last server value is returned unchanged.
			if (!isStarted) {
				return cardCurrency;
			}

			// Elapsed server milliseconds divided by the simulation tick length. Example: with a
			// 100 ms tick, 1500 ms since the update gives 15 ticks. At a growth of 0.05 and a
			// multiplier of 1, a stored 3.2 predicts 3.95.
			double ticks = (GetServerNow() - cardCurrencyUpdateTime).TotalMilliseconds / Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis;
			// The increased growth applies only in double-elixir time and only when it is set
			// above 0.
			float growth = IsDoubleElixir() && gameSetup.IncreasedCardCurrencyGrowth > 0 ? gameSetup.IncreasedCardCurrencyGrowth : gameSetup.CardCurrencyGrowth;
			// Negative elapsed time, as when the clock estimate moves backwards, counts as 0
			// ticks.
			float predicted = cardCurrency + (float)(Math.Max(0, ticks) * growth * MyElixirMultiplier);
			float max = GetMaxCardCurrency();
			// A maximum of 0 or less means no cap.
			return max > 0 ? Math.Min(predicted, max) : predicted;
		}

		public bool CanAffordCard(int cost) {
			return GetPredictedCardCurrency() >= cost;
		}
		#endregion

		#region Hero power
		public void UpdateHeroChargeFromServer(int spellChargeAccumulated, int maxSpellCharge) {
			heroCharge = spellChargeAccumulated;
			maxHeroCharge = maxSpellCharge;
		}

		/// <summary>Takes the server's hero power state; true when the availability changed (the markers must follow).</summary>
		public bool UpdateHeroPowerStateFromServer(HeroPowerState state) {
			bool wasAvailable = IsHeroPowerAvailable;
			heroPowerState = state;
			// Returns true when availability flipped, and also on either Change* state even if
			// availability stayed the same.
			return wasAvailable != IsHeroPowerAvailable || state == HeroPowerState.ChangeToAvailable || state == HeroPowerState.ChangeToUnavailable;
		}

		public float GetCurrentHeroCharge() {
			return heroCharge;
		}

		public float GetPredictedHeroCharge() {
			// No extrapolation: the prediction equals the last server value.
			return heroCharge;
		}

		public float GetMaxHeroCharge() {
			return maxHeroCharge;
		}

		public void SetHeroChargeToMax() {
			heroCharge = maxHeroCharge;
		}

		public bool CanUseHeroAbility() {
			// With a maximum of 0 or less, availability alone is enough.
			return IsHeroPowerAvailable && (maxHeroCharge <= 0 || heroCharge >= maxHeroCharge);
		}
		#endregion

		#region Timer
		public void SyncTimerTicks(int ticks) {
			syncedTicks = ticks;
			syncedTicksTime = GetServerNow();
		}

		/// <summary>The tutorial switched the match's time limit on (the server's ticks start at 0).</summary>
		public void NotifyTutorialTimerEnabled() {
			isTimerEnabled = true;
			// The server's ticks restart at 0 when the tutorial switches the limit on.
			SyncTimerTicks(0);
		}

		private float GetSecondsElapsed() {
			if (!isStarted) {
				return 0f;
			}
			double sinceSync = Math.Max(0, (GetServerNow() - syncedTicksTime).TotalMilliseconds);
			// Example: 300 synced ticks at 100 ms plus 2500 ms since the sync gives (30000 + 2500)
			// / 1000 = 32.5 s.
			return (float)((syncedTicks * Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis + sinceSync) / 1000.0);
		}

		public int GetGameTimeElapsed() {
			return (int)GetSecondsElapsed();
		}

		public bool IsOvertime() {
			// Needs the timer on and a positive duration, otherwise it is never overtime.
			return isTimerEnabled && gameSetup.GameDurationSeconds > 0 && GetSecondsElapsed() >= gameSetup.GameDurationSeconds;
		}

		public bool IsDoubleElixir() {
			// Like IsOvertime, this needs the timer on and a positive threshold.
			return isTimerEnabled && gameSetup.IncreaseElixirAfter > 0 && GetSecondsElapsed() >= gameSetup.IncreaseElixirAfter;
		}

		/// <summary>The time left to show (of the match, then of the overtime); false when no timer shows.</summary>
		public bool GetTimeDisplay(ref int minutes, ref int seconds) {
			if (!isTimerEnabled || gameSetup.GameDurationSeconds <= 0) {
				return false;
			}

			float elapsed = GetSecondsElapsed();
			float left = gameSetup.GameDurationSeconds - elapsed;
			if (left < 0) {
				// Once the match time is used up, the overtime is counted down instead. Example: a
				// duration of 180 s, an overtime of 60 s and 200 s elapsed give 180 + 60 - 200 =
				// 40 s, shown as 0:40.
				left = gameSetup.GameDurationSeconds + gameSetup.OvertimeDurationSeconds - elapsed;
			}

			// The value is rounded up, so 39.2 s shows as 40. It never drops below 0 after the
			// overtime ends.
			int total = Mathf.Max(0, Mathf.CeilToInt(left));
			minutes = total / 60;
			seconds = total % 60;
			return true;
		}
		#endregion

		public string GetLagInfo() {
			if (serverConnection == null || serverConnection.ConnectionQuality == null) {
				// Empty when there is no connection or no quality tracker.
				return string.Empty;
			}
			return serverConnection.ConnectionQuality.GetLagInfo();
		}
	}
}
