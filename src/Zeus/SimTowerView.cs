/*
 * Drives the on-screen side of a tower in one of two art styles: a 3D turret attached with
 * AttachView3D, or a 2D sprite attached with AttachView that plays a directional animation. Each
 * physics step it reads the simulated tower's Paused flag to freeze or resume the animator and
 * tweens. When not paused it then ties z to y, turns the sprite to the camera or runs the turret's
 * idle sweeps, and ticks the simulated tower. Firing enters through StartAttackAnimation, which
 * picks a launch point and aims. Init must supply data and level before UpdateHealth or
 * RegisterSpawnTroop index into them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using log4net;
using Dravetor.Animation2D;
using UnityEngine;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Views;

namespace Zeus
{
	[ExecuteInEditMode]
	public class SimTowerView : DestructableTowerView
	{
		public enum TowerArtStyle
		{
			Model3D,
			CastleCreeps2D
		}

		public int TowerId { get; set; }
		public Faction Faction { get; set; }
		public bool IsOwnedByPlayer { get; set; }

		public event Action<int, int> onHealthChanged;
		public event Action onViewDestroyed;

		public Transform healthBarLocator;
		public Transform attachmentLocator;
		public Transform ammoBarLocator;

		[SerializeField]
		private TowerArtStyle towerArtStyle;

		[Header("Castle Creeps Style Only")]
		[SerializeField]
		private Animator animationController;

		[SerializeField]
		private SpriteAnimator spriteAnimator;

		[SerializeField]
		private SpriteRenderer spriteRenderer;

		[SerializeField]
		private List<GameObject> additionalViews;

		/// <summary>
		/// Sprite facings in degrees, used by FindNearestAngle; the chosen entry is appended to the
		/// animation id, so the animator needs a state named for each entry.
		/// </summary>
		private readonly int[] castleCreepsTowerAngles = new[] { 0, 11, 22, 33, 45, 56, 67, 78, 90, 101, 112, 123, 135, 146, 157, 168, 180 };

		[Header("Model 3D Style Only")]
		public Transform towerRoot;

		[Tooltip("The number of seconds between each spawn of a troop, per batch.")]
		public float troopSpawnDelayInterval = 0.2f;

		public float spawnTriggerOffsetSeconds = 0.4f;

		private GameObject attachedView;
		private TowerData data;

		private int level;

		private CircleCollider2D circleCollider;

		private CogTurretView cogTurretView;

		private Animator cogTurretAnimator;
		private Tween turretYawTween;
		private Tween turretPitchTween;

		private const float TURRET_IDLE_TIME = 3f;
		private const float TURRET_IDLE_RANDOM_TIME = 3f;
		private const float YAW_TIME_TO_MOVE_INTO_POSITION = 0.1f;
		private const float PITCH_TIME_TO_MOVE_INTO_POSITION = 0.3f;
		private BoneLocatorView firingBoneLocator;

		private SimTowerLite tower;

		private Renderer[] towerRenderers;

		/// <summary>
		/// Countdown in seconds until the turret sweeps to a random idle yaw; each aim resets it to
		/// 3, so idling does not take over right after a shot.
		/// </summary>
		private float timeUntilIdle = 3f;

		private List<Tween> activeTweens = new List<Tween>();

		public SimTowerLite Tower
		{
			get { return tower; }
			set
			{
				tower = value;
				// Lets the simulated tower reach this view; the value must not be null, because
				// the callback is assigned through it.
				tower.OnGetView = () => (this);
			}
		}

		public ClientState State { get; set; }

		public CogTurretView CogTurretView
		{
			get { return cogTurretView; }
		}

		public BoneLocatorView FiringBoneLocator
		{
			get { return firingBoneLocator; }
		}

		public Vector3 TroopSpawnRoot
		{
			get { return transform.position; }
		}

		public bool IsActive { get; private set; }

		private float maxDistance = 5f;
		private float maxAngle = 60f;

		private static readonly ILog logger = LogManager.GetLogger(typeof(SimTowerView));

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(transform.position + projectileOffset, 0.1f);
		}

		/// <summary>
		/// Destroys the attached sprite and turret objects parented under attachmentLocator, then
		/// raises onViewDestroyed.
		/// </summary>
		private void OnDisable()
		{
			if (attachedView != null)
			{
				Destroy(attachedView);
				attachedView = null;
			}

			if (cogTurretView != null)
			{
				Destroy(cogTurretView.gameObject);
				cogTurretView = null;
			}

			if (onViewDestroyed != null)
			{
				onViewDestroyed.Invoke();
			}
		}

		public void Init(TowerData data, int level)
		{
			this.data = data;
			this.level = level;

			if (circleCollider == null)
			{
				circleCollider = GetComponent<CircleCollider2D>();
			}

			if (circleCollider != null && !circleCollider.isActiveAndEnabled)
			{
				circleCollider.enabled = true;
			}

			// Player-owned towers start with the health bar hidden; Activate shows it again.
			if (IsOwnedByPlayer)
			{
				healthBarLocator.gameObject.SetActive(false);
			}
		}

		public void AttachView(Transform instance)
		{
			// The sprite components are taken from the attached instance, so
			// CastleCreepsAimAtTarget animates that art.
			spriteAnimator = instance.GetComponent<SpriteAnimator>();
			spriteRenderer = instance.GetComponent<SpriteRenderer>();
			instance.SetParent(attachmentLocator, false);
			attachedView = instance.gameObject;
		}

		public void AttachView3D(Transform instance, bool isOwnedByPlayer)
		{
			IsOwnedByPlayer = isOwnedByPlayer;

			cogTurretView = instance.GetComponent<CogTurretView>();
			cogTurretAnimator = instance.GetComponentInChildren<Animator>();
			firingBoneLocator = instance.GetComponentInChildren<BoneLocatorView>();
			towerRenderers = instance.GetComponentsInChildren<Renderer>();
			// Facing depends on side. Player turrets start at yaw 90 and idle between 45 and 135;
			// enemy turrets start at 270 and idle between 225 and 315. The instance must carry a
			// CogTurretView.
			cogTurretView.Yaw = isOwnedByPlayer ? 90 : 270;
			startYawOffset = isOwnedByPlayer ? 45 : 225;
			instance.SetParent(attachmentLocator, false);
		}

		public override void Hit()
		{
			base.Hit();

			// Tweens left from an earlier hit are killed, so each new hit restarts the fade
			// instead of stacking color tweens.
			for (var i = 0; i < activeTweens.Count; i++)
			{
				var tween = activeTweens[i];
				if (tween != null)
				{
					tween.Kill();
				}
			}
			activeTweens.Clear();

			if (towerRenderers != null)
			{
				for (var i = 0; i < towerRenderers.Length; i++)
				{
					var renderer = towerRenderers[i];

					if (IsOwnedByPlayer)
					{
						// Sets the side's flash color but keeps each renderer's current alpha; the
						// tween below waits 0.1 s, then fades the color to black over 0.2 s.
						renderer.material.color = new Color(SimEmitterView.BLUE_HIT_FLASH.r, SimEmitterView.BLUE_HIT_FLASH.g, SimEmitterView.BLUE_HIT_FLASH.b, renderer.material.color.a);
					}
					else
					{
						renderer.material.color = new Color(SimEmitterView.RED_HIT_FLASH.r, SimEmitterView.RED_HIT_FLASH.g, SimEmitterView.RED_HIT_FLASH.b, renderer.material.color.a);

					}

					var tween = DOTween.To(() => renderer.material.color, x => renderer.material.color = x, Color.black, 0.2f)
					    .SetDelay(0.1f);

					activeTweens.Add(tween);
				}
			}
		}

		public Vector3 FireProjectile(Vector3 firingPosition, Vector3 target, bool setPitchBasedOnDistance, Transform targetTransform)
		{
			return OnFireProjectile(firingPosition, target, setPitchBasedOnDistance, targetTransform);
		}

		protected virtual Vector3 OnFireProjectile(Vector3 firingPosition, Vector3 target, bool setPitchBasedOnDistance, Transform targetTransform)
		{
			// A turret component selects the 3D path; otherwise the 2D path runs, which needs
			// spriteRenderer to be set. The firing position is returned unchanged.
			if (cogTurretView != null)
			{
				AimAtTarget3D(firingPosition, target, setPitchBasedOnDistance, targetTransform);
			}
			else
			{
				CastleCreepsAimAtTarget("Attack", target);
			}

			return firingPosition;
		}

		private void AimAtTarget3D(Vector3 firingPosition, Vector3 lookAtTarget, bool setPitchBasedOnDistance, Transform lookAtTransform)
		{
			var turretPos = transform.position;

			// Angles and distance are worked out in the XY plane, so z is dropped from all three
			// points.
			firingPosition.z = 0f;
			turretPos.z = 0f;
			lookAtTarget.z = 0f;

			// Atan2(dx, dy) gives yaw clockwise from +Y. A target to the right (dx 1, dy 0) gives
			// 90 and one straight below gives 180. A target down and to the left gives -135, which
			// is wrapped to 225 so yaw stays within 0 to 360.
			float targetAngle = Mathf.Atan2(lookAtTarget.x - turretPos.x, lookAtTarget.y - turretPos.y) * Mathf.Rad2Deg;
			if (targetAngle < 0)
			{
				targetAngle += 360;
			}

			float distance = (lookAtTarget - turretPos).magnitude;
			var actualAngle = setPitchBasedOnDistance ? (1 - Mathf.Clamp01((distance / maxDistance))) * maxAngle : 0f;

			cogTurretView.TargetTransform = lookAtTransform;

			// Any running aim or idle tween is killed first, so two tweens never drive Yaw at
			// once; turretYawTween holds both kinds.
			if (turretYawTween != null)
			{
				turretYawTween.Kill();
			}
			if (turretPitchTween != null)
			{
				turretPitchTween.Kill();
			}

			// So undo the idling!
			timeUntilIdle = 3;

			// A quick 0.1 s swing to the target yaw.
			turretYawTween = DOTween.To(() => cogTurretView.Yaw, x => cogTurretView.Yaw = x, targetAngle, 0.1f);

			if (cogTurretAnimator != null)
			{
				cogTurretAnimator.Play("Fire");
			}
		}

		protected override void UpdatePulseFlash(Color colour)
		{
			base.UpdatePulseFlash(colour);

			if (towerRenderers != null)
			{
				for (var i = 0; i < towerRenderers.Length; i++)
				{
					var renderer = towerRenderers[i];
					renderer.material.color = colour;
				}
			}
		}

		private void FixedUpdate()
		{
			// The inherited per-step hook runs even while paused; everything after the pause check
			// stops.
			OnFixedUpdate(Time.deltaTime);

			if (GameplayPaused())
			{
				return;
			}

			Vector3 pos = transform.position;
			pos.z = pos.y;
			transform.position = pos;

			if (towerArtStyle == TowerArtStyle.CastleCreeps2D)
			{
				var camera = Camera.main;
				if (spriteRenderer != null)
				{
					// Gives the sprite the main camera's rotation, so it faces the screen from any
					// camera angle.
					spriteRenderer.transform.LookAt(spriteRenderer.transform.position + camera.transform.rotation * Vector3.forward, camera.transform.rotation * Vector3.up);
				}
				else
				{
					Debug.LogError("Failed to update sprite renderer on tower because it was null for " + name);
				}
			}
			else if (towerArtStyle == TowerArtStyle.Model3D)
			{
				if (cogTurretView != null)
				{
					UpdateTurretIdleBehaviour();
				}
			}

			if (Tower != null)
			{
				Tower.Update();
			}
			else
			{
				Debug.LogError("Failed to Update Tower attached to view, cause it was null for " + name);
			}
		}

		private void UpdateTurretIdleBehaviour()
		{
			// Time.deltaTime inside FixedUpdate is the fixed step. Once the countdown passes zero
			// it is reset to 3 to 6 s, and the turret sweeps over 1.5 s to a random yaw within a
			// 90-degree band starting at startYawOffset.
			timeUntilIdle -= Time.deltaTime;
			if (timeUntilIdle < 0)
			{
				timeUntilIdle = 3 + UnityEngine.Random.value * 3;

				float randomAngle = startYawOffset + (UnityEngine.Random.value * 90);

				turretYawTween = DOTween.To(() => cogTurretView.Yaw, x => cogTurretView.Yaw = x, randomAngle, 1.5f);
			}
		}

		private float startYawOffset = 45;

		private void CastleCreepsAimAtTarget(string animationId, Vector3 lookAtTarget)
		{
			// Uses the same clockwise-from-up angle, but within -180 to 180. Targets on the left
			// flip the sprite, so only frames from 0 to 180 are needed. For a target at 50
			// degrees, 180 - 50 = 130, which rounds up to 135 and plays "Attack135". A target
			// straight up gives 180 and one straight down gives 0.
			float targetAngle = Mathf.Atan2(lookAtTarget.x - transform.position.x, lookAtTarget.y - transform.position.y) * Mathf.Rad2Deg;

			bool xFlip = targetAngle < 0;

			spriteRenderer.flipX = xFlip;
			targetAngle = Mathf.Abs(targetAngle);

			int angle = FindNearestAngle(180 - (int)targetAngle);

			if (spriteAnimator != null)
			{
				spriteAnimator.Play(animationId + angle, true);
			}
			else if (animationController != null)
			{
				animationController.Play(animationId + angle);
			}
		}

		/// <summary>
		/// Rounds up to the first table entry not below actualAngle; values above 180 fall through
		/// to 0.
		/// </summary>
		private int FindNearestAngle(int actualAngle)
		{
			for (int i = 0; i < castleCreepsTowerAngles.Length; i++)
			{
				if (actualAngle <= castleCreepsTowerAngles[i])
				{
					return castleCreepsTowerAngles[i];
				}
			}

			return 0;
		}

		public void RemoveFromPlay()
		{
			Destroy(gameObject);
		}

		public float UpdateHealth(int health)
		{
			int healthMax = 0;

			// The maximum comes from whichever hitpoint data the current level has. With neither,
			// it returns 0 without raising onHealthChanged. For example, 30 of 120 gives 0.25, and
			// a maximum of 0 also gives 0.
			if (data[level].HitpointsData != null)
			{
				healthMax = data[level].HitpointsData.Hitpoints;
			}
			else if (data[level].HitpointsDecayingData != null)
			{
				healthMax = data[level].HitpointsDecayingData.Hitpoints;
			}
			else
			{
				return 0;
			}

			if (onHealthChanged != null)
			{
				onHealthChanged(health, healthMax);
			}

			return (healthMax == 0) ? 0f : ((float)health / (float)healthMax);
		}

		public void Die()
		{
			// Hides the visuals instead of destroying them and disables the collider, so the dead
			// tower stays in the scene; RemoveFromPlay or OnDisable does the destroying.
			if (attachedView != null)
			{
				attachedView.SetActive(false);
			}

			if (cogTurretView != null)
			{
				cogTurretView.gameObject.SetActive(false);
			}

			if (additionalViews != null)
			{
				for (int i = 0; i < additionalViews.Count; i++)
				{
					additionalViews[i].SetActive(false);
				}
			}

			if (circleCollider != null)
			{
				circleCollider.enabled = false;
			}
		}

		public void PlaySpawnTroop()
		{
			if (cogTurretAnimator != null)
			{
				cogTurretAnimator.Play("SpawnTroops");
			}
		}

		private int troopsSpawnedThisBatch;

		public void RegisterSpawnTroop(SimTroopView troopView)
		{
			// Staggers the troops of a batch. With the default values, troop n (counting from 0)
			// enters after 0.2·n + 0.4 s and leaves after (count − n − 1)·0.2 s. For 3 troops, the
			// intros are 0.4, 0.6 and 0.8, and the outros are 0.4, 0.2 and 0. The counter only
			// wraps at exactly TroopCount, so calls must come in whole batches.
			var count = data[level].SpawnTroopComponentData.TroopCount;

			troopView.SpawnDelayTimeIntro = troopSpawnDelayInterval * (troopsSpawnedThisBatch) + spawnTriggerOffsetSeconds;
			troopsSpawnedThisBatch++;

			troopView.SpawnDelayTimeOutro = (count - troopsSpawnedThisBatch) * troopSpawnDelayInterval;

			if (troopsSpawnedThisBatch == count)
			{
				troopsSpawnedThisBatch = 0;
			}
		}

		public override void StartAttackAnimation(int targetID, Transform targetHitTransform)
		{
			var target = State.GetCombatant(targetID);
			// If the target is not in the client state, the error is logged and no attack is
			// played.
			if (target == null)
			{
				logger.ErrorFormat("Error on StartAttackAnimation for tower {0}. Target ({1}) not found", TowerId, targetID);
				return;
			}

			var targetPosition = target.GetWorldPosition();
			Vector3 launchPosition;
			// The launch point is the turret's firing bone if there is one. Otherwise it is the
			// projectile offset from this view, pushed toward the target by
			// ProjectileOffsetDistance when the simulated tower is known.
			if (FiringBoneLocator != null)
			{
				launchPosition = FiringBoneLocator.transform.position;
			}
			else if (Tower == null)
			{
				launchPosition = transform.position + ProjectileOffset;
			}
			else
			{
				var tp = Tower.GetWorldPosition();
				var dir = (targetPosition - tp).normalized;
				launchPosition = transform.position + ProjectileOffset + dir * ProjectileOffsetDistance;
			}
			FireProjectile(launchPosition, targetPosition, true, targetHitTransform);
		}

		public Vector3 GetMissileLaunchPosition(Vector3 targetPosition)
		{
			if (FiringBoneLocator != null)
			{
				return FiringBoneLocator.transform.position;
			}
			return transform.position;
		}

		public override bool IsTower()
		{
			return true;
		}

		public void Activate()
		{
			// Needs a 3D turret with an animator attached; shows the health bar that Init hides
			// for player towers.
			cogTurretView.Activate();
			cogTurretAnimator.SetTrigger("Activate");
			healthBarLocator.gameObject.SetActive(true);
			IsActive = true;
		}

		private bool GameplayPaused()
		{
			// Runs every physics step, so the animator is re-enabled and tweens are played on
			// every unpaused step, not only when a pause ends.
			if (tower.Paused)
			{
				PauseAnimation();

				return true;
			}

			ResumeAnimation();
			return false;
		}

		private void PauseAnimation()
		{
			if (cogTurretAnimator != null)
			{
				cogTurretAnimator.enabled = false;
			}

			if (turretYawTween != null)
			{
				turretYawTween.Pause();
			}

			if (turretPitchTween != null)
			{
				turretPitchTween.Pause();
			}
		}

		private void ResumeAnimation()
		{
			if (cogTurretAnimator != null)
			{
				cogTurretAnimator.enabled = true;
			}

			if (turretYawTween != null)
			{
				turretYawTween.Play();
			}

			if (turretPitchTween != null)
			{
				turretPitchTween.Play();
			}
		}
	}
}
