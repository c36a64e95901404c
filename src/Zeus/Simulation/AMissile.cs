/*
 * Base class for missiles. Each missile gets a sequential Id and a fixed Faction when it is
 * constructed. Subclasses supply the per-tick behaviour, the target id and the launch and impact
 * times. Data, firer, target position and recoil blast are set on the missile through its
 * properties.
 */
using Dravetor.Simulation;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public abstract class AMissile
    {
        /// <summary>
        /// Shared by every missile subclass and only incremented in the constructor, so ids are
        /// unique across all missile types and keep growing for the life of the process.
        /// </summary>
        private static int idGen = 0;

        public abstract bool Tick(ZeusGameState state, ICombatEventListener combatEventListener);

        protected AMissile(Faction faction)
        {
            Id = idGen++;
            Faction = faction;
        }

        public int Id { get; private set; }
        public Faction Faction { get; private set; }
        public bool HasArrived { get; set; }
        public MissileData Data { get; set; }

        public SimCombatant Firer { get; set; }
        
        public GridVector TargetPosition { get; set; }
        
        public abstract int TargetId();

        public abstract float ImpactMillis();

        public abstract float LaunchMillis();

        public BlastData RecoilBlast { get; internal set; }

        protected virtual bool DealsNoDamageAfterUnitDeath()
        {
            return false;
        }
    }
}
