/*
 * Shows a portal effect at a summon's grid position and counts TimeRemaining down by the frame
 * time, raising onEffectEnded once when it reaches zero. Position and IsSecondPlayer must be set
 * before Init, which reads them, and the countdown only runs after Init.
 */
using System;
using UnityEngine;
using Zeus.Gameplay;
using GridVector = Zeus.Simulation.GridVector;

namespace Zeus
{
    /// <summary>
    /// The view of a summon spell: a portal at the summon position, shown while the spell summons its troops
    /// (TimeRemaining seconds); then it raises onEffectEnded and the ViewManager removes it.
    /// </summary>
    public class SummonSpellView : MonoBehaviour
    {
        [SerializeField]
        private GameObject portalEffect;

        [SerializeField]
        private float depth = 19f;

        public event Action<SummonSpellView> onEffectEnded;

        public int Id { get; set; }
        public float TimeRemaining { get; set; }
        public GridVector Position { get; set; }
        public bool IsSecondPlayer { get; set; }

        /// <summary>
        /// False until Init and again once the event fires, so Update does nothing before Init and
        /// the event fires only once.
        /// </summary>
        private bool running;

        public void Init()
        {
            Vector3 worldPosition = MapHelper.GridToWorldPosition(Position, IsSecondPlayer);
            worldPosition.z = depth;
            transform.position = worldPosition;

            if (portalEffect != null)
            {
                portalEffect.SetActive(true);
                ParticleSystem[] systems = portalEffect.GetComponentsInChildren<ParticleSystem>(true);
                for (int i = 0; i < systems.Length; i++)
                {
                    systems[i].Play();
                }
            }

            running = true;
        }

        private void Update()
        {
            if (!running)
            {
                return;
            }

            TimeRemaining -= Time.deltaTime;
            // With TimeRemaining at 1.5 and 60 frames a second, the event fires on about the 90th
            // frame.
            if (TimeRemaining <= 0f)
            {
                running = false;
                if (onEffectEnded != null)
                {
                    onEffectEnded(this);
                }
            }
        }
    }
}
