/*
 * Represents a combatant that stands on a plot, which it finds by id in the game state. It starts
 * out inactive. On the first tick where its BackTowerRules report it active, it notifies the
 * listener and then waits ActivationDurationMillis / 66 ticks before its components run again.
 * While its BackTowerRules still report it inactive, its components tick normally.
 */
namespace Zeus.Simulation
{
    public class SimTower : SimCombatant
    {
        #region Constructor

        public SimTower(ZeusSimulation simulation, int plotId, TowerData data, int level, string skin, GridVector position, Messaging.Faction faction, int id)
            : base(simulation, data, level, faction, id, position)
        {
            this.IdOfPlot = plotId;
            this.towerData = data;
            this.Skin = skin;

            SimPlot plot = null;
            // BackTowerRules is created only when the plot id exists in the state. Tick relies on
            // it being present.
            if (simulation.GetZeusState().AllPlots.TryGetValue(plotId, out plot))
            {
                this.BackTowerRules = new BackTowerRules(this, simulation, plot);
            }

            this.isActive = false;
        }

        #endregion

        #region Properties

        public TowerData towerData;

        public int IdOfPlot { get; set; }

        public string Skin { get; private set; }

        #endregion

        #region ISimCombatant overrides

        public override bool IsTargetable(ZeusGameState state)
        {
            if (!base.IsTargetable(state)) return false;

            SimPlot plot = state.AllPlots[this.IdOfPlot];
            // A tower counts as targetable only when both its own flag and its plot allow it. A
            // null plot entry leaves only its own flag to decide.
            return plot == null || plot.IsTargetable(state);
        }

        public int Id
        {
            get { return this.id; }
        }

        public override CombatantData GetCombatantData()
        {
            return this.towerData;
        }

        private bool isActive;
        private int activationTime;

        public override void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            // During the countdown the tower returns early, so the plot is not ticked on those
            // steps either.
            if (this.isActive && this.activationTime > 0)
            {
                // tower was recently activated - remain inactive until activation time runs out
                this.activationTime--;
                return;
            }
            else
            {
                // if tower was previously inactive, but now is active - notify and update activation state
                if (!this.isActive && this.BackTowerRules.IsActive(true))
                {
                    listener.OnActivateTower(this.id);
                    // unlock activations
                    this.isActive = true;
                    // define how much we have to wait before unlocking activations back
                    this.activationTime= this.towerData.ActivationDurationMillis / (Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis);
                }
                else
                {
                    base.Tick(state, listener);
                }
            }
            // tick on plot
            state.AllPlots[this.IdOfPlot].Tick(state, listener);
        }
        #endregion
    }
}
