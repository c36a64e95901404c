/*
 * Predicts a troop's position on the client between server updates. UpdateCurrentPosition snaps
 * the cached position (cachePos) to the server's position and restarts timing. Update, run per
 * frame because it accumulates Time.deltaTime, advances cachePos by the whole simulation ticks
 * elapsed since cacheUpdate, at most ten per call. Movement follows either a navigation vector
 * field or a straight line toward the target. A pounce overrides both with time-based
 * interpolation, and frozen ticks are spent in place of movement. Collision code adjusts cachePos
 * through MoveFromExternalSource and ResolveFullSpeedAfterImmovableCollision, measured against
 * positionAtStartOfTick from Update. In the editor, debug lines and range circles are drawn.
 */
using UnityEngine;
using System;
using Dravetor.Simulation;
using Zeus.Messaging;
using Zeus.Simulation.Navigation;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Components.Collision;
using Zeus.Gameplay;

namespace Zeus.Simulation {
	public class SimTroopLite : ISimCombatant, ICollisionEntity
	{
		private readonly static log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SimTroopLite));
		
		public SimTroopLite(
			ClientState state,
			int id,
			UnitData data,
			int level,
			GridVector currentPos,
			Faction faction)
		{
			this.state = state;
			this.Id = id;
			this.unitData = data;
			this.level = level;
			this.lastServerPos = currentPos;
			// Server, cached, start-of-tick and previous positions all begin at the spawn point,
			// so no movement or direction change is seen on the first Update.
			this.cachePos = currentPos;
			this.Faction = faction;
			this.lastServerUpdate = state.GetServerNow();
			this.cacheUpdate = lastServerUpdate;
			// Must follow the assignment of cachePos and unitData, because CalcInitialDirection
			// reads cachePos and IsFlyer.
			this.cacheDirection = CalcInitialDirection().Normalised();
			this.positionAtStartOfTick = currentPos;
			this.Collision = new CollisionComponent(this, data);
			this.SpeedBonus = 0;
			this.DamageModifierBonus = 1;
			this.previousPosition = cachePos;
		}
		
		public int Id { get; private set; }
		public UnitData unitData { get; private set; }
		public int level { get; private set; }
		public Faction Faction { get; private set; }
		public GridVector lastServerPos { get; private set; }
		/// <summary>
		/// Ticks of freeze left. Each frozen tick consumed by the movement loops replaces one tick
		/// of movement.
		/// </summary>
		public int Frozen { get; private set; }
		public bool Paused { get; private set; }
		public bool IsAttacking { get; set; }
		public bool DidAttackLastTick { get; set; }
		public int MissilesFired { get; set; }
		public float SpeedBonus { get; set; }
		public float DamageModifierBonus { get; set; }

		public CollisionComponent Collision { get; private set; }
		/// <summary>
		/// Doubled during the spawn delay.
		/// </summary>
		public float Mass => Collision.Mass * (IsStillBeingSpawned ? 2 : 1);

		public bool HasCustomIntroAnimation => !string.IsNullOrEmpty(unitData.IntroAnimation);

		public bool IsPouncing { get; private set; }
		public event Action onPounceEnded;

		private DateTime lastServerUpdate;
		private DateTime cacheUpdate;
		private GridVector cachePos;
		private GridVector cacheDirection;
		private readonly ClientState state;
		private int targetId;
		/// <summary>
		/// Seconds since creation, accumulated in Update. It drives IsStillBeingSpawned.
		/// </summary>
		private float timePassed;
		/// <summary>
		/// Captured in Update before any movement, as the baseline for
		/// ResolveFullSpeedAfterImmovableCollision.
		/// </summary>
		private GridVector positionAtStartOfTick;
		/// <summary>
		/// Unit direction of the last tick's movement, returned by GetMovementDirection.
		/// </summary>
		private GridVector lastUsedMovementDirection;

		/// <summary>
		/// Update which position the server think the troop is.
		/// </summary>
		// Note that we don't want to update the direction here.
		public void UpdateCurrentPosition(GridVector newPos)
		{
			// Setting cacheUpdate to now discards any pending prediction, so the tick count
			// restarts from this server update.
			lastServerPos = newPos;
			lastServerUpdate = state.GetServerNow();
			cacheUpdate = lastServerUpdate;
			cachePos = lastServerPos;
		}
		
		public void UpdateTargetId(int targetId)
		{
			this.targetId = targetId;
			// A targetId of 0 means no target. The line toward the target is drawn only in the
			// editor.
			if (targetId != 0) {
				ISimCombatant target = state.GetCombatant(targetId);
				if (target != null) {
					// The boolean flag is true when the local player is Player2, and is passed the
					// same way in every GridToWorldPosition call here.
					Vector3 troopScreenPoint = MapHelper.GridToWorldPosition(lastServerPos, Faction.Player2 == state.PlayersFaction);
					Vector3 targetScreenPoint = MapHelper.GridToWorldPosition(target.GetPosition(), Faction.Player2 == state.PlayersFaction);
					if (Application.isEditor)
						Debug.DrawLine(troopScreenPoint, targetScreenPoint, Color.yellow, 0.5f);
				}
			}
		}
		
		public int GetTargetId() => targetId;

		public Vector3 GetWorldPosition() => MapHelper.GridToWorldPosition(cachePos, Faction.Player2 == state.PlayersFaction);

		public Vector3 GetServerPosition() => MapHelper.GridToWorldPosition(lastServerPos, Faction.Player2 == state.PlayersFaction);

		public GridVector GetPosition() => cachePos;

		public Vector3 GetEnemyPosition() {
			if (targetId != 0) {
				ISimCombatant enemy = state.GetCombatant(targetId);
				if (enemy != null)
					return enemy.GetWorldPosition();
			}
			// A NaN vector tells callers there is no target or the target no longer exists.
			return new Vector3(float.NaN, float.NaN, float.NaN);
		}

		public Vector3 GetTargetPosition()
		{
			// A point 100 grid units along the facing direction, converted to world space.
			var gridDirection = cachePos + (cacheDirection * 100);
			return MapHelper.GridToWorldPosition(gridDirection, state.PlayersFaction == Faction.Player2);
		}
		
		public bool IsStillBeingSpawned {
			get {
				// Milliseconds to seconds. For example, an InitialTimeDelay of 500 keeps the troop
				// spawning for the first 0.5 s of timePassed.
				float initialTimeDelayInSec = unitData.InitialTimeDelay / 1000f;
				if (timePassed < initialTimeDelayInSec) {
					return true;
				}
				return false;
			}
		}

		private GridVector previousPosition;

		private float pouncingSecondsRemaining;
		private GridVector pounceFromPosition;
		public GridVector PounceTargetPosition;

		public void UpdatePouncing() {
			if (Frozen <= 0) {
				// The timer counts down from the full PounceTimeMillis. The troop holds still for
				// the wind-up, then interpolates over the remaining time.
				float windupSeconds = unitData[level].PounceComponentData.PounceWindUpTimeMillis / 1000f;
				float totalSeconds = unitData[level].PounceComponentData.PounceTimeMillis / 1000f;

				pouncingSecondsRemaining -= Time.deltaTime;
				
				// If we've finished the wind-up...
				if (pouncingSecondsRemaining + windupSeconds < totalSeconds) {
					// Example: total 1.0 s and wind-up 0.25 s. After 0.5 s, 0.5 s remain, and 0.5
					// + 0.25 < 1.0, so t = 1 - 0.5 / 0.75 ≈ 0.33, which is 0.25 s into the 0.75 s
					// flight.
					float pouncingT = 1 - (pouncingSecondsRemaining / (totalSeconds - windupSeconds));
					pouncingT = Mathf.Clamp01(pouncingT);
					cachePos = GridVector.Lerp(pounceFromPosition, PounceTargetPosition, pouncingT);
				}
				else {
					cachePos = pounceFromPosition;
				}
			}
			
			// A freeze ends the pounce at once, and the timer does not advance while frozen.
			if (pouncingSecondsRemaining <= 0 || Frozen > 0) {
				IsPouncing = false;
				onPounceEnded?.Invoke();
			}
		}

		public void Update()
		{
			// RecordLastPosition must run before this frame's movement so it compares against last
			// frame's position.
			RecordLastPosition();
			positionAtStartOfTick = cachePos;
			timePassed += Time.deltaTime;
			updatingToTarget = false;
			
			// Update-Logistics
			if (IsStillBeingSpawned == false) {
				if (IsAttacking) {
					/// cacheUpdate is also used by  `UpdateTargetPosition`.
					/// Since we don't call `UpdateTargetPosition` when attacking, we want the cache
					/// to be update, otherwise the troops will attempt to make up their movement later.
					cacheUpdate = state.GetServerNow();
				}

				if (IsPouncing) {
					UpdatePouncing();
				}
				else if (targetId == 0) {
					var navMap = state.GetNavMap(Faction, IsFlyer());
					UpdateMovementThroughVectorField(navMap);
				}
				else {
					// If we're targeting something that is already dead (but hasn't been reset yet
					// we should fall back to using the NavMap to reroute around the corpse
					// and not UpdateToTarget, which would look through it
					var targetCombatant = state.GetCombatant(targetId);
					if (targetCombatant == null) {
						var navMap = state.GetNavMap(Faction, IsFlyer());
						UpdateMovementThroughVectorField(navMap);
					}
					// If we can wander through cells in the enemy half and our target CAN go through cells in its own zone, and it's not in the enemy zone, follow the NavMap
					// Using the if/else statement bellow instead of UpdateToTargetOrPathfind makes Ground troops walk along the symmetric line of base less,
					// no comment on the underlying reason for this.
					else if (!IsFlyer() && ZeusSimulation.NavMapReversalAllowed(ZeusSimulation.GetZone(cachePos), ZeusSimulation.GetZone(targetCombatant.GetPosition()), Faction)) {
						// Uses the opposing faction's ground map.
						var navMap = state.GetNavMap(Faction.Enemy(), false);
						UpdateMovementThroughVectorField(navMap);
					}
					else if (TargetIsInCombatRange(targetCombatant) == false) {
						updatingToTarget = true;
						UpdateToTarget();
					}
				}
			}
			
			// Update-Visuals
			if (Application.isEditor) {
				DrawCircles();
				DebugDrawPounce();

				Vector3 troopWorldPoint = GetWorldPosition();
				Vector3 targetScreenPoint = GetTargetPosition();
				// Draws a 5 world-unit line along the facing direction.
				Vector3 screenDirecion = targetScreenPoint - troopWorldPoint;
				Vector3 normalized = screenDirecion.normalized;
				Vector3 endScreenPosition = troopWorldPoint + (normalized * 5f);
				Debug.DrawLine(GetWorldPosition(), endScreenPosition, Color.white);
			}
		}
		
		private void DebugDrawPounce() {
			if (IsPouncing) {
				Vector3 fromPos = MapHelper.GridToWorldPosition(pounceFromPosition, state.PlayersFaction == Faction.Player2);
				Vector3 targetPos = MapHelper.GridToWorldPosition(PounceTargetPosition, state.PlayersFaction == Faction.Player2);

				Debug.DrawLine(fromPos, targetPos, Color.green);

				var pixelRadius = MapHelper.GridToWorld(unitData.Radius);
				DrawCircle(targetPos, pixelRadius, Color.green);
			}			
		}

		private bool TargetIsInCombatRange(ISimCombatant target)
		{
			var targetRadius = target.GetCombatantData().Radius;
			var targetPosition = target.GetPosition();
			// Reach is the troop's own radius plus its level's combat range, tested as a collision
			// against the target's radius.
			var outerRadius = GetCombatantData()[level].TargetingData.CombatRange + GetCombatantData().Radius;	// Troop Radius plus Combat Range
			return CollisionSolver.TestCollision(GetPosition(), outerRadius, targetPosition, targetRadius);
		}

		private void RecordLastPosition()
		{
			// Only track the direction once spawned in and not frozen.
			if (!IsStillBeingSpawned && Frozen <= 0) {
				GridVector tickDirection;
				bool instantStart = true;
				
				if (targetId != 0 && state.GetCombatant(targetId) != null) {
					tickDirection = state.GetCombatant(targetId).GetPosition() - previousPosition;
					instantStart = false;
				}
				else {
					tickDirection = IsAttacking || IsPouncing ? cacheDirection : cachePos - previousPosition;
				}

				var speedSqr = tickDirection.Magnitude();
				// Ignores moves with a magnitude of 0.002 or less. Blend example: old direction
				// (1,0) and tick (0,1) give (0.8,0.2), normalised to about (0.97,0.24).
				if (speedSqr > 0.002f) {
					tickDirection /= speedSqr;
					cacheDirection = instantStart ? (((4 * cacheDirection) + tickDirection) / 5).Normalised() : tickDirection;
				}
			}
			// Updated on every call, even while spawning or frozen, so those frames never count as
			// movement later.
			previousPosition = cachePos;
		}

		private bool updatingToTarget;
		private void UpdateToTarget()
		{
			if (IsPouncing) {
				return;
			}

			var now = state.GetServerNow();
			var passedSinceServerState = now.Subtract(cacheUpdate);
			// The cast applies before the division, so whole milliseconds are divided by the tick
			// length. For example, 350 ms over a 100 ms tick gives 3. The clamp caps catch-up at
			// 10 ticks.
			int wholeTicksPassed = (int)passedSinceServerState.TotalMilliseconds / ActionCommandQueue.TimeDeltaMillis;
			wholeTicksPassed = Mathf.Clamp(wholeTicksPassed, 0, 10);

			if (wholeTicksPassed <= 0) {
				return;
			}

			// Because we may have done more than one move here,
			// we need to update the time for when we last updated.
			cacheUpdate = now;

			for (int i = 0; i < wholeTicksPassed; i++) {
				if (Frozen > 0) {
					--Frozen;
				}
				else {
					var enemy = state.GetCombatant(targetId);
					// If the target disappears mid-loop, the remaining ticks are lost, since
					// cacheUpdate has already moved on.
					if (enemy == null) {
						break;
					}

					cachePos = NavMapMovement.TickTowardsTarget(enemy.GetPosition(), cachePos, GetSpeed());
					// Measured after the move, from the new position to the target.
					lastUsedMovementDirection = (enemy.GetPosition() - cachePos).Normalised();
				}
			}
		}

		/// <summary>
		/// Draws kSegments minus one line segments, each advancing ang by kAngleInterval. radius.x
		/// and radius.y scale separately, so unequal radii give an ellipse. When dotted, only
		/// even-numbered segments are drawn.
		/// </summary>
		private void DrawCircle(Vector3 worldPosition, Vector3 radius, Color color, bool dotted = false) {
			const float kAngleInterval = 0.0628318548f;
			float ang = 0f;
			const int kSegments = 101;

			float lastx = radius.x * Mathf.Cos(ang);
			float lasty = radius.y * Mathf.Sin(ang);

			for (int i = 1; i < kSegments; ++i) {
				ang += kAngleInterval;

				float x = radius.x * Mathf.Cos(ang);
				float y = radius.y * Mathf.Sin(ang);

				Vector3 pos = new Vector3(x + worldPosition.x, y + worldPosition.y, 0f);
				Vector3 last = new Vector3(lastx + worldPosition.x, lasty + worldPosition.y, 0f);

				if (!dotted || (i % 2 == 0))
					Debug.DrawLine(pos, last, color);

				// Save the old position.
				lastx = x;
				lasty = y;
			}
		}
		/// <summary>
		/// Colours: red for the body, yellow for awareness range, white for sticky awareness, red
		/// and blue for combat range around the predicted and server positions, and cyan for melee,
		/// drain beam and pounce ranges. Each range is widened by the unit radius.
		/// </summary>
		public void DrawCircles() {
			var radius = new Vector3(unitData.Radius.x, unitData.Radius.y);
			DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(radius), Color.red);
			float tRadiusX = unitData.Radius.x;
			float tRadiusY = unitData.Radius.y;

			var targetingClass = unitData.LevelData[level].Targeting;
			// Units whose level has no targeting class draw only their body circle.
			if (targetingClass == null) {
				return;
			}
			if (unitData.LevelData[level].TargetingData.MovementFilter != Targeting.TargetingFilterType.None) {
				{
					var range = unitData.LevelData[level].TargetingData.AwarenessRange;
					var radiusWithOffset = new Vector3(range.x + tRadiusX, range.y + tRadiusY, 0);
					DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(radiusWithOffset), Color.yellow, dotted: true);
				}
				{
					var range = unitData.LevelData[level].TargetingData.AwarenessRangeSticky;
					var radiusWithOffset = new Vector3(range.x + tRadiusX, range.y + tRadiusY, 0);
					DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(radiusWithOffset), Color.white, dotted: true);
				}
			}
			if (unitData.LevelData[level].TargetingData.RangedFilter != Targeting.TargetingFilterType.None) {
				{
					var range = unitData.LevelData[level].TargetingData.CombatRange;
					var radiusWithOffset = new Vector3(range.x + tRadiusX, range.y + tRadiusY, 0);
					DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(radiusWithOffset), Color.red, dotted: true);
					// The blue circle sits at the last server position, so its offset from the red
					// one shows prediction drift.
					DrawCircle(GetServerPosition(), MapHelper.GridToWorld(radiusWithOffset), Color.blue, dotted: true);
				}
			}
			// We update client side according to targeting range rather than tracking/range  
			if (unitData.LevelData[level].Combat == typeof(MeleeCombat)) {
				{
					var range = unitData.LevelData[level].MeleeCombatData.CombatRange;
					var radiusWithOffset = new Vector3(range.x + tRadiusX, range.y + tRadiusY, 0);
					DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(radiusWithOffset), Color.cyan, dotted: true);
				}
			}
			if (unitData.LevelData[level].Combat == typeof(MeleeAoeCombat)) {
				{
					var range = unitData.LevelData[level].MeleeAoeCombatData.CombatRange;
					var radiusWithOffset = new Vector3(range.x + tRadiusX, range.y + tRadiusY, 0);
					DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(radiusWithOffset), Color.cyan, dotted: true);
				}
			}
			// We update client side according to targeting range rather than tracking/range  
			if (unitData.LevelData[level].Combat == typeof(CombatDrainBeam)) {
				{
					var range = unitData.LevelData[level].CombatDrainBeamData.MaximumRange;
					var radiusWithOffset = new Vector3(range.x + tRadiusX, range.y + tRadiusY, 0);
					DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(radiusWithOffset), Color.cyan, dotted: true);
				}
			}
			if (unitData.LevelData[level].PounceComponent != null) {
				{
					var range = unitData.LevelData[level].PounceComponentData.MinPounceRange;
					var radiusWithOffset = new Vector3(range.x + tRadiusX, range.y + tRadiusY, 0);
					DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(radiusWithOffset), Color.cyan, dotted: true);
				}
				{
					var range = unitData.LevelData[level].PounceComponentData.MaxPounceRange;
					var radiusWithOffset = new Vector3(range.x + tRadiusX, range.y + tRadiusY, 0);
					DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(radiusWithOffset), Color.cyan, dotted: true);
				}
			}
		}

		/// <summary>
		/// Level base speed plus a flat bonus, used as the per-tick step by the movement helpers.
		/// </summary>
		public float GetSpeed() => unitData[level].NavMapMovementData.Speed + SpeedBonus;

		public bool IsFlyer() => unitData[level].NavMapMovementData.IsFlyer;

		public int Freeze(int freezeForTicks)
		{
			// Freezes do not stack; the longer one wins. Frozen 3 followed by Freeze(2) stays at
			// 3.
			Frozen = Math.Max(Frozen, freezeForTicks);
			return Frozen;
		}

		public void Pause() => Paused = true;

		public void Resume() => Paused = false;

		private GridVector CalcInitialDirection()
		{
			// Update the troop with the vector field to find their initial direction.
			var navMap = state.GetNavMap(Faction, IsFlyer());

			var newDirection = navMap.CalculateVector(cachePos);
			// A zero vector from the nav map falls back to NavMapMovement.FallbackDirection, so
			// cacheDirection can be normalised.
			if(newDirection == GridVector.zero)
				newDirection = NavMapMovement.FallbackDirection;
			return newDirection;
		}

		private void UpdateMovementThroughVectorField(NavigationMap navMap)
		{
			if (IsPouncing) {
				return;
			}
			
			var now = state.GetServerNow();
			var passedSinceServerState = now.Subtract(cacheUpdate);
			// Same tick accounting as UpdateToTarget: whole ticks since cacheUpdate, clamped to
			// 0..10, with the remainder dropped.
			int wholeTicksPassed = (int) passedSinceServerState.TotalMilliseconds / ActionCommandQueue.TimeDeltaMillis;
			wholeTicksPassed = Mathf.Clamp(wholeTicksPassed, 0, 10);

			if (wholeTicksPassed <= 0) {
				return;
			}

			// Because we may have done more than one move here,
			// we need to update the time for when we last updated.
			cacheUpdate = now;

			for (int i = 0; i < wholeTicksPassed; i++) {
				if (Frozen > 0) {
					--Frozen;
				}
				else {
					// This local shadows the previousPosition field, which belongs to
					// RecordLastPosition and is not changed here.
					var previousPosition = cachePos;
					cachePos = NavMapMovement.TickIdleMovement(navMap, cachePos, GetSpeed());
					lastUsedMovementDirection = (cachePos - previousPosition).Normalised();
				}
			}
		}

		public void PounceTo(GridVector pounceTargetPosition) {
			IsPouncing = true;
			pounceFromPosition = GetPosition();

			PounceTargetPosition = pounceTargetPosition;
			// The timer starts at the full duration, wind-up included. From then on Update routes
			// to UpdatePouncing.
			pouncingSecondsRemaining = unitData[level].PounceComponentData.PounceTimeMillis / 1000f;
		}

		public void UpdatePounceTarget(GridVector pounceTargetPosition) {
			// The pouncing troop should start arching towards the new position from where they are now.
			pounceFromPosition = GetPosition();
			PounceTargetPosition = pounceTargetPosition;
		}

		public void MoveFromExternalSource(GridVector displacement) {
			// Collision pushes are applied directly, without tick accounting.
			cachePos += displacement;
		}

		public void ResolveFullSpeedAfterImmovableCollision() {
			if (IsPouncing) {
				return;
			}

			// Rescales this tick's collision-corrected move to a length of GetSpeed() from the
			// start-of-tick position, so sliding along an obstacle keeps full speed. Example: a
			// corrected move of (0.3,0.4) has magnitude 0.5, and with speed 2 the troop ends at
			// start + (1.2,1.6). Moves at or below Epsilon are left as they are.
			var displacement = cachePos - positionAtStartOfTick;
			var alteredMove = CollisionResolver.CorrectToAvoidDeadlock(displacement, GetMovementDirection());
			var mag = alteredMove.Magnitude();
			if (mag > CollisionSolver.Epsilon) {
				cachePos = positionAtStartOfTick + (GetSpeed() * alteredMove / mag);
			}
		}

		/// <summary>
		/// Returns the same cached position as GetPosition.
		/// </summary>
		public GridVector GetSimPosition() => cachePos;
		public GridVector GetMovementDirection() => lastUsedMovementDirection;
		public CombatantData GetCombatantData() => unitData;
	}
}
