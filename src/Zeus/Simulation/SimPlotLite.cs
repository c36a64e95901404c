/*
 * Client obstacle that also marks whether it is the enemy objective and keeps its own copy of the
 * start position. Position is not updated if the base class's public currentServerPos changes
 * later.
 */
using log4net;
using UnityEngine;
using Zeus.Messaging;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Components;
using Zeus.Simulation.Components.Collision;
using Random = UnityEngine.Random;

namespace Zeus.Simulation
{
    public class SimPlotLite : SimObstacleLite
    {
		public bool IsEnemyObjective { get; private set; }
		public GridVector Position { get; private set; }

		public SimPlotLite(int id, bool isEnemyObjective, GridVector position, ClientState state, Faction faction, ObstacleData obstacleData) : base(state, id, faction, obstacleData, position)
        {
			IsEnemyObjective = isEnemyObjective;
			Position = position;
		}
    }
}
