/*
 * Relays calls made on the golem's rig to callbacks supplied through Init, and exposes the mesh
 * size and bone transforms that GolemView reads. GolemView finds this component among
 * realTimeAttachView's children and passes in its own handlers. Until then, and for any null
 * handler, the Play and OnBallReady methods do nothing because they invoke with the
 * null-conditional operator.
 */
using System;
using UnityEngine;

public class GolemBones : MonoBehaviour
{
    [SerializeField]
    private Renderer mainMesh;
    [SerializeField]
    private Transform rigRootTransform;

    /// <summary>
    /// GolemView spawns step effects at the two ankle bones.
    /// </summary>
    public Transform rotationBone;
    public Transform leftAnkleBone;
    public Transform rightAnkleBone;

    private Action onBallReady;
    private Action onPlayChargeAttackVFX;
    private Action onPlayBuildUpVFX;
    private Action onPlayFootstepSFX;
    private Action onPlayLeftStepVFX;
    private Action onPlayRightStepVFX;
    private Action onPlayAttackVFX;

    public void Init(Action onBallReadyAction,
                     Action onPlayChargeAttackVFX,
                     Action onPlayBuildUpVFX,
                     Action onPlayFootstepSFX,
                     Action onPlayLeftStepVFX,
                     Action onPlayRightStepVFX,
                     Action onPlayAttackVFX)
    {
        onBallReady = onBallReadyAction;
        this.onPlayChargeAttackVFX = onPlayChargeAttackVFX;
        this.onPlayBuildUpVFX = onPlayBuildUpVFX;
        this.onPlayFootstepSFX = onPlayFootstepSFX;
        this.onPlayLeftStepVFX = onPlayLeftStepVFX;
        this.onPlayRightStepVFX = onPlayRightStepVFX;
        this.onPlayAttackVFX = onPlayAttackVFX;
    }

    /// <summary>
    /// Returns a quarter of the z half-extent of the mesh's world-space bounds, which GolemView
    /// uses as the rolling ball radius; e.g. extents.z of 2 gives 0.5.
    /// </summary>
    public float Radius()
    {
        return mainMesh.bounds.extents.z / 4f;
    }

    public void OnBallReady()
    {
        onBallReady?.Invoke();
    }

    public void PlayChargeAttackVFX()
    {
        onPlayChargeAttackVFX?.Invoke();
    }

    public void PlayBuildUpVFX()
    {
        onPlayBuildUpVFX?.Invoke();
    }

    public void PlayFootstepSFX()
    {
        onPlayFootstepSFX?.Invoke();
    }

    public void PlayLeftStepVFX()
    {
        onPlayLeftStepVFX?.Invoke();
    }

    public void PlayRightStepVFX()
    {
        onPlayRightStepVFX?.Invoke();
    }

    public void PlayAttackVFX()
    {
        onPlayAttackVFX?.Invoke();
    }
}
