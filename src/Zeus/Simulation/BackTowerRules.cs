/*
 * Decides whether a back tower or castle may act. It starts dormant and latches active once any
 * watched forward tower is dead or has no hitpoints, when it has nothing to watch, when it has no
 * hitpoints component, or once it has been damaged. LinkWithFrontTower must run before IsActive
 * for the pairing to count; otherwise IsActive finds no towers and activates on the first call.
 * After activation, a hero tower reports inactive while its faction has a hero deployed.
 */
using System.Linq;

namespace Zeus.Simulation
{
    public class BackTowerRules
    {
        private readonly SimCombatant combatant;
        private readonly SimObstacle myPlot;
        /// <summary>
        /// Null until LinkWithFrontTower runs, and cleared once a watched tower falls, so later
        /// calls take the latched path.
        /// </summary>
        private System.Collections.Generic.List<SimTower> towersToWatch;
        /// <summary>
        /// Once true it never goes back to false, so activation is permanent.
        /// </summary>
        private bool isActivated;
        private ZeusSimulation simulation;

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(BackTowerRules));

        public BackTowerRules(SimCombatant combatant, ZeusSimulation simulation, SimObstacle myPlot)
        {
            this.combatant = combatant;
            this.myPlot = myPlot;
            this.simulation = simulation;
        }

        /// <summary>
        /// Only consulted after activation; the call that first activates the tower returns true
        /// without checking for a deployed hero.
        /// </summary>
        public bool HeroTower { protected get; set; }

        public void LinkWithFrontTower(ZeusSimulation simulation)
        {
            // Plots with no current tower produce null entries, which are dropped here rather than
            // watched.
            towersToWatch = FindPairedTowers(simulation, myPlot).Where(t => t != null).ToList();
        }

        public bool IsActive(bool considerHero = true)
        {
            if (isActivated)
            {
                if (considerHero && HeroTower)
                {
                    return !simulation.IsHeroDeployed(combatant.Faction);
                }
                return true;
            }

            // With nothing to watch, for example a plot type not handled in FindPairedTowers, the
            // tower activates at once.
            if (towersToWatch == null
                || towersToWatch.Count <= 0)
            {
                isActivated = true;
                return true;
            }

            // A watched tower counts as gone when it is dead or has no Hitpoints component. One
            // such tower is enough, so a castle activates as soon as either back tower falls.
            foreach (SimTower tower in towersToWatch)
            {
                if (tower.Hitpoints != null
                    && !tower.Hitpoints.IsDead)
                    continue;

                towersToWatch.Clear();
                isActivated = true;
                return true;
            }

            if (combatant.Hitpoints == null)
            {
                isActivated = true;
                return isActivated;
            }

            // Any damage activates it: at 999 of 1000 health the tower activates even though both
            // paired towers still stand.
            if (combatant.Hitpoints.GetCurrentHealth() < combatant.Hitpoints.GetMaxHealth())
            {
                isActivated = true;
            }
            
            return isActivated;
        }

        /// <summary>
        /// Back-top and back-bottom plots pair with the front plot on the same side, and the castle
        /// pairs with both back plots. Any exception is logged and whatever was collected so far is
        /// returned, possibly an empty list.
        /// </summary>
        private System.Collections.Generic.List<SimTower> FindPairedTowers(ZeusSimulation simulation, SimObstacle myPlot)
        {
            var towersToFind = new System.Collections.Generic.List<SimTower>();

            try
            {
                switch (myPlot.ObstacleDefinition.ObstacleType)
                {
                    case ObstacleData.Type.TowerPlotBackTop:
                        SimPlot frontTopPlot = simulation.GetPlotOfType(ObstacleData.Type.TowerPlotFrontTop, combatant.faction);
                        towersToFind.Add(frontTopPlot.GetCurrentTower());
                        return towersToFind;
                    case ObstacleData.Type.TowerPlotBackBottom:
                        SimPlot frontBottomPlot = simulation.GetPlotOfType(ObstacleData.Type.TowerPlotFrontBottom, combatant.faction);
                        towersToFind.Add(frontBottomPlot.GetCurrentTower());
                        return towersToFind;
                    case ObstacleData.Type.Castle:
                        SimPlot backTopPlot = simulation.GetPlotOfType(ObstacleData.Type.TowerPlotBackTop, combatant.faction);
                        towersToFind.Add(backTopPlot.GetCurrentTower());
                        SimPlot backBottomPlot = simulation.GetPlotOfType(ObstacleData.Type.TowerPlotBackBottom, combatant.faction);
                        towersToFind.Add(backBottomPlot.GetCurrentTower());
                        return towersToFind;
                    default:
                        break;
                }                
            }

            catch (System.Exception exp)
            {
                logger.ErrorFormat("Failed to get paired tower for plot {0} of type {1}", myPlot.id, myPlot.ObstacleDefinition.ObstacleType, exp);
            }

            return towersToFind;
        }
    }
}
