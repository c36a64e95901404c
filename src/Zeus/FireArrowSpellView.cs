/*
 * Animates a fire-arrow spell as a state machine that Update steps once per frame. The stages run
 * in order: charge, launch a large arrow from the bow, fly it on a quadratic Bézier arc, break it
 * apart at the halfway mark, spread small arrows toward random points around the destination, then
 * trigger the impact and report the end. A handler that completes calls the next handler and then
 * adds one to currentState. Nested calls in one frame therefore move the state past every stage
 * they ran, which relies on the enum order. Init builds all arrows with particles off and runs one
 * step. TriggerEffect stops the small-arrow trails half a second later.
 */
using UnityEngine;
using log4net;
using System.Collections.Generic;
using System.Collections;

namespace Zeus
{
    public class FireArrowSpellView : TargetedSpellView
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(FireArrowSpellView));
        
        [SerializeField] public GameObject LargeArrowPrefab;
        [SerializeField] public GameObject BreakEffectPrefab;
        [SerializeField] public GameObject SmallArrowPrefab;
        [SerializeField] public GameObject LaunchEffectPrefab;

        [Header("Effect Configuration")]
        [SerializeField] private float parabolicMidpointPercentage = 0.5f;
        /// <summary>
        /// Control point lift as a fraction of path length. For example, start (0,0), target (8,0),
        /// 0.5 and 0.25 give control (4,2), and a peak y of 1 at t 0.5.
        /// </summary>
        [SerializeField] private float parabolicMidpointDistanceRatio = 0.25f;
        /// <summary>
        /// Number of small arrows; the loops index smallArrows from 0 to this count.
        /// </summary>
        [SerializeField] protected int totalFireballs = 1;

        public GameObject Bow;
        private TargetedSpellView.SpellViewTarget largeArrow;
        private List<TargetedSpellView.SpellViewTarget> smallArrows = new List<TargetedSpellView.SpellViewTarget>();

        private bool hasBrokenApart;
        private bool sparksActive = true;
        private float ellapsedChargeDuration = 0.0f;
        /// <summary>
        /// Elapsed time in milliseconds at breakup, the zero point for small-arrow blending.
        /// </summary>
        private float breakupTime = 0.0f;
        /// <summary>
        /// Milliseconds from breakup to impact, used as the divisor in DoSmallArrows.
        /// </summary>
        private float smallArrowTravelDuration = 0.0f;
        private State currentState = State.eCharging;
        
        private enum State
        {
            eCharging,
            eInitBigArrow,
            eBigArrowFly,
            eBreakUp,
            eSmallArrowFly,
            eEnd,
            eDone
        }
        /// <summary>
        /// No entry exists for eDone, so Update does nothing once the state reaches it.
        /// </summary>
        private IDictionary<State, System.Action> stateEffect = new Dictionary<State, System.Action>();

        private Vector3 GetPositionAtTimeT(float t, Vector3 start, Vector3 target)
        {
            Vector3 mid = Vector3.Lerp(start, target, parabolicMidpointPercentage);
            Vector3 diff = (target - start);
            float dist = diff.magnitude;
            float midHeightOffset = dist * parabolicMidpointDistanceRatio;
            // Only world y is raised, so the arc bows upward whatever the flight direction is.
            mid.y = mid.y + midHeightOffset;

            // https://en.wikipedia.org/wiki/B%C3%A9zier_curve#Quadratic_B.C3.A9zier_curves
            // B(t) = (1 - t)^2 P0 + 2t(1-t) P1 + t^2 P2, P0 = start, P1 = mid, P2 = target
            return (1.0f - t) * (1.0f - t) * start + 2.0f * t * (1.0f - t) * mid + t * t * target;

        }

        private void SetUpStateMachine()
        {
            // Init fills this table before its first Update call; an empty table would make Update
            // do nothing.
            stateEffect[State.eCharging] = DoCharging;
            stateEffect[State.eInitBigArrow] = DoFireArrow;
            stateEffect[State.eBigArrowFly] = DoLargeArrow;
            stateEffect[State.eBreakUp] = DoBreakUp;
            stateEffect[State.eSmallArrowFly] = DoSmallArrows;
            stateEffect[State.eEnd] = DoEnd;
        }

        public override void Init(ScaleWithCamera gameplayCamera, Zeus.Messaging.Faction faction, SpawnRules spawnRules)
        {
            SetUpStateMachine();
            // Set target to the location of the cursor at this time.

            largeArrow = new TargetedSpellView.SpellViewTarget();
            largeArrow.origin = Bow.transform.position;
            largeArrow.target = DestinationPosition;

            // Spawn in the large arrow
            var largeArrowGameObject = Instantiate(LargeArrowPrefab);
            largeArrowGameObject.transform.SetParent(transform);
            largeArrowGameObject.transform.position = Bow.transform.position;
            this.largeArrow.trail = largeArrowGameObject.transform;
            ToggleChildParticles(largeArrowGameObject, false);

            float angle = 0f;
            for (int i = 0; i < totalFireballs; i++) {
                TargetedSpellView.SpellViewTarget target = new TargetedSpellView.SpellViewTarget();
                // Directions step evenly around a circle, starting at +y, and are scaled randomly
                // per axis within ImpactRadius. For example, 4 arrows get angles of 0, 90, 180 and
                // 270 degrees.
                Vector3 offset = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0);
                offset.x *= Random.Range(0f, ImpactRadius.x);
                offset.y *= Random.Range(0f, ImpactRadius.y);
                target.origin = Bow.transform.position;
                target.target = DestinationPosition + offset;
                angle += (360.0f / (float) totalFireballs) * Mathf.Deg2Rad;
                var smallArrowGameObject = Instantiate(SmallArrowPrefab);
                smallArrowGameObject.transform.SetParent(transform);
                smallArrowGameObject.transform.position = Bow.transform.position;
                target.trail = smallArrowGameObject.transform;
                ToggleChildParticles(smallArrowGameObject, false);
                smallArrows.Add(target);
                
            }
            // Runs one state step at once, counting duration as Update always does.
            Update();
        }

        private IEnumerator StopTrail(float delay) {
            yield return new WaitForSeconds(delay);
            // Turns off every small-arrow trail after the delay; TriggerEffect passes half a
            // second.
            for (int i = 0; i < totalFireballs; i++) {
                ToggleChildParticles(smallArrows[i].trail.gameObject, false);
            }
        }

        public override void TriggerEffect() {
            StartCoroutine(StopTrail(0.5f));
        }

        private void DoCharging()
        {
            ellapsedChargeDuration += Time.deltaTime;
            // When charging ends, this calls DoFireArrow and then adds one, so the state skips
            // past eInitBigArrow in the same frame.
            if (ellapsedChargeDuration >= ChargeDuration)
            {
                DoFireArrow();
                currentState += 1;
            }
        }

        private void DoFireArrow()
        {
            
            ToggleChildParticles(largeArrow.trail.gameObject, true);
            var launchEffectObj = Instantiate(LaunchEffectPrefab);
            launchEffectObj.transform.SetParent(transform);
            launchEffectObj.transform.position = Bow.transform.position;
            largeArrow.origin = Bow.transform.position; // Handle updating position at release
            DoLargeArrow();
            currentState += 1;
        }
        

        private void DoLargeArrow()
        {

            float lerpValue = GetLerpValue(largeArrow); 
            if (largeArrow.trail != null)
            {
                largeArrow.trail.transform.position = GetPositionAtTimeT(lerpValue, largeArrow.origin, largeArrow.target);
            }

            // The arrow breaks at half of its progress, which the base GetLerpValue computes.
            if (lerpValue >= 0.5f)
            {
                DoBreakUp();
                currentState += 1;
            }
        }

        private void DoBreakUp()
        {
            float lerpValue = GetLerpValue(largeArrow);
            ToggleChildParticles(largeArrow.trail.gameObject, false);
            var breakEffectObj = Instantiate(BreakEffectPrefab);
            breakEffectObj.transform.SetParent(transform);
            breakEffectObj.transform.position = GetPositionAtTimeT(lerpValue, largeArrow.origin, largeArrow.target);
            
            // Activate small arrows
            for (int i = 0; i < totalFireballs; i++) {
                if (smallArrows[i].trail != null)
                {
                    ToggleChildParticles(smallArrows[i].trail.gameObject, true);
                }
            }
            
            // Setup small arrow timing
            breakupTime = ellapsedDuration*1000.0f;
            smallArrowTravelDuration = TimeToImpactMillis - breakupTime; // Duration of small arrow's travel
            // Prevents a division by zero in DoSmallArrows when breakup lands at impact time;
            // negative values are left unchanged.
            if (Mathf.Approximately(0, smallArrowTravelDuration))
            {
                smallArrowTravelDuration = 0.1f;
            }
            DoSmallArrows();
            currentState += 1;
        }

        private void DoSmallArrows()
        {
            for (int i = 0; i < totalFireballs; i++) {
                float lerpValue = GetLerpValue(smallArrows[i]);
                if (smallArrows[i].trail != null)
                {
                    Vector3 travelingArrowPos = GetPositionAtTimeT(lerpValue, largeArrow.origin, largeArrow.target);
                    Vector3 smallArrowTarget = GetPositionAtTimeT(lerpValue, smallArrows[i].origin, smallArrows[i].target);
                    // The blend runs from the large arrow's position toward each arrow's own arc.
                    // For example, breakup at 600 ms, impact at 1000 ms and now at 800 ms give t
                    // 0.5; Vector3.Lerp clamps values past 1.
                    float t = (ellapsedDuration * 1000.0f - breakupTime) / smallArrowTravelDuration;
                    smallArrows[i].trail.transform.position = Vector3.Lerp(travelingArrowPos, smallArrowTarget, t);

                }
            }

            // The large arrow's progress, though the arrow is hidden, still acts as the timeline
            // for ending this stage.
            if (GetLerpValue(largeArrow) >= 1.0f)
            {
                currentState += 1;
            }

        }

        private void DoEnd() 
        {
            // Plays the impact and reports the end, then moves to eDone, which has no handler.
            TriggerImpactEffect();
            NotifyEffectEnded(this, 5f);
            currentState += 1;
        }

        private void Update()
        {
            CountDuration();
            if(stateEffect.ContainsKey(currentState))
            {
                stateEffect[currentState]();
            }
        }
    }
}
