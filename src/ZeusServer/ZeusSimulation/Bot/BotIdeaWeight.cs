using UnityEngine;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;

namespace ZeusServer.ZeusSimulation.Bot
{
    /// <summary>
    /// IdeationWeight is used along with IdeationPrototype and BotNavigationIdeator
    /// None has been removed because it is a 'Bad' idea, so it has been set at -1
    /// </summary>
    internal enum BotIdeaWeight
    {
        /// <summary>
        /// Bad is -1, so Decent is 0 and the default value, Good is 1 and Amazing is 2; comparisons
        /// follow these numbers.
        /// </summary>
        Bad = -1,
        Decent,
        Good,
        Amazing
    }
}
