using log4net;
using UnityEngine;
using Zeus.Messaging;

namespace Zeus
{
    /// <summary>
    /// Animates a thrown-and-returning spell effect. During the charge phase the path's origin
    /// follows the Weapon transform. The trail then flies to the destination, turns and flies back,
    /// and effects are spawned at the throw, the turn and the catch. Update drives everything from
    /// ellapsedDuration, which is reset to zero at the throw so the flight is timed apart from the
    /// charge. The impact is triggered at the turn, and NotifyEffectEnded is called once, at the
    /// catch.
    /// </summary>
    public class BoomerangSpellView : TargetedSpellView
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(BoomerangSpellView));

        [SerializeField]
        private GameObject ThrowEffectPrefab;

        [SerializeField]
        private GameObject CatchEffectPrefab;

        [SerializeField]
        private GameObject TurnEffectPrefab;

        [SerializeField]
        private GameObject TrailEffectPrefab;

        private bool playedThrowEffect;
        private SpellViewTarget boomerang;
        private float turnTime;
        private bool shownTurnEffect;
        private bool effectEnded;

        public Transform Weapon
        {
            get;
            set;
        }

        protected override float GetLerpValue(SpellViewTarget t)
        {
            // Each leg lasts turnTime seconds. With turnTime 0.75, an elapsed 0.3 gives 0.4 on the
            // way out, and 1.2 gives (1.2 - 0.75) / 0.75 = 0.6 on the way back. positionOffset is
            // added and the result is clamped to 0..1.
            if (ellapsedDuration <= turnTime)
            {
                return Mathf.Clamp01((ellapsedDuration / turnTime) + t.positionOffset);
            }

            return Mathf.Clamp01(((ellapsedDuration - turnTime) / turnTime) + t.positionOffset);
        }


        private Vector3 GetPositionAtTimeT(float t, Vector3 start, Vector3 end)
        {
            return Vector3.Lerp(start, end, t);
        }

        public override void Init(ScaleWithCamera gameplayCamera, Faction faction, SpawnRules spawnRules)
        {
            boomerang = default;
            // Weapon must be assigned before Init, because Init reads its position.
            boomerang.origin = Weapon.position;
            boomerang.target = DestinationPosition;

            var trail = Instantiate(TrailEffectPrefab);
            trail.transform.SetParent(transform);
            boomerang.trail = trail.transform;
            ToggleChildParticles(boomerang.trail.gameObject, false);

            // The time left after the charge is halved and converted to seconds for one leg. With
            // 2000 ms to impact and a 0.5 s charge, 1500 ms remain, so turnTime is 0.75 s.
            var turnTimeMillis = TimeToImpactMillis - (ChargeDuration * 1000f);
            turnTime = turnTimeMillis * 0.0005f;
        }

        public override void TriggerEffect()
        {
            ToggleChildParticles(boomerang.trail.gameObject, false);
        }

        void Update()
        {
            if(effectEnded)
            {
                return;
            }

            CountDuration();

            if (ellapsedDuration > ChargeDuration && !playedThrowEffect)
            {
                playedThrowEffect = true;

                //Reset Duration
                ellapsedDuration = 0.0f;

                if (ThrowEffectPrefab != null)
                {
                    var throwEffect = Instantiate(ThrowEffectPrefab);
                    throwEffect.transform.SetParent(transform);
                    throwEffect.transform.position = Weapon.transform.position;
                }
                
                ToggleChildParticles(boomerang.trail.gameObject, true);
            }

            if (!playedThrowEffect)
            {
                // Until the throw, the start point tracks the weapon so the flight begins wherever
                // the weapon is at release.
                boomerang.origin = Weapon.position;
                return;
            }

            var t = GetLerpValue(boomerang);

            if (boomerang.trail != null)
            {
                if (ellapsedDuration <= turnTime)
                {
                    var position = GetPositionAtTimeT(t, boomerang.origin, boomerang.target);
                    boomerang.trail.transform.position = position;
                }
                else
                {
                    // The return leg runs from the target back to the origin captured at the
                    // throw. The catch effect, however, is placed at the weapon's current
                    // position.
                    var position = GetPositionAtTimeT(t, boomerang.target, boomerang.origin);
                    boomerang.trail.transform.position = position;
                }
            }

            if (ellapsedDuration > turnTime && t >= 1.0f)
            {
                var catchEffect = Instantiate(CatchEffectPrefab);
                catchEffect.transform.SetParent(transform);
                catchEffect.transform.position = Weapon.transform.position;

                if(boomerang.trail != null)
                {
                    ToggleChildParticles(boomerang.trail.gameObject, false);
                }

                effectEnded = true;

                NotifyEffectEnded(this);
            }
            else if ((t >= 1.0f || ellapsedDuration > turnTime) && TurnEffectPrefab != null && !shownTurnEffect)
            {
                var turnEffect = Instantiate(TurnEffectPrefab);
                turnEffect.transform.SetParent(transform);
                turnEffect.transform.position = boomerang.target;
                shownTurnEffect = true;
                TriggerImpactEffect();
            }
        }
    }
}
