/*
 * Command that carries only an integer card ID, plus the base faction and delay. It reports itself
 * as ReturnCardToDeck.
 */
using Zeus.Messaging;

namespace Dravetor.Simulation
{
    public class ReturnCardToDeckAction : ActionCommand
    {
        public readonly int cardID;

        public ReturnCardToDeckAction(Faction faction, int delay, int cardID) : base(faction, delay)
        {
            this.cardID = cardID;
        }

        public override ActionCommand.Type GetActionType()
        {
            return ActionCommand.Type.ReturnCardToDeck;
        }
    }
}
