/*
 * Models a spell projectile that flies from the hero to a target, charging first when
 * ChargeDuration is set, then hits enemies around the target and spawns one troop there. The
 * constructor turns distance and charge time into a single tick count, and Tick counts it down. On
 * the final step, damage is resolved before the troop is spawned, after which Tick returns true.
 */
using log4net;

namespace Zeus.Simulation
{
    public class PayloadSpell : ISpell, ISpellProjectile
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(PayloadSpell));

        private readonly PayloadSpellData data;

        public PayloadSpell(int id, PayloadSpellData data, Messaging.Faction faction, GridVector heroPos, GridVector targetPos, int spellId, int cost)
        {
            ID = id;
            SpellId = spellId;
            Cost = cost;
            this.data = data;
            Faction = faction;
            OriginPosition = heroPos;
            TargetPosition = targetPos;
            ProjectileType = data.ViewPrefab;

            GridVector difference = TargetPosition - OriginPosition;
            // Travel and charge are truncated separately and then added: distance 500 at speed 50
            // gives 10 ticks, and a 0.5 s charge with a 100 ms step gives 5, so 15 in total.
            int travelTicks = (int) (difference.Magnitude() / data.ProjectileSpeed);
            int chargeTicks = (int) (data.ChargeDuration * 1000 / Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis);
            TicksLeft = TotalTicks = travelTicks + chargeTicks;
            ChargeDuration = data.ChargeDuration;
        }
        
        public Messaging.Faction Faction { get; private set; }
        public int ID { get; private set; }
        public int TotalTicks { get; private set; }
        public int TicksLeft { get; private set; }
        public GridVector TargetPosition { get; private set; }
        public float ChargeDuration { get; private set; }
        public GridVector OriginPosition { get; private set; }
        public GridVector EffectArea {
            get { return data.InititalImpactRadius; }
        }

        public int RequiresTroopID
        {
            get{ return data.TroopId; }
        }

        public Messaging.SpellProjectileType ProjectileType { get; private set; }
        public int SpellId { get; private set; }
        public int Cost { get; private set; }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            --TicksLeft;
            // A total of 0 still resolves on the first Tick, because the count goes to -1.
            if (TicksLeft > 0)
            {
                return false;
            }
            
            ZeusGameState gameState = simulation.GetZeusState();
            
            ResolveSpellDamage(gameState, listener);
            SpawnDependantUnit(simulation);

            return true;
        }

        private void ResolveSpellDamage(ZeusGameState state, ICombatEventListener listener)
        {
            var victims = state.GetObjectsInRange(TargetPosition, Faction.Enemy(), data.InititalImpactRadius,
                x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);

            foreach (SimCombatant victim in victims)
            {
                // Structures take the separate structure damage value; all others take
                // InitialImpactDamage.
                int damage = victim.IsStructure() ? data.InitialImpactDamageStructures : data.InitialImpactDamage;
                victim.Hitpoints.TakeDamage(state, listener, damage);
            }
            
            // The applied notice is sent even when no victim was found.
            if (listener != null)
            {
                listener.OnTargetedSpellApplied(ID);
            }
        }

        private void SpawnDependantUnit(ZeusSimulation simulation)
        {
            UnitData unitData = simulation.GetDatabaseEntry<UnitData>(data.TroopId);
            // Spawns one troop of TroopId with placement Anywhere at TroopLevel minus one, the
            // same level adjustment SummonSpell applies.
            simulation.SpawnTroops(Faction, data.TroopLevel - 1, unitData, 1, TargetPosition, 0, 0, SpawnRulesData.PlacementType.Anywhere);
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
