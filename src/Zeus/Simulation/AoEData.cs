/*
 * Immutable bundle describing one area-of-effect hit: enemy faction data, centre cell, radius,
 * damage, the combat listener and the source faction.
 */
using Zeus.Messaging;

namespace Zeus.Simulation
{

    public struct AoEData
    {
        /// <summary>
        /// Calling this() zero-initialises the struct, so its auto-property backing fields count as
        /// assigned before the setters run.
        /// </summary>
        public AoEData(FactionData enemyFactionInfo, GridVector centre, int radius, int damage, ICombatEventListener listener, Faction sourceFaction) : this()
        {
            EnemyFactionInfo = enemyFactionInfo;
            Centre = centre;
            Radius = radius;
            Damage = damage;
            Listener = listener;
            SourceFaction = sourceFaction;
        }

        public FactionData EnemyFactionInfo { get; private set; }
        public GridVector Centre { get; private set; }
        public int Radius { get; private set; }
        public int Damage { get; private set; }
        public ICombatEventListener Listener { get; private set; }
        public Faction SourceFaction  { get; private set; }
    }
}
