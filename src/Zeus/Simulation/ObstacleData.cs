/*
 * Describes an obstacle's configured data: its kind, faction, friendly and enemy view names, and
 * whether it is an enemy nav-map objective. Extension methods group the obstacle kinds into tower
 * categories. The properties carry ShowUnityProperty attributes with a key and further string
 * arguments, the third being a description on IsEnemyObjective.
 */
using System.Collections.Generic;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    [RegisterUnityTable(typeof(ObstacleData), "design", "obstacles")]
    public class ObstacleData : CombatantData
    {
        public ObstacleData() : base()
        {
            
        }

        /// <summary>
        /// Members take the implicit values 0 to 8 in declared order, so inserting or reordering
        /// them changes the number behind each name.
        /// </summary>
        public enum Type
        {
            TowerPlotFront,
            Castle,
            TopCastleTower,
            BottomCastleTower,
            TowerPlotBackTop,
            TowerPlotBackBottom,
            InvisibleMarker,
            TowerPlotFrontTop,
            TowerPlotFrontBottom
        }

        [ShowUnityProperty("obstacleType", null, null)]
        public ObstacleData.Type ObstacleType { get; set; }

        [ShowUnityProperty("faction", "1", null)]
        public Faction Faction { get; private set; }

        [ShowUnityProperty("friendView", "Base - Friendly", null)]
        public string FriendView { get; set; }

        [ShowUnityProperty("enemyView", "Base - Enemy", null)]
        public string EnemyView { get; set; }

        [ShowUnityProperty("isEnemyObjective", "false", "Whether the obstacle is used as a nav-map objective for the enemy.")]
        public bool IsEnemyObjective { get; set; }

        public void Link(Dictionary<System.Type, Dictionary<int, JsonData>> database)
        {

        }
    }


    /// <summary>
    /// Front towers are the three TowerPlotFront kinds, and back towers are the two TowerPlotBack
    /// kinds.
    /// </summary>
    internal static class TowerTypeExtensions
    {
        public static bool IsFrontTower(this ObstacleData.Type type)
        {
            return type.Equals(ObstacleData.Type.TowerPlotFront) ||
                   type.Equals(ObstacleData.Type.TowerPlotFrontTop) ||
                   type.Equals(ObstacleData.Type.TowerPlotFrontBottom);
        }

        public static bool IsBackTower(this ObstacleData.Type type)
        {
            return type.Equals(ObstacleData.Type.TowerPlotBackBottom) ||
                   type.Equals(ObstacleData.Type.TowerPlotBackTop);
        }

        /// <summary>
        /// True exactly when IsFrontTower or IsBackTower is true. Castle, TopCastleTower,
        /// BottomCastleTower and InvisibleMarker are not towers here.
        /// </summary>
        public static bool IsTower(this ObstacleData.Type type)
        {
            return type.Equals(ObstacleData.Type.TowerPlotBackBottom) ||
                   type.Equals(ObstacleData.Type.TowerPlotBackTop) ||
                   type.Equals(ObstacleData.Type.TowerPlotFront) ||
                   type.Equals(ObstacleData.Type.TowerPlotFrontTop) ||
                   type.Equals(ObstacleData.Type.TowerPlotFrontBottom);
        }
    }
}
