/*
 * Command for casting a spell card at a grid cell. It stores the card data, the target position, a
 * drawCard flag and the card level, and reports itself as CastTargetedSpell.
 */
using Zeus.Messaging;
using Zeus.Simulation;
using CardData = Zeus.Simulation.CardData;
using GridVector = Zeus.Simulation.GridVector;

namespace Dravetor.Simulation
{
    public class PlaySpellCardAction : ActionCommand
    {
        public readonly CardData cardData;
        public readonly GridVector position;
        public readonly bool drawCard;
        public readonly int level;

        public PlaySpellCardAction(Faction faction, int delay, CardData cardData, GridVector position, bool drawCard, int level) : base(faction, delay)
        {
            this.cardData = cardData;
            this.position = position;
            this.drawCard = drawCard;
            this.level = level;
        }

        public override ActionCommand.Type GetActionType()
        {
            return ActionCommand.Type.CastTargetedSpell;
        }
    }
}
