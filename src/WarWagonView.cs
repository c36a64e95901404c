using UnityEngine;
using Zeus;

/// <summary>
/// Handles attacking, rotation, particles, animation and moving the skullfort troop.
/// </summary>
public class WarWagonView : SimTroopView
{
	private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(WarWagonView));

	private WarWagonBones warWagonBones;
	private bool loopingSoundPlaying = false;
	private bool rotateToMousePos = false;

	/// <summary>
	/// Both radii stay at 1 unless Init finds the bones component.
	/// </summary>
	private float frontWheelRadius = 1f;
	private float backWheelRadius = 1f;

	/// <summary>
	/// Runs lazily from UpdateView and RotateTroop while warWagonBones is null, so if the component
	/// is missing, Init runs again on each of those calls.
	/// </summary>
	private void Init() {
		// Attempt to cache the animator.
		if (realTimeAttachView == null)
		{
			logger.ErrorFormat("Failed to find an instance of the WarWagon unit !");
		}

		// Attempt to cache the WarWagonBones script which will contain references the turret and wheels.
		warWagonBones = realTimeAttachView.GetComponent<WarWagonBones> ();
		if (warWagonBones == null)
		{
			logger.ErrorFormat("Failed to find the turret and wheel of the WarWagon unit !");
		} else {
			// The radius is the renderer's half-height multiplied by the flip transform's y scale.
			// Abs keeps it positive when the geometry is mirrored. Example: extents.y 0.5 with
			// scale -2 gives 1.
			frontWheelRadius = warWagonBones.frontWheelRenderer.bounds.extents.y * Mathf.Abs(flipGeometryWithAngle.localScale.y);
			backWheelRadius = warWagonBones.backWheelRenderer.bounds.extents.y * Mathf.Abs(flipGeometryWithAngle.localScale.y);
		}
	}

	public override void UpdateView( bool isRedSecondPlayer, ScaleWithCamera gameplayCamera )
	{
		base.UpdateView( isRedSecondPlayer, gameplayCamera );

		if (warWagonBones == null) {
			Init ();
		}

		// Called on every view update. The flag makes repeat calls do nothing until the sound has
		// been stopped.
		StartLoopingSound ();
	}

	private void StartLoopingSound()
	{
		if (!loopingSoundPlaying) {
			loopingSoundPlaying = true;
			Fabric.EventManager.Instance.PostEvent (warWagonBones.WarWagonLoopingSfx, Fabric.EventAction.PlaySound);
		}
	}

	private void StopLoopingSound()
	{
		if (loopingSoundPlaying) {
			loopingSoundPlaying = false;
			Fabric.EventManager.Instance.PostEvent (warWagonBones.WarWagonLoopingSfx, Fabric.EventAction.StopSoundImmediately);
		}
	}

	private void StopParticleSystems() {
		ParticleSystem[] pss = this.transform.GetComponentsInChildren<ParticleSystem> ();
		for (int i = 0; i < pss.Length; ++i) {
			pss [i].Stop ();
		}
	}

	public override void GameOver()
	{
		base.GameOver();
		StopParticleSystems();
		StopLoopingSound();
	}

	/// <summary>
	/// Also stops the loop when the view is destroyed without GameOver having run.
	/// </summary>
	private void OnDestroy()
	{
		StopParticleSystems();
		StopLoopingSound();
	}

	/// <summary>
	/// When the skullfort moves, rotate the wheels using the Rotate function.
	/// </summary>
	/// <param name="offset">The displacement of the skull fort, used to the determine the rotation angle to pass to the wheels.</param>
	override protected void OnPositionChanged(Vector3 offset)
	{
		base.OnPositionChanged( offset );

		if (warWagonBones != null) {
			// The roll is the distance moved divided by the radius. Example: moving 0.5 with
			// radius 0.25 passes 2 to Rotate about x.
			Vector3 backWheelRoll = new Vector3 (offset.magnitude / backWheelRadius, 0);
			warWagonBones.leftBackWheel.Rotate (backWheelRoll);
			warWagonBones.rightBackWheel.Rotate (backWheelRoll);

			Vector3 frontWheelRoll = new Vector3 (offset.magnitude / frontWheelRadius, 0);
			warWagonBones.leftFrontWheel.Rotate (frontWheelRoll);
			warWagonBones.rightFrontWheel.Rotate (frontWheelRoll);
		}

		// Any movement starts the loop sound, and a zero offset stops it.
		if (offset.magnitude > 0.0f) {
			StartLoopingSound ();
		} else {
			StopLoopingSound ();
		}
	}

	/// <summary>
	/// Overrides the base implementation of the rotation to add the turret rotation that is not present
	/// in the base implementation.
	/// </summary>
	/// <param name="rotateSlowly">If true, it will rotate slowly.</param>
	override protected void RotateTroop(bool rotateSlowly) {
		if (warWagonBones == null) {
			Init ();
		}

		// While attacking, the body keeps its rotation. The turret is aimed either way.
		if (!troop.IsAttacking) {
			base.RotateTroop (rotateSlowly);
		}
		RotateTurretToTarget ();
	}

	private Vector3 GetEnemyPosition() {
		// NaN means no target was found. Callers test x for NaN.
		Vector3 result = new Vector3 (float.NaN, float.NaN, float.NaN);
		SimEmitterView emitter = viewGetter.TryGetEmitterView (troop.GetTargetId ());
		if (emitter != null) {
			result = emitter.HitPosition.transform.position;
			// The target's z is flattened onto this view's plane.
			result.z = transform.position.z;
		} else {
			logger.WarnFormat ("War Wagon: failed to find the view of the enemy: {0}", troop.GetTargetId());
		}

		return result;
	}

	/// <summary>
	/// Aim the turret at the target's position.
	/// </summary>
	private void RotateTurretToTarget()
	{
		Vector3 targetPos = GetEnemyPosition();
		// With no target, the turret aims at the skull joint's x and y.
		if (float.IsNaN(targetPos.x)) {
			targetPos.x = warWagonBones.skullJoint.transform.position.x;
			targetPos.y = warWagonBones.skullJoint.transform.position.y;
		}
		Vector3 enemyPos = new Vector3 (targetPos.x, targetPos.y, warWagonBones.turret.transform.position.z);

		if (rotateToMousePos) {
			Vector3 mousePos = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			enemyPos = new Vector3 (mousePos.x, mousePos.y, warWagonBones.turret.transform.position.z);
			logger.InfoFormat ("New target position: {0}", enemyPos);
		}

		Vector3 direction = enemyPos - warWagonBones.turret.transform.position;
		Quaternion q = Quaternion.LookRotation (direction, warWagonBones.turret.transform.up);

		// Turret offset is 90 degrees to the right
		Quaternion rot90 = Quaternion.Euler (0, 90.0f, 0);

		Quaternion parentInv = Quaternion.Inverse (warWagonBones.turret.transform.parent.rotation);

		// Converts world space to local space and adjusts for initial rotation
		Quaternion localSpaceRot = parentInv * q * rot90;
		// Only yaw is kept, so the turret turns about its local y axis alone.
		localSpaceRot = Quaternion.Euler (0, localSpaceRot.eulerAngles.y, 0);

		float deltaAngle = Quaternion.Angle (warWagonBones.turret.transform.localRotation, localSpaceRot);

		// Rotation is skipped when the turret is within 0.1 degree of the target.
		if (deltaAngle > 0.1f) {
			// Example: 30 degrees off at 90 deg/s needs 0.333 s, so at 60 fps t is 0.05, a 1.5
			// degree step. Slerp clamps t to 0..1, so a speed of 0 or below gives no rotation, and
			// a step larger than the remaining time snaps straight to the target.
			float deltaTime = deltaAngle / warWagonBones.turretRotationVelocityDegSec;
			float slerp = Time.deltaTime / deltaTime;
			warWagonBones.turret.transform.localRotation = Quaternion.Slerp (warWagonBones.turret.transform.localRotation, localSpaceRot, slerp);
		}
	}
}
