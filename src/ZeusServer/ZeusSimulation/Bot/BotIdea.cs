/*
 * Pairs a weight, a grid position and a card reference for one possible play, all held in readonly
 * fields set once in the constructor.
 */
using log4net;
using Zeus.Simulation;
using ZeusServer.ZeusSimulation;

namespace ZeusServer.ZeusSimulation.Bot
{
    class BotIdea
    {
        public readonly BotIdeaWeight ideaWeight;
        public readonly GridVector ideaPosition;
        public readonly CardReference ideaCardID;

        public BotIdea(BotIdeaWeight weight, GridVector pos, CardReference cardID)
        {
            this.ideaWeight = weight;
            this.ideaPosition = pos;
            this.ideaCardID = cardID;
        }
    }
}
