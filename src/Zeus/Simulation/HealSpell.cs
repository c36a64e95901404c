/*
 * Heals the caster's own faction inside an area over time. Tick first counts down a summon delay;
 * on the step it reaches zero, it shows the ground effect once, and from then on it runs the
 * effect phase each step until that countdown ends. Each pulse heals allied combatants in range
 * whose tags pass the whitelist and blacklist. Tick returns true once the effect phase is over.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class HealSpell : ISpell
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HealSpell));
        
        private readonly HealSpellData data;
        
        private bool summonFinished = false;
        private readonly int spellId;
        private readonly int cost;

        public HealSpell(int id, HealSpellData data, Faction faction, GridVector targetPos, int spellId, int cost)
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
        
        public Faction Faction { get; private set; }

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
            ZeusGameState state = simulation.GetZeusState();

            SummonTicksLeft--;
            // SummonLength 0 and 1 both start the effect on the first Tick, since the decrement
            // happens before the test.
            if (SummonTicksLeft <= 0)
            {
                if (!summonFinished)
                {
                    summonFinished = true;
                    // The listener may be null; healing still runs without it.
                    if (listener != null)
                    {
                        listener.ShowGroundEffect(ID, Faction, TargetPosition, data.RangeEllipse, data.EffectLength, spellId, cost);
                    }
                }
                return TickEffect(simulation, listener);
            }

            return false;
        }

        private bool TickEffect(ZeusSimulation simulation, ICombatEventListener listener)
        {
            // A frequency of 0 would divide by zero, so it is treated as 1, which heals on every
            // step.
            int effectFrequency = data.EffectFrequency == 0 ? 1 : data.EffectFrequency;
            // Tested before the decrement: EffectLength 10 with frequency 3 heals when 9, 6 and 3
            // remain, three pulses, and returns true on the tenth effect step.
            if (EffectTicksLeft % effectFrequency == 0)
            {
                ApplyHeal(simulation.GetZeusState(), listener);
            }
            EffectTicksLeft--;

            return EffectTicksLeft <= 0;
        }
        
        private void ApplyHeal(ZeusGameState state, ICombatEventListener listener)
        {
            List<SimCombatant> combatants = state.GetObjectsInRange(TargetPosition, this.Faction, data.RangeEllipse,
                x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);

            foreach (SimCombatant combatant in combatants)
            {
                combatant.Hitpoints.Heal(state, listener, data.HitpointsAdditive, data.HitpointsPercent);
            }

            if (listener != null)
            {
                // Ids are sent even when the list is empty.
                int[] combatantIds = combatants.Select(x => x.id).ToArray();
                
                listener.ShowHealSpell(combatantIds, TargetPosition, data.RangeEllipse);
                listener.OnTargetedSpellApplied(ID);
            }
        }
    }
}
