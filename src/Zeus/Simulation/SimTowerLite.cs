using log4net;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Components;
using Zeus.Simulation.Components.Collision;
using Random = UnityEngine.Random;

namespace Zeus.Simulation
{
    public class SimTowerLite : ISimTowerLite, ISimCombatant, ICollisionEntity
    {
        private readonly ClientState state;
        private readonly TowerData towerData;
        private readonly GridVector towerPosition;
        private readonly int level;

        public int Id { get; private set; }
        public int IdOfPlot { get; private set; }

        public bool Paused { get; private set; }

        /// <summary>
        /// Settable, unlike most members; the Faction property reads back this value.
        /// </summary>
        public Faction faction { get; set; }

        public CollisionComponent Collision { get; private set; }
        public float Mass => Collision.Mass;

        public SimTowerLite(ClientState state, int towerId, TowerData towerData, int level, GridVector towerPosition,
            int plotId, Faction faction)
        {
            this.state = state;
            this.Id = towerId;
            this.towerData = towerData;
            this.level = level;
            this.towerPosition = towerPosition;
            IdOfPlot = plotId;
            this.faction = faction;
            this.Collision = new CollisionComponent(this, towerData);
        }

        public Faction Faction => faction;

        public Vector3 GetWorldPosition()
        {
            // The local variable shadows the field; this.towerPosition is the stored grid
            // position.
            var towerPosition = MapHelper.GridToWorldPosition(this.towerPosition, state.PlayersFaction == Faction.Player2);
            return towerPosition;
        }

        public GridVector GetPosition()
        {
            return towerPosition;
        }

        public void Update()
        {
            // Debug drawing happens only when running in the Unity editor.
            if (Application.isEditor)
            {
                DrawCircles();
            }
        }

        /// <summary>
        /// Draws 100 segments around a full turn. When dotted, only even-numbered segments are
        /// drawn, which gives 50 dashes with gaps between them.
        /// </summary>
        private void DrawCircle(Vector3 worldPosition, Vector3 radius, Color color, bool dotted = false)
        {
            float angle = 0;
            int pointCount = 100 + 1; //+1 to form a closed circle

            float prevX = radius.x * Mathf.Cos(angle);
            float prevY = radius.y * Mathf.Sin(angle);

            for (int i = 1; i < pointCount; i++)
            {
                angle += 360 * Mathf.Deg2Rad / 100;
                float x = radius.x * Mathf.Cos(angle);
                float y = radius.y * Mathf.Sin(angle);

                var p1 = new Vector3(x + worldPosition.x, y + worldPosition.y, 0);
                var p2 = new Vector3(prevX + worldPosition.x, prevY + worldPosition.y, 0);

                if (!dotted || (i % 2 == 0))
                {
                    Debug.DrawLine(p1, p2, color);
                }
                

                prevX = x;
                prevY = y;
            }
        }

        /// <summary>
        /// The body radius is drawn solid red. Each range ring adds the body radius to the range,
        /// e.g. body (1,1) with awareness (3,3) draws (4,4) before grid-to-world conversion.
        /// </summary>
        public void DrawCircles()
        {
            var center = new Vector3(towerData.Radius.x, towerData.Radius.y);
            DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(center), Color.red);
            float x = towerData.Radius.x;
            float y = towerData.Radius.y;

            // Range rings are drawn only when the current level entry has Targeting set.
            if (towerData.LevelData[level].Targeting != null)
            {
                // Awareness rings (yellow, with sticky in white) appear only when the movement
                // filter is not None.
                if (towerData.LevelData[level].TargetingData.MovementFilter != Targeting.TargetingFilterType.None)
                {
                    var awarenessRangeRaw = towerData.LevelData[level].TargetingData.AwarenessRange;
                    DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(new Vector3(awarenessRangeRaw.x + x, awarenessRangeRaw.y + y, 0)), Color.yellow, true);  
                
                    var awarenessRangeStickyRaw = towerData.LevelData[level].TargetingData.AwarenessRangeSticky;
                    DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(new Vector3(awarenessRangeStickyRaw.x + x, awarenessRangeStickyRaw.y + y, 0)), Color.white, true);  
                }
                // The combat-range ring (dotted red) appears only when the ranged filter is not
                // None.
                if (towerData.LevelData[level].TargetingData.RangedFilter != Targeting.TargetingFilterType.None)
                {
                    var combatRangeRaw = towerData.LevelData[level].TargetingData.CombatRange;
                    DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(new Vector3(combatRangeRaw.x + x, combatRangeRaw.y + y, 0)), Color.red,true);     
                }
            }
        }

        public void MoveFromExternalSource(GridVector displacement)
        {
        }

        public void ResolveFullSpeedAfterImmovableCollision()
        {
        }

        public GridVector GetSimPosition()
        {
            return GetPosition();
        }

        public GridVector GetMovementDirection()
        {
            return GridVector.zero;
        }

        /// <summary>
        /// Returns null when no view delegate has been assigned.
        /// </summary>
        public SimTowerView GetView()
        {
            if (OnGetView == null) {
                return null;
            }
            return OnGetView();
        }

        /// <summary>
        /// Path 0 maps to Upgrade0 and path 1 to Upgrade1 of the current level's entry. Any other
        /// index returns null.
        /// </summary>
        public TowerUpgrade GetUpgrade(int upgradePathIndex)
        {
            switch (upgradePathIndex)
            {
                case 0:
                    return towerData[level].Upgrade0;
                case 1:
                    return towerData[level].Upgrade1;
                default:
                    return null;
            }
        }

        public CombatantData GetCombatantData()
        {
            return towerData;
        }

        public void Pause()
        {
            Paused = true;
        }

        public void Resume()
        {
            Paused = false;
        }

        /// <summary>
        /// Set by the owner; GetView calls it to obtain the tower's view.
        /// </summary>
        public System.Func<SimTowerView> OnGetView;
    }
}
