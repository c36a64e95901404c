/*
 * Represents a map obstacle that can hold at most one tower. Its current tower and its reservation
 * flag are set from outside, and UpdateCurrentTower replaces the tower and clears the reservation
 * in the same step. SimTower looks up its plot by id and ticks it every step.
 */
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class SimPlot : SimObstacle
    {
        #region Interface

        public SimPlot(ZeusSimulation simulation, int id, GridVector position, ObstacleData definition, bool flexible, int initialCard, string skin)
            : base(simulation, id, definition, 0, definition.Faction, position)
        {
            // Position and faction go to the base constructor and are also assigned again here
            // from the same values.
            this.position = position;
            this.faction = definition.Faction;

            this.initialTower = initialCard;
            this.Skin = skin;
        }

        private SimTower tower = null;

        public readonly int initialTower;

        public bool IsReserved { get; set; }

        public int Id { get { return this.id; } }

        public string Skin { get; private set; }

        public GridVector Position { get { return this.position; } }

        /// <summary>
        /// Passing null clears the tower so that HasTower returns false. Either way, any
        /// reservation is released.
        /// </summary>
        public void UpdateCurrentTower(SimTower newTower)
        {
            this.tower = newTower;
            this.IsReserved = false;
        }

        public bool HasTower()
        {
            return this.tower != null;
        }

        public SimTower GetCurrentTower()
        {
            return this.tower;
        }

        public override string ToString()
        {
            return "SimPlot(" + this.id + ", " + this.ObstacleDefinition.Name + ", " + this.ObstacleDefinition.ObstacleType + ")";
        }

        #endregion
    }
}
