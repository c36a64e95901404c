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
    public class SimObstacleLite : ISimCombatant, ICollisionEntity
    {
        private readonly ClientState state;

        public int Id { get; private set; }
        public ObstacleData Data { get; private set; }
        public Faction faction;

        public GridVector currentServerPos;
        public CollisionComponent Collision { get; private set; }

        /// <summary>
        /// Assigned by the owner to supply this obstacle's view on demand.
        /// </summary>
        public System.Func<SimObstacleView> OnGetView;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SimObstacleLite));
        
        public SimObstacleLite(ClientState state, int id, Faction faction, ObstacleData obstacleData, GridVector position)
        {
            this.state = state;
            this.Id = id;
            this.currentServerPos = position;
            this.Data = obstacleData;
            this.faction = faction;
            this.Collision = new CollisionComponent(this, obstacleData);
        }

        public bool Paused { get; private set; }

        public Faction Faction => faction;
        public float Mass => Collision.Mass;

        public GridVector GetPosition()
        {
            return currentServerPos;
        }

        public Vector3 GetWorldPosition()
        {
            // Passes whether the local player is Player2 to the grid-to-world conversion, so the
            // result depends on which side the viewer plays.
            return MapHelper.GridToWorldPosition(currentServerPos, state.PlayersFaction == Faction.Player2);
        }

        public void Update()
        {
            //Draws an obstacles radius, since the detection from sim is not visible yet
            DrawRadius();
        }

        /// <summary>
        /// Traces an ellipse with the converted x and y radii around the world position. Each step
        /// adds 2π/100 rad (about 0.0628), so after 100 steps the angle reaches 2π and the last
        /// segment meets the first point. Debug.DrawLine with no duration lasts one frame, which is
        /// why this runs every Update.
        /// </summary>
        private void DrawRadius()
        {
            Vector3 centerPoint = GetWorldPosition();
            var Rx = MapHelper.GridToWorld( new Vector3(Data.Radius.x, Data.Radius.y, 0));
            float angle = 0;
            // Loop index 1..100 yields 100 segments, with the start point already computed before
            // the loop.
            int pointCount = 100 + 1; //+1 to form a closed circle

            float prevX = Rx.x * Mathf.Cos(angle);
            float prevY = Rx.y * Mathf.Sin(angle);

            for (int i = 1; i < pointCount; i++)
            {
                angle += 360 * Mathf.Deg2Rad / 100;
                float x = Rx.x * Mathf.Cos(angle);
                float y = Rx.y * Mathf.Sin(angle);

                Vector3 p1 = new Vector3(x + centerPoint.x, y + centerPoint.y, 0);
                Vector3 p2 = new Vector3(prevX + centerPoint.x, prevY + centerPoint.y, 0);
                Debug.DrawLine(p1, p2, Color.red);

                prevX = x;
                prevY = y;
            }
        }

        /// <summary>
        /// Intentionally empty: external pushes are ignored, so the obstacle stays put.
        /// </summary>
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

        public CombatantData GetCombatantData()
        {
            return Data;
        }

        public void Pause()
        {
            Paused = true;
        }

        public void Resume()
        {
            Paused = false;
        }
    }
}
