/*
 * Adds cannon-fire particle effects to a troop view that alternates between a left and a right
 * cannon bone. StartAttackAnimation switches to the other cannon and spawns a pre-launch effect on
 * it, stopping any launch effect it still references. PlayAttackEffect then stops that pre-launch
 * effect, spawns the launch effect on the same cannon and passes the call to the base class. Both
 * methods share the current direction and the two effect references, so each attack expects them
 * to be called in that order.
 */
using UnityEngine;
using Zeus.Simulation;
using Zeus;

public class OgreCannoneerTroopView : SimTroopView
{
    private enum FiringDirection
    {
        eRight = 0,
        eLeft,
    }

    [Space(10)]

    [Header("Missile VFX")]

    [SerializeField]
    private GameObject preLaunchEffectPrefab;

    [SerializeField]
    private GameObject launchEffectPrefab;

    private Transform leftCannonBone;
    private Transform rightCannonBone;
    private GameObject preLaunchEffect;
    private GameObject launchEffect;

    /// <summary>
    /// The starting value is eLeft, so the first SwapCannon makes the first shot come from the
    /// right cannon.
    /// </summary>
    private FiringDirection currentDirection = FiringDirection.eLeft;


    /// <summary>
    /// Looks up each bone only while it is still unset, so the search repeats on later calls until
    /// it finds the bone.
    /// </summary>
    private void InitBones()
    {
        if (leftCannonBone == null)
        {
            leftCannonBone = Helper.FindInChildren(transform, "OgreCanLP_RIG_CannonBall_Left_SHJnt");
        }

        if (rightCannonBone == null)
        {
            rightCannonBone = Helper.FindInChildren(transform, "OgreCanLP_RIG_CannonBall_Right_SHJnt");
        }
    }

    private Transform GetCurrentCannon()
    {
        return currentDirection == FiringDirection.eRight ? rightCannonBone : leftCannonBone;
    }

    private void SwapCannon()
    {
        currentDirection = (currentDirection == FiringDirection.eRight ? FiringDirection.eLeft : FiringDirection.eRight);
    }

    public override void StartAttackAnimation(int targetId, Transform targetHitTransform)
    {
        base.StartAttackAnimation(targetId, targetHitTransform);

        // This return comes after the base call, so the animation still plays without a pre-launch
        // prefab, but the cannon is not swapped.
        if (preLaunchEffectPrefab == null)
            return;

        InitBones();

        SwapCannon();
        Transform cannon = GetCurrentCannon();     

        // Stopping the systems halts emission but does not destroy the old instance. Clearing the
        // reference keeps it from being stopped a second time.
        if (launchEffect != null)
        {
            ParticleSystem[] launchEffectSystems = launchEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < launchEffectSystems.Length; i++)
            {                
                launchEffectSystems[i].Stop();
            }

            launchEffect = null;
        }

        preLaunchEffect = Instantiate(preLaunchEffectPrefab) as GameObject;
        preLaunchEffect.transform.SetParent(cannon);
        preLaunchEffect.transform.position = cannon.position;

        ParticleSystem[] psArray = preLaunchEffect.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < psArray.Length; i++)
        {
            psArray[i].Play();
        }
    }

    public override void PlayAttackEffect(bool targetIsTower, bool loadedUserPos, Vector3 combatantPos, Vector3 targetPos, GridVector unitRadius)
    {
        if (launchEffectPrefab == null)
        {
            return;
        }

        InitBones();

        if (preLaunchEffect != null)
        {
            ParticleSystem[] preLaunchEffectSystems = preLaunchEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < preLaunchEffectSystems.Length; i++)
            {
                preLaunchEffectSystems[i].Stop();
            }

            preLaunchEffect = null;
        }

        // No swap here, so the launch effect uses the cannon chosen by the preceding
        // StartAttackAnimation.
        Transform cannon = GetCurrentCannon(); 
        launchEffect = Instantiate(launchEffectPrefab) as GameObject;
        launchEffect.transform.SetParent(cannon);
        launchEffect.transform.position = cannon.position;

        ParticleSystem[] psArray = launchEffect.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < psArray.Length; i++)
        {
            psArray[i].Play();
        }

        base.PlayAttackEffect(targetIsTower, loadedUserPos, combatantPos, targetPos, unitRadius);
    }
}
