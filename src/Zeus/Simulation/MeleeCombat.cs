/*
 * Drives a single-target melee attack on the navigation target, timed like MeleeAoeCombat. A range
 * collider is checked against the target's solid body, a wait timer precedes the attack start
 * event, an animation timer precedes damage, and a wind-down follows once the target leaves range.
 * Attack state is reported through the SyncCombat base. Damage depends on whether the target is a
 * structure, is scaled by DamageBonus, and each hit disables the owner's bonus.
 */
using log4net;
using System;
using Dravetor.Simulation;
using Zeus.Simulation.Collision;
using static Zeus.Simulation.Collision.CollisionResolver;
using static Zeus.Simulation.Collision.CollisionSolver;

namespace Zeus.Simulation
{
    public class MeleeCombat : SyncCombat, ICombat, ITickable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(MeleeCombat));
        
        public MeleeCombatData meleeCombatData;
        
        bool inMeleeRange;
        int nextAttack;
        int frozenForTicks;
        int attackAnimationSpan;
        bool attackAlreadySent;
        readonly int rangeColliderId;
        int windDownTime;
        
        public MeleeCombat(SimCombatant combatant, MeleeCombatData meleeCombatData, CombatantData combatantData) 
            : base(combatant)
        {
            this.meleeCombatData = meleeCombatData;
            DamageBonus = new BonusValue();
            attackAnimationSpan = meleeCombatData.TimeTillDamage;
            nextAttack = meleeCombatData.InititalWait; 
            // The range collider covers combat range plus own radius; it is disabled at once and
            // read directly by IsTargetInRange.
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

        public TagSet Whitelist { get { return meleeCombatData.AoeWhitelist; } }
        public TagSet Blacklist { get { return meleeCombatData.AoeBlacklist; } }
        
        public override void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            base.Tick(state, listener);
            
			// owner comes from the SyncCombat base; an overridden or inactive combatant also keeps
			// its freeze counter unchanged.
			if (owner.IsInactiveBackTower() || IsForcelyOverridden)
                return;

            if (frozenForTicks > 0)
            {
                frozenForTicks -= 1;
                return;
            }

            if (IsTargetInRange(state) && !IsWindingDown)
            {
                if (!inMeleeRange)
                {
                    inMeleeRange = true;
                }

                // The attack runs before NotifyAttacking, and the listener hears of the state
                // change from the base Tick on the next tick.
                tryDoAttack(state, listener);
                owner.SyncCombat.NotifyAttacking();
            }
            else if (inMeleeRange)
            {
                inMeleeRange = false;
                // Losing range restores the initial wait and starts a wind-down of
                // TimeTillAnimation ms.
                nextAttack = meleeCombatData.InititalWait;
                IsWindingDown = true;
                windDownTime = meleeCombatData.TimeTillAnimation;
            }

            if (IsWindingDown)
            {
                // No attack happens during the wind-down, even if the target returns.
                windDownTime -= ActionCommandQueue.TimeDeltaMillis;
                if (windDownTime <= 0)
                {
                    if (listener != null)
                        listener.OnTroopAttackEnded(owner.id);
                    owner.SyncCombat.NotifyStoppedAttacking();
                    IsWindingDown = false;
                }
            }
        }

        public bool IsTargetInRange(ZeusGameState state)
        {
			SimCombatant target = owner.Targeting.GetNavigationTarget(state);
            
			if (target == null)
				return false;
            
			CollisionSolver.CollisionInfo info;
			CollisionBody AOECollider = owner.Collision.GetColliderBody(rangeColliderId);
			CollisionBody TargetCollider = target.Collision.GetColliderBody(target.Collision.SolidBodyId);
            // Overlap of the enlarged range collider with the target's solid body counts as in
            // range; no target means false.
            return Collides(AOECollider, TargetCollider, out info);
        }

        void tryDoAttack(ZeusGameState state, ICombatEventListener listener)
        {
            // With 100 ms ticks, InititalWait 200 and TimeTillDamage 100, the start event fires on
            // the second tick and damage lands on the third.
            nextAttack -= ActionCommandQueue.TimeDeltaMillis;
            if (nextAttack > 0)
                return;
            
            if (!attackAlreadySent)
            {
                attackAlreadySent = true;
                if (listener != null)
                    listener.OnTroopAttackStarted(owner.id, owner.Targeting.NavigationTargetID);
            }

            attackAnimationSpan -= ActionCommandQueue.TimeDeltaMillis;
            if (attackAnimationSpan > 0)
                return;
            
            attackAnimationSpan = meleeCombatData.TimeTillDamage;
            nextAttack = meleeCombatData.TimeTillAnimation;
            attackAlreadySent = false;
            
            // The target is looked up again at damage time; if it is gone, the swing is spent
            // without damage because the timers have already reset.
            SimCombatant target = owner.Targeting.GetNavigationTarget(state);
            if (target != null)
            {
                // Structures take DamagePerAttackStructures and everything else DamagePerAttack,
                // before DamageBonus scaling and int truncation.
                int baseDamage = target.IsStructure() ? meleeCombatData.DamagePerAttackStructures : meleeCombatData.DamagePerAttack;
                int finalDamage = (int)DamageBonus.ValuePercent(baseDamage);
                target.Hitpoints.TakeDamage(state, listener, finalDamage);
                // A landed hit disables the owner's bonus, the same step PounceComponent takes
                // when a pounce ends.
                if (owner.Bonus != null)
                    owner.Bonus.DisableBonus(listener);
            }
        }
        
        public void StopForTicks(int ticksFrozen)
        {
            frozenForTicks = Math.Max(ticksFrozen, frozenForTicks); // Using Math.Max to protect against small stuns replacing big ones by accident
            // Freezing also clears IsForcelyOverridden; otherwise Tick would return before
            // counting the freeze down.
            IsForcelyOverridden = false;
        }
    }
}
