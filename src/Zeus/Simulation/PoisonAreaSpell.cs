/*
 * Damages enemies inside an area over time. Tick counts down a summon delay and shows the ground
 * effect once when it ends. It then runs an effect phase each step until that countdown finishes,
 * and Tick returns true. Unlike the heal spell, hits begin only after an initial wait, and
 * structures take their own damage value.
 */
using log4net;

namespace Zeus.Simulation
{
    public class PoisonAreaSpell : ISpell
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(PoisonAreaSpell));
        
        private readonly PoisonAreaSpellData data;

        private bool summonFinished = false;
        private readonly int spellId;
        private readonly int cost;

        public PoisonAreaSpell(int id, PoisonAreaSpellData data, Messaging.Faction faction, GridVector targetPos, int spellId, int cost)
        {
            ID = id;
            this.spellId = spellId;
            this.cost = cost;
            this.data = data;
            Faction = faction;
            TargetPosition = targetPos;

            SummonTicksLeft = data.SummonLength;
            EffectTicksLeft = data.EffectLength;
        }
        
        public Messaging.Faction Faction { get; private set; }

        public int ID { get; private set; }

        public int TotalTicks { get; private set; }

        public int SummonTicksLeft { get; private set; }
        
        public int EffectTicksLeft { get; private set; }

        public GridVector TargetPosition { get; private set; }

        public GridVector EffectArea
        {
            get { return data.RangeEllipse; }
        }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            SummonTicksLeft--;
            if (SummonTicksLeft <= 0)
            {
                if (!summonFinished)
                {
                    summonFinished = true;
                    listener.ShowGroundEffect(ID, Faction, TargetPosition, data.RangeEllipse, data.EffectLength, spellId, cost);
                }
                return TickEffect(simulation, listener);
            }

            return false;
        }
        
        private bool TickEffect(ZeusSimulation simulation, ICombatEventListener listener)
        {
            int effectFrequency = data.EffectFrequency == 0 ? 1 : data.EffectFrequency;

            // Steps already spent in the effect phase; this is 0 on the first one.
            int effectTicks = data.EffectLength - EffectTicksLeft;
            // EffectLength 10, InitialWait 2 and frequency 3 give hits on effect steps 2, 5 and 8;
            // a wait of 0 hits on the first step. Frequency 0 is treated as 1 above to avoid
            // dividing by zero.
            if (effectTicks >= data.InitialWait && (effectTicks - data.InitialWait) % effectFrequency == 0)
            {
                ResolveSpellDamage(simulation.GetZeusState(), listener);
            }
            // The decrement comes after the test, so the elapsed count for the next step rises by
            // one.
            EffectTicksLeft--;

            return EffectTicksLeft <= 0;
        }

        private void ResolveSpellDamage(ZeusGameState state, ICombatEventListener listener)
        {
            // Targets combatants of the opposing faction inside the ellipse that pass the tag
            // filter and have hit points.
            var victims = state.GetObjectsInRange(TargetPosition, Faction.Enemy(), data.RangeEllipse,
                x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);

            foreach (SimCombatant victim in victims)
            {
                int damage = victim.IsStructure() ? data.EffectDamageStructures : data.EffectDamage;
                victim.Hitpoints.TakeDamage(state, listener, damage);
            }
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
