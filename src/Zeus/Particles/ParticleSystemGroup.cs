/*
 * Caches every ParticleSystem under its object and applies play, stop, loop and sorting-order
 * changes to each one. The cache is filled in Awake and again whenever Setup is called. Systems
 * added later are not covered until Setup runs again. IsAlive reports whether any cached system is
 * still emitting or has particles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using log4net;

namespace Zeus.Particles
{
    public class ParticleSystemGroup : MonoBehaviour
    {
        public static ILog logger = LogManager.GetLogger(typeof(ParticleSystemGroup));
        private ParticleSystem[] activeParticleSystems;

        private void Awake() {
            Setup();
        }

        public void Setup() {
            // The array includes a ParticleSystem on this object itself and leaves out inactive
            // children.
            activeParticleSystems = GetComponentsInChildren<ParticleSystem>();
        }

        /// <summary>
        /// Set the sorting order of all sub objects
        /// </summary>
        public void SetSortingOrder(int layer) {
            foreach (ParticleSystem ps in activeParticleSystems)
            {
                // Expects each cached system to have a Renderer on the same object.
                ps.GetComponent<Renderer>().sortingOrder = layer;
            }
        }

        public bool IsAlive()
        {
            if (activeParticleSystems != null)
            {
                for (int i = 0; i < activeParticleSystems.Length; i++)
                {
                    // One live system is enough to keep the whole group alive. Destroyed entries
                    // compare equal to null and are skipped.
                    if (activeParticleSystems[i] != null && activeParticleSystems[i].IsAlive())
                    {
                        return true;
                    }
                }
            }
            // An empty or unset cache counts as dead.
            return false;
        }

        public void Stop(bool withChildren=true, ParticleSystemStopBehavior stopBehaviour= ParticleSystemStopBehavior.StopEmitting, bool stopLooping = true)
        {
            // Looping is turned off first and stays off, so a later Play runs each system only
            // once.
            if (stopLooping)
            {
                SetLoop(false);
            }
            if (activeParticleSystems != null)
            {
                for (int i = 0; i < activeParticleSystems.Length; i++)
                {
                    if (activeParticleSystems[i] != null)
                    {
                        // With withChildren set, each system also stops its sub-systems, which may
                        // also be in the array.
                        activeParticleSystems[i].Stop(withChildren, stopBehaviour);
                    }
                }
            }
        }

        private IEnumerator StopAfterDelay(float delaySeconds, bool withChildren, 
            ParticleSystemStopBehavior stopBehaviour, bool stopLooping)
        {
            yield return new WaitForSeconds(delaySeconds);
            Stop(withChildren, stopBehaviour, stopLooping);
        }

        public void Stop(float delaySeconds, bool withChildren = true,
            ParticleSystemStopBehavior stopBehaviour = ParticleSystemStopBehavior.StopEmitting, 
            bool stopLooping = true)
        {
            // The coroutine runs on this object, so if the object is disabled or destroyed before
            // the delay ends, the stop never happens.
            StartCoroutine(StopAfterDelay(delaySeconds, withChildren, stopBehaviour, stopLooping));
        }

        public void SetLoop(bool isLooping)
        {
            if (activeParticleSystems != null)
            {
                for (int i = 0; i < activeParticleSystems.Length; i++)
                {
                    if (activeParticleSystems[i] != null)
                    {
                        // The main module is a struct handle, and setting loop through the copy
                        // writes it to the particle system.
                        var emission = activeParticleSystems[i].main;
                        emission.loop = isLooping;
                    }
                }
            }
        }

        public void Play()
        {
            if (activeParticleSystems != null)
            {
                for (int i = 0; i < activeParticleSystems.Length; i++)
                {
                    if (activeParticleSystems[i] != null)
                    {
                        // ParticleSystem.Play also plays sub-systems by default.
                        activeParticleSystems[i].Play();
                    }
                }
            }
        }
    }
}
