/*
 * Command that asks the simulation to pause gameplay. It carries no data beyond the base faction
 * and delay.
 */
using Zeus.Messaging;

namespace Dravetor.Simulation
{
    internal class PauseSimulationAction : ActionCommand
    {
        /// <summary>
        /// Defaults to Player1 with no delay.
        /// </summary>
        public PauseSimulationAction() : base(Faction.Player1, 0)
        {

        }

        public PauseSimulationAction(Faction faction, int delay) : base(faction, delay)
        {

        }

        public override ActionCommand.Type GetActionType()
        {
            return ActionCommand.Type.PauseGameplay;
        }
    }
}
