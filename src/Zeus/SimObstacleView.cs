/*
 * Shows a map obstacle and links it to its SimObstacleLite. Init points the obstacle back at this
 * view through OnGetView and stores the obstacle's data and level. FixedUpdate then advances both
 * the view and the obstacle on every physics step, and UpdateHealth turns current hitpoints into a
 * fraction of that level's maximum. For the player's own obstacles the health bar stays hidden
 * until Activate shows it.
 */
using Zeus.Simulation;
using UnityEngine;
using Zeus.Gameplay;

namespace Zeus
{
    public class SimObstacleView : DestructableTowerView
    {
        protected SimObstacleLite obstacle;

        private ObstacleData data;
        private int level;
        public Transform HealthBarLocator;

        public Vector3 Size { get; set; }

        private SimObstacleLite Obstacle
        {
            get { return obstacle; }
            // Assigning the obstacle also installs OnGetView, so the simulation object can reach
            // this view.
            set
            {
                obstacle = value;
                obstacle.OnGetView = () =>
                {
                    return this;
                };
            }
        }

        public void Init(ObstacleData data, SimObstacleLite obstacle, int level, bool isMine)
        {
            this.data = data;
            Obstacle = obstacle;
            this.level = level;
            if (isMine && HealthBarLocator != null)
            {
                HealthBarLocator.gameObject.SetActive(false);
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(transform.position, Size);
        }

        /// <summary>
        /// The maximum comes from HitpointsData, or else from HitpointsDecayingData; for example,
        /// 150 of 300 gives 0.5. When neither is present the method returns 0.
        /// </summary>
        public virtual float UpdateHealth(int health)
        {
            int maxhealth = 0;
            if (data[level].HitpointsData != null)
            {
                maxhealth = data[level].HitpointsData.Hitpoints;
            }   
            else if(data[level].HitpointsDecayingData != null)
            {
                maxhealth = data[level].HitpointsDecayingData.Hitpoints;
            }
            else
            {
                return 0f;
            }
            return (float)health / (float)maxhealth;
        }

        /// <summary>
        /// Obstacle is only set by Init, so Init must run before the first physics step. Inside
        /// FixedUpdate, Time.deltaTime returns the fixed timestep.
        /// </summary>
        private void FixedUpdate()
        {
            OnFixedUpdate(Time.deltaTime);
            Obstacle.Update();
        }

        public override bool IsTower()
        {
            return true;
        }

        public void Activate()
        {
            if (HealthBarLocator != null && !HealthBarLocator.gameObject.activeSelf)
            {
                HealthBarLocator.gameObject.SetActive(true);
            }
        }
    }
}
