/*
 * Moves a launched missile sprite from a fixed origin toward a target that may move, over a set
 * number of milliseconds, then plays hit effects and removes itself. Init stores the launch data,
 * posts the launch sound, spawns the trail and runs one Update at once. Each later Update advances
 * the elapsed time, scales it to 0..1 and places the missile along the chosen arc, which is either
 * a straight lerp or a quadratic Bezier. Once the elapsed time passes impactMillis, HitTarget
 * stops the trail, plays the tower or unit effect and hides the art. Update then counts down
 * trailEndLifespan before destroying the object.
 */
using log4net;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Simulation;
using Zeus.Particles;
using Fabric;

using Assets.Scripts.Simulator.Views;

public class SimMissileView : MonoBehaviour
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(SimMissileView));

    /// <summary>
    /// Linear lerps straight to the target, Parabolic follows a Bezier arc of fixed relative
    /// height, and ParabolicDynamic lowers that arc's height for short shots.
    /// </summary>
    public enum MissileArc
    {
        Linear, Parabolic, ParabolicDynamic
    };

    [SerializeField] private MissileArc missileMovementArc = MissileArc.Linear;

    [Header("Parabolic Arc Settings")]
    [SerializeField, Range(0, 1)]
    private float parabolicMidpointPercentage = .5f; // percentage of the way between origin and target you want the midpoint at

    [SerializeField] private float parabolicMidpointDistanceRatio = .25f; // height of the parabolic midpoint will be this percentage of the total path of the arc

    /// <summary>
    /// Distance between origin and target at or beyond which ParabolicDynamic uses the full arc
    /// height; shorter shots get a proportionally lower arc.
    /// </summary>
    [SerializeField] private float linearFalloffDistance = 2f;

    [Space(10)]
    [SerializeField] private Transform missileArt = default;

    [Space(10)]
    [Header("Sound Effects")]
    [SerializeField] private string onLaunchedSoundEffect = default;
    [SerializeField] private string onHitTowerSoundEffect = default;
    [SerializeField] private string onHitUnitSoundEffect = default;

    [Space(10)]
    [Header("Visual Effects")]
    [SerializeField] private float onHitTowerEffectScale = 1f;
    [SerializeField] private float onHitUnitEffectScale = 1f;
    [SerializeField] private GameObject onHitTowerPrefab = default;
    [SerializeField] private GameObject onHitUnitPrefab = default;
    [SerializeField] private GameObject particleSystemTrailPrefab = default;
     private ParticleSystemGroup particleSystemTrail;
    [SerializeField] private Transform particleSystemTrailParentTo = default;
    [SerializeField] private float particleSystemTrailScale = 1f;
    [SerializeField] private Vector3 particleSystemTrailOffset = Vector3.zero;
    /// <summary>
    /// Seconds the object lingers after impact so the detached trail can fade out; it is
    /// decremented in place, so each instance uses up its own copy of the value.
    /// </summary>
    [SerializeField] private float trailEndLifespan = 1f;

    private bool targetIsTower;
    private bool hasHitTarget;
    private Vector3 origin;
    /// <summary>
    /// Re-read every frame, so the path, the hit effect position and the debug ellipse all follow
    /// the target if it moves.
    /// </summary>
    private PositionRef targetPosition;
    /// <summary>
    /// Total flight time in milliseconds; travelMillisPassed is accumulated in the same unit.
    /// </summary>
    private float impactMillis;
    private float travelMillisPassed;

    /// <summary>
    /// Read only by DrawCircle, which sizes the editor debug ellipse from it.
    /// </summary>
    private Vector3 damageRadius;

    /// <summary>
    /// Runs once, from Update, on the first frame the elapsed time exceeds impactMillis; setting
    /// hasHitTarget switches Update into its countdown branch.
    /// </summary>
    private void HitTarget()
    {
        if (particleSystemTrail != null)
        {
            // StopEmitting lets particles already emitted live out their lifetime instead of
            // vanishing at once.
            particleSystemTrail.Stop(true, ParticleSystemStopBehavior.StopEmitting);

            // un-parent the trail
            particleSystemTrail.transform.SetParent(null);
        }
        PlayHitEffect();

        if (missileArt != null)
        {
            missileArt.gameObject.SetActive(false);
        }

        hasHitTarget = true;
    }

    private void Update()
    {
        // After impact nothing moves. Destroying a GameObject also destroys its children, so the
        // trail is detached again right before Destroy to keep its particles alive.
        if (hasHitTarget)
        {
            trailEndLifespan -= Time.deltaTime;
            if (trailEndLifespan <= 0)
            {
                if (particleSystemTrail != null)
                {
                    // ensure the trail is not nested under us before destroying ourselves
                    particleSystemTrail.transform.SetParent(null);
                }
                Destroy(gameObject);
            }

            return;
        }

        travelMillisPassed += Time.deltaTime * 1000;

        // The test is strictly greater, so a frame that lands exactly on impactMillis still draws
        // the missile at the target (t = 1), and the hit happens on the next frame.
        if (travelMillisPassed > impactMillis)
        {
            HitTarget();
            return;
        }

        switch (missileMovementArc) {
            case MissileArc.Linear:
                LinearMovement();
                break;
            
            case MissileArc.Parabolic:
                ParabolicMovement();
                break;
            
            case MissileArc.ParabolicDynamic:
                ParabolicDynamicMovement();
                break;
        }

        // Debug.DrawLine output is only visible in the editor, so the ellipse is skipped in player
        // builds.
        if (Application.isEditor)
        {
            DrawCircle();
        }
    }

    /// <summary>
    /// Traces an ellipse around the target in the XY plane at z = 0, with semi-axes damageRadius.x
    /// and damageRadius.y, as 100 segments of 2π/100 radians each. Each segment joins the previous
    /// point to the new one, and with dashed false every segment is drawn. The lines last one
    /// frame, so Update redraws them each frame.
    /// </summary>
    private void DrawCircle()
    {
        bool dashed = false;
        Color color = Color.blue;

        Vector3 center = targetPosition.Get();
        Vector3 radius = damageRadius;

        float theta = 0; //angle that will be increased each loop

        int iterations = 101;

        //Set up the start of the line for the loop
        float x = radius.x * Mathf.Cos(theta);
        float y = radius.y * Mathf.Sin(theta);

        for (int i = 1; i < iterations; i++)
        {
            //Increase theta and determine the subsequent positions of x and y
            theta += (2.0f * Mathf.PI) / 100;

            float newX = radius.x * Mathf.Cos(theta);
            float newY = radius.y * Mathf.Sin(theta);

            //Last point circles around and forms the end
            Vector3 newPoint = new Vector3(newX + center.x, newY + center.y, 0);
            Vector3 lastPoint = new Vector3(x + center.x, y + center.y, 0);

            //Draw lines
            if (!dashed || i % 2 == 0)//Stop uneven turns on dashed
                Debug.DrawLine(newPoint, lastPoint, color);

            x = newX;
            y = newY;
        }
    }

    private void LinearMovement()
    {
        transform.position = CalcActualPosition();
    }

    /// <summary>
    /// Lerps along the straight line and points missileArt from the new position toward the target.
    /// When the target lies to the left, the art's scale is set to exactly (1, -1, 1).
    /// </summary>
    private Vector3 CalcActualPosition()
    {
        Vector3 currentPosition = CalculateWorldPosition();

        // rotate the missile in the direction it's moving
        Vector3 target = targetPosition.Get();
        Vector2 diff = new Vector2(target.x - currentPosition.x, target.y - currentPosition.y);
        float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        if (missileArt!= null)
        {
            missileArt.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

            // if we're moving left, flip the missile upside down so it doesn't look backwards
            if (target.x < currentPosition.x)
            {
                missileArt.localScale = new Vector3(1, -1, 1);
            }
        }

        return currentPosition;
    }

    /// <summary>
    /// Quadratic Bezier from origin to the target, with the control point placed
    /// parabolicMidpointPercentage of the way along the line and raised in y by arcHeight *
    /// strength. The curve rises only half as high as the control point: origin (0,0,0), target
    /// (8,0,0), ratio 0.25 and percentage 0.5 give arcHeight 2 and control (4,2,0), and t = 0.5
    /// yields 0.25·(0,0,0) + 0.5·(4,2,0) + 0.25·(8,0,0) = (4,1,0). For t above 1 the formula
    /// extrapolates past the target.
    /// </summary>
    private Vector3 GetPositionAtTime(float t, float strength = 1f)
    {
        Vector3 startPoint = origin;
        Vector3 endPoint = targetPosition.Get();
        Vector3 endPointDisplacement = endPoint - startPoint;
    	
        float arcHeight = endPointDisplacement.magnitude * parabolicMidpointDistanceRatio;

        Vector3 midpoint = Vector3.Lerp(startPoint, endPoint, parabolicMidpointPercentage);
        midpoint.y += arcHeight * strength;

        Vector3 a = (1f - t) * (1f - t) * startPoint;
        Vector3 b =  2f * t * (1f - t) * midpoint;
        Vector3 c =  t * t * endPoint;

        return a + b + c;
    }

    private void ParabolicDynamicMovement()
    {
        Vector3 startPoint = origin;
        Vector3 endPoint = targetPosition.Get();
        // z is zeroed only on these local copies, so the strength uses the distance in the XY
        // plane while GetPositionAtTime still works in 3D.
        startPoint.z = endPoint.z = 0;

        // height of the parabolic midpoint will be this percent of the travel distance
        float distance = (endPoint - startPoint).magnitude;
        // Example: with linearFalloffDistance 2, a 1-unit shot gives strength 0.5, which is half
        // the arc height. Shots of 2 units or more get the full arc, and a zero distance gives a
        // straight line.
        float parabolicStrength = Mathf.Clamp01(distance / linearFalloffDistance);

        var t = getTravelTimeNormalized();
        Vector3 position = GetPositionAtTime(t, parabolicStrength);
        // A point a tenth of the flight ahead gives the heading; it may lie past the target, which
        // only affects the angle.
        Vector3 nextPosition = GetPositionAtTime(t + 0.1f, parabolicStrength);

        // rotate the missile in the direction it's moving
        Vector2 diff = new Vector2(nextPosition.x - position.x, nextPosition.y - position.y);
        float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        if (missileArt != null)
        {
            missileArt.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

            // if we're moving left, flip the missile upside down so it doesn't look backwards
            if (nextPosition.x < position.x)
            {
                Vector3 scale = missileArt.localScale;
                // Flips only while y is positive, so successive frames of moving left keep a
                // single flip instead of toggling it every frame.
                if (scale.y > 0)
                {
                    scale.y *= -1;
                    missileArt.localScale = scale;
                }
            }
        }

        transform.position = position;
    }

    /// <summary>
    /// Uses the same heading logic as ParabolicDynamicMovement, but always with the full arc
    /// height.
    /// </summary>
    private void ParabolicMovement()
    {
        var t = getTravelTimeNormalized();
        Vector3 position = GetPositionAtTime(t);
        Vector3 nextPosition = GetPositionAtTime(t + 0.1f);

        // rotate the missile in the direction it's moving
        Vector2 diff = new Vector2(nextPosition.x - position.x, nextPosition.y - position.y);
        float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        if (missileArt != null)
        {
            missileArt.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

            // if we're moving left, flip the missile upside down so it doesn't look backwards
            if (nextPosition.x < position.x)
            {
                missileArt.localScale = new Vector3(1, -1, 1);
            }
        }

        transform.position = position;
    }

    /// <summary>
    /// The fields must be set before CreateParticleEffects and Update run, because both read
    /// targetPosition, which must not be null. The closing Update call places the missile before
    /// its first render and also adds the current frame's deltaTime to the elapsed time.
    /// </summary>
    public void Init(Vector3 origin, bool targetIsTower, PositionRef targetPosition, float impactMillis, Vector3 damageArea)
    {
        this.origin = origin;
        this.targetIsTower = targetIsTower;
        this.targetPosition = targetPosition;
        this.impactMillis = impactMillis;
        damageRadius = damageArea;

        if (!string.IsNullOrEmpty(onLaunchedSoundEffect))
        {
            EventManager.Instance.PostEvent(onLaunchedSoundEffect);
        }
        CreateParticleEffects();

        // anticipatedly calculate our position
        Update();
    }

    /// <summary>
    /// The trail is parented to particleSystemTrailParentTo when one is set, otherwise to this
    /// object. It is set to loop so that it keeps emitting until HitTarget stops it.
    /// </summary>
    private void CreateParticleEffects()
    {
        if (particleSystemTrailPrefab != null)
        {
            particleSystemTrail = UnitySingleton<ParticleManager>.Instance.Instantiate(particleSystemTrailPrefab,
                particleSystemTrailParentTo == null ? transform : particleSystemTrailParentTo,
                particleSystemTrailOffset,
                Vector3.one * particleSystemTrailScale,
                true,
                true);
            // The sort order is two above the value MapHelper gives for the target's height.
            UnitySingleton<ParticleManager>.Instance.UpdateSortingOrder(particleSystemTrail, MapHelper.GetSortOrderForHeight(targetPosition.Get().y) + 2);
            particleSystemTrail.SetLoop(true);
        }
    }

    private Vector3 CalculateWorldPosition()
    {
        float t = getTravelTimeNormalized();
        Vector3 a = origin; // startPos
        Vector3 b = targetPosition.Get(); // endPos

        var lerp = Vector3.Lerp(a, b, t);

        return lerp;
    }

    /// <summary>
    /// Effects spawn at the target's current position with no parent, so they are not destroyed
    /// along with the missile. The tower or unit variant is chosen by the flag passed to Init, and
    /// an empty sound name or a missing prefab is skipped.
    /// </summary>
    private void PlayHitEffect()
    {
        if (targetIsTower)
        {
            if (onHitTowerPrefab != null)
            {
                UnitySingleton<ParticleManager>.Instance.Instantiate(onHitTowerPrefab, null, targetPosition.Get(), Vector3.one * onHitTowerEffectScale, true, true);
            }

            if (!string.IsNullOrEmpty(onHitTowerSoundEffect))
            {
                EventManager.Instance.PostEvent(onHitTowerSoundEffect);
            }
        }
        else
        {
            if (onHitUnitPrefab != null)
            {
                UnitySingleton<ParticleManager>.Instance.Instantiate(onHitUnitPrefab, null, targetPosition.Get(), Vector3.one * onHitUnitEffectScale, true, true);
            }

            if (!string.IsNullOrEmpty(onHitUnitSoundEffect))
            {
                EventManager.Instance.PostEvent(onHitUnitSoundEffect);
            }
        }
    }

    /// <summary>
    /// Elapsed time over total flight time, clamped to 0..1; for example, 300 ms into a 1200 ms
    /// flight gives 0.25.
    /// </summary>
    private float getTravelTimeNormalized()
    {
        var t = Mathf.Clamp((travelMillisPassed / impactMillis), 0, 1);
        return t;
    }
}
