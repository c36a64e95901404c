using UnityEngine;

/// <summary>
/// This class contains unique references to the parts of the Skullfort troop.
/// </summary>
public class WarWagonBones : MonoBehaviour
{
	/// <summary>
	/// Aim the turret using this transform reference.
	/// </summary>
	public Transform turret;

	/// <summary>
	/// Roll each wheel using their transform reference.
	/// </summary>
	public Transform leftBackWheel;
	public Transform leftFrontWheel;
	public Transform rightBackWheel;
	public Transform rightFrontWheel;

	/// <summary>
	/// The position at the tip of the rocket launcher, used to spawn the VFX from that location.
	/// </summary>
	public Transform barrelTip;

	/// <summary>
	/// Update the position of the VFX objects that needs to follow the cannon carriage.
	/// </summary>
	public Transform rootJoint;
	public Transform lantern;
	public Transform skullJoint;

	// VFX
	public GameObject pulseVFX;
	public GameObject spectresVFX;
	public GameObject buildupVFX;
	public GameObject lanternVFX;
	public GameObject glowingEyesVFX;

	/// <summary>
	/// Used to get the wheel swizes, it will be used to track the sliding between the wheels and to adapt the rotation using an angle.
	/// </summary>
	public Renderer frontWheelRenderer;
	/// <summary>
	/// Both renderers must be set. WarWagonView reads their bounds to work out the wheel radii.
	/// </summary>
	public Renderer backWheelRenderer;

	/// <summary>
	/// Specify the rotation speed of the turret in degree per second.
	/// Please keep the value to a positive value.
	/// </summary>
	public float turretRotationVelocityDegSec;

	[Space(10)]
	[Header("SFX")]
	public string WarWagonLoopingSfx;

	private ParticleSystem[] pulsePS;
	private ParticleSystem[] buildUpPS;

	/// <summary>
	/// If any of these six references is missing, none of the three attached effects are spawned.
	/// </summary>
	void Start() {
		if (spectresVFX == null || lanternVFX == null || lantern == null || rootJoint == null || 
			glowingEyesVFX == null || skullJoint == null) {
			return;
		}

		// Each effect is parented without keeping its world position, then zeroed so it sits
		// exactly on its joint.
		GameObject spectresGo = GameObject.Instantiate(spectresVFX);
		spectresGo.transform.SetParent (rootJoint, false);
		spectresGo.transform.localPosition = Vector3.zero;

		GameObject lanternGo = GameObject.Instantiate (lanternVFX);
		lanternGo.transform.SetParent (lantern, false);
		lanternGo.transform.localPosition = Vector3.zero;

		GameObject glowingEyesGo = GameObject.Instantiate (glowingEyesVFX);
		glowingEyesGo.transform.SetParent (skullJoint, false);
		glowingEyesGo.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Play particle effects when skullfort releases the projectiles.
	/// </summary>
	public void PlayPulseAnimation()
	{
		if (pulseVFX == null || barrelTip == null) return;
		// The effect is created on first use and reused. Later calls only replay the cached
		// particle systems.
		if (pulsePS == null) {
			GameObject pulseGo = GameObject.Instantiate (pulseVFX);
			pulseGo.transform.SetParent (barrelTip, false);
			pulseGo.transform.localPosition = Vector3.zero;
			pulsePS = pulseGo.GetComponentsInChildren<ParticleSystem> ();
		}

		for(int i = 0; i < pulsePS.Length; ++i) {
			pulsePS [i].Play ();
		}
	}

	/// <summary>
	/// Play some buildup on the particle portals that are in the cannon carriage.
	/// </summary>
	public void PlayBuildUpVFX() {
		if (buildupVFX == null) return;
		if (buildUpPS == null) {
			GameObject buildupGo = GameObject.Instantiate (buildupVFX);
			// Parented to rootJoint, the same joint the spectres effect uses.
			buildupGo.transform.SetParent (rootJoint, false);
			buildupGo.transform.localPosition = Vector3.zero;
			buildUpPS = buildupGo.GetComponentsInChildren<ParticleSystem> ();
		}

		for(int i = 0; i < buildUpPS.Length; ++i) {
			buildUpPS [i].Play ();
		}
	}
}
