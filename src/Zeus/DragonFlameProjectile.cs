/*
 * Holds the dragon's particle and mesh objects and exposes its animator and animation helper to
 * the spell view. Init shifts both objects along world x by the same offset and keeps y and z.
 */
using UnityEngine;

namespace Zeus
{
    public class DragonFlameProjectile : MonoBehaviour
    {
        [SerializeField] private GameObject DragonParticleSystem;
        [SerializeField] private GameObject DragonMesh;
        public Animator     MeshAnimator;
        public DragonFlameAnimHelper AnimHelper;

        public void Init(float DragonMeshXOffset) {
            // The offset is added to the current position, so each further Init call shifts the
            // objects again.
            Vector3 particlePos = DragonParticleSystem.transform.position;
            DragonParticleSystem.transform.position = new Vector3(particlePos.x + DragonMeshXOffset, particlePos.y, particlePos.z);
            Vector3 meshPos = DragonMesh.transform.position;
            DragonMesh.transform.position = new Vector3(meshPos.x + DragonMeshXOffset, meshPos.y, meshPos.z);
        }
    }
}
