/*
 * Shows a fireball that flies along a raised quadratic curve from an origin to
 * DestinationPosition, then plays impact and ground effects there. Init spawns the trail, impact
 * and ground-impact prefabs under this view, scales their particle systems and stops them. Update
 * then moves the trail along the curve using the base lerp value, starting it with an optional
 * launch effect once that value passes 0 and stopping it near 1. TriggerEffect starts the impact
 * particles and a blastLifespan countdown, after which Update reports the effect as ended. Init
 * must run before the first Update, which dereferences fireball.
 */
using UnityEngine;
using log4net;
using Zeus.Messaging;
using Zeus.Simulation;

namespace Zeus
{
    public class FireballSpellView : TargetedSpellView
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(FireballSpellView));

        [Header("Visual Effects (Unity Particles)")]
        [SerializeField]
        private GameObject trailPrefab;

        [SerializeField]
        private GameObject impactPrefab;

        [SerializeField]
        private GameObject impactGroundPrefab;

        [SerializeField]
        private GameObject launchEffectPrefab;

        private SpellViewTarget fireball;

        private GameObject impact;

        private GameObject impactGround;

        /// <summary>
        /// Set by TriggerEffect; while it is true, Update counts blastLifespan down to the end
        /// notification.
        /// </summary>
        private bool isPlayingEffect = false;

        /// <summary>
        /// One-shot flags, so the trail is switched on, and later off, only once.
        /// </summary>
        private bool trailOn = false;

        private bool isTrailStopped = false;

        [Header("Effect Configuration")]
        [SerializeField]
        private float parabolicMidpointPercentage = 0.5f;

        [SerializeField]
        private float parabolicMidpointDistanceRatio = 0.25f;

        [SerializeField]
        private float blastLifespan = 5f;

        [SerializeField]
        private float trailEffectScale = 1f;

        [SerializeField]
        private float impactEffectScale = 1f;

        /// <summary>
        /// If set before Init, its position replaces OriginWorldPosition as the start of the curve
        /// and as the launch effect position.
        /// </summary>
        public Transform OriginTransform { get; set; }

        /// <summary>
        /// Quadratic Bezier through a control point placed parabolicMidpointPercentage along the
        /// line and lifted in y by the distance times parabolicMidpointDistanceRatio; e.g. start
        /// (0,0,0), target (10,0,0), 0.5 and 0.25 give the control point (5,2.5,0), and t 0.5 gives
        /// (5,1.25,0), half the lift.
        /// </summary>
        private Vector3 GetPositionAtTimeT(float t, Vector3 start, Vector3 target)
        {
            Vector3 mid = Vector3.Lerp(start, target, parabolicMidpointPercentage);
            Vector3 dist = target - start;
            float midMod = dist.magnitude;
            
            float yMod = midMod * parabolicMidpointDistanceRatio;
            mid.y = mid.y + yMod; 
            
            Vector3 a = (1- t) * (1 - t) * start;
            Vector3 b = 2 * t * (1 - t) * mid;
            Vector3 c = t * t * target;

            return a + b + c;
        }

        void Update()
        {
            CountDuration();

            float timet = GetLerpValue(fireball);
            if (fireball.trail)
            {
                if (timet > 0 && !trailOn)
                {
                    ToggleChildParticles(fireball.trail.gameObject, true);

                    if (launchEffectPrefab != null)
                    {
                        var effect = Instantiate(launchEffectPrefab);
                        effect.transform.SetParent(this.transform);
                        // The launch effect appears at OriginTransform's current position if set,
                        // otherwise at the stored origin.
                        effect.transform.position = OriginTransform == null ? fireball.origin : OriginTransform.position;
                    }

                    trailOn = true;
                }

                fireball.trail.transform.position = GetPositionAtTimeT(timet, fireball.origin, fireball.target);

                // Compared with Mathf.Approximately because the lerp value is a float;
                // isTrailStopped makes the stop happen once.
                if (Mathf.Approximately(timet, 1f) && !isTrailStopped)
                {
                    ToggleChildParticles(fireball.trail.gameObject, false);
                    isTrailStopped = true;
                }
            }

            if (isPlayingEffect)
            {
                blastLifespan -= Time.deltaTime;
                // blastLifespan is consumed in place, so it counts down from its configured value
                // only once per instance.
                if (blastLifespan < 0)
                {
                    isPlayingEffect = false;
                    NotifyEffectEnded(this, 5f);
                }
            }
        }

        public override void TriggerEffect()
        {
            isPlayingEffect = true;
            ToggleChildParticles(impact, true);
            ToggleChildParticles(impactGround, true);

            TriggerImpactEffect();
            base.TriggerEffect();
        }

        public override void Init(ScaleWithCamera gameplayCamera, Faction faction, SpawnRules spawnRules)
        {
            fireball = new SpellViewTarget();
            fireball.origin = OriginTransform == null ? OriginWorldPosition : OriginTransform.position;
            fireball.target = DestinationPosition;

            GameObject tr = Instantiate(trailPrefab);
            tr.transform.SetParent(this.transform);
            fireball.trail = tr.transform;

            // Each trail particle system is scaled by trailEffectScale and stopped, so the trail
            // stays hidden until Update turns it on.
            var coms = tr.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < coms.Length; ++i)
            {
                Vector3 scale = coms[i].transform.localScale;
                coms[i].transform.localScale = new Vector3(scale.x * trailEffectScale, scale.y * trailEffectScale, scale.z * trailEffectScale);
                coms[i].Stop();
            }

            impact = Instantiate(impactPrefab);
            impact.transform.SetParent(this.transform);
            impact.transform.position = DestinationPosition;

            var impacts = impact.GetComponentsInChildren<UnityEngine.ParticleSystem>();
            for (int i = 0; i < impacts.Length; ++i)
            {
                Vector3 scale = impacts[i].transform.localScale;
                impacts[i].transform.localScale = new Vector3(scale.x * impactEffectScale, scale.y * impactEffectScale, scale.z * impactEffectScale);
                // Impact particles stay stopped until TriggerEffect.
                impacts[i].Stop();
            }

            impactGround = Instantiate(impactGroundPrefab);
            impactGround.transform.SetParent(this.transform);
            impactGround.transform.position = DestinationPosition;
            var impactsGround = impactGround.GetComponentsInChildren<UnityEngine.ParticleSystem>();
            for (int i = 0; i < impactsGround.Length; ++i)
            {
                Vector3 scale = impactsGround[i].transform.localScale;
                // The ground impact scales x and y with ImpactRadius as well as impactEffectScale,
                // and z with impactEffectScale only.
                impactsGround[i].transform.localScale = new Vector3(scale.x * (ImpactRadius.x / 2.1f) * impactEffectScale,
                                                           scale.y * (ImpactRadius.y / 1.7f) * impactEffectScale, scale.z * impactEffectScale);
                impactsGround[i].Stop();
            }

            Renderer[] renderers = impactGround.GetComponentsInChildren<Renderer>();
            for(int i = 0; i < renderers.Length; ++i)
            {
                // A very low sorting order draws the ground impact beneath renderers with higher
                // orders in the same sorting layer.
                renderers[i].sortingOrder = -32099;
            }

            // One Update now places the trail at the current curve point before base Init runs.
            Update();
            base.Init(gameplayCamera, faction, spawnRules);
        }
    }
}
