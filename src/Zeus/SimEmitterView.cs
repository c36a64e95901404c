/*
 * Presents a combatant in the simulation through sound and particle effects. Sounds are posted as
 * named events through the Fabric EventManager, and one-shot effects are spawned through
 * ParticleManager or HeroAnimationEventHandler. Three long-lived child effects (speed boost,
 * damage boost and movement) are created on demand and then started, stopped, paused or resumed.
 * The class also computes where missiles launch from, and Awake creates a PositionRef that gives
 * where missiles should hit. Several virtual members have empty or default bodies for subclasses
 * to override, and ResetState returns the persistent effects and boost flags to their idle state.
 */
using Assets.Scripts.Simulator.Views;
using Fabric;
using log4net;
using System;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Particles;
using Zeus.Simulation;

namespace Zeus
{
    public class SimEmitterView : MonoBehaviour
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SimEmitterView));

        [Space(10)]
        [Header("Sound Effects")]
        [SerializeField] private string onSpawnSoundEvent = default;
        [SerializeField] private string onAttackUnitSoundEvent = default;
        [SerializeField] private string onAttackTowerSoundEvent = default;
        [SerializeField] private string onDeathSoundEvent = default;
        [SerializeField] private string onPounceSoundEvent = default;

        [Space(10)]
        [Header("Particle Effects - VFX")]
        [SerializeField]
        protected GameObject preSpawnEffectPrefab = default;
        [SerializeField]
        protected GameObject spawnEffectPrefab = default;
        /// <summary>
        /// PlaySpawnEffect overwrites this with the group that TriggeredFx returns.
        /// </summary>
        [SerializeField]
        protected ParticleSystemGroup spawnEffectInstance = default;
        [SerializeField]
        protected float spawnEffectScale = 1f;
        [SerializeField]
        protected bool spawnEffectParented = true;
        [SerializeField]
        protected GameObject localAttackEffectPrefab = default;
        [SerializeField]
        protected GameObject attackUnitEffectPrefab = default;
        [SerializeField]
        protected GameObject attackTowerEffectPrefab = default;
        [SerializeField]
        protected GameObject deathEffectPrefab = default;
        [SerializeField]
        protected Transform deathEffectLocator = default;
        [SerializeField]
        protected GameObject pounceLandingVFXPrefab = default;

        [SerializeField]
        protected float localAttackScale = 1f;
        [SerializeField]
        protected float attackUnitScale = 1f;
        [SerializeField]
        protected float attackTowerScale = 1f;
        /// <summary>
        /// Delay passed to InstantiateAfterDelay before the local attack effect appears.
        /// </summary>
        [SerializeField]
        protected float attackDelay = 0.6f;
        [SerializeField]
        protected float deathEffectScale = 1f;
        [SerializeField]
        protected float pounceLandingVFXScale = 1f;
        
        [SerializeField]
        protected GameObject moveEffectPrefab = default;
        [SerializeField]
        protected GameObject speedBoostEffectPrefab = default;
        [SerializeField]
        protected GameObject damageBoostEffectPrefab = default;

        [SerializeField]
        protected float moveEffectScale = 1f;
        /// <summary>
        /// Local offset of the move effect; its x is mirrored for player-owned combatants.
        /// </summary>
        [SerializeField]
        protected Vector3 moveEffectOffset = Vector3.zero;
        [SerializeField]
        protected Vector3 speedBoostEffectOffset = Vector3.zero;
        [SerializeField]
        protected float speedBoostEffectScale = 1f;
        [SerializeField]
        protected float damageBoostEffectScale = 1f;

        [Space(10)]
        [Header("Hit Regions")]
        [SerializeField]
        protected Transform hitPosition = default;
        /// <summary>
        /// Built in Awake and returned by GetMissileHitPosition; it stays null until Awake has run.
        /// </summary>
        private PositionRef HitPositionRef;

        /// <summary>
        /// The Show methods set these flags and the Disable methods clear them even when no effect
        /// prefab is assigned, so they track the boost state rather than whether an effect is
        /// visible.
        /// </summary>
        protected bool isDamageBoosted = default;
        protected bool isSpeedBoosted = default;
        [SerializeField]
        protected float projectileOffsetDistance = default;
        [SerializeField]
        protected Vector3 projectileOffset = default;
        /// <summary>
        /// Created lazily by the first Show call and reused after that; the Disable methods only
        /// stop their particles and keep the objects.
        /// </summary>
        protected GameObject speedBoostEffect;
        protected GameObject damageBoostEffect;
        private GameObject moveEffectInstance;

        /// <summary>
        /// When set, GetMissileLaunchPosition returns its position and ignores both offsets.
        /// </summary>
        protected Transform FiringLocator { get; set; }
        
        /// <summary>
        /// The channels are written as 0–255 values and divided by 255 into Unity's 0–1 range.
        /// </summary>
        protected static Color BLUE_HIT_FLASH = new Color(92f / 255f, 97f / 255f, 188f / 255f);
        protected static Color RED_HIT_FLASH = new Color(159f / 255f, 66f / 255f, 66f / 255f);


        /// <summary>
        /// The lambda reads HitPosition on every call, so the PositionRef follows the hitPosition
        /// transform as it moves, or this object's own transform when none is set, rather than a
        /// position captured here.
        /// </summary>
        public void Awake()
        {
            // all missiles have access to their target's hit position
            HitPositionRef = new PositionRef(gameObject, () => { return HitPosition.position; });
        }
		
        /// <summary>
        /// Stops the three persistent effects and clears both boost flags. Nothing is destroyed, so
        /// a later Show or Enable call restarts the same instances.
        /// </summary>
        protected virtual void ResetState()
        {
            DisableDamageBoostEffect();
            DisableSpeedBoostEffect();
            DisableMoveEffect();
        }

        /// <summary>
        /// Falls back to this object's own transform when no hit region is assigned.
        /// </summary>
        public Transform HitPosition
        {
            get { return hitPosition != null ? hitPosition : transform; }
        }

        public Vector3 ProjectileOffset
        {
            get { return projectileOffset; }
        }

        public float ProjectileOffsetDistance
        {
            get { return projectileOffsetDistance; }
        }

        public float AttackDelay
        {
            get { return attackDelay; }
        }

        public GameObject LocalAttackEffect
        {
            get { return localAttackEffectPrefab; }
        }

        public float LocalAttackScale
        {
            get { return localAttackScale; }
        }

        public float MoveEffectScale
        {
            get { return moveEffectScale; }
        }

        /// <summary>
        /// The boost effect is instantiated and parented to this object on the first call, and
        /// later calls restart its particles. For player-owned combatants the x offset is mirrored,
        /// so an offset of (0.5, 1, 0) becomes (-0.5, 1, 0).
        /// </summary>
        public void ShowSpeedBoostEffect(bool isOwnedByPlayer)
        {
            isSpeedBoosted = true;
            if (speedBoostEffectPrefab == null) return;

            if (speedBoostEffect == null)
            {
                speedBoostEffect = Instantiate(speedBoostEffectPrefab);
                speedBoostEffect.transform.SetParent(transform);
                speedBoostEffect.transform.position = transform.position;
                speedBoostEffect.transform.localScale = Vector3.one * speedBoostEffectScale;
                speedBoostEffect.transform.localPosition = isOwnedByPlayer ? new Vector3 (-1f * speedBoostEffectOffset.x, speedBoostEffectOffset.y, speedBoostEffectOffset.z) : speedBoostEffectOffset;
            }

            ParticleSystem[] particlesToStop = speedBoostEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particlesToStop.Length; i++)
            {
                particlesToStop[i].Play();
            }
        }

        /// <summary>
        /// Unlike the boost effects, this does not reuse an existing instance: each call
        /// instantiates a new child, and the field then refers only to the newest one. It never
        /// calls Play itself; EnableMoveEffect starts the particles.
        /// </summary>
        public void CreateMoveEffect(bool isOwnedByPlayer)
        {
            if (moveEffectPrefab == null) return;

            moveEffectInstance = Instantiate(moveEffectPrefab);

            moveEffectInstance.transform.SetParent(transform);
            moveEffectInstance.transform.position = transform.position;

            moveEffectInstance.transform.localPosition = isOwnedByPlayer ? new Vector3(-1f * moveEffectOffset.x, moveEffectOffset.y, moveEffectOffset.z) : moveEffectOffset;
            moveEffectInstance.transform.localScale = Vector3.one * moveEffectScale;
        }

        /// <summary>
        /// Does nothing until CreateMoveEffect has produced an instance, and leaves particles that
        /// are already playing untouched.
        /// </summary>
        public void EnableMoveEffect()
        {
            if (moveEffectPrefab == null || moveEffectInstance == null) return;

            ParticleSystem[] particlesToStop = moveEffectInstance.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particle in particlesToStop)
            {
                if (!particle.isPlaying) particle.Play();
            }
        }

        /// <summary>
        /// Stops only the particles that are playing; the instance itself stays, so
        /// EnableMoveEffect can restart it.
        /// </summary>
        public void DisableMoveEffect()
        {
            if (moveEffectInstance != null)
            {
                ParticleSystem[] particlesToStop = moveEffectInstance.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem particle in particlesToStop)
                {
                    if(particle.isPlaying) particle.Stop();
                }
            }
        }

        public void DisableSpeedBoostEffect()
        {
            isSpeedBoosted = false;
            if (speedBoostEffect != null)
            {
                ParticleSystem[] particlesToStop = speedBoostEffect.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particlesToStop.Length; i++)
                {
                    particlesToStop[i].Stop();
                }
            }
        }

        /// <summary>
        /// Follows the same create-once-then-play pattern as the speed boost, but sets no offset,
        /// so the effect sits at this object's origin.
        /// </summary>
        public void ShowDamageBoostEffect()
        {
            isDamageBoosted = true;
            if (damageBoostEffectPrefab == null) return;

            if (damageBoostEffect == null)
            {
                damageBoostEffect = Instantiate(damageBoostEffectPrefab);

                damageBoostEffect.transform.SetParent(transform);
                damageBoostEffect.transform.position = transform.position;
                damageBoostEffect.transform.localScale = Vector3.one * damageBoostEffectScale;
            }


            ParticleSystem[] particlesToStop = damageBoostEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particlesToStop.Length; i++)
            {
                particlesToStop[i].Play();
            }
        }

        public void DisableDamageBoostEffect()
        {
            isDamageBoosted = false;
            // Unity's implicit bool conversion on an Object is false both for null and for a
            // destroyed object.
            if (damageBoostEffect)
            {
                ParticleSystem[] particlesToStop = damageBoostEffect.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particlesToStop.Length; i++)
                {
                    particlesToStop[i].Stop();
                }
            }
        }

        /// <summary>
        /// The target-side effect always plays, while the attacker-side effect plays only when
        /// loadedUserPos is true.
        /// </summary>
        public virtual void PlayAttackEffect(bool targetIsTower, bool loadedUserPos, Vector3 combatantPos, Vector3 targetPos, GridVector unitRadius)
        {
            PlayTargetAttackEffect(targetIsTower, targetPos);

            if (loadedUserPos)
            {
                PlayLocalAttackEffect(combatantPos, targetPos, unitRadius);
            }
        }

        public void PlayPounceEffect()
        {
            if (!string.IsNullOrEmpty(onPounceSoundEvent))
            {
                EventManager.Instance.PostEvent(onPounceSoundEvent);
            }
        }

        /// <summary>
        /// The tower and unit variants differ only in sound, prefab and scale. Both spawn
        /// unparented at this combatant's launch point toward targetPos, and a missing sound or
        /// prefab is skipped on its own.
        /// </summary>
        private void PlayTargetAttackEffect(bool targetIsTower, Vector3 targetPos)
        {
            if (targetIsTower)
            {
                if (!string.IsNullOrEmpty(onAttackTowerSoundEvent))
                {
                    EventManager.Instance.PostEvent(onAttackTowerSoundEvent);
                }

                if (attackTowerEffectPrefab != null)
                {
                    UnitySingleton<ParticleManager>.Instance.Instantiate(attackTowerEffectPrefab, null, GetMissileLaunchPosition(targetPos), Vector3.one * attackTowerScale, true, true);
                }

            }
            else
            {
                if (!string.IsNullOrEmpty(onAttackUnitSoundEvent))
                {
                    EventManager.Instance.PostEvent(onAttackUnitSoundEvent);
                }
                
                if (attackUnitEffectPrefab != null)
                {
                    UnitySingleton<ParticleManager>.Instance.Instantiate(attackUnitEffectPrefab, null, GetMissileLaunchPosition(targetPos), Vector3.one * attackUnitScale, true, true);
                }
            }
        }

        /// <summary>
        /// The unit direction toward the target is stretched per axis by the world size of
        /// unitRadius. It is then used as the effect's offset under this transform, applied after
        /// AttackDelay. Example: a direction of (0.6, 0.8, 0) with a world size of (2, 1) gives an
        /// offset of (1.2, 0.8, 0).
        /// </summary>
        private void PlayLocalAttackEffect(Vector3 combatantPos, Vector3 targetPos, GridVector unitRadius)
        {
            if (LocalAttackEffect != null)
            {
                var dir = (targetPos - combatantPos).normalized;
                // so that it doesn't clip for bigger heroes
                var cellSize = MapHelper.GridToWorld(unitRadius);
                dir.x *= cellSize.x;
                dir.y *= cellSize.y;
                UnitySingleton<ParticleManager>.Instance.InstantiateAfterDelay(AttackDelay, LocalAttackEffect, transform, dir, Vector3.one * LocalAttackScale, true, true, 1, true);
            }
        }

        /// <summary>
        /// The death effect is unparented so it outlives this object. It spawns at
        /// deathEffectLocator when one is assigned, otherwise at this object's position.
        /// </summary>
        public void PlayDeathEffect()
        {
            if (!string.IsNullOrEmpty(onDeathSoundEvent))
            {
                EventManager.Instance.PostEvent(onDeathSoundEvent);
            }

            if(deathEffectPrefab != null)
            {
                if(deathEffectLocator == null)
                    UnitySingleton<ParticleManager>.Instance.Instantiate(deathEffectPrefab, null, transform.position, Vector3.one * deathEffectScale, true, true);
                else
                    UnitySingleton<ParticleManager>.Instance.Instantiate(deathEffectPrefab, null, deathEffectLocator.position, Vector3.one * deathEffectScale, true, true);
            }
        }
        
        /// <summary>
        /// Plays at the current world position with scale 1 and no sound.
        /// </summary>
        public void PlayPreSpawnEffect()
        {
            HeroAnimationEventHandler.TriggeredFx(preSpawnEffectPrefab, 1f, string.Empty, transform.position);
        }
        public void PlayPounceLandingEffect()
        {
            HeroAnimationEventHandler.TriggeredFx(pounceLandingVFXPrefab, pounceLandingVFXScale, string.Empty, transform.position);
        }

        /// <summary>
        /// When spawnEffectParented is set, the effect follows this transform with zero offset;
        /// otherwise it stays at the current world position. In both cases onSpawnSoundEvent is
        /// passed along with the effect, and the returned group replaces spawnEffectInstance.
        /// </summary>
        public void PlaySpawnEffect()
        {
            if (spawnEffectParented)
            {
                spawnEffectInstance = HeroAnimationEventHandler.TriggeredFx(spawnEffectPrefab, spawnEffectScale, onSpawnSoundEvent, transform, Vector3.zero);
            }
            else
            {
                spawnEffectInstance = HeroAnimationEventHandler.TriggeredFx(spawnEffectPrefab, spawnEffectScale, onSpawnSoundEvent, transform.position);
            }
        }
        
        /// <summary>
        /// Posts the spawn sound by itself, without any particle effect.
        /// </summary>
        public void PlaySpawnAudioEvent()
        {
            if (!string.IsNullOrEmpty(onSpawnSoundEvent))
            {
                EventManager.Instance.PostEvent(onSpawnSoundEvent);
            }
        }
        
        /// <summary>
        /// Without a FiringLocator, the launch point is the position plus ProjectileOffset, pushed
        /// ProjectileOffsetDistance along the direction from this object's position to the target.
        /// Example: position (0,0,0), offset (0,1,0), target (3,4,0) and distance 0.5 give
        /// direction (0.6,0.8,0) and launch point (0.3,1.4,0). In this branch a null targetPosition
        /// makes Value throw InvalidOperationException.
        /// </summary>
        public virtual Vector3 GetMissileLaunchPosition(Vector3? targetPosition)
        {
            if (FiringLocator != null) return FiringLocator.position;

            Vector3 direction = (targetPosition - transform.position).Value.normalized;
            // Draws a debug ray that stays visible for one second in the editor; it has no effect
            // on the result.
            Debug.DrawRay(transform.position + ProjectileOffset, direction * ProjectileOffsetDistance, Color.cyan, 1f);
            return transform.position + ProjectileOffset + (direction * ProjectileOffsetDistance);
        }

        public PositionRef GetMissileHitPosition()
        {
            return HitPositionRef;
        }

        /// <summary>
        /// The base view reports that it is not a tower; subclasses can override this.
        /// </summary>
        public virtual bool IsTower()
        {
            return false;
        }

        /// <summary>
        /// Empty hooks in the base view; subclasses supply the animation behaviour.
        /// </summary>
        public virtual void StartAttackAnimation(int targetId, Transform targetHTransfrom)
        {
        }

        public virtual void Attack(Action onEndAnimation = null, string animationId = "Attack", bool keepTimeOfPrevious = false)
        {
        }

        /// <summary>
        /// The base view carries no data and returns null.
        /// </summary>
        public virtual CombatantData GetData()
        {
            return null;
        }

        /// <summary>
        /// Always posts the unit-attack sound, whatever the target is.
        /// </summary>
        public void PlayAttackAudio()
        {

            if (!string.IsNullOrEmpty(onAttackUnitSoundEvent))
            {
                EventManager.Instance.PostEvent(onAttackUnitSoundEvent);
            }
        }
        /// <summary>
        /// Covers only the three persistent effects; one-shot effects spawned through
        /// ParticleManager are not touched. Missing instances are skipped, and only systems that
        /// are playing get paused.
        /// </summary>
        public void PauseVFXes()
        {
            var effectObjects = new GameObject[]
            {
                speedBoostEffect,
                damageBoostEffect,
                moveEffectInstance
            };
            foreach (var obj in effectObjects)
            {
                if (obj == null)
                    continue;
                var particles = obj.GetComponentsInChildren<ParticleSystem>();
                foreach (var particle in particles)
                    if (particle.isPlaying) particle.Pause();
            }
        }
        /// <summary>
        /// Resumes only systems that are paused, so effects that were stopped stay stopped.
        /// </summary>
        public void ResumeVFXes()
        {
            var effectObjects = new GameObject[]
            {
                speedBoostEffect,
                damageBoostEffect,
                moveEffectInstance
            };
            foreach (var obj in effectObjects)
            {
                if (obj == null)
                    continue;
                var particles = obj.GetComponentsInChildren<ParticleSystem>();
                foreach (var particle in particles)
                    if (particle.isPaused) particle.Play();
            }
        }
    }
}
