/*
 * Runs a projectile that waits through a charge phase, flies from the hero to the target point and
 * then flies back. On each moving tick it damages enemies inside the spell's range ellipse. A
 * target list makes sure each enemy is hit at most once per leg. Tick advances one phase counter
 * at a time: charge, then outward, then return. Throw and catch animations fire at fixed values of
 * TicksLeft. Tick returns true on the call after the return leg finishes, telling the caller to
 * remove the spell.
 */
using System.Collections.Generic;
using log4net;
using Zeus.Messaging;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	using System;
	using Gameplay;
	using Simulation;
    using System.Linq;

	class BoomerangSpell : ISpell, ISpellProjectile
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(BoomerangSpell));
		public readonly BoomerangSpellData SpellData;
		/// <summary>
		/// Countdown for the charge phase; no movement or damage happens until it reaches zero.
		/// </summary>
		private int chargeTicks;
        private int catchTicks;
		/// <summary>
		/// Length of each leg in ticks; it stays fixed while ticksOut and ticksBack count down from
		/// it.
		/// </summary>
		private readonly int ticksPerDirection;
		private int ticksOut;
		private int ticksBack;
        /// <summary>
        /// Enemies already damaged on the current leg; cleared when the return leg starts so the
        /// same enemies can be hit again.
        /// </summary>
        private List<SimCombatant> targetsHit = new List<SimCombatant>();
		
		public BoomerangSpell(int id, BoomerangSpellData boomerangSpellData, Faction faction, GridVector heroPosition, GridVector targetPosition, int spellId, int cost)
		{
			this.ID = id;
            this.SpellId = spellId;
            this.Cost = cost;
			this.Faction = faction;
			this.SpellData = boomerangSpellData;
			this.OriginPosition = heroPosition;
			this.TargetPosition = targetPosition;
            this.ChargeDuration = boomerangSpellData.SummonLength;
             
			var distance = targetPosition - heroPosition;
			// A zero speed is replaced by 1 to avoid dividing by zero below.
			var speed = Math.Abs(boomerangSpellData.MissileSpeed) < float.Epsilon ? 1 : boomerangSpellData.MissileSpeed;
			// Both legs get the same tick count and at least 1. For example, a distance of 300 at
			// speed 50 gives 6 ticks out and 6 back.
			this.ticksPerDirection = this.ticksOut = this.ticksBack = (int)Math.Max(1, distance.Magnitude() / speed);
            // Seconds are converted to simulation ticks; with a 100 ms tick, a SummonLength of 0.5
            // gives 5 charge ticks.
            this.chargeTicks = (int)(boomerangSpellData.SummonLength * 1000 / ActionCommandQueue.TimeDeltaMillis);
            // Not part of the total; only compared with TicksLeft to time the catch animation
            // catchTicks ticks before the end.
            this.catchTicks = (int)(boomerangSpellData.CatchLength * 1000 / ActionCommandQueue.TimeDeltaMillis);
            var totalTicks = this.ticksOut + this.ticksBack + this.chargeTicks;
            this.TicksLeft = totalTicks;
            this.TotalTicks = totalTicks;
		}
        
        public int ID
		{
			get; private set;
		}

		public Faction Faction
		{
			get; private set;
		}
        
        public GridVector OriginPosition
		{
			get; private set;
		}

		public GridVector TargetPosition
		{
			get; private set;
		}
        
        public int TotalTicks
        {
            get; private set;
        }

		public int TicksLeft
		{
            get; private set;
		}
        
        public GridVector EffectArea
        {
            get; private set;
        }
        
        public float ChargeDuration
        {
            get;
            private set;
        }

		public int SpellId
		{
			get; private set;
		}

		public int Cost
		{
			get; private set;
		}
		
        public SpellProjectileType ProjectileType
        {
            get
            {
                return SpellProjectileType.Boomerang;
            }
        }
        
		private GridVector GetPositionAtTimeT(float t, GridVector start, GridVector end)
		{
			return start.Lerp(t, end);
		}
        
        private void GetTargetsAtPosition(ZeusSimulation simulation, ICombatEventListener listener, GridVector position)
        {		var targets = simulation.GetZeusState().GetObjectsInRange(position, this.Faction.Enemy(), this.SpellData.RangeEllipse, sim => !this.targetsHit.Contains(sim) && sim.Hitpoints != null);
			foreach(var target in targets)
            {
                var damage = target.IsStructure() ? this.SpellData.DamageStructures : this.SpellData.Damage;
                target.Hitpoints.TakeDamage(simulation.GetZeusState(), listener, damage);
            
			}
            
            this.targetsHit.AddRange(targets);
        }

		public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
		{
			// TicksLeft equals TotalTicks only on the first call, so the throw animation plays
			// once.
			if(this.TicksLeft == TotalTicks)
			{
				listener.OnShowHeroAnimation(this.Faction, SpellData.AnimationThrow);
			}
			else if(this.TicksLeft == catchTicks)
			{
				listener.OnShowHeroAnimation(this.Faction, SpellData.AnimationCatch);
			}
			this.TicksLeft--;

            if(this.chargeTicks > 0)
            {
                this.chargeTicks--;
				return false;
            }

            if (this.ticksOut > 0)
            {
                // The fraction runs 0, 1/6, …, 5/6 for a 6-tick leg, so the last outward position
                // stops one step short of the target.
                var position = this.GetPositionAtTimeT(1 - (float)this.ticksOut / this.ticksPerDirection, this.OriginPosition, this.TargetPosition);
                this.GetTargetsAtPosition(simulation, listener, position); 
                this.ticksOut--;
				return false;
            }

            // Being true only on the first return tick, this clears the hit list exactly once,
            // before any return-leg damage.
            if(this.ticksBack == this.ticksPerDirection)
            {
                this.targetsHit.Clear();
            }
            if (this.ticksBack > 0)
            {
                // Interpolates from the target back toward the origin, using the same fraction
                // scheme as the outward leg.
                var position = this.GetPositionAtTimeT(1 - (float)this.ticksBack / this.ticksPerDirection, this.TargetPosition, this.OriginPosition);
                this.GetTargetsAtPosition(simulation, listener, position);
                this.ticksBack--;
				return false;
            }

		    listener.OnTargetedSpellApplied(this.ID);
            return true; // remove the spell
		}
	}
}
