/*
 * Runs one combat step in a fixed order: spells, faction ticks, tower, troop and castle
 * components, missiles, removal of the dead, collision detection and resolution, then removal of
 * single-tick combatants. Removal walks each faction's troop, tower and base lists. It drops dead
 * or expired combatants from the list, the state dictionary and the solid-body set, then calls a
 * per-kind death handler. Tower deaths also give the enemy a point, clear the plot and raise
 * onTowerDeath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zeus.Messaging;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
    public class CombatResolver 
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(CombatResolver));
        /// <summary>
        /// Raised after a tower has been removed, with its plot's position, the tower's faction and
        /// the plot type. It may have no subscribers.
        /// </summary>
        public event Action<GridVector, Faction, ObstacleData.Type> onTowerDeath;

        public void ResolveCombat(ZeusSimulation simulation, ICombatEventListener listener, ZeusGameState state)
        {
            FactionData faction1 = state.GetFaction(Faction.Player1);
            FactionData faction2 = state.GetFaction(Faction.Player2);

            SpellResolver.ResolveSpells(faction1, faction2, simulation, listener);

            faction1.Tick(listener);
            faction2.Tick(listener);

            TickComponents(state, listener);

            state.TickAllMissiles(listener);

            // Dead units are removed before collision detection, so they take no part in this
            // step's collisions.
            UpdateCleanup(faction1, faction2, state, listener);

            CollisionResolver.DetectCollisions(state);

            CollisionResolver.UpdatePositionsOfCollidedCombatants(state);

            state.RemoveSingleTickCombatants();
        }

        private void TickComponents(ZeusGameState state, ICombatEventListener listener)
        {
            //reference to list must be constant for this to work (cant use AllUnits, will give collection changed error)
            foreach (SimTower simTower in state.AllTowers.Values)
            {
                simTower.Tick(state, listener);
            }

            foreach (SimTroop simTroop in state.AllTroops.Values)
            {
                simTroop.Tick(state, listener);
            }

            foreach (SimObstacle simObstacle in state.AllCastles.Values)
            {
                simObstacle.Tick(state, listener);
            }
        }

        private void UpdateCleanup(FactionData faction1, FactionData faction2, ZeusGameState state,
            ICombatEventListener listener)
        {
            CleanUpTheDead(faction1, state, listener);
            CleanUpTheDead(faction2, state, listener);

            CleanUpObstacles(state, listener);
        }

        private void CleanUpObstacles(ZeusGameState state, ICombatEventListener listener)
        {
            // Keys are copied into an array first because the dictionary is modified inside the
            // loop.
            int[] deadObstacles = state.AllCastles.Where(x => x.Value.Hitpoints != null && x.Value.Hitpoints.IsDead)
                .Select(x => x.Key).ToArray();

            foreach (var deadObstacle in deadObstacles)
            {
                SimObstacle obstacle = state.AllCastles[deadObstacle];
                state.AllCastles.Remove(deadObstacle);
                state.RemoveSolidBodyCombatant(obstacle);
                // Catches dead entries still in AllCastles after the per-faction pass, meaning
                // obstacles not in any faction's Bases list. Faction data is null because
                // OnObstacleDeath does not use it.
                OnObstacleDeath(obstacle, state, listener, null);
            }
        }

        private void CleanUpTheDead(FactionData faction, ZeusGameState state, ICombatEventListener listener)
        {
            CleanUpTheDead(faction.Troops, state.AllTroops, OnUnitDeath, state, listener, faction);
            CleanUpTheDead(faction.Towers, state.AllTowers, OnTowerDeath, state, listener, faction);
            CleanUpTheDead(faction.Bases, state.AllCastles, OnObstacleDeath, state, listener, faction);
        }

        private void OnUnitDeath(SimTroop troop, ZeusGameState state, ICombatEventListener listener, FactionData factionData)
        {
            // The hero card is returned before the null-listener check, so it happens even with no
            // listener.
            if (troop.unitData.DeployedHero)
            {
                FactionData.ReturnHeroResponse response = factionData.ReturnDeployedHero(listener);
                if (response == FactionData.ReturnHeroResponse.NoHeroCardInReserve)
                {
                    logger.ErrorFormat("Attempting to return the hero deploy card for faction {0} but the card isn't in reserve", factionData.Faction);
                }
            }

            if (listener == null)
                return;

            DeathContext context = DeathContext.Damage;
            // A unit whose death counter has finished is reported as DeathCounter, even if its
            // hitpoints are also gone; otherwise it is reported as Damage.
            if (troop.Counter != null && troop.Counter.IsDone)
            {
                context = DeathContext.DeathCounter;
            }

            listener.OnTroopDeath(troop.id, context);
        }

        private void OnObstacleDeath(SimObstacle obstacle, ZeusGameState state, ICombatEventListener listener, FactionData factionData)
        {
            if (listener != null)
            {
                listener.OnObstacleDestroyed(obstacle.id);
            }
        }

        private void OnTowerDeath(SimTower tower, ZeusGameState state, ICombatEventListener listener, FactionData factionData)
        {
            var otherFaction = tower.faction.Enemy();

            FactionData otherFactionData = state.GetFaction(otherFaction);
            // The opposing faction scores one point per destroyed tower.
            ++otherFactionData.Score;

            SimPlot simPlot = state.AllPlots[tower.IdOfPlot];
            // The plot stays, with no current tower, and the dead tower is kept in
            // AllDestroyedTowers.
            simPlot.UpdateCurrentTower(null);

            state.AllDestroyedTowers.Add(tower);

            if (listener != null)
            {
                listener.OnTowerDeath(tower, simPlot);
            }

            if (onTowerDeath != null)
            {
                onTowerDeath(simPlot.position, tower.faction, simPlot.ObstacleDefinition.ObstacleType);
            }

            // Unlike troops and obstacles, towers are also taken out of the immovable collision
            // set.
            state.ImmovableCollisionCombatants.Remove(tower);
        }

        /// <summary>
        /// Shared removal for troops, towers and bases. A combatant counts as dead when its
        /// hitpoints report dead or its counter is done; one with neither component is never
        /// removed here.
        /// </summary>
        private static void CleanUpTheDead<T>(IList<T> list, IDictionary<int, T> dictionary, Action<T, ZeusGameState, ICombatEventListener, FactionData> onDeathAction, ZeusGameState state, ICombatEventListener listener, FactionData factionData) where T : SimCombatant
        {
            List<Action> actionQueue = new List<Action>();

            // Walking backwards keeps the indices of unvisited entries valid after RemoveAt.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                T combatant = list[i];
                if ((combatant.Hitpoints == null || !combatant.Hitpoints.IsDead)
                    && (combatant.Counter == null || !combatant.Counter.IsDone))
                    continue;

                // Deferred actions, such as the troop spawn set by DeathActionSpawnTroop, are
                // cleared so each runs once. They are queued to run only after the list has been
                // pruned and every death handler called.
                if (combatant.DeferredAction != null)
                {
                    actionQueue.Add(combatant.DeferredAction);
                    combatant.DeferredAction = null;
                }

                T t = list[i];
                list.RemoveAt(i);
                dictionary.Remove(combatant.id);
                state.RemoveSolidBodyCombatant(combatant);

                if (onDeathAction != null)
                {
                    onDeathAction(t, state, listener, factionData);
                }
            }

            // Actions run in reverse list order, because they were queued during the backward
            // walk.
            for (int i = 0; i < actionQueue.Count; i++)
            {
                var action = actionQueue[i];
                action();
            }
        }
    }
}
