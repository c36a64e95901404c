/*
 * Flies a projectile from an origin to a target and, on arrival, damages enemies in an area and
 * can set off a blast. Travel time is fixed at construction from distance and speed, and Tick
 * counts it down. The arrival step resolves damage, notifies the listener, triggers the optional
 * blast and makes Tick return true. There is no charge phase, so ChargeDuration is always 0.
 */
using System;
using System.Linq;
using log4net;
using UnityEngine;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class TargetedProjectileSpell : ISpell, ISpellProjectile
    {
        private int totalTicks;
        private int ticksLeft;
        private BlastData blastData;
        public readonly TargetedProjectileSpellData SpellData;

        public TargetedProjectileSpell(int id, TargetedProjectileSpellData data, Faction faction, GridVector from, GridVector to, 
            BlastData blastData, int spellId, int cost)
        {
            ID = id;
            SpellId = spellId;
            Cost = cost;
            this.SpellData = data;
            ProjectileType = data.ProjectileType;
            Faction = faction;

            OriginPosition = from;
            TargetPosition = to;
            GridVector distance = TargetPosition - OriginPosition;
            // Travel lasts at least one tick: distance 30 at speed 50 gives 0.6, which is raised
            // to 1; distance 260 gives 5.2, which is cut to 5.
            this.ticksLeft = this.totalTicks = (int)Math.Max(1, (distance.Magnitude() / SpellData.ProjectileSpeed));
            ChargeDuration = 0;
            
            this.blastData = blastData;
        }
        
        public int ID { get; private set; }
        public int CardId { get; private set; }
        public Faction Faction { get; private set; }
        public GridVector TargetPosition { get; private set; }
        public GridVector OriginPosition { get; private set; }
        public float ChargeDuration { get; private set; }
        
        public GridVector EffectArea
        {
            get { return SpellData.RangeEllipse; }
        }

        public SpellProjectileType ProjectileType { get; private set; }
        public int TotalTicks { get { return this.totalTicks; } }
        public int TicksLeft { get { return this.ticksLeft; } }
        public int SpellId { get; private set; }
        public int Cost { get; private set; }

        /// <summary>
        /// Returns the same ellipse as EffectArea.
        /// </summary>
        public GridVector GetEffectArea()
        {
            return this.SpellData.RangeEllipse;
        }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            --this.ticksLeft;
            // Arrival falls on the Tick that brings the count to zero, so a one-tick flight
            // resolves on its first Tick.
            if (this.ticksLeft <= 0)
            {
                ResolveSpellDamage(simulation, listener);
                return true;
            }

            return false;
        }
        
        private void ResolveSpellDamage(ZeusSimulation simulation, ICombatEventListener listener)
        {
            ZeusGameState state = simulation.GetZeusState();
            
            var combatants = state.GetObjectsInRange(TargetPosition, Faction.Enemy(), this.SpellData.RangeEllipse, x => x.GetCombatantData().Tags.Match(this.SpellData.Whitelist,this.SpellData.Blacklist) && x.Hitpoints != null);

            foreach (SimCombatant combatant in combatants)
            {
                // Structures take DamageStructures; everything else takes Damage.
                int damage = combatant.IsStructure() ? this.SpellData.DamageStructures : this.SpellData.Damage;
                combatant.Hitpoints.TakeDamage(state, listener, damage);
                // When the current server environment reports hacks enabled, each damaged
                // combatant is then killed outright.
                if (ServerEnvExtensions.HacksEnabled(ServerEnvExtensions.Current()))
                {
                    combatant.Hitpoints.Kill(state, listener);
                }
			}
			
			if (listener != null)
			{
				listener.OnTargetedSpellApplied(ID);
			}

            // The blast runs only when blastData was supplied, and only after the direct damage
            // and the listener notice.
            if (blastData != null)
            {
                BlastManager.CreateBlast(blastData, Faction, TargetPosition, simulation, state, listener);
            }
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
