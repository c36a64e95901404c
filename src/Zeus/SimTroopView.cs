/*
 * Drives the on-screen body of one simulated troop, following a SimTroopLite it is given in Init
 * and never moving the simulation itself. Each frame Update eases the view toward the troop's
 * world position, plays the spawn flight or the pounce blend, and picks move, attack, pounce or
 * cast animations for one of two model sets: direction-aware sprite clips for CastleCreeps2D, or
 * Animator triggers on a team prefab for CastleCreeps. Init must run before the first Update, and
 * AttachView or UpdateView supply the sprite or 3D instance that later calls drive. An
 * AnimationState field, the pause timers and the troop's attack flags tie the per-frame loop to
 * the event methods such as Attack, Hit and Die.
 */
using Dravetor.Animation2D;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Particles;
using Zeus.Simulation;
using Zeus.Views;

namespace Zeus
{
    public class SimTroopView : SimEmitterView
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SimTroopView));

        #region const

        /// <summary>
        /// Distance in world units the troop must move from where its last attack started before
        /// the view leaves the attack pose for Move; Hit also uses it as the delay in seconds
        /// before the flash fades.
        /// </summary>
        private const float ATTACK_TO_MOVEMENT_THRESHOLD = 0.1f;
        /// <summary>
        /// Degrees of hysteresis in UpdateCurrentDirection: a sector boundary next to the current
        /// facing is pushed this far outward, so small wobbles in the aim angle do not flip the
        /// sprite direction back and forth.
        /// </summary>
        private static readonly float directionChangeThreshold = 5.0f;
        /// <summary>
        /// X tilt in degrees that RotateTroop gives container3D before turning the geometry around
        /// its own Y axis.
        /// </summary>
        public const float CAMERA_ANGLE = -36.8f;

        #endregion

        #region enums

        /// <summary>
        /// Which kind of clip the view last started; Update, UpdateCC2D and UpdateCC3D read it to
        /// decide what to replay or restart.
        /// </summary>
        protected enum AnimationState
        {
            None,
            Moving,
            Attacking,
            Dying
        }

        /// <summary>
        /// Facing sectors for 2D sprites, ordered from straight up to straight down along the right
        /// side only; left-facing is produced by flipping the sprite in UpdateCC2DDirection.
        /// </summary>
        private enum Direction2D
        {
            Up,
            RightUp,
            Right,
            RightDown,
            Down
        }

        /// <summary>
        /// Selects the rendering path; Unused matches no case in Move, Attack, Cast or
        /// PlayCustomAnimation, so those calls only update state for it.
        /// </summary>
        public enum ModelSet
        {
            Unused,
            CastleCreeps,
            CastleCreeps2D
        }

        #endregion


        #region public members

        /// <summary>
        /// Declared but not read by any method in this class.
        /// </summary>
        [Header("General")]
        public Transform healthBarLocator;

        /// <summary>
        /// Chooses between the 3D Animator path and the 2D sprite path throughout the class.
        /// </summary>
        [Header("Animation")]
        public ModelSet set;

        [HideInInspector]
        public SimTroopLite troop { get; set; }

        /// <summary>
        /// Taken from the instance passed to AttachView; the spawn-flight methods use it without a
        /// null check, so they need AttachView to have run first.
        /// </summary>
        [Header("CastleCreeps2D")]
        private SpriteAnimator spriteAnimator;

        /// <summary>
        /// Starts as this transform in Init and is replaced in StartAttackAnimation by the bone
        /// locator matching the next missile index.
        /// </summary>
        [HideInInspector]
        public Transform CurrentMissileOffsetBone { get; private set; }

        private SpriteRenderer spriteRenderer;

        /// <summary>
        /// Only its sorting order, color and transform are touched; UpdateSortOrder pins it far
        /// below the troop so the shadow draws underneath.
        /// </summary>
        [SerializeField]
        private SpriteRenderer shadowSpriteRenderer;

        public bool useFirefightAngle;

        /// <summary>
        /// Seconds left in a manual animation pause; UpdateAnimationPause counts it down and keeps
        /// animations frozen while it is above zero.
        /// </summary>
        public float PausedForSeconds { get; set; }

        public bool IsOwnedByPlayer { get; set; }

        /// <summary>
        /// Start point of the spawn flight; BeginSpawnAnimation moves the view here and
        /// UpdateSpawningAnimation lerps from it toward the troop's spot.
        /// </summary>
        public Vector3 SpawnSource { get; set; }
        /// <summary>
        /// Intro and outro are cut from both ends of spawnDuration; the lerp runs only in the
        /// window between them.
        /// </summary>
        public float SpawnDelayTimeIntro { get; set; }
        public float SpawnDelayTimeOutro { get; set; }

        /// <summary>
        /// Parent that AttachView puts the sprite under and that RotateTroop tilts by CAMERA_ANGLE.
        /// </summary>
        [Header("CastleCreeps3D")]
        public Transform container3D;

        /// <summary>
        /// Receives yRotation as its local Y angle and parents the prefab made in UpdateView, so
        /// the 3D model turns with it.
        /// </summary>
        public Transform flipGeometryWithAngle;

        /// <summary>
        /// Only in Init, and only for non-player CastleCreeps units, this mirrors
        /// flipGeometryWithAngle by negating its X scale.
        /// </summary>
        [SerializeField]
        private bool shouldFlipGeometry;
        public Transform Geometry { get { return flipGeometryWithAngle; } }

        /// <summary>
        /// Not read by any method in this class.
        /// </summary>
        public bool towerAltersPitchWithAim = true;

        /// <summary>
        /// UpdateView instantiates red3DPrefab for the red second player and blue3DPrefab
        /// otherwise.
        /// </summary>
        [SerializeField]
        private GameObject blue3DPrefab;

        [SerializeField]
        private GameObject red3DPrefab;

        #endregion

        #region private members

        [Header("VFX")]
        [SerializeField]
        private GameObject vfxOnDeathPrefab;

        [Header("Spawning")]
        [SerializeField]
        private AnimationCurve spawnAnimationCurve;
        [SerializeField]
        private float spawnSpinFactor;
        [SerializeField]
        private string spawnAnimationName;
        /// <summary>
        /// When false, Die destroys the object at once instead of firing the Die triggers.
        /// </summary>
        [SerializeField]
        private bool hasDieAnimation;

        protected AnimationState currentAnimationState;

        /// <summary>
        /// Aim angle in degrees, set by Init, UpdateView and RotateTroop; RotateTroop eases it
        /// toward the target when asked to turn slowly.
        /// </summary>
        protected float yRotation;

        CombatantData data;
        public CombatantData Data { get { return data; } }
        private int level;

        /// <summary>
        /// True from BeginSpawnAnimation until EndSpawnAnimation; while set, Move does nothing and
        /// UpdateAnimationPause skips its intro freeze.
        /// </summary>
        bool beingSpawnedByOtherCombatant;

        /// <summary>
        /// Position the troop held when the spawn flight began; the flight lands here.
        /// </summary>
        Vector3 spawnTarget;

        float spawnLerpValue;
        float spawnTime;
        /// <summary>
        /// Local Y of the sprite child when the flight began; the spawn curve adds its value on top
        /// of this.
        /// </summary>
        float initialOffsetFromBase;
        /// <summary>
        /// Local Z rotation of the sprite child before the spin, restored by EndSpawnAnimation.
        /// </summary>
        float initialOrientation;
        float spawnDuration;

        /// <summary>
        /// True while a WaitForAnimator coroutine is running; Cast checks it so that it does not
        /// start a second waiter.
        /// </summary>
        bool attackRoutineRunning;

        /// <summary>
        /// Troop position saved by Attack; Update compares against it to decide when to leave the
        /// attack pose.
        /// </summary>
        protected Vector3 worldPositionOnAttack;

        SpriteRenderer[] spriteRenderers;
        /// <summary>
        /// Instance given to AttachView; OnDisable destroys it.
        /// </summary>
        GameObject attachedView;
        /// <summary>
        /// Team prefab instance made by UpdateView; OnDisable destroys it.
        /// </summary>
        protected GameObject realTimeAttachView;

        /// <summary>
        /// Set by GameOver and cleared by OnEnable; while set, Update returns at once, so the
        /// frozen animators stay frozen.
        /// </summary>
        bool isGameOver;

        /// <summary>
        /// Holds the current hit-flash fade so a new hit or Die can kill it before it ends.
        /// </summary>
        Tween hitTween;

        protected Animator animator;
        private Transform cameraTransform;
        protected ViewGetter viewGetter;

        /// <summary>
        /// Seconds since Pounce started, used by UpdateViewPosition to blend into the pounce path
        /// over its first 0.25 seconds.
        /// </summary>
        float pounceBlendTime;

        protected ScaleWithCamera gameplayCamera;
        private Direction2D currentDirection2D;
        /// <summary>
        /// Starts at Down; UpdateCC2D compares it with the newly computed sector to detect a facing
        /// change.
        /// </summary>
        private Direction2D previousDirection = Direction2D.Down;

        /// <summary>
        /// Animator on this GameObject itself, separate from the model animator, receiving the
        /// DropIn and Die triggers.
        /// </summary>
        private Animator spawnAndDeathAnimator;
        /// <summary>
        /// Starts empty so Hit and UpdateCC3D can iterate before UpdateView fills it from the
        /// prefab.
        /// </summary>
        private SkinnedMeshRenderer[] meshRenderers = new SkinnedMeshRenderer[0];
        
        [SerializeField]
        private string dieAnimationId = "Die";

        #endregion

        #region view config

        [Header("Movement")]
        public float turnFactor = 30.0f;
        /// <summary>
        /// Uniform local scale and local position that AttachView gives the sprite instance.
        /// </summary>
        public float scale = 1.0f;
        public Vector3 offset = Vector3.zero;
        [SerializeField]
        private Color colorOnDeath = Color.black;

        #endregion

        /// <summary>
        /// Handler for the troop's pounce-ended event, hooked up in Init: plays the landing effect,
        /// then resumes whichever loop matches the troop's current state.
        /// </summary>
        private void OnPounceEnded()
        {
            PlayPounceLandingEffect();

            //since we ended the pounce, just resume the unit
            if (troop.IsAttacking)
            {
                Attack();
            }
            else
            {
                Move();
            }
        }

        /// <summary>
        /// Moves the view toward the simulated position, keeping the movement smooth without
        /// letting the view drift far from the simulation.
        /// </summary>
        private void UpdateViewPosition()
        {
            // if we are pouncing, just lerp to target over proscribed TT
            if (troop.IsPouncing)
            {
                Vector3 target = troop.GetWorldPosition();

                // During the first 0.25 s of a pounce the view closes a growing share of the gap,
                // e.g. at 0.1 s it moves 40% of the way; after that it snaps to the troop each
                // frame.
                pounceBlendTime += Time.deltaTime;
                if (pounceBlendTime < 0.25f)
                {
                    target = Vector3.Lerp(transform.position, target, pounceBlendTime / 0.25f);
                }

                transform.position = target;

                return;
            }

            // lerp smooth towards target position
            var targetPosition = troop.GetWorldPosition();
            var positionDelta = targetPosition - transform.position;
            // Only the planar gap is smoothed; depth is handled separately by UpdateCC2D and
            // UpdateCC3D, which copy y into z.
            positionDelta.z = 0.0f;

            // Subclasses get the unsmoothed gap before it is applied.
            OnPositionChanged(positionDelta);

            // sanity check
            if (positionDelta.magnitude > 3.0f || positionDelta.magnitude < 0.01f)
            {
                // Gaps over 3 units, such as a teleport, and gaps under 0.01 snap directly; this
                // includes z.
                transform.position = targetPosition;
            }
            else
            {
                // Covers three times the frame time of the gap each frame, e.g. 5% per frame at 60
                // fps, which gives an exponential ease toward the target.
                positionDelta.Scale(new Vector3(Time.deltaTime * 3.0f, Time.deltaTime * 3.0f, 0.0f));
                transform.position += positionDelta;
            }
        }

        /// <summary>
        /// Per-frame driver; the order matters because later steps depend on earlier ones.
        /// </summary>
        private void Update()
        {
            if (isGameOver || troop == null)
                return;

            // Runs every frame, so being unpaused also resumes animators and effects before the
            // steps below may pause them again.
            if (GameplayPaused())
                return;

            UpdateSpawningAnimation();

            // quite possibly the worst hack for ZANZ-3427 I've ever had to implement
            if (currentAnimationState == AnimationState.Dying)
            {
                DisableMoveEffect();
                return;
            }

            // Comes after GameplayPaused so that its pause wins for this frame.
            UpdateAnimationPause();

            if (set == ModelSet.CastleCreeps2D)
            {
                UpdateCC2DDirection();
            }

            // The move effect shows only while the troop is not attacking.
            if (troop.IsAttacking)
            {
                DisableMoveEffect();
            }
            else
            {
                EnableMoveEffect();
            }

            // After an attack finishes, the view holds the attack pose and skips position updates
            // until the troop has moved at least 0.1 units from where the attack began, then
            // restarts Move at a random frame.
            if (troop.DidAttackLastTick)
            {
                if ((troop.GetWorldPosition() - worldPositionOnAttack).magnitude < ATTACK_TO_MOVEMENT_THRESHOLD)
                    return;

                troop.DidAttackLastTick = false;

                Move(false, true);
            }

            UpdateViewPosition();

            // 2D sprites get a height-based sort order and a facing update; 3D models are turned
            // and sorted in UpdateCC3D.
            if (set == ModelSet.CastleCreeps2D)
            {
                UpdateSortOrder();
                UpdateCC2D();
            }
            else
            {
                UpdateCC3D();
            }
        }

        protected virtual void OnPositionChanged(Vector3 offset)
        {
            // can be overridden by subclasses
        }

        /// <summary>
        /// Flies a troop that another combatant spawned from SpawnSource to its spot, with a height
        /// curve and a spin on the sprite child. Example: duration 1.0, intro 0.2 and outro 0.3
        /// leave a 0.5 s window, so at spawnTime 0.45 the lerp is (0.45 - 0.2) / 0.5 = 0.5.
        /// </summary>
        private void UpdateSpawningAnimation()
        {
            if (beingSpawnedByOtherCombatant)
            {
                spawnTime += Time.deltaTime;
                if (spawnTime >= spawnDuration)
                {
                    EndSpawnAnimation();
                }
                else if (spawnDuration - SpawnDelayTimeIntro - SpawnDelayTimeOutro <= 0.0f)
                {
                    spawnLerpValue = 1.0f;
                    spriteAnimator.gameObject.SetActive(true);
                }
                else
                {
                    float prevSpawnLerpValue = spawnLerpValue;
                    // Before the intro delay ends this is negative and clamps to 0, which keeps
                    // the troop at SpawnSource with the sprite still hidden.
                    spawnLerpValue = (spawnTime - SpawnDelayTimeIntro) / (spawnDuration - SpawnDelayTimeIntro - SpawnDelayTimeOutro);
                    spawnLerpValue = Mathf.Clamp01(spawnLerpValue);
                    // we just switched from negative lerp, restart the animation
                    if (prevSpawnLerpValue <= 0.0f && spawnLerpValue > 0.0f)
                    {
                        // The sprite was hidden by BeginSpawnAnimation; it appears and starts its
                        // spawn clip on the first frame the lerp turns positive.
                        spriteAnimator.Play(spawnAnimationName, true);
                        spriteAnimator.gameObject.SetActive(true);
                    }
                }

                Vector3 spawnLocation = Vector3.Lerp(SpawnSource, spawnTarget, spawnLerpValue);
                transform.position = spawnLocation;

                Transform animTran = spriteAnimator.gameObject.transform;
                if (spawnAnimationCurve != null)
                {
                    Vector3 localPosition = animTran.localPosition;
                    // The curve is sampled on the same 0–1 progress and added to the stored base
                    // height, so a curve peaking mid-way makes an arc.
                    localPosition.y = initialOffsetFromBase + spawnAnimationCurve.Evaluate(spawnLerpValue);
                    animTran.localPosition = localPosition;
                }

                // Spins by spawnSpinFactor degrees per second around the view axis;
                // EndSpawnAnimation undoes the accumulated spin.
                animTran.Rotate(Vector3.forward, spawnSpinFactor * Time.deltaTime);
            }
        }

        /// <summary>
        /// Snaps progress to the end, restores the sprite's original Z rotation, and starts
        /// walking; Move must come after the flag is cleared, since Move ignores calls while it is
        /// set.
        /// </summary>
        private void EndSpawnAnimation()
        {
            spawnLerpValue = 1.0f;

            beingSpawnedByOtherCombatant = false;

            Transform animTran = spriteAnimator.gameObject.transform;
            Vector3 euler = animTran.localEulerAngles;
            euler.z = initialOrientation;
            animTran.localEulerAngles = euler;

            PlaySpawnEffect();

            Move();
        }

        /// <summary>
        /// Layers sprites by map height through MapHelper; the shadow gets a fixed very low order
        /// so it stays beneath other sprites.
        /// </summary>
        private void UpdateSortOrder()
        {
            float height = transform.position.y;
            int z = MapHelper.GetSortOrderForHeight(height);

            if (spriteRenderer != null) { spriteRenderer.sortingOrder = z; }
            if (shadowSpriteRenderer != null) { shadowSpriteRenderer.sortingOrder = -32100; }
        }

        public override CombatantData GetData()
        {
            return data;
        }

        /// <summary>
        /// Tilts the 3D container to the camera angle and turns the geometry around Y toward the
        /// troop's target. Atan2(dx, dy) measures from +Y toward +X, so a target straight to the
        /// right gives 90 and one to the left gives -90.
        /// </summary>
        protected virtual void RotateTroop(bool rotateSlowly)
        {
            transform.localRotation = Quaternion.identity;

            container3D.localEulerAngles = new Vector3(CAMERA_ANGLE, 0.0f, 0.0f);

            // rotate to aim at target
            var directionToTarget = troop.GetTargetPosition();

            float angleToAimAtTarget = Mathf.Atan2(
                directionToTarget.x - transform.position.x,
                directionToTarget.y - transform.position.y) * Mathf.Rad2Deg;

            if (rotateSlowly)
            {
                // The lerp factor is turnFactor times frame time, so the turn rate follows frame
                // length; at or above a factor of 1 it snaps.
                yRotation = Mathf.Lerp(yRotation, angleToAimAtTarget, turnFactor * Time.deltaTime);
            }
            else
            {
                yRotation = angleToAimAtTarget;
            }
            flipGeometryWithAngle.localEulerAngles = new Vector3(0, yRotation, 0);
        }

        /// <summary>
        /// 3D per-frame step: once the simulation finishes spawning and the troop is not frozen, it
        /// restarts the walk trigger if needed and turns toward the target, then sorts meshes and
        /// sets depth.
        /// </summary>
        private void UpdateCC3D()
        {
            if (!troop.IsStillBeingSpawned && troop.Frozen <= 0)
            {
                if (currentAnimationState != AnimationState.Moving && !troop.IsAttacking)
                {
                    // Also restarts walking after PlayCustomAnimation or Cast set the state to
                    // None, unless the troop is attacking.
                    Move();
                }

                RotateTroop(true);
            }

            foreach (var meshRenderer in meshRenderers)
            {
                meshRenderer.sortingOrder = MapHelper.GetSortOrderForHeight(transform.position.y);
            }

            // Copies y into z so depth follows map height, matching the height-based sort order.
            transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y);
        }

        /// <summary>
        /// Billboards the 2D troop to the camera and mirrors the sprite when the target lies to its
        /// left, which together with the folded angle from GetLookAtAngle covers both sides with
        /// right-facing clips.
        /// </summary>
        private void UpdateCC2DDirection()
        {
            //make it face camera all the time
            transform.LookAt(transform.position + cameraTransform.rotation * Vector3.forward, cameraTransform.rotation * Vector3.up);

            //manage the flip x
            var towardsLeft = transform.position.x > troop.GetTargetPosition().x;

            if (spriteRenderer != null)
            {
                spriteRenderer.flipX = towardsLeft;
            }
        }

        /// <summary>
        /// Maps the folded aim angle (0 = up, 90 = side, 180 = down) into five 36-degree sectors,
        /// with hysteresis around the current sector. Example: from Up, 37 degrees gives RightUp;
        /// from RightUp, the Up boundary drops to 31, so 34 stays RightUp and only 31 or less
        /// returns to Up.
        /// </summary>
        private void UpdateCurrentDirection()
        {
            var offsetUp = previousDirection == Direction2D.RightUp ? -directionChangeThreshold : 0.0f;
            var offsetRightUp = previousDirection == Direction2D.Up ? directionChangeThreshold : (previousDirection == Direction2D.Right ? -directionChangeThreshold : 0.0f);
            var offsetRight = previousDirection == Direction2D.RightUp ? directionChangeThreshold : (previousDirection == Direction2D.RightDown ? -directionChangeThreshold : 0.0f);
            var offsetRightDown = previousDirection == Direction2D.Right ? directionChangeThreshold : (previousDirection == Direction2D.Down ? -directionChangeThreshold : 0.0f);

            var flatAngle = GetLookAtAngle();
            currentDirection2D = Direction2D.Down;
            if (flatAngle <= 36.0f + offsetUp)
            {
                currentDirection2D = Direction2D.Up;
            }
            else if (flatAngle <= 72.0f + offsetRightUp)
            {
                currentDirection2D = Direction2D.RightUp;
            }
            else if (flatAngle <= 108.0f + offsetRight)
            {
                currentDirection2D = Direction2D.Right;
            }
            else if (flatAngle <= 144.0f + offsetRightDown)
            {
                currentDirection2D = Direction2D.RightDown;
            }
            else
            {
                currentDirection2D = Direction2D.Down;
            }
        }

        /// <summary>
        /// When the facing sector changes, restarts the active clip in the new direction while
        /// keeping its playback time, so the cycle carries on without a jump.
        /// </summary>
        private void UpdateCC2D()
        {
            UpdateCurrentDirection();

            if (currentDirection2D != previousDirection)
            {
                if (currentAnimationState == AnimationState.Moving)
                {
                    this.Move(true);
                }
                else if (currentAnimationState == AnimationState.Attacking)
                {
                    Attack(null, "Attack", true);
                }
                else if (troop.IsPouncing)
                {
                    Pounce(true);
                }

                previousDirection = currentDirection2D;
            }

            transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.y);
        }

        /// <summary>
        /// Restarts the blend timer read by UpdateViewPosition and plays the direction-aware pounce
        /// clip; OnPounceEnded returns the troop to its walk or attack loop.
        /// </summary>
        public void Pounce(bool keepTimeOfPrevious = false)
        {
            pounceBlendTime = 0f;
            PlayAnimation2DBasedOnLookVector("Pounce", keepTimeOfPrevious, false);

            PlayPounceEffect();
        }

        /// <summary>
        /// Freezes the sprite while the simulation is still spawning a ground troop that has no
        /// custom intro and is not being flown in by BeginSpawnAnimation; otherwise applies the
        /// countdown pause, e.g. PausedForSeconds = 0.5 freezes about half a second of frames.
        /// </summary>
        private void UpdateAnimationPause()
        {
            if (!beingSpawnedByOtherCombatant && troop.IsStillBeingSpawned && !troop.HasCustomIntroAnimation && !troop.IsFlyer())
            {
                if (spriteAnimator != null)
                {
                    spriteAnimator.IsPaused = true;
                }
            }
            else
            {
                if (PausedForSeconds > 0f)
                {
                    PausedForSeconds -= Time.deltaTime;
                    PauseAnimation();
                }
                else
                {
                    ResumeAnimation();
                }
            }
        }

        /// <summary>
        /// Pauses or resumes both animation and effects to match the troop's paused flag, and tells
        /// Update whether to stop for this frame.
        /// </summary>
        private bool GameplayPaused()
        {
            bool gameIsPaused = troop.Paused;
            if (gameIsPaused)
            {
                PauseAnimation();
                PauseVFXes();
            }
            else
            {
                ResumeAnimation();
                ResumeVFXes();
            }

            return gameIsPaused;
        }

        /// <summary>
        /// Turning the model Animator off stops it in place; ResumeAnimation turns it back on.
        /// </summary>
        private void PauseAnimation()
        {
            if (animator != null)
            {
                animator.enabled = false;
            }

            if (spriteAnimator != null)
            {
                spriteAnimator.IsPaused = true;
            }

        }

        private void ResumeAnimation()
        {
            if (animator != null)
            {
                animator.enabled = true;
            }
            if (spriteAnimator != null)
            {
                spriteAnimator.IsPaused = false;
            }
        }

        public Transform GetShadowPosition()
        {
            return shadowSpriteRenderer.transform;
        }

        /// <summary>
        /// Binds the view to its troop and must precede the first Update. The base state is reset
        /// first, then the references that later calls read are stored, the move effect is made for
        /// the owning side, and the pounce-ended handler is hooked.
        /// </summary>
        public void Init(CombatantData data, SimTroopLite troop, int level, Vector3 worldPosition, bool isOwnedByPlayer, Transform cameraTransform, ViewGetter viewGetter)
        {
            ResetState();

            this.data = data;
            this.level = level;
            this.troop = troop;
            this.cameraTransform = cameraTransform;
            this.viewGetter = viewGetter;

            CreateMoveEffect(isOwnedByPlayer);

            troop.onPounceEnded += OnPounceEnded;

            transform.position = worldPosition;

            IsOwnedByPlayer = isOwnedByPlayer;
            // Starts from the folded look angle, which lies in 0–180.
            yRotation = GetLookAtAngle();

            SpawnDelayTimeIntro = 0f;
            // Missiles start from the view root until StartAttackAnimation finds a matching bone.
            CurrentMissileOffsetBone = this.transform;

            if (!IsOwnedByPlayer && set == ModelSet.CastleCreeps && shouldFlipGeometry)
            {
                var scale = flipGeometryWithAngle.localScale;
                scale.x = -scale.x;
                flipGeometryWithAngle.localScale = scale;
            }

            // None makes UpdateCC3D fire Move on the first frame the troop is free to act.
            currentAnimationState = AnimationState.None;
        }

        public GameObject Blue3DPrefab { get { return blue3DPrefab; } }

        /// <summary>
        /// Flashes the troop in its team's hit color, keeping alpha, then fades it to black after a
        /// 0.1 s delay over 0.2 s; black is also the tint OnEnable and AttachView give the sprite.
        /// Dying troops ignore hits.
        /// </summary>
        public void Hit()
        {
            if (currentAnimationState == AnimationState.Dying)
                return;

            // A running fade is killed first so that it cannot overwrite the new flash color.
            if (hitTween != null)
            {
                hitTween.Kill();
                hitTween = null;
            }

            if (spriteRenderer != null)
            {
                if (IsOwnedByPlayer)
                {
                    spriteRenderer.color = new Color(
                        SimEmitterView.BLUE_HIT_FLASH.r,
                        SimEmitterView.BLUE_HIT_FLASH.g,
                        SimEmitterView.BLUE_HIT_FLASH.b,
                        spriteRenderer.color.a);
                }
                else
                {
                    spriteRenderer.color = new Color(
                        SimEmitterView.RED_HIT_FLASH.r,
                        SimEmitterView.RED_HIT_FLASH.g,
                        SimEmitterView.RED_HIT_FLASH.b,
                        spriteRenderer.color.a);
                }

                hitTween = DOTween.To(() => { return spriteRenderer.color; }, x => { spriteRenderer.color = x; }, Color.black, 0.2f).SetDelay(ATTACK_TO_MOVEMENT_THRESHOLD);
            }

            if (meshRenderers != null)
            {
                foreach (SkinnedMeshRenderer meshRenderer in meshRenderers)
                {
                    if (IsOwnedByPlayer)
                    {
                        // Reading Renderer.material gives this renderer its own material instance,
                        // so only this unit is tinted.
                        meshRenderer.material.color = new Color(
                        SimEmitterView.BLUE_HIT_FLASH.r,
                        SimEmitterView.BLUE_HIT_FLASH.g,
                        SimEmitterView.BLUE_HIT_FLASH.b,
                        meshRenderer.material.color.a);
                    }
                    else
                    {
                        meshRenderer.material.color = new Color(
                        SimEmitterView.RED_HIT_FLASH.r,
                        SimEmitterView.RED_HIT_FLASH.g,
                        SimEmitterView.RED_HIT_FLASH.b,
                        meshRenderer.material.color.a);
                    }

                    // Each mesh gets its own fade, but the field keeps only the last one, so Hit
                    // and Die kill only that one.
                    hitTween = DOTween.To(() => { return meshRenderer.material.color; }, x => { meshRenderer.material.color = x; }, Color.black, 0.2f).SetDelay(ATTACK_TO_MOVEMENT_THRESHOLD);
                }
            }
        }

        /// <summary>
        /// Adopts a sprite instance as this troop's body: takes its animator and renderer, applies
        /// an optional material with a black tint, and places it under container3D at the
        /// configured offset and scale, falling back to this transform with an error log.
        /// </summary>
        public void AttachView(Transform instance, Material customMaterial)
        {
            spriteAnimator = instance.GetComponent<SpriteAnimator>();
            spriteRenderer = instance.GetComponent<SpriteRenderer>();

            if (customMaterial != null)
            {
                spriteRenderer.material = customMaterial;
                spriteRenderer.color = Color.black;
            }

            if (container3D != null)
            {
                instance.SetParent(container3D);
            }
            else
            {
                logger.ErrorFormat(
                    "Trying to attach sprite to container on {0}, but container isn't assigned.", name);
                instance.SetParent(transform);
            }
            instance.localRotation = Quaternion.identity;
            instance.localPosition = offset;

            instance.localScale = new Vector3(scale, scale, scale);

            attachedView = instance.gameObject;
        }

        /// <summary>
        /// Builds the team-colored 3D body under the turning geometry, picks up its firing locator,
        /// animator and skinned meshes for the other methods, sets the initial aim and starts the
        /// drop-in. With no prefab for the chosen team it returns before any of that, keeping the
        /// previous animator and meshes.
        /// </summary>
        public virtual void UpdateView(bool isRedSecondPlayer, ScaleWithCamera gameplayCamera)
        {
            this.gameplayCamera = gameplayCamera;

            var viewPrefabToUse = isRedSecondPlayer ? red3DPrefab : blue3DPrefab;
            if (viewPrefabToUse == null)
                return;
            realTimeAttachView = Instantiate(viewPrefabToUse);
            realTimeAttachView.transform.SetParent(flipGeometryWithAngle);

            realTimeAttachView.transform.localPosition = Vector3.zero;
            realTimeAttachView.transform.localScale = Vector3.one;
            realTimeAttachView.transform.localRotation = Quaternion.identity;

            FiringLocator fl = realTimeAttachView.GetComponent<FiringLocator>();
            if (fl != null)
            {
                FiringLocator = fl.firingLocator;
            }

            animator = realTimeAttachView.GetComponentInChildren<Animator>();

            meshRenderers = realTimeAttachView.GetComponentsInChildren<SkinnedMeshRenderer>();

            if (set == ModelSet.CastleCreeps)
            {
                // 3D models snap to face the target instead of easing in.
                RotateTroop(false);
            }
            else
            {
                yRotation = GetLookAtAngle();
            }

            StartDropInAnimations();
        }

        /// <summary>
        /// Fires DropIn on both the root animator and the model animator, whichever exist.
        /// </summary>
        private void StartDropInAnimations()
        {
            spawnAndDeathAnimator = GetComponent<Animator>();
            if (spawnAndDeathAnimator != null)
            {
                spawnAndDeathAnimator.SetTrigger("DropIn");
            }

            if (animator != null)
            {
                animator.SetTrigger("DropIn");
            }
        }

        /// <summary>
        /// Freezes the troop for the end of the match: the flag makes Update return before anything
        /// could resume animations, and boost particle systems are stopped.
        /// </summary>
        public virtual void GameOver()
        {
            isGameOver = true;

            if (spriteAnimator != null)
            {
                spriteAnimator.IsPaused = true;
            }

            if (animator != null)
            {
                animator.enabled = false;
            }

            DisableMoveEffect();

            if (speedBoostEffect != null)
            {
                foreach (var particles in speedBoostEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    particles.Stop();
                }
            }

            if (damageBoostEffect != null)
            {
                foreach (var particles in damageBoostEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    particles.Stop();
                }
            }
        }

        /// <summary>
        /// Converts health into a fraction of this level's maximum, e.g. 30 of 120 gives 0.25.
        /// Returns 0 when the level has neither hitpoint block or its maximum is 0, avoiding a
        /// division by zero.
        /// </summary>
        public float UpdateHealth(int health)
        {
            int maxHitpoints;
            if (data[level].HitpointsData != null)
            {
                maxHitpoints = data[level].HitpointsData.Hitpoints;
            }
            else if (data[level].HitpointsDecayingData != null)
            {
                maxHitpoints = data[level].HitpointsDecayingData.Hitpoints;
            }
            else
            {
                // if you are flying in a troop that doesn't have hitpoints, just return
                return 0;
            }

            if (maxHitpoints == 0)
            {
                return 0f;
            }

            return (float)health / (float)maxHitpoints;
        }

        /// <summary>
        /// Each time the object is enabled, the game-over flag is cleared and the sprite and shadow
        /// tints are reset.
        /// </summary>
        void OnEnable()
        {
            isGameOver = false;

            if (spriteRenderer != null)
            {
                spriteRenderer.color = Color.black;
            }

            if (shadowSpriteRenderer != null)
            {
                shadowSpriteRenderer.color = Color.white;
            }
        }

        /// <summary>
        /// Destroys the instances made by AttachView and UpdateView, so enabling the object again
        /// needs them to be recreated.
        /// </summary>
        void OnDisable()
        {
            if (attachedView != null)
            {
                Destroy(attachedView);
                attachedView = null;
            }

            if (realTimeAttachView != null)
            {
                Destroy(realTimeAttachView);
                realTimeAttachView = null;
            }
        }

        public void RemoveFromPlay()
        {
            Destroy(this.gameObject);
        }

        /// <summary>
        /// Starts the flight from SpawnSource: the current position becomes the landing point, the
        /// sprite child's height and Z rotation are saved for the curve and the restore, and the
        /// sprite is hidden until the intro delay passes. Needs spriteAnimator, so AttachView must
        /// have run.
        /// </summary>
        public void BeginSpawnAnimation(float spawnDuration)
        {
            this.spawnDuration = spawnDuration;
            beingSpawnedByOtherCombatant = true;
            spawnTarget = transform.position;
            spawnLerpValue = 0.0f;
            spawnTime = 0.0f;
            initialOffsetFromBase = spriteAnimator.gameObject.transform.localPosition.y;
            transform.position = SpawnSource;
            spriteAnimator.IsPaused = false;
            initialOrientation = spriteAnimator.gameObject.transform.localEulerAngles.z;

            spriteAnimator.gameObject.SetActive(false);
        }

        #region animations

        /// <summary>
        /// Switches to the dying state, which stops Update's movement steps and makes Hit ignore
        /// later hits. The spawn effect is released unless the death comes from the death counter.
        /// The callback runs right away, not when the animation ends.
        /// </summary>
        public void Die(Action onDeathComplete, DeathContext ctx)
        {
            currentAnimationState = AnimationState.Dying;

            if (ctx != DeathContext.DeathCounter)
            {
                ParticleManager.ReleaseVFX(spawnEffectInstance, true);
            }

            if (hasDieAnimation)
            {
                if (animator != null)
                {
                    // The animator may have been disabled by a pause, so it is re-enabled before
                    // the trigger fires.
                    animator.enabled = true;
                    animator.SetTrigger("Die");
                }

                if (spawnAndDeathAnimator != null)
                {
                    spawnAndDeathAnimator.SetTrigger("Die");
                }
            }
            else
            {
                // Unity defers the destroy to the end of the frame, so the rest of this method
                // still runs.
                Destroy(this.gameObject);
            }

            if (hitTween != null)
            {
                hitTween.Kill();
                hitTween = null;
            }

            if (onDeathComplete != null)
            {
                onDeathComplete();
            }
        }

        /// <summary>
        /// With hasDieAnimation set, this is the only method in this class that removes the object
        /// after Die.
        /// </summary>
        public void DeathAnimationFinished()
        {
            Destroy(this.gameObject);
        }

        public bool IsMoving()
        {
            return currentAnimationState == AnimationState.Moving;
        }

        /// <summary>
        /// Ignored while the spawn flight runs; EndSpawnAnimation calls it once the troop lands.
        /// </summary>
        public void Move(bool keepTimeOfPrevious = false, bool randomTimeOffset = false)
        {
            if (!beingSpawnedByOtherCombatant)
            {
                currentAnimationState = AnimationState.Moving;

                switch (set)
                {
                    case ModelSet.CastleCreeps: Move3DUnit(); break;
                    case ModelSet.CastleCreeps2D: Move2DUnit(keepTimeOfPrevious, randomTimeOffset); break;
                }
            }
        }

        /// <summary>
        /// Triggers Charge while the troop is speed-boosted, and Move otherwise.
        /// </summary>
        protected virtual void Move3DUnit()
        {
            if (animator != null)
            {
                if (isSpeedBoosted)
                {
                    animator.SetTrigger("Charge");
                }
                else
                {
                    animator.SetTrigger("Move");
                }
            }
        }

        /// <summary>
        /// The speed-boost choice matches Move3DUnit, but uses direction-suffixed sprite clips.
        /// </summary>
        protected virtual void Move2DUnit(bool keepTimeOfPrevious, bool randomTimeOffset)
        {
            if (isSpeedBoosted)
            {
                PlayAnimation2DBasedOnLookVector("Charge", keepTimeOfPrevious, randomTimeOffset);
            }
            else
            {
                PlayAnimation2DBasedOnLookVector("Move", keepTimeOfPrevious, randomTimeOffset);
            }
        }

        /// <summary>
        /// Waits until layer 0 of the model animator enters the named state and then leaves it,
        /// then runs the callback; the name must match a layer-0 state for the wait to end.
        /// </summary>
        protected IEnumerator WaitForAnimator(string animationId, Action onEndAnimationCallback)
        {
            attackRoutineRunning = true;

            while (!animator.GetCurrentAnimatorStateInfo(0).IsName(animationId))
                yield return 0;

            while (animator.GetCurrentAnimatorStateInfo(0).IsName(animationId))
                yield return 0;

            attackRoutineRunning = false;

            if (onEndAnimationCallback != null)
            {
                onEndAnimationCallback();
            }
        }

        /// <summary>
        /// Plays an arbitrary clip outside the move and attack loop; the callback is passed to the
        /// 3D waiter, and on 2D only to the sprite animator's end callback.
        /// </summary>
        public void PlayCustomAnimation(string animationId, Action onEndAnimation = null)
        {
            currentAnimationState = AnimationState.None;

            switch (set)
            {
                case ModelSet.CastleCreeps:
                    if (animator != null)
                    {
                        animator.Play(animationId);
                        StartCoroutine(WaitForAnimator(animationId, onEndAnimation));
                    }
                    break;
                case ModelSet.CastleCreeps2D:
                    if (spriteAnimator != null)
                    {
                        spriteAnimator.Play(animationId, true);
                    }
                    else if (animator != null)
                    {
                        animator.Play(animationId);
                    }

                    if (spriteAnimator != null)
                    {
                        spriteAnimator.OnEndCallback = onEndAnimation;
                    }

                    break;
            }
        }

        /// <summary>
        /// Joins a prefix with the current sector, e.g. "Move" while facing RightUp gives
        /// "MoveRightUp".
        /// </summary>
        private string GetAnimationId(string animationPrefix)
        {
            var animId = string.Format("{0}{1}", animationPrefix, currentDirection2D);
            return animId;
        }

        private bool HasChargeAnimation()
        {
            return spriteAnimator.HasClip("ChargeAttack");
        }

        /// <summary>
        /// Enters the attack pose and saves where it started for Update's leave check. On 3D the
        /// Attack trigger fires but the waiter watches animationId. On 2D, damage boost picks
        /// ChargeAttack when the clip exists and Firefight otherwise, and useFirefightAngle adds
        /// the facing suffix.
        /// </summary>
        public override void Attack(Action onEndAnimation = null, string animationId = "Attack", bool keepTimeOfPrevious = false)
        {
            currentAnimationState = AnimationState.Attacking;

            worldPositionOnAttack = troop.GetWorldPosition();

            switch (set)
            {
                case ModelSet.CastleCreeps:
                    if (animator != null)
                    {
                        animator.SetTrigger("Attack");
                        StartCoroutine(WaitForAnimator(animationId, onEndAnimation));
                    }
                    break;
                case ModelSet.CastleCreeps2D:
                    if (isDamageBoosted)
                    {
                        var boostedAnimID = spriteAnimator != null && HasChargeAnimation() ? "ChargeAttack" : "Firefight";
                        if (useFirefightAngle)
                        {
                            PlayAnimation2DBasedOnLookVector(boostedAnimID, keepTimeOfPrevious, false);
                        }
                        else if (spriteAnimator != null)
                        {
                            spriteAnimator.Play(boostedAnimID, true);
                        }
                        else if (animator != null)
                        {
                            animator.Play(boostedAnimID);
                        }
                    }
                    else if (useFirefightAngle)
                    {
                        PlayAnimation2DBasedOnLookVector("Firefight", keepTimeOfPrevious, false);
                    }
                    else if (spriteAnimator != null)
                    {
                        spriteAnimator.Play("Firefight", !keepTimeOfPrevious);
                    }
                    else if (animator != null)
                    {
                        animator.Play("Firefight");
                    }

                    if (spriteAnimator != null)
                    {
                        spriteAnimator.OnEndCallback = onEndAnimation;
                    }

                    break;
            }
        }

        /// <summary>
        /// Angle from straight up to the direction of the target, folded with Abs into 0–180 so
        /// left and right share a value, e.g. a target down and to the left gives about 135.
        /// Returns 0 with an error log before a troop is bound.
        /// </summary>
        float GetLookAtAngle()
        {
            if (troop == null)
            {
                logger.Error("FIX ME: Rendering but no troop attached yet");
                return 0;
            }

            var directionToTarget = troop.GetTargetPosition();

            return Mathf.Abs(Mathf.Atan2(
                    directionToTarget.x - transform.position.x,
                    directionToTarget.y - transform.position.y) * Mathf.Rad2Deg);
        }

        /// <summary>
        /// Plays prefix plus facing on the sprite animator, optionally carrying over the previous
        /// clip's accumulated time and tick, or starting at a random tick. Both values are read
        /// before Play replaces the clip; without either option they reset to zero.
        /// </summary>
        private void PlayAnimation2DBasedOnLookVector(string animationPrefix, bool keepTimeOfPrevious, bool randomTickOffset)
        {
            var animId = GetAnimationId(animationPrefix);

            if (spriteAnimator != null)
            {
                float time = 0.0f;
                int tick = 0;

                if (keepTimeOfPrevious)
                {
                    time = spriteAnimator.CurrentAccumTime;
                    tick = spriteAnimator.CurrentTick;
                }

                spriteAnimator.Play(animId, true);

                if (randomTickOffset && spriteAnimator.CurrentClip != null)
                {
                    // Picks a random frame of the new clip; the kept time, if any, still applies.
                    tick = UnityEngine.Random.Range(0, spriteAnimator.CurrentClip.clips.Length);
                }

                spriteAnimator.SetTimeData(time, tick);

            }
            else if (animator != null)
            {
                animator.Play(animId);
            }
        }

        /// <summary>
        /// Plays a cast clip and sets the state to None; on 3D the end callback is only hooked when
        /// no other waiter is running, so during an attack wait it is not called.
        /// </summary>
        public void Cast(Action onEndAnimation = null)
        {
            currentAnimationState = AnimationState.None;

            switch (set)
            {
                case ModelSet.CastleCreeps:
                    if (animator != null)
                    {
                        animator.Play("Cast");

                        if (!attackRoutineRunning)
                        {
                            StartCoroutine(WaitForAnimator("Cast", onEndAnimation));
                        }
                    }
                    break;
                case ModelSet.CastleCreeps2D:
                    if (useFirefightAngle)
                    {
                        PlayAnimation2DBasedOnLookVector("Cast", false, false);
                    }
                    else if (spriteAnimator != null)
                    {
                        spriteAnimator.Play("Cast", true);
                    }
                    else if (animator != null)
                    {
                        animator.Play("Cast");
                    }

                    if (spriteAnimator != null)
                    {
                        spriteAnimator.OnEndCallback = onEndAnimation;
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts an attack and tracks ammo for missile units. With Ammo 3, shots use Attack_0,
        /// Attack_1 and Attack_2; after the third the counter resets to 0 and the reload clip
        /// plays. The bone whose locator id equals the shot index becomes the missile origin, and
        /// the last match wins.
        /// </summary>
        public override void StartAttackAnimation(int targetId, Transform targetHotLocation)
        {
            var missileData = troop.unitData[troop.level].CombatMissileData;

            string animationId = "Attack";

            if (missileData != null && missileData.Ammo > 0)
            {
                animationId = "Attack_" + troop.MissilesFired;

                var boneLocations = GetComponentsInChildren<BoneLocatorView>();
                if (boneLocations != null)
                {
                    var missileIdx = troop.MissilesFired.ToString();
                    for (int i = 0; i < boneLocations.Length; i++)
                    {
                        if (boneLocations[i].LocatorId == missileIdx)
                        {
                            CurrentMissileOffsetBone = boneLocations[i].transform;
                        }
                    }
                }
            }

            if (missileData != null && !string.IsNullOrEmpty(missileData.ReloadAnimation))
            {
                // Units with a reload clip are sent to Idle first, which also sets the state to
                // None before Attack sets Attacking.
                PlayCustomAnimation("Idle");
            }

            troop.IsAttacking = true;
            troop.DidAttackLastTick = false;

            // Runs when the attack clip ends, setting the flag that Update uses to move back out
            // of the attack pose.
            Attack(() =>
            {
                troop.DidAttackLastTick = true;

                if (missileData != null && missileData.Ammo > 0)
                {
                    troop.MissilesFired++;

                    if (troop.MissilesFired >= missileData.Ammo)
                    {
                        troop.MissilesFired = 0;
                        if (!string.IsNullOrEmpty(missileData.ReloadAnimation))
                        {
                            PlayCustomAnimation(missileData.ReloadAnimation);
                        }
                    }
                }

            }, animationId);

        }

        /// <summary>
        /// Begins walking for a freshly spawned 2D troop: the facing is computed first so the clip
        /// name has the right suffix, and the walk starts at a random frame.
        /// </summary>
        public void Spawn()
        {
            if (set == ModelSet.CastleCreeps2D)
            {
                UpdateCurrentDirection();
                Move(false, true);
            }
        }

        #endregion
    }
}
