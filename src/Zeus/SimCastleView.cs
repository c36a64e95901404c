/*
 * Runs the hero figure mounted on a castle obstacle. It parents the hero model under a mount,
 * turns it toward the last target it was given, fires animator triggers for game events and posts
 * audio events on win and loss. Each frame, Update first matches the obstacle's pause state by
 * pausing or resuming the animator and the hero's particle systems, then steers the rotation.
 * AttachHeroView supplies the animator, mesh renderers and firing locator, so most animation calls
 * made before it are ignored through null checks.
 */
using System;
using System.Collections;
using log4net;
using UnityEngine;
using UnityEngine.Assertions;
using Zeus.Simulation;

namespace Zeus
{
    [ExecuteInEditMode]
    public class SimCastleView : SimObstacleView, ICastleHero
    {
        /// <summary>
        /// After LookAt, the hero keeps its target for this many seconds before Update resets it.
        /// </summary>
        private const float ROTATION_RESET_TIME = 5f;
        private static readonly ILog logger = LogManager.GetLogger(typeof(SimCastleView));

        [Header("Hero Art Setup")]
        [SerializeField] Transform heroContainer;
        [SerializeField] Transform hero;
        [SerializeField] bool isSecondPlayer;
        /// <summary>
        /// Point in the XY plane that the hero faces. It becomes Vector2.zero once the reset timer
        /// runs out.
        /// </summary>
        Vector2 lookAtTarget;
        float yRotation;
        Animator heroAnimator;
        float rotationResetTime;

        [Header("Hero Configuration")]
        [SerializeField] float turnFactor = 10f;
        [SerializeField] String defeatAnimationId = "Loose";
        GameObject heroView;

        [SerializeField]
        private string musicKey;
        [SerializeField]
        private string abilityAudioKey;
        [SerializeField]
        private string destoryTowerAudioKey;
        [SerializeField]
        private string loseTowerAudioKey;
        [SerializeField]
        private string idleAudioKey;
        [SerializeField]
        private string placeUnitKey;
        [SerializeField]
        private string loseAudioKey;
        [SerializeField]
        private string winAudioKey;

        SkinnedMeshRenderer[] skinnedMeshRenderers;

        ObstacleData obstacleData;

        HeroData heroData;


        public String MusicKey { get { return musicKey; } }
        public String AbilityAudioKey { get { return abilityAudioKey; } }
        public String DestoryTowerAudioKey { get { return destoryTowerAudioKey; } }
        public String LoseTowerAudioKey { get { return loseTowerAudioKey; } }
        public String IdleAudioKey { get { return idleAudioKey; } }
        public String PlaceUnitKey { get { return placeUnitKey; } }
        public String LoseAudioKey { get { return loseAudioKey; } }
        public String WinAudioKey { get { return winAudioKey; } }

        public Transform Hero
        {
            get
            {
                return hero;
            }
        }

        /// <summary>
        /// DeploySelfToField sets this and ReturnSelfFromField clears it. While it is set, the
        /// castle attack and the Win animation are skipped.
        /// </summary>
        bool heroDeployed;

        public HeroData GetHeroData()
        {
            return heroData;
        }

        void OnDrawGizmos()
        {
            if (hero != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(hero.position, 0.1f);
                Gizmos.color = Color.blue;
                Gizmos.DrawWireSphere(transform.position + ProjectileOffset, 0.1f);
            }

        }

        /// <summary>
        /// Destroys the attached hero model when the castle is disabled, so AttachHeroView has to
        /// run again to show one.
        /// </summary>
        public void OnDisable()
        {
            if (heroView != null)
            {
                Destroy(heroView);
                heroView = null;
            }
        }

        public void OnGameOver()
        {
            // All particle systems under the castle, including the hero's, stop two seconds later.
            StartCoroutine(StopPSAfterDelay());
        }

        IEnumerator StopPSAfterDelay()
        {
            yield return new WaitForSeconds(2.0f);
            StopParticleSystems();
        }

        private void StopParticleSystems()
        {
            var pss = transform.GetComponentsInChildren<ParticleSystem>();
            foreach (var thePS in pss)
            {
                thePS.Stop();
            }
        }

