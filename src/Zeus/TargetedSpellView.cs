using System;
using log4net;
using UnityEngine;
using Zeus.Messaging;
using GridVector = Zeus.Simulation.GridVector;

namespace Zeus
{
    /// <summary>
    /// The view of a targeted spell: cast by a hero at a target position, it travels from the origin to the target in
    /// TimeToImpactMillis (after a charge of ChargeDuration seconds) and plays its impact when the server applies it.
    /// The base plays the spell's own particles at the target; subclasses move projectiles along their arcs.
    /// </summary>
    public class TargetedSpellView : MonoBehaviour
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(TargetedSpellView));

        /// <summary>One thing that travels: from origin to target, drawn by its trail; positionOffset shifts it
        /// along its path (0 = in step with the spell).</summary>
        public struct SpellViewTarget
        {
            public Vector3 origin;
            public Vector3 target;
            public Transform trail;
            /// <summary>
            /// A fraction of the whole path added to the spell's progress before clamping: 0.1
            /// keeps this target a tenth of the way ahead, and -0.1 a tenth behind.
            /// </summary>
            public float positionOffset;
        }

        [Header("Targeted Spell")]
        [SerializeField]
        private GameObject impactEffectPrefab;

        [SerializeField]
        private float impactEffectScale = 1f;

        [SerializeField]
        private bool shakeOnImpact = true;

        [SerializeField]
        private float effectEndDelay = 2f;   // seconds the view stays after its effect, for the particles to fade

        /// <summary>Raised once when the effect is over: the view and how long to wait before destroying it.</summary>
        public event Action<TargetedSpellView, float> onEffectEnded;

        public int Id { get; set; }
        public GridVector TargetSimulationPosition { get; set; }
        public GridVector OriginSimulationPosition { get; set; }
        /// <summary>
        /// Counts from the cast to the impact with the charge included; GetLerpValue subtracts
        /// ChargeDuration, in seconds, from it.
        /// </summary>
        public long TimeToImpactMillis { get; set; }
        public DateTime TriggerTime { get; set; }
        public TimeSpan ServerClientDelta { get; set; }
        public SpellProjectileType ProjectileType { get; set; }
        public Vector3 OriginWorldPosition { get; set; }
        public Vector3 DestinationPosition { get; set; }
        public Vector3 ImpactRadius { get; set; }
        public float ChargeDuration { get; set; }

        /// <summary>Whether the spell marks its area on the ground (the spell-cast UI) when it lands.</summary>
        public virtual bool IsGroundEffectEnabled { get { return true; } }

        protected ScaleWithCamera gameplayCamera;
        protected Faction faction;
        protected SpawnRules spawnRules;

        /// <summary>Seconds since the cast (CountDuration adds each frame's time).</summary>
        protected float ellapsedDuration;

        private bool effectTriggered;
        private bool effectEnded;

        /// <summary>Called by the ViewManager once the properties are set.</summary>
        public virtual void Init(ScaleWithCamera gameplayCamera, Faction faction, SpawnRules spawnRules)
        {
            this.gameplayCamera = gameplayCamera;
            this.faction = faction;
            this.spawnRules = spawnRules;
            // The view sits at the target, so impact effects parented to it appear there and go
            // when it is destroyed.
            transform.position = DestinationPosition;
        }

        /// <summary>Called when the server applies the spell: its impact. The base ends the effect after its delay;
        /// subclasses play their impact (TriggerImpactEffect), and those that fly their own projectiles end it themselves.</summary>
        public virtual void TriggerEffect()
        {
            // Repeated applies are ignored, so the impact and the end notice happen at most once.
            if (effectTriggered)
            {
                return;
            }
            effectTriggered = true;
            logger.DebugFormat("Spell {0} applied", Id);
            NotifyEffectEnded(this, effectEndDelay);
        }

        protected void CountDuration()
        {
            // Uses scaled frame time, so a timeScale of 0 holds the spell still. A subclass must
            // call this each frame, or GetLerpValue never moves past 0.
            ellapsedDuration += Time.deltaTime;
        }

        /// <summary>How far along its path a target is, 0 to 1: the charge first, then the flight until impact.</summary>
        protected virtual float GetLerpValue(SpellViewTarget t)
        {
            // With 1500 ms to impact and a 0.5 s charge the flight takes 1 s. At 0.75 s elapsed
            // the value is (0.75 - 0.5) / 1 = 0.25. During the charge the value is negative and
            // clamps to 0.
            float flightSeconds = TimeToImpactMillis / 1000f - ChargeDuration;
            // With no time left after the charge there is nothing to divide by, so the target
            // counts as arrived.
            if (flightSeconds <= 0f)
            {
                return 1f;
            }
            return Mathf.Clamp01((ellapsedDuration - ChargeDuration) / flightSeconds + t.positionOffset);
        }

        protected void NotifyEffectEnded(TargetedSpellView view, float waitTimeSeconds = 0f)
        {
            if (effectEnded)
            {
                return;
            }
            // The flag is set even when nobody listens, so a listener added later never hears the
            // end.
            effectEnded = true;
            if (onEffectEnded != null)
            {
                onEffectEnded(view, waitTimeSeconds);
            }
        }

        /// <summary>Plays (or stops) every particle system under the object.</summary>
        protected void ToggleChildParticles(GameObject root, bool on)
        {
            if (root == null)
            {
                return;
            }
            // Passing true includes inactive children, so disabled systems are reached too.
            ParticleSystem[] systems = root.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < systems.Length; i++)
            {
                if (on)
                {
                    systems[i].Play();
                }
                else
                {
                    systems[i].Stop();
                }
            }
        }

        /// <summary>The landing: the impact particles at the target and a camera shake.</summary>
        protected void TriggerImpactEffect()
        {
            if (impactEffectPrefab != null)
            {
                GameObject impact = Instantiate(impactEffectPrefab);
                impact.transform.SetParent(transform);
                impact.transform.position = DestinationPosition;
                // This is set after parenting, so the scale is relative to the view's own scale.
                impact.transform.localScale = Vector3.one * impactEffectScale;
                ToggleChildParticles(impact, true);
            }

            // gameplayCamera stays null until Init, and then the impact plays without a shake.
            if (shakeOnImpact && gameplayCamera != null)
            {
                gameplayCamera.TriggerSmallShake();
            }
        }
    }
}
