/*
 * Starts the arena's ambient sound event on BringIn and stops the same event on Dismiss; both
 * steps are skipped when no event name is set. It also offers a coroutine that spawns a clash
 * effect after a delay, shakes the gameplay camera, and destroys the effect once its particle
 * duration has passed.
 */
using System.Collections;
using Fabric;
using UnityEngine;

namespace Zeus.Views
{
    public class ArenaView : MonoBehaviour
    {
        [SerializeField] 
        private string ambianceSoundEvent;
            
        /// <summary>
        /// Entry point for view, call after all components have "awakened"
        /// </summary>
        public void BringIn()
        {
            if (!string.IsNullOrEmpty(ambianceSoundEvent))
            {
                EventManager.Instance.PostEvent(ambianceSoundEvent);
            }
        }

        public IEnumerator PlayIslandClashVFX(GameObject clashVFX, float delay, ScaleWithCamera gameplayCamera)
        {
            yield return new WaitForSeconds(delay);
            
            var vfx = Instantiate(clashVFX);
            gameplayCamera.TriggerClashShake();

            // The wait uses the duration of the ParticleSystem on the spawned root object, plus
            // 0.01 s, before the effect is destroyed.
            yield return new WaitForSeconds(vfx.GetComponent<ParticleSystem>().duration + 0.01f);
            
            Destroy(vfx);
        }

        /// <summary>
        /// Entry point for view to prepare for unload
        /// </summary>
        public void Dismiss()
        {
            if (!string.IsNullOrEmpty(ambianceSoundEvent))
            {
                EventManager.Instance.PostEvent(ambianceSoundEvent, EventAction.StopSound);
            }
        }
    }
}
