/*
 * Represents a troop that stays dormant for a spawn delay given in milliseconds. Each tick adds 66
 * ms to its own clock, and it skips its components until that clock reaches the delay. While
 * dormant, it also counts double mass through the base Mass property.
 */
using Zeus.Simulation.Data;

namespace Zeus.Simulation
{
    public class SimTroop : SimCombatant
    {
        #region Constructor

        public SimTroop(ZeusSimulation simulation, UnitData data, int level, int timeDelay, GridVector initialPosition, Messaging.Faction faction, int id)
            : base(simulation, data, level, faction, id, initialPosition)
        {
            this.unitData = data;
            this.initialTimeDelay = timeDelay;
            // The troop's Movement component, when there is one, receives the spawn point as its
            // starting position.
            if( this.Movement != null)
                this.Movement.InitialPosition = initialPosition;
        }

        #endregion

        #region Properties

        public UnitData unitData { get; set; }

        #endregion

        #region Private members

        private int currentTime;
        private int initialTimeDelay;

        #endregion

        #region SimCombatant overrides

        public override bool IsStillBeingSpawned
        {
            get
            {
                return this.currentTime < this.initialTimeDelay;
            }
        }

        public override void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            // The clock advances before the check. For a 200 ms delay, ticks one to three (66, 132
            // and 198 ms) are skipped and the fourth tick (264 ms) runs. A delay of 0 means the
            // troop never skips a tick.
            this.currentTime += Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis;

            if (this.IsStillBeingSpawned)
            {
                // invisible troop, refrain from doing anything
                return;
            }

            base.Tick(state, listener);

        }

        public override CombatantData GetCombatantData()
        {
            return this.unitData;
        }

        #endregion

    }
}
