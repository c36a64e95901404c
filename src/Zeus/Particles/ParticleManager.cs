/*
 * Spawns particle prefabs as ParticleSystemGroups and keeps them until they finish.
 * SetupSystemGroup parents, places and scales each group and sorts it by height. It then stops the
 * group, plays it if asked, and adds it to the active list. FixedUpdate reaps groups that are
 * destroyed or no longer alive and destroys their objects. A group that has not been played by
 * then counts as not alive and is reaped. ReleaseVFX ends a group at once, and its stale list
 * entry is dropped later as null.
 */
using System.Collections;
using System.Collections.Generic;
using log4net;
using UnityEngine;
using Zeus.Gameplay;

namespace Zeus.Particles
{
    public class ParticleManager : UnitySingleton<ParticleManager>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ParticleManager));

        private List<ParticleSystemGroup> activeParticleSystems = new List<ParticleSystemGroup>();

        private void FixedUpdate()
        {
            // Dead groups are gathered first and removed in a second pass, so the list is not
            // changed while it is being indexed.
            var inactiveSystems = new List<ParticleSystemGroup>();
            for (int i = 0; i < activeParticleSystems.Count; i++)
            {
                ParticleSystemGroup ps = activeParticleSystems[i];
                // Unity's overloaded == makes objects that are already destroyed compare equal to
                // null, so they are reaped here too.
                if (ps == null || !ps.IsAlive())
                {
                    inactiveSystems.Add(ps);
                }
            }

            for (int i = 0; i < inactiveSystems.Count; i++)
            {
                ParticleSystemGroup ps = inactiveSystems[i];
                activeParticleSystems.Remove(ps);
                if (ps != null)
                {
                    // Destroy is deferred, so the object is removed at the end of the frame.
                    Destroy(ps.gameObject);
                }
            }
        }

        public void InstantiateAfterDelay(float delay, GameObject prefab, Transform parent, Vector3 localPosition, Vector3 localScale,
            bool autoPlay = true, bool autoSetSortingOrder = true, int addToSortingOrder = 1, bool shouldRotate = false)
        {
            StartCoroutine(StartInstantiateAfterDelay(delay, prefab, parent, localPosition, localScale, autoPlay, autoSetSortingOrder, addToSortingOrder,
                shouldRotate));
        }

        private IEnumerator StartInstantiateAfterDelay(float delay, GameObject prefab, Transform parent, Vector3 localPosition, Vector3 localScale,
            bool autoPlay, bool autoSetSortingOrder, int addToSortingOrder, bool shouldRotate)
        {
            // WaitForSeconds uses scaled game time, and the coroutine runs on the manager, so the
            // spawn happens only if the manager stays active.
            yield return new WaitForSeconds(delay);
            // The new group is discarded here, and looping is turned off by the default of
            // stopVFXLooping.
            Instantiate(prefab, parent, localPosition, localScale, autoPlay, autoSetSortingOrder, addToSortingOrder, shouldRotate);
        }

        public ParticleSystemGroup Instantiate(GameObject prefab, Transform parent, Vector3 localPosition, Vector3 localScale,
            bool autoPlay = true, bool autoSetSortingOrder = true, int addToSortingOrder = 1, bool shouldRotate = false, bool stopVFXLooping = true)
        {
            // The single-argument call resolves to Object.Instantiate, not to this method.
            GameObject particleInstance = Instantiate(prefab);
            ParticleSystemGroup particleSystemGroup = SetupSystemGroup(particleInstance, parent, localPosition, localScale, autoPlay,
                autoSetSortingOrder, addToSortingOrder, shouldRotate, stopVFXLooping);
            return particleSystemGroup;
        }

        public ParticleSystemGroup SetupSystemGroup(GameObject particleInstance, Transform parent,
            Vector3 localPosition, Vector3 localScale, bool autoPlay = true, bool autoSetSortingOrder = true,
            int addToSortingOrder = 1, bool shouldRotate = false, bool stopVFXLooping = true)
        {
            ParticleSystemGroup ps = particleInstance.GetComponent<ParticleSystemGroup>();
            if (ps == null)
            {
                ps = particleInstance.AddComponent<ParticleSystemGroup>();
            }
            // Setup re-caches the child ParticleSystems of this instance, so the group's later
            // calls cover everything that was spawned.
            ps.Setup();
            particleInstance.transform.SetParent(parent);
            particleInstance.transform.localPosition = localPosition;
            particleInstance.transform.localScale = localScale;

            if (shouldRotate)
            {
                // Faces along the vector from the manager's world position to localPosition.
                particleInstance.transform.rotation = Quaternion.LookRotation(localPosition - transform.position);
            }
            activeParticleSystems.Add(ps);
            if (autoSetSortingOrder)
            {
                // This reads the world Y after parenting. For example, a height order of 40 with
                // the default addToSortingOrder of 1 gives 41.
                int sortOrder = MapHelper.GetSortOrderForHeight(
                    particleInstance.transform.position.y);
                UpdateSortingOrder(ps, sortOrder + addToSortingOrder);
            }
            // Stopping before playing resets systems that play on awake. With stopVFXLooping,
            // looping is turned off, so the group eventually dies and is reaped.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting, stopVFXLooping);
            if (autoPlay)
            {
                ps.Play();
            }
            return ps;
        }

        public void UpdateSortingOrder(ParticleSystemGroup particleSystemGroup, int sortingOrder)
        {
            // GetComponentsInChildren returns an empty array rather than null and skips inactive
            // children.
            Renderer[] renderers = particleSystemGroup.GetComponentsInChildren<Renderer>();
            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    renderers[i].sortingOrder = sortingOrder;
                }
            }
        }

        [ContextMenu("Stop All")]
        public void StopAll()
        {
            for (int i = 0; i < activeParticleSystems.Count; i++)
            {
                ParticleSystemGroup ps = activeParticleSystems[i];
                if (ps != null)
                {
                    // Uses StopEmitting with looping turned off, so live particles fade out and
                    // FixedUpdate then reaps each group.
                    ps.Stop();
                }
            }
        }

        public static void ReleaseVFX(ParticleSystemGroup ps, bool stopLooping = true)
        {
            if (ps != null)
            {
                // StopEmittingAndClear removes live particles at once before the object is
                // destroyed.
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear, stopLooping);
                Destroy(ps.gameObject);
            }
        }
    }
}
