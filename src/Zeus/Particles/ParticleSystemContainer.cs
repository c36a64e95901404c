using UnityEngine;

namespace Zeus.Particles
{
    /// <summary>
    /// To be placed on a gameobject to spawn a particle system prefab. 
    /// All particle renderers on the spawned system will be force changed to this sorting order
    /// </summary>
    public class ParticleSystemContainer : MonoBehaviour
    {
        [SerializeField]
        private GameObject prefab;

        /// <summary>
        /// Override this to set the sorting order of the spawn prefab's renderers
        /// </summary>
        public int SortingOrder { get; set; }

        private ParticleSystemGroup instance;

        [ContextMenu("Emit")]
        public void Emit()
        {
            // Renderers are overwritten after the manager's height-based order, so SortingOrder
            // wins. Each Emit replaces the tracked instance.
            instance = ParticleManager.Instance.Instantiate(prefab, transform, Vector3.zero, Vector3.one);
            Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sortingOrder = SortingOrder;
            }
        }

        private void OnDisable()
        {
            if (instance != null)
            {
                // Stops emission without clearing. The manager destroys it after the remaining
                // particles die out.
                instance.Stop();
                instance = null;
            }
        }
    }
}
