/*
 * Presents the golem troop on top of SimTroopView. It picks walk, roll or charge-attack animator
 * parameters from the speed boost, spins the model while rolling, lifts it by the ball radius, and
 * plays Fabric sounds and particle effects. UpdateView calls Init while golemBones is null, and
 * Init hands this view's handlers to the GolemBones on the rig, so calls made on the rig drive
 * footsteps, step effects, build-up, impact and the deferred attack effect. rollingNow links
 * Move3DUnit, Spin and Attack, and PlayAttackEffect only stores data for OnPlayAttackVFX to use.
 */
using UnityEngine;
using System.Collections;
using log4net;
using Fabric;
using Zeus;
using Zeus.Simulation;

public class GolemView : Zeus.SimTroopView
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(GolemView));
        
    [Space(10)]
    [Header("Hit Positions")]
    [SerializeField]
    private Vector3 HitPositionStanding;
    [SerializeField]
    private Vector3 HitPositionRolling;

    [Space(10)]
    [Header("Sound Effects")]
    [SerializeField]
    private string golemChargeStartSFX;

    [SerializeField]
    private string golemChargeHitSFX;

    [SerializeField]
    private string golemRollSFX;

    [SerializeField]
    private string golemWalkSFX;

    [Space(10)]
    [Header("Visual Effects")]
    [SerializeField]
    private ParticleSystem BuildUpVFX;
    [SerializeField]
    private ParticleSystem ImpactVFX;
    [SerializeField]
    private ParticleSystem StepVFX;
    [SerializeField]
    private Vector3 StepVFXRotation;

    /// <summary>
    /// Per-view copies of the prefabs, made in Init and kept stopped until a callback plays them.
    /// </summary>
    private ParticleSystem BuildUpEffectInstance;
    private ParticleSystem ImpactEffectInstance;

    private GolemBones golemBones;
    /// <summary>
    /// True while rolling: Move3DUnit sets it, Spin turns the model only while it is set, and
    /// Attack reads it to choose the charge attack; it is cleared when the roll ends or an attack
    /// starts.
    /// </summary>
    private bool rollingNow = false;

    /// <summary>
    /// Holds the arguments of PlayAttackEffect until the rig calls OnPlayAttackVFX, so the base
    /// effect plays at that callback rather than at the simulation call.
    /// </summary>
    private class AttackEffectData
    {
        public AttackEffectData(bool t, bool l, Vector3 c, Vector3 tt, GridVector u)
        {
            targetIsTower = t; loadedUserPos = l; combatantPos = c; targetPos = tt; unitRadius = u;
        }

        public bool targetIsTower;
        public bool loadedUserPos;
        public Vector3 combatantPos;
        public Vector3 targetPos;
        public GridVector unitRadius;
    }

    private AttackEffectData attackEffectData;
    /// <summary>
    /// Progress time shared by every LerpLocalYPosition coroutine; OffsetBall and ResetBall set it
    /// to zero, which also restarts any such coroutine still running.
    /// </summary>
    private float elapsedLerpTime = 0f;

    [Space(10)]
    [Header("Settings")]
    [SerializeField]
    private float BallTransitionDuration = 0.2f;
    [SerializeField]
    private float SpinMultiplier = 1.5f;

    /// <summary>
    /// Returning early when realTimeAttachView is missing leaves golemBones null, so the next
    /// UpdateView tries again.
    /// </summary>
    private void Init()
    {
        if (realTimeAttachView == null)
        {
            logger.ErrorFormat("Failed to find an instance of the Golem unit !");
            return;
        }

        golemBones = realTimeAttachView.GetComponentInChildren<GolemBones>();
        if (golemBones == null)
        {
            logger.ErrorFormat("Failed to find the mesh of the Golem unit !");
        }
        else
        {
            // Routes the rig's callbacks to this view's handlers; the step and ball handlers read
            // golemBones and rely on this branch having run.
            golemBones.Init(onBallReadyAction: OnBallReady, onPlayChargeAttackVFX: OnPlayChargeAttackVFX, onPlayBuildUpVFX: OnPlayBuildUpVFX,
                            onPlayFootstepSFX: OnPlayFootstepSFX, onPlayLeftStepVFX: OnPlayLeftStepVFX, onPlayRightStepVFX: OnPlayRightStepVFX,
                            onPlayAttackVFX: OnPlayAttackVFX);
        }

        if (ImpactVFX != null)
        {
            ImpactEffectInstance = Instantiate(ImpactVFX);
            ImpactEffectInstance.Stop();
            // Passing false keeps the prefab's local transform, so its stored position becomes an
            // offset from this view.
            ImpactEffectInstance.transform.SetParent(transform, false);
        }

        if (BuildUpVFX != null)
        {
            BuildUpEffectInstance = Instantiate(BuildUpVFX);
            // Mirrors the build-up effect on x for a golem not owned by the player.
            BuildUpEffectInstance.transform.localScale = IsOwnedByPlayer ? Vector3.one : new Vector3(-1f, 1f, 1f);
            BuildUpEffectInstance.Stop();
            BuildUpEffectInstance.transform.SetParent(transform, false);
        }
    }

    public override void UpdateView(bool isRedSecondPlayer, ScaleWithCamera gameplayCamera)
    {
        base.UpdateView(isRedSecondPlayer, gameplayCamera);
        if (golemBones == null)
        {
            Init();
        }
    }

    private void OnDestroy()
    {
        // Stops the roll sound started in OnBallReady so it does not continue after this view is
        // destroyed.
        EventManager.Instance.PostEvent(golemRollSFX, EventAction.StopSound);
    }

    public override void GameOver()
    {
        base.GameOver();

        if (ImpactEffectInstance != null)
        {
            ImpactEffectInstance.Stop();
        }
        if (BuildUpEffectInstance != null)
        {
            BuildUpEffectInstance.Stop();
        }

        EventManager.Instance.PostEvent(golemRollSFX, EventAction.StopSound);
    }

    //Rotate from parent 
    protected override void RotateTroop(bool rotateSlowly)
    {
        base.RotateTroop(rotateSlowly);
        logger.DebugFormat("Rotating troop to {0}", flipGeometryWithAngle.localEulerAngles);
    }

    protected override void OnPositionChanged(Vector3 offset)
    {
        base.OnPositionChanged(offset);
        // Spin reads golemBones.Radius, so it needs Init to have found the bones; the angle comes
        // from the distance moved in this step.
        if (golemBones != null)
        {
            Spin(offset.magnitude);
        }
    }

    /// <summary>
    /// Chooses roll or walk from the simulation's speed boost. On leaving a roll it clears the
    /// spin, restores facing and stops the roll sound, once per roll because rollingNow gates it.
    /// Without an animator nothing happens.
    /// </summary>
    protected override void Move3DUnit()
    {
        // Move the unit
        if (animator != null)
        {
            if (isSpeedBoosted)
            {
                PlayRollAnimation();
                rollingNow = true;
            }
            else
            {
                if (rollingNow)
                {
                    rollingNow = false;

                    ResetRotations();
                    EventManager.Instance.PostEvent(golemRollSFX, EventAction.StopSound);
                }
                PlayWalkAnimation();
            }
        }
    }

    private Vector3 GetEnemyPosition()
    {
        // NaN in every component marks a missing target view, so callers test with float.IsNaN.
        Vector3 enemyPosition = new Vector3(float.NaN, float.NaN, float.NaN);
        SimEmitterView v = viewGetter.TryGetEmitterView(troop.GetTargetId());
        if (v != null) {
            enemyPosition = v.HitPosition.transform.position;
        }
        else
        {
            logger.WarnFormat("Golem View: failed to find the view of the enemy: {0}", troop.GetTargetId());
        }

        return enemyPosition;
    }

    private void ResetRotations()
    {
        // Clears the rolling spin on realTimeAttachView, then applies the troop's facing at once
        // instead of rotating slowly.
        var node = NodeToSpin();
        node.localRotation = Quaternion.identity;
        RotateTroop(rotateSlowly: false);
    }

    public override void Attack(System.Action onEndAnimation = null, string animationId = "Attack", bool keepTimeOfPrevious = false)
    {
        // Read before rollingNow and the animation state are overwritten below; a charge attack
        // only follows a roll that was still in the Moving state.
        var preivousWasInRolling = rollingNow && (currentAnimationState == SimTroopView.AnimationState.Moving);
        rollingNow = false;
        if (currentAnimationState == SimTroopView.AnimationState.Moving)
        {
            // Leaving movement clears any roll spin and restores facing before the attack
            // animation starts.
            ResetRotations();
        }
        currentAnimationState = SimTroopView.AnimationState.Attacking;

        worldPositionOnAttack = troop.GetWorldPosition();

        if (preivousWasInRolling)
        {
            EventManager.Instance.PostEvent(golemRollSFX, EventAction.StopSound);
            EventManager.Instance.PostEvent(golemChargeStartSFX);
            PlayChargeAttackAnimation();
        }
        else
        {
            PlayAttackAnimation();
        }

        StartCoroutine(WaitForAnimator(animationId, onEndAnimation));
    }

    /// <summary>
    /// Each Play...Animation method sets its own parameter and clears the others, so only one of
    /// walk, roll, attack and charge attack is requested at a time; walk and attack also start
    /// lowering the model from the ball offset.
    /// </summary>
    private void PlayAttackAnimation()
    {
        animator.SetBool("ChargeAttack", false);
        animator.SetTrigger("Attack");

        animator.SetBool("Move", false);
        animator.SetBool("Charge", false);

        ResetBall();
    }

    private void PlayWalkAnimation()
    {
        animator.SetBool("ChargeAttack", false);
        animator.SetBool("Attack", false);
        animator.SetBool("Charge", false);
        animator.SetBool("Move", true);

        ResetBall();
    }

    /// <summary>
    /// The model is raised into the ball later, when the rig calls OnBallReady.
    /// </summary>
    private void PlayRollAnimation()
    {
        animator.SetBool("ChargeAttack", false);
        animator.SetBool("Attack", false);
        animator.SetBool("Move", false);
        animator.SetBool("Charge", true);
    }

    private void PlayChargeAttackAnimation()
    {
        animator.SetTrigger("ChargeAttack");

        animator.SetBool("Attack", false);
        animator.SetBool("Move", false);
        animator.SetBool("Charge", false);
    }

    /// <summary>
    /// Only stores the arguments; a second call before OnPlayAttackVFX replaces the first.
    /// </summary>
    public override void PlayAttackEffect(bool targetIsTower, bool loadedUserPos, Vector3 combatantPos, Vector3 targetPos, GridVector unitRadius)
    {
        attackEffectData = new AttackEffectData(targetIsTower, loadedUserPos, combatantPos, targetPos, unitRadius);
    }

    /// <summary>
    /// Plays the stored effect once and clears it, so repeated callbacks without a new
    /// PlayAttackEffect do nothing.
    /// </summary>
    private void OnPlayAttackVFX()
    {
        if (attackEffectData != null)
        {
            base.PlayAttackEffect(attackEffectData.targetIsTower, attackEffectData.loadedUserPos, attackEffectData.combatantPos, attackEffectData.targetPos,attackEffectData.unitRadius);
            attackEffectData = null;
        }
    }

    private void OnPlayFootstepSFX()
    {
        EventManager.Instance.PostEvent(golemWalkSFX);
    }

    private void OnPlayLeftStepVFX()
    {
        if (StepVFX != null)
        {
            // Spawns a copy at the ankle with a fixed world rotation and destroys it after the
            // particle system's main duration.
            var stepVFXInstant = Instantiate(StepVFX, golemBones.leftAnkleBone.position, Quaternion.Euler(StepVFXRotation));
            Destroy(stepVFXInstant.gameObject, stepVFXInstant.main.duration);
        }
    }

    private void OnPlayRightStepVFX()
    {
        if (StepVFX != null)
        {
            var stepVFXInstant = Instantiate(StepVFX, golemBones.rightAnkleBone.position, Quaternion.Euler(StepVFXRotation));
            Destroy(stepVFXInstant.gameObject, stepVFXInstant.main.duration);
        }
    }

    private void OnPlayChargeAttackVFX()
    {
        if (ImpactEffectInstance != null)
        {
            ImpactEffectInstance.Play();
            gameplayCamera.TriggerSmallShake();
            EventManager.Instance.PostEvent(golemChargeHitSFX);
        }
    }

    private void OnPlayBuildUpVFX()
    {
        if (BuildUpEffectInstance != null)
        {
            BuildUpEffectInstance.Play();
        }
    }

    /// <summary>
    /// Raises the model by the ball radius and starts the roll sound, which Move3DUnit, Attack,
    /// GameOver and OnDestroy stop.
    /// </summary>
    private void OnBallReady()
    {
        OffsetBall();
        
        EventManager.Instance.PostEvent(golemRollSFX);
    }

    private void OffsetBall()
    {
        elapsedLerpTime = 0f;
        // e.g. with a radius of 0.5 and a BallTransitionDuration of 0.2, after 0.1 s
        // flipGeometryWithAngle has a local y of 0.25.
        StartCoroutine(LerpLocalYPosition(from: Vector3.zero, to: new Vector3(0f, golemBones.Radius(), 0f)));
    }

    private void ResetBall()
    {
        elapsedLerpTime = 0f;
        StartCoroutine(LerpLocalYPosition(from: new Vector3(0f, golemBones.Radius(), 0f), to: Vector3.zero));
    }

    /// <summary>
    /// Moves flipGeometryWithAngle once per frame by the fraction elapsedLerpTime /
    /// BallTransitionDuration; a duration of zero or less skips the loop and moves nothing.
    /// </summary>
    private IEnumerator LerpLocalYPosition(Vector3 from, Vector3 to)
    {
        while (elapsedLerpTime < BallTransitionDuration)
        {
            flipGeometryWithAngle.localPosition = Vector3.Lerp(from, to, elapsedLerpTime / BallTransitionDuration);
            elapsedLerpTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
    }

    private Transform NodeToSpin()
    {
        // The spin is applied to realTimeAttachView, separate from flipGeometryWithAngle, which
        // LerpLocalYPosition moves.
        return realTimeAttachView.transform;
    }

    private void Spin(float positionDelta)
    {
        if (rollingNow)
        {
            // Degrees about local x from distance over radius: a positionDelta of 0.1 and a radius
            // of 0.5 give 0.2, and SpinMultiplier 1.5 makes it 0.3 degrees.
            var deltaAngles = new Vector3(positionDelta / golemBones.Radius(), 0f);
            NodeToSpin().Rotate(deltaAngles * SpinMultiplier);

            logger.DebugFormat("Rotating: {0}, delta: {1}, radius: {2}", deltaAngles, positionDelta, golemBones.Radius());
        }
    }
}
