using UnityEngine;

namespace Zeus.Particles
{
    /// <summary>
    /// This is used to spawn multiple particle system containers.
    /// If you simply want a single container, just drop one of those on an object instead of wiring up this class
    /// </summary>
    public class ParticleSystemContainerList : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystemContainer[] particleSystems;

        /// <summary>
        /// Tell all our containers to spawn their prefabs
        /// </summary>
        public void Emit()
        {
            // An unassigned array does nothing. Every element must be set, or Emit throws on it.
            if (particleSystems != null)
            {
                for (int i = 0; i < particleSystems.Length; i++)
                {
                    particleSystems[i].Emit();
                }
            }
        }
    }
}