        public void Update()
        {
            // While the game is paused, neither the look-at timer nor the rotation moves forward.
            if (GameplayPaused())
                return;
            // Counts down the look-at timer. When it runs out, the hero turns toward the world
            // origin.
            if ((rotationResetTime -= Time.deltaTime) <= 0f)
                lookAtTarget = Vector2.zero;

            UpdatePosition();
        }

        /// <summary>
        /// Besides returning the pause state, this pauses or resumes the animator and hero particle
        /// systems every frame to match obstacle.Paused.
        /// </summary>
        bool GameplayPaused()
        {
            if (obstacle.Paused)
            {
                PauseAnimation();
                PauseParticleSystems();
                return true;
            }

            ResumeAnimation();
            ResumeParticleSystems();
            return false;
        }

        private void PauseAnimation()
        {
            if (heroAnimator != null)
            {
                heroAnimator.enabled = false;
            }
        }

        private void ResumeAnimation()
        {
            if (heroAnimator != null)
            {
                heroAnimator.enabled = true;
            }
        }

        private void PauseParticleSystems()
        {
            if (heroView != null)
            {
                foreach (var theParticleSystem in heroView.GetComponentsInChildren<ParticleSystem>())
                {
                    theParticleSystem.Pause();
                }
            }
        }

        private void ResumeParticleSystems()
        {
            if (heroView != null)
            {
                foreach (var theParticleSystem in heroView.GetComponentsInChildren<ParticleSystem>())
                {
                    // Only paused systems are restarted, so systems stopped elsewhere stay
                    // stopped.
                    if (theParticleSystem.isPaused)
                        theParticleSystem.Play();
                }
            }
        }

        /// <summary>
        /// If the bone is missing, this logs an error and returns the whole hero view instead,
        /// which is null if no view is attached.
        /// </summary>
        public GameObject GetBoneOnHero(String boneName)
        {
            Transform bone = Helper.FindInChildren(hero, boneName);
            if (bone != null)
            {
                return bone.gameObject;
            }

            logger.Error("Failed to find bone: " + boneName);
            return heroView;
        }

        public void AttachHeroView(GameObject heroGO, HeroData heroData, ObstacleData obstacleData)
        {
            this.heroView = heroGO;

            this.obstacleData = obstacleData;
            this.heroData = heroData;

            // Without a hero mount, the view and data are stored but the model is not parented,
            // the animator is not cached and the firing locator is left unchanged.
            if (hero != null)
            {
                heroAnimator = heroGO.GetComponent<Animator>();
                heroGO.transform.SetParent(hero);
                heroGO.transform.localScale = Vector3.one;
                heroGO.transform.localPosition = Vector3.zero;
                heroGO.transform.localRotation = Quaternion.identity;

                // Gathers skinned meshes from the whole castle, not only the hero, for
                // UpdatePulseFlash.
                skinnedMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

                // Projectiles then spawn from the hero bone named in the hero data.
                FiringLocator = GetBoneOnHero(heroData.ProjectileSpawnBone).transform;
            }
        }

        public void StartCastleAttackAnimation(int targetId, Transform targetHitTransform)
        {
            // A hero deployed to the field does not play the castle attack.
            if (heroDeployed)
            {
                return;
            }
            base.StartAttackAnimation(targetId, targetHitTransform);
            heroAnimator.SetTrigger("CastleAttack");
        }

        public override void StartAttackAnimation(int targetId, Transform targetHitTransform)
        {
            // Only castles whose first level fires exactly one missile per attack start the
            // animation. Otherwise nothing plays, not even the base animation.
            if (SingleMissileAttack())
            {
                StartCastleAttackAnimation(targetId, targetHitTransform);
            }
        }

        bool SingleMissileAttack()
        {
            return obstacleData != null
                    && obstacleData.LevelData.Length > 0
                    && obstacleData.LevelData[0].CombatMissileData != null
                    && obstacleData.LevelData[0].CombatMissileData.Shots == 1;
        }

