/*
 * Lets a combatant leap at its navigation target when the target sits in a ring between a minimum
 * and a maximum pounce range but is not yet in melee range. A pounce runs on a millisecond timer.
 * During the wind-up the combatant is held at its start position; it is then interpolated toward a
 * landing point just short of the target, and when time runs out it deals direct or area damage.
 * While pouncing, the combat component's IsForcelyOverridden flag pauses the melee logic.
 * Finishing and cancelling both clear that flag and disable the combatant's bonus, and freezing
 * the combat component mid-pounce cancels the pounce without damage.
 */
using System;
using log4net;
using Dravetor.Simulation;
using Zeus.Simulation.Collision;
using static Zeus.Simulation.Collision.CollisionResolver;
using static Zeus.Simulation.Collision.CollisionSolver;

namespace Zeus.Simulation
{
    public class PounceComponent : ITickable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(PounceComponent));

        private readonly SimCombatant combatant;
        private readonly PounceComponentData data;
        private readonly int minRangeColliderId;
        private readonly int maxRangeColliderId;
        private int pouncingMillisecondsRemaining;
        private int pounceTargetId;
        private GridVector pounceTargetPosition;
        private GridVector pounceStartPosition;
        private bool launched;

        public PounceComponent(SimCombatant combatant, PounceComponentData data, GridVector combatantRadius)
        {
            this.combatant = combatant;
            this.data = data;
            // Both range colliders add the combatant's radius; only the max-range one is disabled,
            // and IsTargetInPounceRange queries both directly.
            minRangeColliderId = combatant.Collision.AddCollider(data.MinPounceRange + combatantRadius, ColliderShapeType.Ellipse);
            maxRangeColliderId = combatant.Collision.AddCollider(data.MaxPounceRange + combatantRadius, ColliderShapeType.Ellipse);
            combatant.Collision.DisableCollider(maxRangeColliderId);
        }

        public bool IsPouncing { get; private set; }
        
        public void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            // Cancelling happens before the frozen guard below, so a freeze always ends an active
            // pounce; the combatant stays wherever the interpolation left it.
            if (combatant.Combat != null && combatant.Combat.IsFrozen && IsPouncing)
            {
                CancelPounceState(state, listener);
                return;
            }
            
			// Without a combat component no pounce starts, since entering and resolving both write
			// to it.
			if (combatant.IsInactiveBackTower() || combatant.Combat == null || combatant.Combat.IsFrozen)
                return;
            
            // Once pouncing, the range check is skipped, so a pounce runs to the end even if the
            // target leaves the ring.
            if (IsPouncing || IsTargetInPounceRange(state))
            {
                if (!IsPouncing)
                {
                    // Entering and the first update happen on the same tick; a PounceTimeMillis of
                    // zero or less resolves at once instead.
                    EnterPounceState(state, listener);
                }

                if (PounceFinished())
                {
                    ResolvePounceState(state, listener);
                }
                else
                {
                    UpdatePounce(state, listener);
                }
            }
        }

        private bool PounceFinished()
        {
            return pouncingMillisecondsRemaining <= 0;
        }

        private void EnterPounceState(ZeusGameState state, ICombatEventListener listener)
        {
            IsPouncing = true;
            launched = false;
            pouncingMillisecondsRemaining = data.PounceTimeMillis;
            // The target is fixed for the whole pounce, even if navigation picks another.
            pounceTargetId = combatant.Targeting.NavigationTargetID;
			SimCombatant pounceTarget = state.getCombatantByID(pounceTargetId);
			pounceStartPosition = combatant.position;
            // CalculateTargetPosition reads the target's position, so this expects the id lookup
            // to find the combatant that IsTargetInPounceRange just checked.
            pounceTargetPosition = CalculateTargetPosition(pounceTarget);
            // This keeps the combat component's Tick from running its attack state machine while
            // the pounce lasts.
            combatant.Combat.IsForcelyOverridden = true;
            if (listener != null)
            {
                listener.OnPounceStarted(combatant.id, pounceTargetPosition);
                listener.OnCombatantUpdateTarget(combatant.id, pounceStartPosition, pounceTargetId);
            }
        }

        private GridVector CalculateTargetPosition(SimCombatant pounceTarget)
        {
            GridVector targetPosition = pounceTarget.position;
            GridVector targetOffset = combatant.GetCombatantData().Radius + pounceTarget.GetCombatantData().Radius;
            GridVector targetToSource = (targetPosition - combatant.position).Normalised();
            float oddOffset = CollisionSolver.GetSoftRadius(targetToSource, combatant.Targeting.CombatRange) * 0.5f;
            // The landing point is backed off from the target along the unit vector from the
            // combatant to the target, by the soft radius of the combined radii plus half the soft
            // radius of the combat range, so the pouncer stops short of the target. The field is
            // assigned as well as returned.
            pounceTargetPosition = targetPosition - targetToSource * (CollisionSolver.GetSoftRadius(targetToSource, targetOffset) + oddOffset);
            return pounceTargetPosition;
        }

        private void UpdatePounce(ZeusGameState state, ICombatEventListener listener)
        {
            // Example with PounceTimeMillis 1000, wind-up 400 and 100 ms ticks: remaining 900 down
            // to 600 holds the start position. At 500 the wind-up is over, so it launches with
            // lerp 1 - 500/600 ≈ 0.17, reaches 1 at remaining 0, and resolves on the next tick.
            pouncingMillisecondsRemaining -= ActionCommandQueue.TimeDeltaMillis;
			if (pouncingMillisecondsRemaining + data.PounceWindUpTimeMillis < data.PounceTimeMillis)
			{
			    // On the launch tick the landing point is recomputed once from where the target
			    // now stands, following its wind-up movement; a vanished target keeps the old
			    // point.
			    if (!launched)
			    {
                    SimCombatant pounceTarget = state.getCombatantByID(pounceTargetId);
                    if (pounceTarget != null)
			        {
                        pounceTargetPosition = CalculateTargetPosition(pounceTarget);
                        if (listener != null)
                        {
                            listener.UpdatePounceTargetPosition(combatant.id, pounceTargetPosition);
                            listener.OnCombatantUpdateTarget(combatant.id, pounceStartPosition, pounceTargetId);
                        }
			        }

			        launched = true;
			    }
			    
			    float lerpParameter = 1f - ((float) pouncingMillisecondsRemaining / (data.PounceTimeMillis - data.PounceWindUpTimeMillis));
			    lerpParameter = Math.Min(lerpParameter, 1f);
			    // Clamping to 0..1 keeps the position between start and landing point.
			    lerpParameter = Math.Max(0f, lerpParameter);
				combatant.position = GridVector.Lerp(pounceStartPosition, pounceTargetPosition, lerpParameter); 
			}
			else
			{
			    // During the wind-up the position is re-pinned to the start every tick.
			    combatant.position = pounceStartPosition;
			}
        }

        private void CancelPounceState(ZeusGameState state, ICombatEventListener listener)
        {
            // Cancelling deals no damage but still disables the bonus and releases the combat
            // override.
            if (combatant.Bonus != null)
                combatant.Bonus.DisableBonus(listener);
            IsPouncing = false;
            combatant.Combat.IsForcelyOverridden = false;
        }

        private void ResolvePounceState(ZeusGameState state, ICombatEventListener listener)
        {
			// If the target is gone at landing no damage is dealt, but the bonus and override are
			// still cleared.
			SimCombatant pounceTarget = state.getCombatantByID(pounceTargetId);
            if (pounceTarget != null)
            {
                // Area damage centres on the pouncer's landing position, not on the target.
                if (data.AoEAttack)
                {
                    DoDamageAround(combatant.position, state, listener);
                }
                else
                {
                    DoDirectDamage(pounceTarget, state, listener);
                }
            }
            if (combatant.Bonus != null)
                combatant.Bonus.DisableBonus(listener);
            IsPouncing = false;
            combatant.Combat.IsForcelyOverridden = false;
        }

        private void DoDirectDamage(SimCombatant victim, ZeusGameState state, ICombatEventListener listener)
        {
            // Structures take PounceDamageToStructures and others PounceDamage, then the combat
            // component's DamageBonus scales it, with int truncation.
            int baseDamage = victim.IsStructure() ? data.PounceDamageToStructures : data.PounceDamage;
            int finalDamage = (int)combatant.Combat.DamageBonus.ValuePercent(baseDamage);
            victim.Hitpoints.TakeDamage(state, listener, finalDamage);
        }
        
        void DoDamageAround(GridVector position, ZeusGameState state, ICombatEventListener listener)
        {
            // The area covers DamageRange plus the pouncer's radius and uses the combat
            // component's tag lists; combatants without Hitpoints are skipped below.
            System.Collections.Generic.List<SimCombatant> targets = state.GetObjectsInRange(position, combatant.faction.Enemy(), data.DamageRange + combatant.GetCombatantData().Radius, x => x.GetCombatantData().Tags.Match(combatant.Combat.Whitelist, combatant.Combat.Blacklist));
            if (targets.Count <= 0)
            {
                return;
            }
           
            foreach (SimCombatant target in targets)
            {
                int baseDamage = target.IsStructure() ? data.PounceDamageToStructures : data.PounceDamage;
                int finalDamage = (int)combatant.Combat.DamageBonus.ValuePercent(baseDamage);
                if (target.Hitpoints != null)
                {
                    target.Hitpoints.TakeDamage(state, listener, finalDamage);
                }
            }
        }

        private bool IsTargetInPounceRange(ZeusGameState state)
        {
            SimCombatant target = combatant.Targeting.GetNavigationTarget(state);
            
            if (target == null)
                return false;

            // Targets already in melee range are left to the combat component, so pounces only
            // start from farther out.
            if (combatant.Combat != null && combatant.Combat.IsTargetInRange(state))
                return false;
            
            CollisionSolver.CollisionInfo info;
            CollisionBody minRangeCollider = combatant.Collision.GetColliderBody(minRangeColliderId);
            CollisionBody maxRangeCollider = combatant.Collision.GetColliderBody(maxRangeColliderId);
            CollisionBody targetCollider   = target.Collision.GetColliderBody(target.Collision.SolidBodyId);
            
            bool collidesOnMin = Collides(minRangeCollider, targetCollider, out info);
            bool collidesOnMax = Collides(maxRangeCollider, targetCollider, out info);
            // True only when the target's solid body touches the max ring but not the min ring,
            // which means it sits between the two ranges.
            return collidesOnMax && !collidesOnMin;
        }
    }
}
