/*
 * Command that asks the simulation to resume gameplay. It carries no data beyond the base faction
 * and delay.
 */
using Zeus.Messaging;

namespace Dravetor.Simulation
{
    internal class ResumeSimulationAction : ActionCommand
    {
        /// <summary>
        /// Defaults to Player1 with no delay.
        /// </summary>
        public ResumeSimulationAction() : base(Faction.Player1, 0)
        {

        }

        public ResumeSimulationAction(Faction faction, int delay) : base(faction, delay)
        {

        }

        public override ActionCommand.Type GetActionType()
        {
            return ActionCommand.Type.ResumeGameplay;
        }
    }
}
