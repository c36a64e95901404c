/*
 * Drives a melee attack that damages every matching enemy in an area, either around the attacker
 * or around its current target. Each tick first lets the SyncCombat base report attack-state
 * changes. It then tests the range collider against the target's solid body and runs a
 * wait-then-animation timer pair while in range, winding down after the target leaves. Damage is
 * scaled by DamageBonus, and an optional blast is spawned from the attacker after a hit that found
 * targets. Freezing, inactive back towers and IsForcelyOverridden all suspend this state machine.
 */
using System;
using System.Collections.Generic;
using Dravetor.Simulation;
using Zeus.Simulation.Collision;
using log4net;
using static Zeus.Simulation.Collision.CollisionResolver;
using static Zeus.Simulation.Collision.CollisionSolver;
using log4net.Repository;

namespace Zeus.Simulation
{
    public class MeleeAoeCombat : SyncCombat, ICombat, ITickable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(MeleeAoeCombat));
        
        public MeleeAoeCombatData meleeCombatData;
        
        bool inMeleeRange;
        int nextAttack;
        int attackAnimationSpan;
        /// <summary>
        /// Counted in ticks, not milliseconds; Tick lowers it by one each call.
        /// </summary>
        int frozenForTicks;
        bool attackAlreadySent;
        readonly SimCombatant combatant;
        readonly int rangeColliderId;
        int windDownTime;
        readonly BlastData blast;
        readonly ZeusSimulation simulation;
        public  MeleeAoeCombat(SimCombatant combatant, MeleeAoeCombatData meleeCombatData, CombatantData combatantData, BlastData blast, ZeusSimulation simulation)
            : base(combatant)
        {
            this.combatant = combatant;
            this.meleeCombatData = meleeCombatData;
            DamageBonus = new BonusValue();
            this.blast = blast;
            this.simulation = simulation;
            attackAnimationSpan = meleeCombatData.TimeTillDamage;
            nextAttack = meleeCombatData.InititalWait;
            // The range collider is the combat range enlarged by the combatant's own radius; it is
            // disabled at once and IsTargetInRange reads its body directly.
            rangeColliderId = combatant.Collision.AddCollider(meleeCombatData.CombatRange + combatantData.Radius, ColliderShapeType.Ellipse);
            combatant.Collision.DisableCollider(rangeColliderId);
        }

        public BonusValue DamageBonus { get; private set; }

        public bool IsFrozen
        {
            get { return frozenForTicks > 0; }
        }

        public bool IsWindingDown { get; set; }

        public bool IsForcelyOverridden { get; set; }

        /// <summary>
        /// Exposed so other components, such as PounceComponent's area damage, filter with the same
        /// tags.
        /// </summary>
        public TagSet Whitelist { get { return meleeCombatData.Whitelist; } }
        public TagSet Blacklist { get { return meleeCombatData.Blacklist; } }

        public override void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            // Runs first so Notify calls from the previous tick are reported even when the rest of
            // this tick is skipped.
            base.Tick(state, listener);
            
            // While overridden (PounceComponent sets this during a pounce), the freeze counter
            // below does not count down either.
            if (combatant.IsInactiveBackTower() || IsForcelyOverridden)
                return;
            
            if (frozenForTicks > 0)
            {
                frozenForTicks -= 1;
                return;
            }
            
            // While winding down, a target that comes back into range is ignored until the
            // wind-down finishes.
            if (IsTargetInRange(state) && !IsWindingDown)
            {
                if (!inMeleeRange)
                {
                    inMeleeRange = true;
                    // Entering range restarts the initial wait, so each engagement begins with
                    // InititalWait before the first hit.
                    nextAttack = meleeCombatData.InititalWait;
                }
                combatant.SyncCombat.NotifyAttacking();
                TryDoAttack(state, listener);
            }
            else if (inMeleeRange)
            {
                // Leaving range resets the wait and starts a wind-down of TimeTillAnimation ms;
                // attackAlreadySent and attackAnimationSpan keep their values.
                inMeleeRange = false;
                nextAttack = meleeCombatData.InititalWait;
                IsWindingDown = true;
                windDownTime = meleeCombatData.TimeTillAnimation;
            }
            
            if (IsWindingDown)
            {
                windDownTime -= ActionCommandQueue.TimeDeltaMillis;
                if (windDownTime <= 0)
                {
                    // The end is announced to the listener now and to the sync state, which
                    // reports the stop on the next tick.
                    if (listener != null)
                        listener.OnTroopAttackEnded(combatant.id);
                    combatant.SyncCombat.NotifyStoppedAttacking();
                    IsWindingDown = false;
                }
            }
        }

        public bool IsTargetInRange(ZeusGameState state)
        {
			// In range means the enlarged range collider overlaps the navigation target's solid
			// body; a missing target is never in range.
			SimCombatant target = combatant.Targeting.GetNavigationTarget(state);
            
			if (target == null)
				return false;
            
			CollisionSolver.CollisionInfo info;
			CollisionBody AOECollider = combatant.Collision.GetColliderBody(rangeColliderId);
			CollisionBody solidCollider = target.Collision.GetColliderBody(target.Collision.SolidBodyId);
			return Collides(AOECollider, solidCollider, out info);
        }

        void TryDoAttack(ZeusGameState state, ICombatEventListener listener)
        {
            // Two countdowns: nextAttack gates the start event, then attackAnimationSpan delays
            // the damage. With 100 ms ticks, InititalWait 300 and TimeTillDamage 200, the start
            // event fires on the third tick and damage lands on the fourth.
            nextAttack -= ActionCommandQueue.TimeDeltaMillis;
            
            if (nextAttack > 0)
                return;

            if (!attackAlreadySent)
            {
                attackAlreadySent = true;
                if (listener != null)
                    listener.OnTroopAttackStarted(combatant.id, combatant.Targeting.NavigationTargetID);
            }

            attackAnimationSpan -= ActionCommandQueue.TimeDeltaMillis;
            
            if (attackAnimationSpan > 0)
                return;
            
            // After the hit both timers reset, and TimeTillAnimation replaces InititalWait as the
            // wait before the next start event.
            attackAnimationSpan = meleeCombatData.TimeTillDamage;
            nextAttack = meleeCombatData.TimeTillAnimation;
            attackAlreadySent = false;
            
            switch (meleeCombatData.Type)
            {
                // Around the attacker the area grows by the attacker's radius; around the victim
                // nothing is added, and a vanished target means no damage although the timers have
                // already reset. Any other Type value deals no damage.
                case MeleeAoeCombatData.AreaType.CircleAroundAttacker:
                    DoDamageAround(combatant.position, state, listener, combatant.GetCombatantData().Radius);
                    break;
                case MeleeAoeCombatData.AreaType.CircleAroundVictim:
                    SimCombatant target = combatant.Targeting.GetNavigationTarget(state);
                    if (target != null) {
                        DoDamageAround(target.position, state, listener, GridVector.zero);
                    }
                    break;
            }
        }

        void DoDamageAround(GridVector position, ZeusGameState state, ICombatEventListener listener, GridVector rangeExcess)
        {
            // Enemies of the attacker within RangeEllipse plus rangeExcess are kept only if their
            // tags pass this combat's whitelist and blacklist.
            List<SimCombatant> targets = state.GetObjectsInRange(position, combatant.faction.Enemy(), meleeCombatData.RangeEllipse + rangeExcess, x => x.GetCombatantData().Tags.Match(meleeCombatData.Whitelist, meleeCombatData.Blacklist));
            // With no targets the method returns before the blast, so a miss creates none.
            if (targets.Count <= 0)
            {
                return;
            }
           
            foreach (SimCombatant target in targets)
            {
                // Damage is DamagePerAttack scaled by DamageBonus.ValuePercent and truncated to
                // int.
                int finalDamage = (int)DamageBonus.ValuePercent(meleeCombatData.DamagePerAttack);
                target.Hitpoints.TakeDamage(state, listener, finalDamage);
            }
            
            if(blast != null) 
            {
                // The blast is centred on the attacker even when the damage circle was around the
                // victim.
                BlastManager.CreateBlast(blast, combatant.faction, combatant.position, simulation, state, listener);
            }
        }

        public void StopForTicks(int ticksFrozen)
        {
            // This only extends the freeze; IsForcelyOverridden is left unchanged here.
            frozenForTicks = Math.Max(frozenForTicks, ticksFrozen); // Using Math.Max to protect against small stuns replacing big ones by accident
        }
        
    }
}
