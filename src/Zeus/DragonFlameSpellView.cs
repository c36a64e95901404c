/*
 * Flies a dragon across the playing field as the view of a flame spell. Init works out a linear
 * flight path from grid offsets, spawns the projectile under this view, can add a preview sized to
 * the damage strip, and wires the animation callbacks. Update moves the dragon by elapsed time
 * over TimeToImpactMillis. Once the dragon passes a point SwoopDownDistance before the damage
 * origin, Update starts the swoop-down animation. When that animation reports it has finished,
 * Update lights the flame with a camera shake and sound. After the dragon passes the damage
 * destination, Update stops the flame and swoops up. When time and progress both reach the end,
 * Update reports the effect ended once and then does nothing.
 */
using UnityEngine;
using Zeus.Messaging;
using Zeus.Gameplay;
using log4net;
using Zeus.Simulation;
using FlatBuffers;
using GridVector = Zeus.Simulation.GridVector;

namespace Zeus
{
    public class DragonFlameSpellView : TargetedSpellView
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DragonFlameSpellView));
        
        [SerializeField] private DragonFlameProjectile ProjectilePrefab;
        [SerializeField] private DragonFlameSpellPreview DragonSpellPreview;
        [SerializeField] private bool KeepPreview;
        [SerializeField] private float DragonMeshXOffset;

        [SerializeField] private float SwoopDownDistance = 4;
        
        [Space(10)]
        [Header("Sound Effects")]
        [SerializeField] private string DragonWingFlapSfx;
        [SerializeField] private string DragonFireIntoLoopOutroSfx;

        /// <summary>
        /// Holds the flight origin and target, and uses the projectile transform as its trail.
        /// </summary>
        private TargetedSpellView.SpellViewTarget dragon;

        private ScaleWithCamera gameplayCamera;

        /// <summary>
        /// Flight time in seconds, from TimeToImpactMillis.
        /// </summary>
        private float flightTime;
        private float swoopDownXCoordinate;
        private float flameEndXCoordinate;
        private bool positiveFlightDirection;
        private bool effectEnded;
        private bool playedSwoopDownAnimation;
        private bool swoopDownAnimationFinished;
        private bool startedFlameEffect;
        private bool stoppedLoopingFlameEffect;
        
        /// <summary>
        /// Every flight point uses this z, whatever the origin and destination z are.
        /// </summary>
        private const float spellCoordinateZ = -10.0f;
        private const string SWOOP_DOWN_ANIM_TRIGGER = "SwoopDown";
        private const string SWOOP_UP_ANIM_TRIGGER = "SwoopUp";

        private Animator DragonAnimator;
        

        // this allows the dragon animation to not use ease in out
        protected override float GetLerpValue(TargetedSpellView.SpellViewTarget t)
        {
            // Linear progress. For example, with flightTime 2 s, elapsed 0.5 s and offset 0, this
            // gives 0.25; clamping keeps it at 1 after arrival.
            return Mathf.Clamp01((ellapsedDuration / flightTime) + t.positionOffset);
        }

        private Vector3 GetPositionAtTimeT(float t, Vector3 start, Vector3 end)
        {
            return Vector3.Lerp(start, end, t);
        }

        public override bool IsGroundEffectEnabled { get { return false; } }

        public override void Init(ScaleWithCamera gameplayCamera, Faction faction, SpawnRules spawnRules)
        {
            this.gameplayCamera = gameplayCamera;
            dragon = new SpellViewTarget();
            // Direction comes from the damage strip; equal x counts as negative flight.
            positiveFlightDirection = DestinationPosition.x > OriginWorldPosition.x;

            if (positiveFlightDirection) {
                // Start and end x come from grid columns offset from the field edges; the branches
                // differ only in the flag passed to GridToWorldPosition.
                var dragonOriginWorldPos = MapHelper.GridToWorldPosition(new GridVector(DragonFlameSpell.DRAGON_FLIGHT_START_OFFSET, OriginWorldPosition.y), false);
                
                dragon.origin = new Vector3(dragonOriginWorldPos.x, OriginWorldPosition.y, spellCoordinateZ);
                var dragonTargetWorldPos = MapHelper.GridToWorldPosition(new GridVector(ZeusSimulation.playingFieldSize + DragonFlameSpell.DRAGON_FLIGHT_END_OFFSET, OriginWorldPosition.y), false);

                // The end y comes from the destination rather than the origin, so the path can
                // slope.
                dragon.target = new Vector3(dragonTargetWorldPos.x, DestinationPosition.y, spellCoordinateZ);
            } else {
                var dragonOriginWorldPos = MapHelper.GridToWorldPosition(new GridVector(DragonFlameSpell.DRAGON_FLIGHT_START_OFFSET, OriginWorldPosition.y), true);

                dragon.origin = new Vector3(dragonOriginWorldPos.x, OriginWorldPosition.y, spellCoordinateZ);
                var dragonTargetWorldPos = MapHelper.GridToWorldPosition(new GridVector(ZeusSimulation.playingFieldSize + DragonFlameSpell.DRAGON_FLIGHT_END_OFFSET, OriginWorldPosition.y), true);

                dragon.target = new Vector3(dragonTargetWorldPos.x, DestinationPosition.y, spellCoordinateZ);
            }
            logger.InfoFormat($"Dragon flight - origin: ({dragon.origin.x}, {dragon.origin.y}), target: ({dragon.target.x}, {dragon.target.y})");
            logger.InfoFormat($"Dragon damage - origin: ({OriginWorldPosition.x}, {OriginWorldPosition.y}), target: ({DestinationPosition.x}, {DestinationPosition.y})");

            var projectile = Instantiate(ProjectilePrefab);
            projectile.Init(DragonMeshXOffset);


            // x is the signed distance from damage origin to destination, and y is the impact
            // radius height.
            Vector3 effectSize = new Vector3((DestinationPosition - OriginWorldPosition).x, ImpactRadius.y);
            // For positive flight, this centres the view on the strip. For example, origin x 2 and
            // destination x 10 give size 8 and position x 6.
            transform.position = new Vector3(positiveFlightDirection ? OriginWorldPosition.x + effectSize.x / 2 : OriginWorldPosition.x - effectSize.x / 2, OriginWorldPosition.y);
            logger.InfoFormat($"spell position: {transform.position}");

            if (KeepPreview) {
                var spellPreview = Instantiate(DragonSpellPreview);
                logger.InfoFormat($"DragonSpellView.damageArea = {effectSize}");
                spellPreview.Init(effectSize);
                spellPreview.transform.SetParent(gameObject.transform);
                spellPreview.transform.localPosition = Vector3.zero;
            }

            projectile.transform.SetParent(transform);
            dragon.trail = projectile.transform;
            // Setting the world position after parenting puts the dragon exactly at the flight
            // origin.
            dragon.trail.transform.position = dragon.origin;
            // Mirrors the model for flights toward negative x.
            dragon.trail.localScale = positiveFlightDirection ? Vector3.one : new Vector3(-1, 1, 1);
            // The flame particles stay off until the swoop-down animation reports that it has
            // finished.
            ToggleChildParticles(dragon.trail.gameObject, false);

            DragonAnimator = projectile.MeshAnimator;
            // The flight direction is passed as the faction flag, so a positive flight gets the
            // blue material. Growl stops the flame sound.
            projectile.AnimHelper.Init(() => swoopDownAnimationFinished = true, () => Fabric.EventManager.Instance.PostEvent(DragonWingFlapSfx), Growl, positiveFlightDirection);

            // The swoop starts before the damage origin. For example, with origin x 5 and distance
            // 4, it starts at x 1 when flying positive and x 9 when flying negative.
            swoopDownXCoordinate = positiveFlightDirection ? OriginWorldPosition.x - SwoopDownDistance : OriginWorldPosition.x + SwoopDownDistance;
            flameEndXCoordinate = DestinationPosition.x;
            
            // Converts milliseconds to seconds to match ellapsedDuration in GetLerpValue.
            flightTime = TimeToImpactMillis * 0.001f;
        }

        public override void TriggerEffect()
        {
            ToggleChildParticles(dragon.trail.gameObject, false);
        }

        void Growl() {
            // Also called from OnDestroy, so the flame sound stops if the view is destroyed
            // mid-flight.
            Fabric.EventManager.Instance.PostEvent(DragonFireIntoLoopOutroSfx, Fabric.EventAction.StopSound);
        }

        void OnDestroy() {
            Growl();
        }

        void Update()
        {
            // After the end is reported, duration stops being counted and nothing moves.
            if (effectEnded) {
                return;
            }

            CountDuration();
            float lerpValue = GetLerpValue(dragon);

            if (dragon.trail != null)
            {
                var dragonPos = GetPositionAtTimeT(lerpValue, dragon.origin, dragon.target);
                dragon.trail.transform.position = dragonPos;

                // Fires only once, the first frame the dragon passes the swoop point in its flight
                // direction.
                if (!playedSwoopDownAnimation && (positiveFlightDirection ? dragonPos.x > swoopDownXCoordinate : dragonPos.x < swoopDownXCoordinate)) {
                    logger.Info($"Playing the swoop down animation...");
                    playedSwoopDownAnimation = true;
                    DragonAnimator.SetBool(SWOOP_DOWN_ANIM_TRIGGER, true);
                }

                // The flag is set by the animation callback, so the flame starts on the first
                // frame after the animation ends.
                if (!startedFlameEffect && swoopDownAnimationFinished) {
                    logger.Info($"Starting the flame...");
                    startedFlameEffect = true;
                    ToggleChildParticles(dragon.trail.gameObject, true);
                    gameplayCamera.TriggerSmallShake();
                    Fabric.EventManager.Instance.PostEvent(DragonFireIntoLoopOutroSfx, Fabric.EventAction.PlaySound);
                }

                // Runs only after the flame has started, and only once, when the dragon passes the
                // destination x.
                if (startedFlameEffect && !stoppedLoopingFlameEffect && (positiveFlightDirection ? dragonPos.x> flameEndXCoordinate : dragonPos.x < flameEndXCoordinate)) {
                    logger.Info($"Playing the swoop up animation and transitioning to the idle animation...");
                    stoppedLoopingFlameEffect = true;
                    ToggleChildParticles(dragon.trail.gameObject, false);
                    DragonAnimator.SetBool(SWOOP_UP_ANIM_TRIGGER, true);
                    DragonAnimator.SetBool(SWOOP_DOWN_ANIM_TRIGGER, false);
                }
            }

            // Both checks must hold; the flag makes the notification happen only once.
            if (ellapsedDuration >= flightTime && lerpValue >= 1.0f)
            {
                effectEnded = true;
                NotifyEffectEnded(this, 2.0f);
            }
        }

    }
}
