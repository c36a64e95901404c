/*
 * Simulates a dragon that flies in from the caster's side, burns a horizontal line centred on the
 * chosen point, then flies off the far edge. The constructor turns the three flight distances into
 * tick counts. Tick spends the fly-in ticks first, then the attack ticks, where it damages along
 * the line, then the fly-away ticks. It returns true after all three. targetsHit keeps any
 * combatant from being damaged more than once per cast.
 */
using Dravetor.Simulation;
using System;
using System.Collections.Generic;
using log4net;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    internal class DragonFlameSpell : ISpell, ISpellProjectile
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DragonFlameSpell));

        /// <summary>
        /// Player1 enters at this offset from the low-x edge and heads toward high x. Other
        /// factions enter from the high-x edge, and the end offset lies beyond the far edge.
        /// </summary>
        public static float DRAGON_FLIGHT_START_OFFSET = 100;
        public static float DRAGON_FLIGHT_END_OFFSET = 400;

        public readonly DragonFlameSpellData SpellData;

        private int flyInTicks;
        private int attackTicks;
        private int flyAwayTicks;
        private readonly int totalAttackTicks;

        private HashSet<int> targetsHit = new HashSet<int>();

        public DragonFlameSpell(int id, DragonFlameSpellData dragonFlameSpellData, Faction faction, GridVector mousePosition, int spellId, int cost)
        {
            ID = id;
            SpellId = spellId;
            Cost = cost;
            Faction = faction;
            SpellData = dragonFlameSpellData;
            ChargeDuration = dragonFlameSpellData.ChargeDuration;
            EffectArea = dragonFlameSpellData.RangeEllipse;

            bool isP1 = faction == Faction.Player1;
            // Example: DamageArea.x 200 with mouse x 500 gives Player1 origin 400 and target 600.
            // Other factions get the two reversed.
            float aoeFromCenter = dragonFlameSpellData.DamageArea.x / 2f;
            OriginPosition = new GridVector(isP1 ? mousePosition.x - aoeFromCenter : mousePosition.x + aoeFromCenter, mousePosition.y);
            TargetPosition = new GridVector(isP1 ? mousePosition.x + aoeFromCenter : mousePosition.x - aoeFromCenter, mousePosition.y);

            GridVector diff = TargetPosition - OriginPosition;
            // A zero speed is replaced by 1 so the divisions below stay finite.
            float speed = Math.Abs(dragonFlameSpellData.MissileSpeed) < float.Epsilon ? 1 : dragonFlameSpellData.MissileSpeed;

            // Distance from the entry point to the origin, over speed, at least 1. Example:
            // Player1 origin x 400 minus offset 100 gives 300, and at speed 10 that is 30 ticks.
            flyInTicks = (int)Math.Max(1, (OriginPosition - new GridVector(isP1 ? DRAGON_FLIGHT_START_OFFSET : ZeusSimulation.playingFieldSize - DRAGON_FLIGHT_START_OFFSET, mousePosition.y)).Magnitude() / speed);
            // Line length over speed. With the example above, 200 / 10 gives 20 attack ticks.
            totalAttackTicks = attackTicks = (int)Math.Max(1, diff.Magnitude() / speed);


            flyAwayTicks = (int)Math.Max(1, (new GridVector(isP1 ? ZeusSimulation.playingFieldSize + DRAGON_FLIGHT_END_OFFSET : -DRAGON_FLIGHT_END_OFFSET, mousePosition.y) - TargetPosition).Magnitude() / speed);

            logger.DebugFormat("Simulation: mouse pos - {0}, origin - {1}, target - {2}, magnitude: {3}, speed: {4}, fly in ticks: {5}, attack ticks: {6}, fly away ticks: {7}", mousePosition, OriginPosition, TargetPosition, diff.Magnitude(), speed, flyInTicks, totalAttackTicks, flyAwayTicks);

            // The phase counters end Tick, so TicksLeft and TotalTicks only report progress.
            int ticksLeft = flyInTicks + attackTicks + flyAwayTicks;
            TicksLeft = ticksLeft;

            TotalTicks = ticksLeft;
        }

        public int ID { get; private set; }
        public Faction Faction { get; private set; }
        public GridVector OriginPosition { get; private set; }
        public GridVector TargetPosition { get; private set; }
        public int TotalTicks { get; private set; }
        public int TicksLeft { get; private set; }
        public GridVector EffectArea { get; private set; }
        public float ChargeDuration { get; private set; }
        public int SpellId { get; private set; }
        public int Cost { get; private set; }

        public SpellProjectileType ProjectileType
        {
            get
            {
                return SpellProjectileType.DragonFlame;
            }
        }

        private GridVector GetPositionAtTimeT(float t, GridVector start, GridVector end)
        {
            return start.Lerp(t, end);
        }

        private void DamageTargetsAtPosition(ZeusSimulation simulation, ICombatEventListener listener, GridVector position)
        {
            // Enemies already hit, or without hitpoints, are filtered out before damage is
            // applied.
            List<SimCombatant> objectsInRange = simulation.GetZeusState().GetObjectsInRange(position, Faction.Enemy(), SpellData.RangeEllipse, (SimCombatant sim) => !targetsHit.Contains(sim.id) && sim.Hitpoints != null);
            logger.DebugFormat("Found {0} targets at position {1} with range {2}", objectsInRange.Count, position, SpellData.RangeEllipse);
            foreach (SimCombatant objectInRange in objectsInRange)
            {
                // Structures take their own damage value.
                int damage = objectInRange.IsStructure() ? SpellData.DamageStructures : SpellData.Damage;
                objectInRange.Hitpoints.TakeDamage(simulation.GetZeusState(), listener, damage);
            }
            targetsHit.UnionWith(objectsInRange.ConvertAll(t => t.id));
        }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            TicksLeft--;

            // Fly
            if (flyInTicks > 0)
            {
                flyInTicks--;
                return false;
            }

            if (attackTicks > 0)
            {
                // t runs from 0 toward 1. With 20 attack ticks, the samples go 0, 0.05 and on up
                // to 0.95, each taken with RangeEllipse around it.
                GridVector position = GetPositionAtTimeT(1f - (float)attackTicks / (float)(totalAttackTicks), OriginPosition, TargetPosition);
                DamageTargetsAtPosition(simulation, listener, position);
                attackTicks--;
                return false;
            }

            // Fly
            if (flyAwayTicks > 0)
            {
                flyAwayTicks--;
                return false;
            }

            // The applied notification is sent only once the dragon has left.
            listener.OnTargetedSpellApplied(ID);
            return true;
        }
    }
}
