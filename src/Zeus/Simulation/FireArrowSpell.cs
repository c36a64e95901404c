/*
 * Simulates arrows that charge, fly from the hero to a point, then burn an area and damage enemies
 * there every EffectFrequency ticks. The constructor turns charge time and flight distance into
 * one tick countdown. When it runs out, Tick shows the ground effect once and then hands each tick
 * to TickEffect until EffectTicksLeft is used up.
 */
using System;
using log4net;
using Dravetor.Simulation;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class FireArrowSpell : ISpell, ISpellProjectile
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(PayloadSpell));

        private readonly FireArrowsSpellData data;
        private bool projectileFinished;

        public FireArrowSpell(int id, FireArrowsSpellData data, Faction faction, 
            GridVector heroPos, GridVector targetPos, int spellId, int cost)
        {
            ID = id;
            SpellId = spellId;
            Cost = cost;
            this.data = data;
            Faction = faction;
            OriginPosition = heroPos;
            TargetPosition = targetPos;
            GridVector distanceVector = TargetPosition - OriginPosition;

            var speed = Math.Abs(data.ProjectileSpeed) < float.Epsilon ? 1 : data.ProjectileSpeed;
            // Truncated, so a very short flight adds 0 ticks.
            flightTicks = (int) (distanceVector.Magnitude() / speed);
            
            // ChargeLength is scaled by 1000 and divided by the tick length in ms. Example: 1.5
            // with 50 ms ticks gives 30 ticks.
            chargeTicks = (int) (data.ChargeLength * 1000 / ActionCommandQueue.TimeDeltaMillis);
            logger.Info("Temp ticks: " + flightTicks + ", Charge Ticks: " + chargeTicks);
            // The first effect tick runs on the same tick the countdown reaches zero.
            TicksLeft = TotalTicks = flightTicks + chargeTicks;
            EffectTicksLeft = data.EffectLength;
            ChargeDuration = data.ChargeLength;
        }

        public Faction Faction { get; private set; }
        public int ID { get; private set; }
        public int TotalTicks { get; private set; }
        public int TicksLeft { get; private set; }
        public int EffectTicksLeft { get; private set; }
        public float ChargeDuration { get; private set; }
        public GridVector TargetPosition { get; private set; }
        public GridVector OriginPosition { get; private set; }
        private int flightTicks;
        private int chargeTicks;

        public GridVector EffectArea { get { return data.RangeEllipse; } }
        public SpellProjectileType ProjectileType { get { return SpellProjectileType.FireArrows; } }

        public int SpellId
        {
            get; private set;    
        }

        public int Cost
        {
            get; private set;
        }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            ZeusGameState state = simulation.GetZeusState();

            TicksLeft--;
            if (TicksLeft <= 0)
            {
                if (!projectileFinished)
                {
                    projectileFinished = true;
                    listener.ShowGroundEffect(ID, Faction, TargetPosition, data.RangeEllipse,
                                      data.EffectLength, SpellId, Cost);
                    listener.OnTargetedSpellApplied(ID);
                }
                return TickEffect(simulation, listener);
            }
            return false;
        }

        bool TickEffect(ZeusSimulation simulation, ICombatEventListener listener) {
            // A frequency of 0 means damage on every effect tick.
            int freq = data.EffectFrequency == 0 ? 1 : data.EffectFrequency;
            // Example: EffectLength 6 with frequency 2 deals damage when EffectTicksLeft is 6, 4
            // and 2, and the spell ends after the sixth effect tick.
            if (EffectTicksLeft % freq == 0)
            {
                ResolveSpellDamage(simulation.GetZeusState(), listener);
            }

            EffectTicksLeft--;
            return EffectTicksLeft <= 0;
        }

        private void ResolveSpellDamage(ZeusGameState state, ICombatEventListener listener)
        {
            // Enemies in range whose tags match the lists and that have hitpoints.
            var affectedObjects = state.GetObjectsInRange(TargetPosition, Faction.Enemy(),
                                                   data.RangeEllipse, x =>
                x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist)
                && x.Hitpoints != null);

            foreach (var simCombatant in affectedObjects)
            {
                // Structures take their own damage value.
                int damage = simCombatant.IsStructure() ? data.EffectDamageStructures : data.EffectDamage;
                simCombatant.Hitpoints.TakeDamage(state, listener, damage);
            }
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
