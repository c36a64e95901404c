/*
 * Moves a combatant one step per simulation tick. It prefers a ranged combat target, then a
 * navigation target. Without a target, or when the bridge or reversal zone rules apply, it follows
 * a navigation map's vector field. Otherwise it heads straight at the target. Freezing, pouncing
 * and combat stop the movement. The static helpers turn a step that lands on a blocked cell into
 * an unblocked or unchanged position. The position saved at the start of each tick lets
 * ResolveFullSpeedAfterImmovableCollision rescale the tick's net displacement to full speed later.
 */
using System;
using log4net;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Navigation;

namespace Zeus.Simulation
{
	public class NavMapMovement : IMovement, ITickable
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(NavMapMovement));

        /// <summary>
        /// After each target report the counter resets to this value. The post-decrement check then
        /// resends on the 12th following tick that reaches it, unless the target changes first.
        /// </summary>
        private static readonly int FORCE_SEND_FREQ = 10;
        /// <summary>
        /// Straight down on the y axis. Used when the vector field gives a zero direction, and on
        /// map edges where a step has no y component.
        /// </summary>
        public static readonly GridVector FallbackDirection = new GridVector(0, -1);

		private readonly SimCombatant combatant;
		private readonly MovementData movementData;

		/// <summary>
		/// Remaining frozen ticks; Tick returns before moving while this is positive.
		/// </summary>
		private int stopForTicks;
		/// <summary>
		/// Position at the start of the current tick, the base for collision-based speed
		/// correction.
		/// </summary>
		private GridVector positionAtStartOfTick;
		/// <summary>
		/// Zero stands for "no target", both here and in the listener update.
		/// </summary>
		private int lastTargetID;
		private int forceSendCounter;
		private GridVector initialPosition;
		private GridVector lastUsedMovementDirection;
		/// <summary>
		/// Actual displacement from the last vector-field step; set to zero when moving straight at
		/// a target.
		/// </summary>
		private GridVector movementLastTick;

        public NavMapMovement (SimCombatant combatant, MovementData movementData)
		{
			this.combatant = combatant;
			this.movementData = movementData;
            this.SpeedBonus = new BonusValue();
		}

        public bool IsFlyer => this.movementData.IsFlyer;

        public BonusValue SpeedBonus
        {
            get; 
            set;
        }

		public GridVector InitialPosition {
			get {
				return this.initialPosition;
			}
			// Also resets the start-of-tick position so collision correction before the first Tick
			// measures from the spawn point.
			set {
				this.initialPosition = value;
				this.positionAtStartOfTick = value;
			}
		}

		public void Tick (ZeusGameState state, ICombatEventListener listener)
		{
            // Captured before the early returns, so a frozen or pouncing combatant still gets a
            // fresh baseline for collision correction.
            this.positionAtStartOfTick = this.combatant.position;

			if (stopForTicks > 0) {
				stopForTicks--;
				return;
			}

			if (this.combatant.Pounce != null &&
				this.combatant.Pounce.IsPouncing) {
				return;
			}

			// In combat, the branches below skip movement but still track the target, so target
			// updates continue.
			bool doCombat = 
				this.combatant.Combat != null
				&& this.combatant.SyncCombat.IsInCombat == true;

			SimCombatant t = null;
			if (this.combatant.Targeting != null) {
				t = this.combatant.Targeting.GetRangedCombatTarget(state);

				if (t == null) {
					t = this.combatant.Targeting.GetNavigationTarget (state);
				}
			}

			bool targetChanged = false;
			
			// With no target, a combatant that had one counts as a target change, which triggers
			// an immediate report.
			if (t == null) {
				if (!doCombat) {
					var navMap = state.GetNavMap (this.combatant.faction, this.movementData.IsFlyer);
					UpdateMovementThroughVectorField (navMap);
				}

				targetChanged = this.lastTargetID != 0;
				this.lastTargetID = 0;
			}
            else if (!this.movementData.IsFlyer && ZeusSimulation.BridgeTargeting(ZeusSimulation.GetZone(this.combatant.position), ZeusSimulation.GetZone(t.position))) {
                if (!doCombat) { 
                    var navMap = state.GetNavMap (this.combatant.faction, false);
                    UpdateMovementThroughVectorField (navMap);
                }

                targetChanged = this.lastTargetID != t.id;
                this.lastTargetID = t.id;
            }
            else if (!this.movementData.IsFlyer && ZeusSimulation.NavMapReversalAllowed(ZeusSimulation.GetZone(this.combatant.position), ZeusSimulation.GetZone(t.position), this.combatant.faction)) {
                if (!doCombat) { 
                    var navMap = state.GetNavMap (this.combatant.faction.Enemy(), false);
                    UpdateMovementThroughVectorField (navMap);
                }

                targetChanged = this.lastTargetID != t.id;
                this.lastTargetID = t.id;
            }
            else {
				if (!doCombat) {
                    // Does not follow a real step calculation that would consider the obstacles between
                    // the target in the direction we move towards.
                    // It just generally moves towards the target in a straight line.
                    GridVector newPosition = TickTowardsTarget (t.position, this.combatant.position, GetSpeed());
					movementLastTick = GridVector.zero;
					lastUsedMovementDirection = (t.position - this.combatant.position).Normalised ();
					UpdatePosition (newPosition);
				}

				targetChanged = this.lastTargetID != t.id;
				this.lastTargetID = t.id;
			}

			// Reports on a target change at once, otherwise on the periodic counter.
			if (targetChanged || forceSendCounter-- < 0) {
				forceSendCounter = FORCE_SEND_FREQ;

				listener.OnCombatantUpdateTarget (this.combatant.id, this.combatant.position, this.lastTargetID);
			}
		}


        /// <summary>
        /// Takes one step of length speed along the line to the target. For example, a target
        /// offset of (30,40) with speed 5 has magnitude 50 and moves by (3,4). A zero offset
        /// returns the position unchanged.
        /// </summary>
        public static GridVector TickTowardsTarget(GridVector victimPosition, GridVector combatantPosition, float speed)
        {
            var distanceToMove = victimPosition - combatantPosition;
            var magnitude = distanceToMove.Magnitude();

            if (magnitude <= 0)
            {
                return combatantPosition;          
            }

            var velocity = distanceToMove * speed / magnitude;

            return combatantPosition + velocity;
        }

		/// <summary>
		/// Steps toward the nearest non-blocked position the map reports, or stays put when the map
		/// gives no direction.
		/// </summary>
		private static GridVector CorrectZeroSafeVector (float speed, GridVector initialPosition, NavigationMap navMap)
		{
			logger.Info ("UpdateMovementThroughVectorField: zero vector found in navigation. Correcting. Look in to why this happened.");
			GridVector direction = navMap.GetDirectionToNearestNonBlockedPosition (initialPosition);

			if (direction == GridVector.zero) 
            {
				return initialPosition;
			}

			GridVector velocity = direction * speed / direction.Magnitude ();
			return initialPosition + velocity;
		}

		/// <summary>
		/// Tries one step in the fallback direction and stays in place if that cell is blocked.
		/// </summary>
		private static GridVector Correct5050Split (float speed, GridVector initialPosition, NavigationMap navMap)
		{
			GridVector direction = FallbackDirection;
			GridVector velocity = direction * speed / direction.Magnitude ();
			GridVector target = initialPosition + velocity;
			return navMap.IsBlocked (target) ? initialPosition : target;
		}

		/// <summary>
		/// Only a purely horizontal direction is retried with the fallback direction. A blocked
		/// step that has a y component is returned as it is.
		/// </summary>
		private static GridVector GetSafePosition (GridVector direction, float speed, GridVector initialPosition, NavigationMap navMap)
		{
			GridVector velocity = direction * speed / direction.Magnitude ();
			GridVector target = initialPosition + velocity;
			if (!navMap.IsBlocked (target)) {
				return target;
			}

			if (direction.y != 0) {
				return target;
			}

			direction = FallbackDirection;
			velocity = direction * speed / direction.Magnitude ();
			target = initialPosition + velocity;

			return !navMap.IsBlocked (target) ? target : initialPosition;
		}

		/// <summary>
		/// Asks the map for a safe vector. It then handles three cases: a zero vector, a vector
		/// with no y component, or any other vector through GetSafePosition.
		/// </summary>
		private static GridVector GetUnblockedPosition (float speed, GridVector initialPosition, NavigationMap navMap)
		{
			GridVector direction = navMap.GetSafeVector (initialPosition);

			if (direction == GridVector.zero) 
            {
				return CorrectZeroSafeVector (speed, initialPosition, navMap);
			}

			var y = direction.y;
            
            // On the left / right edge of the map, the y of the direction is zero.
            // In other cases, left / right edge direction gets rounded to a mixture of -1 / 1.
            // With the current close left / right geometry on the edges of the play field: 
            // you get stuck.
			if (y == 0) 
            {
                // Alternate decision to move in the Y direction on the edges.
				return Correct5050Split (speed, initialPosition, navMap);
			}

			return GetSafePosition (direction, speed, initialPosition, navMap);

		}

        /// <summary>
        /// If the target is blocked on the nav map, an unblocked position is returned instead. In all other cases we return the target.
        /// </summary>
        /// <returns>The next step position.</returns>
        /// <param name="direction">Direction.</param>
        /// <param name="speed">Speed.</param>
        /// <param name="initialPosition">From.</param>
        /// <param name="navMap">Nav map.</param>
		public static GridVector TestNextStepPosition (GridVector direction, float speed, GridVector initialPosition, NavigationMap navMap)
		{
			// Dividing by the magnitude makes the step length equal speed, so a direction of (3,4)
			// at speed 10 moves by (6,8). The direction must be non-zero.
			GridVector velocity = direction * speed / direction.Magnitude ();
			GridVector target = initialPosition + velocity;

			return navMap.IsBlocked (target) ? GetUnblockedPosition (speed, initialPosition, navMap) : target;
		}

        public static GridVector TickIdleMovement(Zeus.Simulation.Navigation.NavigationMap navMap, GridVector combatantPosition, float speed)
        {
            // A zero field vector is swapped for the fallback direction so TestNextStepPosition
            // never divides by zero.
            GridVector direction = navMap.CalculateVector(combatantPosition);

            if (direction == GridVector.zero)
            {
                direction = NavMapMovement.FallbackDirection;
            }

            GridVector newPosition = NavMapMovement.TestNextStepPosition (
                                         direction,
                                         speed,
                                         combatantPosition,
                                         navMap);
            return newPosition;
        }        


        private void UpdateMovementThroughVectorField (NavigationMap navMap)
        {        
            GridVector d = this.combatant.position;

            GridVector newPosition = NavMapMovement.TickIdleMovement(navMap, this.combatant.position, GetSpeed());
            // Stores the step actually taken after blocked-cell handling, which may be shorter
            // than speed or zero.
            this.movementLastTick = newPosition - d;

            this.lastUsedMovementDirection = this.movementLastTick.Normalised();

            this.UpdatePosition (newPosition);
        }

		private void UpdatePosition (GridVector newPosition)
		{
			this.combatant.position = newPosition;
		}

		public void StopForTicks (int ticksFrozen)
		{
			// Keeps the longer freeze: with 5 ticks remaining, StopForTicks(3) leaves 5.
			this.stopForTicks = Math.Max (ticksFrozen, this.stopForTicks);
		}

		public void MoveFromExternalSource (GridVector displacement)
		{
			// Moves the combatant without changing the stored direction or last displacement.
			UpdatePosition (this.combatant.position + displacement);
		}

		/// <summary>
		/// Goals of this method :
		/// Receive full step distance, instead of half step
		/// Move to next block either diagnoally or straight
		/// Clamp back to straight (0,1) or plain diagonal (+-1,+-1), avoiding mixtures of those that would make it slower.
		/// </summary>
		public void ResolveFullSpeedAfterImmovableCollision ()
		{
			if (this.combatant.Pounce != null && this.combatant.Pounce.IsPouncing) {
				return;
			}

			// Uses this tick's net displacement, including collision pushes, adjusted by the
			// resolver using the last movement direction. That vector is rescaled to full speed
			// from the start-of-tick position. Displacements near zero are left alone.
			GridVector boundedVel = CollisionResolver.CorrectToAvoidDeadlock (this.combatant.position - this.positionAtStartOfTick, GetMovementDirection ());
			float len = boundedVel.Magnitude ();

			if (len > CollisionSolver.Epsilon) {
				float speed = GetSpeed();
				GridVector velocity = speed * boundedVel / len;
				UpdatePosition (this.positionAtStartOfTick + velocity);
			}
		}

		public float GetSpeed ()
		{
			// Base speed from data plus any current bonus.
			return this.movementData.Speed + SpeedBonus.Value;
		}

		public GridVector GetMovementDirection ()
		{
			return lastUsedMovementDirection;
		}

        public GridVector GetCurrentMovementDirection()
        {
            bool e = true;
			bool doCombat = 
				this.combatant.Combat != null
				&& this.combatant.SyncCombat.IsInCombat == e;

            // In combat, a zero vector is reported even though the last direction is kept for
            // later.
            return doCombat ? new GridVector () : this.GetMovementDirection ();
        }

		public GridVector GetDisplacement ()
		{
			return movementLastTick;
		}
	}
}
