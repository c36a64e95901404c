/*
 * Server-side obstacle combatant. Each Tick runs the base combatant tick first. The first time
 * BackTowerRules reports active, it raises OnActivateCastle once.
 */
using System;
using log4net;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Messaging;
using Random = System.Random;

namespace Zeus.Simulation
{
    public class SimObstacle : SimCombatant
    {
        /// <summary>
        /// Latch: once set, OnActivateCastle is not raised again for this obstacle.
        /// </summary>
        private bool isActive;

        public ObstacleData ObstacleDefinition { get; private set; }

        public SimObstacle(ZeusSimulation simulation, int id, ObstacleData definition, int level, Faction faction, GridVector position) : base(simulation, definition, level, faction, id, position)
        {
            ObstacleDefinition = definition;
            BackTowerRules = new BackTowerRules(this, simulation, this);
        }

        public override CombatantData GetCombatantData()
        {
            return ObstacleDefinition;
        }

        public override void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            base.Tick(state, listener);

            if (!isActive && BackTowerRules.IsActive(false))
            {
                listener.OnActivateCastle(id);
                isActive = true;
            }
        }
    }
}