        void UpdatePosition()
        {
            if (hero != null)
            {
                // Atan2 of (dx, dy) measures the angle from the +y axis toward +x, which is used
                // as the hero's y rotation. A target straight along +x gives 90 degrees.
                float rotation = Mathf.Atan2(lookAtTarget.x - transform.position.x, lookAtTarget.y - transform.position.y) * Mathf.Rad2Deg;
                yRotation = Mathf.Lerp(yRotation, rotation, turnFactor * Time.deltaTime);

                // In edit mode the exact angle is applied without smoothing.
                hero.localEulerAngles = new Vector3(0, Application.isPlaying ? yRotation : rotation, 0);
            }
        }

        public void LookAt(Vector2 target)
        {
            lookAtTarget = target;
            rotationResetTime = ROTATION_RESET_TIME;
        }

        public void Idle()
        {
            if (heroAnimator != null)
            {
                heroAnimator.SetBool("isInCombat", false);
                heroAnimator.SetTrigger("Idle");
            }
        }

        public void CombatIdle()
        {
            if (heroAnimator != null)
            {
                heroAnimator.SetBool("isInCombat", true);
                heroAnimator.SetTrigger("Combat_Idle");
            }
        }

        [ContextMenu("Celebrate")]
        public void Celebrate()
        {
            if (heroAnimator != null)
                heroAnimator.SetTrigger("Celebrate");
        }

        [ContextMenu("Grief")]
        public void Grief()
        {
            if (heroAnimator != null)
                heroAnimator.SetTrigger("Grief");
        }

        //"DeployToField"
        public void DeploySelfToField()
        {
            if (heroAnimator != null)
            {
                heroDeployed = true;
                heroAnimator.SetTrigger("DeployToField");
            }
        }

        //"ReturnFromField"
        public void ReturnSelfFromField()
        {
            if (heroAnimator != null)
            {
                heroAnimator.SetTrigger("ReturnFromField");
                heroDeployed = false;
            }
        }

        //"Point_Bottom" "Point_Mid" "Point_Top"
        public void Point(float yGridPosition)
        {
            if (heroAnimator != null)
            {
                heroAnimator.SetBool("isInCombat", true);
                // The thresholds 180 and 360 choose the bottom, middle or top pointing animation.
                // For example, 200 plays Point_Mid.
                if (yGridPosition <= 180f)
                    heroAnimator.SetTrigger("Point_Bottom");
                else if (yGridPosition <= 360f)
                    heroAnimator.SetTrigger("Point_Mid");
                else
                    heroAnimator.SetTrigger("Point_Top");
            }
        }

        //"Taunt"
        public void Taunt()
        {
            if (heroAnimator != null)
                heroAnimator.SetTrigger("Taunt");
        }

        //"Win"
        public void Win()
        {
            // The win audio is posted even without an animator or while the hero is deployed.
            if (heroAnimator != null && !heroDeployed)
                heroAnimator.Play("Win");
            Fabric.EventManager.Instance.PostEvent(winAudioKey);

        }

        public void Lose()
        {
            Fabric.EventManager.Instance.PostEvent(loseAudioKey);
        }

        /// <summary>
        /// Plays an animator state by name directly rather than through a trigger.
        /// </summary>
        public void FromServer(String animationId)
        {
            if (heroAnimator != null)
                heroAnimator.Play(animationId);
        }

        public void HeroAbilityPlayed()
        {
            if (heroAnimator != null)
                heroAnimator.Play("Ability");
        }

        /// <summary>
        /// Update's pause sync re-enables the animator every frame while the obstacle isn't paused,
        /// which overrides this call.
        /// </summary>
        public void Pause()
        {
            if (heroAnimator != null)
            {
                heroAnimator.enabled = false;
            }
        }

        public void Resume()
        {
            if (heroAnimator != null)
            {
                heroAnimator.enabled = true;
            }
        }

        public bool IsSecondPlayer
        {
            get { return isSecondPlayer; }
        }

        /// <summary>
        /// Requires the hero transform to be assigned.
        /// </summary>
        public Vector3 GetPosition()
        {
            return hero.position;
        }

        /// <summary>
        /// Applies the flash colour to each skinned mesh too. Reading .material gives each renderer
        /// its own material instance.
        /// </summary>
        protected override void UpdatePulseFlash(Color colour)
        {
            base.UpdatePulseFlash(colour);
            if (skinnedMeshRenderers != null)
            {
                foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    skinnedMeshRenderer.material.color = colour;
                }
            }
        }
    }
}
