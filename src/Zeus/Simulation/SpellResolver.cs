/*
 * Ticks every active targeted spell of both factions once per call, always faction1 first and then
 * faction2. A spell is removed from its faction's list and from the state's AllTargetedSpells when
 * it reports that it is destroyed, or when its tick throws.
 */
using System.Collections.Generic;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class SpellResolver
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void ResolveSpells(FactionData faction1, FactionData faction2, ZeusSimulation simulation, ICombatEventListener listener)
        {
            UpdateFactionSpells(faction1, faction2, simulation, listener);
            UpdateFactionSpells(faction2, faction1, simulation, listener);
        }

        private static void UpdateFactionSpells(FactionData friendlyFaction, FactionData enemyFaction, ZeusSimulation simulation, ICombatEventListener listener)
        {
            List<ISpell> spells = friendlyFaction.ActiveTargetedSpells;
            ZeusGameState state = simulation.GetZeusState();

            // The loop runs backwards so that RemoveAt does not shift spells that have not been
            // visited yet.
            for (int i = spells.Count - 1; i >= 0; i--)
            {
                ISpell spell = spells[i];
                // This starts as true, so a spell whose Tick throws is removed rather than left to
                // fail again.
                bool destroyed = true;

                try
                {
                    destroyed = spell.Tick(simulation, listener);
                }
                catch (System.Exception ex)
                {
                    logger.Error("Exception while ticking spell" + spell.ToString(), ex);
                }
                if (destroyed)
                {
                    state.AllTargetedSpells.Remove(spell.ID);
                    spells.RemoveAt(i);
                }
            }
        }
    }
}
