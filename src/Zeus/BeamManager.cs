/*
 * Creates, tracks and removes particle beams drawn between game objects. Drain and charge beams
 * are stored by origin id, so each origin has at most one, and showing a new one first removes the
 * old. Lightning beams are stored by a string built from the origin and target ids, so one origin
 * can hold several. Each beam finds its endpoints through the ViewManager and wires them into a
 * ParticleAttractorLinear. It also records its root object so removal can stop its particles and
 * sound. CleanupBeams clears the beams of every troop, tower and castle in a client state, then
 * every lightning beam.
 */
using log4net;
using UnityEngine;
using Zeus;
using Zeus.Messaging;
using Zeus.Simulation;

namespace Zeus
{
    /// <summary>
    /// Manages beams between objects in the gameplay scene.
    /// </summary>
    internal class BeamManager : MonoBehaviour
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(BeamManager));

        //Mapping a troop Id to a beam
        private struct Beam
        {
            /// <summary>
            /// The attractor that draws the beam. Its RootGameObject is the instantiated prefab
            /// that removal stops and destroys.
            /// </summary>
            public ParticleAttractorLinear beam;
            /// <summary>
            /// Removal stops a sound only when beamType and audioKey are both non-empty.
            /// </summary>
            public string beamType;
            public string audioKey;
            
            public Beam(ParticleAttractorLinear beam_p, string type, string audioString)
            {
                beam = beam_p;
                beamType = type;
                audioKey = audioString;
            }
        }
        
        [SerializeField]
        private GameObject ChargeBeamPrefab;
        [SerializeField]
        private GameObject DrainBeamPrefab;
        [SerializeField]
        private LightningBeam LightningBeamPrefab;

        private System.Collections.Generic.Dictionary<int, Beam> beams = new System.Collections.Generic.Dictionary<int, Beam>();
        private System.Collections.Generic.Dictionary<string, Beam> lightningBeams = new System.Collections.Generic.Dictionary<string, Beam>();
        
        /// <summary>
        /// Show a drain beam from the origin object to the target object.
        /// </summary>
        /// <param name="originId">Id of the object the beam starts from</param>
        /// <param name="targetId">Id of the object the beam is attached to</param>
        /// <param name="viewManager">Used to look up the views of the origin and target</param>
        public void ShowDrainBeam(int originId, int targetId, ViewManager viewManager)
        {
            // Removing any existing beam first keeps the Add at the end from throwing on a
            // duplicate origin id.
            RemoveAndDestroyBeam(originId);

            var beamObj = Object.Instantiate(DrainBeamPrefab);
            var beamAttractor = beamObj.GetComponentInChildren<ParticleAttractorLinear>();
            if (!beamAttractor)
            {
                logger.Error("Could not find particle attractor");
                Destroy(beamObj);
                return;
            }

            // Recording the root lets removal destroy the whole prefab instance, not only the
            // child that holds the attractor.
            beamAttractor.RootGameObject = beamObj;

            var originView = viewManager.TryGetEmitterView(originId);
            var targetView = viewManager.TryGetEmitterView(targetId);

            if (originView != null && targetView != null)
            {
                // The beam is parented to the origin's hit point, so it follows the origin as it
                // moves.
                beamObj.transform.SetParent(originView.HitPosition);
                beamObj.transform.localPosition = Vector3.zero;
                beamAttractor.target = targetView.HitPosition;
                beamAttractor.origin = originView.HitPosition;

                originView.Attack(null, "Attack", false);
            }
            else
            {
                logger.ErrorFormat("failed to find view to attach");
                Destroy(beamObj);
                return;
            }

            // The looping sound key is stored with the beam so removal can post the matching stop
            // event.
            PlaySound("drainBeam", "banshee_attack_loop");
            beams.Add(originId, new Beam(beamAttractor, "drainBeam", "banshee_attack_loop"));
        }

        public void ShowChargeBeam(int originId, int targetId, ViewManager viewManager)
        {
            RemoveAndDestroyBeam(originId);

            var beamObj = Object.Instantiate(ChargeBeamPrefab);
            var beamAttractor = beamObj.GetComponentInChildren<ParticleAttractorLinear>();

            beamAttractor.RootGameObject = beamObj;

            // Both views are looked up by their concrete tower and troop types. If either is
            // missing, the new instance is destroyed and nothing is recorded.
            var towerView = viewManager.GetView<SimTowerView>(originId);
            var troopView = viewManager.GetView<SimTroopView>(targetId);

            if (towerView == null || troopView == null)
            {
                logger.ErrorFormat("failed to find view to attach");
                Destroy(beamObj);
                return;
            }

            beamAttractor.target = troopView.HitPosition;
            var turretBarrel = towerView.CogTurretView.FiringLocator;
            // The beam starts at the turret's firing locator when there is one and otherwise at
            // the tower's hit point.
            beamAttractor.origin = turretBarrel == null ? towerView.HitPosition : turretBarrel;
            beamObj.transform.position = beamAttractor.origin.position;

            towerView.FireProjectile(beamAttractor.origin.position,beamAttractor.target.position, false, troopView.HitPosition);

            PlaySound("chargeBeam", "tower_magic_fire");
            beams.Add(originId, new Beam(beamAttractor, "chargeBeam", "tower_magic_fire"));
        }

        public void ShowLightningBeam(int originId, int targetId, ViewManager viewManager, Faction playersFaction)
        {
            // Any beam already between this origin and target is removed first, so the Add below
            // never meets an existing key.
            RemoveAndDestroyLightningBeam(originId, targetId);

            var originView = viewManager.TryGetEmitterView(originId);
            var targetView = viewManager.TryGetEmitterView(targetId);

            if (originView != null && targetView != null)
            {
                var beamObj = Object.Instantiate(LightningBeamPrefab);
                var beamAttractor = beamObj.GetComponentInChildren<ParticleAttractorLinear>();
                
                if (!beamAttractor)
                {
                    logger.Error("Could not find particle attractor");
                    Destroy(beamObj);
                    return;
                }

                beamAttractor.RootGameObject = beamObj.gameObject;

                Vector3 calculatedStartPosition;
                // The exact-type test matches only SimTroopView itself. For a troop, the beam
                // starts at its missile launch point toward the target and uses the beam's own
                // transform as its origin, so that end stays fixed. Other views anchor the beam to
                // their hit point.
                if(originView.GetType() == typeof(SimTroopView))
                {
                    calculatedStartPosition = originView.GetMissileLaunchPosition(targetView.transform.position);
                    beamObj.transform.position = calculatedStartPosition;
                    beamAttractor.origin = beamObj.transform;
                }
                else
                {
                    beamAttractor.origin = originView.HitPosition;
                    beamObj.transform.position = originView.HitPosition.position;
                }

                beamAttractor.target = targetView.HitPosition;

                //Move the tail end to the hit position
                beamObj.BeamTailEffect.transform.position = targetView.HitPosition.position;

                // Lightning beams are stored with an empty audio key, so removing one stops no
                // sound.
                lightningBeams.Add(Key(originId, targetId), new Beam(beamAttractor, "drainBeam", string.Empty));
            }
            else
            {
                logger.ErrorFormat("failed to find view to attach");
                return;
            }
        }

        private string Key(int originId, int destinationID)
        {
            // The ids are joined as decimal text, so origin 12 and target 7 give "127".
            return string.Empty + originId + destinationID;
        }

        public void RemoveAndDestroyLightningBeam(int originId, int destinationID)
        {
            var key = Key(originId, destinationID);
            RemoveAndDestroyLightningBeam(key);
        }

        private void RemoveAndDestroyLightningBeam(string key)
        {
            if (lightningBeams.ContainsKey(key))
            {
                var beamContainer = lightningBeams[key];

                // Lightning beams only have particle looping turned off, so the current particles
                // play out. The LightningBeam component then destroys the object after a delay.
                StopParticlesAndSFX(beamContainer, true);

                lightningBeams.Remove(key);

                var beam = beamContainer.beam.RootGameObject.GetComponent<LightningBeam>();
                if (beam != null)
                {
                    beam.DestroyDelayed();
                }
            }
        }

        public void RemoveAndDestroyBeam(int originId)
        {
            if (beams.ContainsKey(originId))
            {
                var beamContainer = beams[originId];

                // Drain and charge beams stop their particles immediately, and their root object
                // is destroyed at once.
                StopParticlesAndSFX(beamContainer);

                beams.Remove(originId);

                Destroy(beamContainer.beam.RootGameObject);
            }
        }

        private void StopParticlesAndSFX(Beam beamContainer, bool stopLooping = false)
        {
            //If we have a root game object, we can stop its particles
            if (beamContainer.beam.RootGameObject != null)
            {
                var particleSystem = beamContainer.beam.RootGameObject.GetComponentsInChildren<ParticleSystem>();
                for (var i = 0; i < particleSystem.Length; i++)
                {
                    // With stopLooping set, each system keeps running with looping off and ends on
                    // its own. Otherwise each system is stopped.
                    if (stopLooping)
                    {
                        var main = particleSystem[i].main;
                        main.loop = false;
                    }
                    else
                    {
                        particleSystem[i].Stop();
                    }
                }
            }

            if(!string.IsNullOrEmpty(beamContainer.beamType) &&
                !string.IsNullOrEmpty(beamContainer.audioKey))
            {
                //Stop the sfx
                StopSound(beamContainer.beamType, beamContainer.audioKey);
            }
        }

        public void PlaySound(string beamKey, string audioKey)
        {
            // Returns quietly when there is no audio event manager. Only audioKey is posted;
            // beamKey is not used.
            var manager = Fabric.EventManager.Instance;
            if (manager == null)
            {
                return;
            }

            manager.PostEvent(audioKey);
        }

        public void StopSound(string beamKey, string audioKey)
        {
            var manager = Fabric.EventManager.Instance;
            if (manager == null)
            {
                return;
            }

            // Posts the same audio event with a stop action, ending the sound that PlaySound
            // started.
            manager.PostEvent(audioKey, Fabric.EventAction.StopSound);
        }

        public void CleanupBeams(ClientState state)
        {
            // RemoveAndDestroyBeam ignores ids without a beam, so every troop, tower and castle id
            // can be passed safely.
            foreach (var troop in state.Troops)
            {
                RemoveAndDestroyBeam(troop.Key);
            }

            foreach (var tower in state.Towers)
            {
                RemoveAndDestroyBeam(tower.Id);
            }

            foreach (var castle in state.Castles)
            {
                RemoveAndDestroyBeam(castle.Key);
            }

            //Important we get the keys into a list, incase the remove function removes the entry from the original dictionary
            var removeList = new System.Collections.Generic.List<string>(lightningBeams.Keys);
            foreach(var item in removeList)
            {
                RemoveAndDestroyLightningBeam(item);
            }
        }
    }
}
