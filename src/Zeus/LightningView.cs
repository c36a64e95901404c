/*
 * Draws a jagged lightning bolt from config.origin to config.destination as a chain of sprite
 * segments joined at control points. Build splits the distance into steps, offsets the interior
 * points sideways at random and instantiates one sprite per segment. Update then moves each
 * interior point toward a new random target at intervals and lays the sprites out again, showing
 * more segments from the origin as livedTime grows. Once config.duration is reached, the points
 * and sprites are cleared and in play mode the object destroys itself. In edit mode it measures
 * elapsed time with real time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zeus
{
    [ExecuteInEditMode]
    public class LightningView : MonoBehaviour
    {
        [SerializeField] LightningEffectConfiguration config;
        [SerializeField] GameObject animatedSpritePrefab;
        [SerializeField] float spriteWidth = 1.3f;

        protected float SpriteWidth
        {
            get { return spriteWidth * config.scale; }
        }

        List<ControlPoint> controlPoints = new List<ControlPoint>();
        List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();

        //Build
        int steps;
        /// <summary>
        /// Time gathered toward the next move of the control points. Update acts once it reaches
        /// config.freezeTime.
        /// </summary>
        float freezeTimeWaited;
        float livedTime;
        /// <summary>
        /// Cosine and sine of the bolt's angle in the XY plane, stored by Build to size the random
        /// offsets.
        /// </summary>
        float azimuthCos;
        float azimuthSin;
        /// <summary>
        /// Per-step offset along the straight line from origin to destination, set only for linear
        /// bolts.
        /// </summary>
        float stepX;
        float stepY;
        float stepZ;

        //For using this in editors
        float editorTime;

        /// <summary>
        /// A joint of the bolt that moves in a straight line from position toward destination. The
        /// squared distances record how far it has gone so the caller can tell when it has passed
        /// its target.
        /// </summary>
        public class ControlPoint
        {
            public Vector3 position;
            public Vector3 movement;
            public Vector3 destination;
            public float movedDistSq;
            public float totalDistSq;

            public ControlPoint(Vector3 origin, Vector3 destination)
            {
                Set(origin, destination);
            }

            public void Set(Vector3 origin, Vector3 dest)
            {
                position = origin;
                destination = dest;
                movedDistSq = 0f;

                // movement is the full displacement, which callers scale by a time factor each
                // move.
                movement = destination - position;
                totalDistSq = movement.sqrMagnitude;
            }
        }

        /// <summary>
        /// Set the origin and destination and call Build
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="destination"></param>
        public void TriggerLighting(Vector2 origin, Vector2 destination)
        {
            // Only x and y are replaced, and the configured z values are kept.
            config.origin = new Vector3(origin.x, origin.y, config.origin.z);
            config.destination = new Vector3(destination.x, destination.y, config.destination.z);

            Build();
        }

        /// <summary>
        /// Fire the laser! PEW PEW PEW!!!
        /// </summary>
		// provide context menu entry to trigger easily in editor
        [ContextMenu("Fire the Laser")]
        void Build()
        {
            var diff = config.destination - config.origin;

            //Calculate totalParts
            float distance = diff.magnitude;
            // Rounds distance / partsLength to the nearest whole number, with halves rounding
            // down. Distance 10 with partsLength 3 gives ceil(2.83) = 3 steps, and with
            // partsLength 4 gives ceil(2.0) = 2.
            steps = (int)Mathf.Ceil((distance / config.partsLength) - 0.5f);

            // With fewer than three steps, partsLength becomes a third of the distance and noise
            // is scaled by the same ratio. For example, distance 6 and partsLength 4 give
            // partsLength 2 and half the noise. steps keeps its old value, and the changed config
            // carries into later builds.
            if (steps < 3)
            {
                float oldPartsLength = config.partsLength;
                config.partsLength = distance / 3f;
                config.noise *= (config.partsLength / oldPartsLength);
            }

            //Reset the timer
            freezeTimeWaited = config.freezeTime + UnityEngine.Random.value * config.freezeTime;

            //Reset lifetime
            livedTime = 0f;

            // Angle of the bolt in radians, from the x and y components only.
            float diffAzimuth = Mathf.Atan2(config.destination.y - config.origin.y, config.destination.x - config.origin.x);
            azimuthCos = Mathf.Cos(diffAzimuth);
            azimuthSin = Mathf.Sin(diffAzimuth);

            switch (config.type)
            {
                case LightningEffectType.Linear:
                    CalculateLinearParams();
                    break;
                // Parabolic bolts need no precomputed step values because their points are
                // computed per index.
                case LightningEffectType.Parabolic:

                    break;
            }

            // Control points must exist before CreateSprites, which sizes the sprite list from
            // them and lays the sprites out at once.
            CreateControlPoints();
            CreateSprites();
            SetSpriteRendererOpacity(1.0f);
        }

        void SetSpriteRendererOpacity(float opacity)
        {
            for (int i = 0; i < spriteRenderers.Count; i++)
                spriteRenderers[i].color = new Color(1f, 1f, 1f, opacity);
        }

        void CalculateLinearParams()
        {
            // When steps is zero, the previous step values are left unchanged.
            if (steps > 0)
            {
                stepX = (config.destination.x - config.origin.x) / steps;
                stepY = (config.destination.y - config.origin.y) / steps;
                stepZ = (config.destination.z - config.origin.z) / steps;
            }
        }

        void CreateControlPoints()
        {
            controlPoints.Clear();
            // Both endpoints have a destination equal to their position, so they never move.
            // Interior indices 1 to steps-1 get a random start and a random target, so 4 steps
            // give 5 points and 4 segments.
            controlPoints.Add(new ControlPoint(config.origin, config.origin));

            for (int i = 1; i < steps; i++)
            {
                var position = GetRandomPositionForControlPoint(i);
                var destination = GetRandomPositionForControlPoint(i);
                controlPoints.Add(new ControlPoint(position, destination));
            }

            controlPoints.Add(new ControlPoint(config.destination, config.destination));
        }

        Vector3 GetPerfectPositionForControlPointLinear(int index)
        {
            return new Vector3(config.origin.x + index * stepX,
                                config.origin.y + index * stepY,
                                config.origin.z + index * stepZ);
        }

        Vector3 GetPerfectPositionForControlPointParabolic(int index)
        {
            // t runs from 0 at the origin to 1 at the destination.
            float t = (float)index / (float)steps;

            //Quadratic curve
            // Pc = (1-t)*(1-t)*P0 + 2*t(1-t)*P1 + t*t*P2

            //Control point
            Vector3 P1 = config.origin + ((config.destination - config.origin) * 0.5f);

            //Make the control point go higher than the endpoints
            P1.y += Mathf.Max(config.destination.z, config.origin.z);

            //Points on curve for current step
            Vector3 Pc0 = ((1 - t) * (1 - t)) * config.origin;
            Vector3 Pc1 = (2 * t) * (1 - t) * P1;
            Vector3 Pc2 = t * t * config.destination;
            Vector3 PcTotal = Pc0 + Pc1 + Pc2;

            return PcTotal;
        }

        Vector3 GetPerfectPositionForControlPoint(int index)
        {
            switch (config.type)
            {
                case LightningEffectType.Parabolic: return GetPerfectPositionForControlPointParabolic(index);
                // Any type other than Parabolic falls back to the straight line.
                case LightningEffectType.Linear: default: return GetPerfectPositionForControlPointLinear(index);
            }
        }

        Vector3 GetRandomPositionForControlPoint(int index)
        {
            //Start from the perfect position
            Vector3 position = GetPerfectPositionForControlPoint(index);

            //Offset
            float maxYOffsetAmplitude = Mathf.Abs(0.5f * config.noise * azimuthSin);
            // Horizontal offset scales with the sine and vertical offset with the cosine of the
            // bolt angle. A horizontal bolt (angle 0) therefore moves only in y, by up to noise/2
            // either way.
            float maxXOffsetAmplitude = Mathf.Abs(0.5f * config.noise * azimuthCos);
            // Each offset is spread evenly between minus and plus its amplitude.
            position.x += -maxYOffsetAmplitude + 2f * UnityEngine.Random.value * maxYOffsetAmplitude;
            position.y += -maxXOffsetAmplitude + 2f * UnityEngine.Random.value * maxXOffsetAmplitude;

            return position;
        }

        void CleanupSprites()
        {
            //Clean up
            for (int i = 0; i < spriteRenderers.Count; i++)
            {
                // Entries may already be destroyed, and Unity's null comparison skips them.
                if (spriteRenderers[i] != null && spriteRenderers[i].gameObject != null)
                    GameObject.Destroy(spriteRenderers[i].gameObject);
            }

            spriteRenderers.Clear();
        }

        void CreateSprites()
        {
            CleanupSprites();


            // One sprite per segment between consecutive control points. The instances are not
            // parented under this object.
            for (int i = 0; i < controlPoints.Count - 1; i++)
            {
                var gameObject = GameObject.Instantiate(animatedSpritePrefab);
                spriteRenderers.Add(gameObject.GetComponent<SpriteRenderer>());
            }

            UpdateSprites();
        }

        void UpdateSprites()
        {
            //Visible steps
            float steps = config.moveSpeed * livedTime;

            //Visible step enum
            int visibleSteps = Mathf.CeilToInt(steps / config.partsLength);

            // visibleSteps shows segments from the origin outward. With moveSpeed 10, livedTime
            // 0.5 and partsLength 2, ceil(5 / 2) = 3 segments are enabled. The local steps
            // variable hides the field of the same name.
            if (controlPoints.Count > 1)
            {

                Vector3 p1 = controlPoints[0].position;

                int count = 0;
                for (int i = 1; i < controlPoints.Count; i++)
                {
                    var controlPoint = controlPoints[i];
                    Vector3 p2 = controlPoint.position;
                    // Each sprite starts where the previous one ended, so the segments form an
                    // unbroken chain.
                    UpdateSprite(spriteRenderers[count], p1, p2);
                    spriteRenderers[count].enabled = count < visibleSteps;
                    count++;
                    p1 = p2;
                }
            }
        }

        void UpdateSprite(SpriteRenderer spriteRenderer, Vector3 p1, Vector3 p2)
        {
            // Both ends are set to z 0, so z never affects the drawn sprite.
            p1.z = p2.z = 0f;
            // The x scale is the segment length divided by spriteWidth, which stretches the sprite
            // to span p1 to p2.
            var diff = (p2 - p1);
            float azimuth = Mathf.Atan2(p2.y - p1.y, p2.x - p1.x) * Mathf.Rad2Deg;
            spriteRenderer.transform.position = p1;
            spriteRenderer.transform.localEulerAngles = new Vector3(0, 0, azimuth);

            //Scale to fit length
            spriteRenderer.transform.localScale = new Vector3(diff.magnitude / (spriteWidth), config.scale, config.scale);
        }

        /// <summary>
        /// dt here is volatility times the waited time, so each point moves that fraction of its
        /// movement vector. Once the summed squared step lengths exceed totalDistSq, the point
        /// restarts from its old destination toward a new random target.
        /// </summary>
        void UpdateControlPointsAndSprites(float dt)
        {
            // Only interior points move, so index 0 and the last point stay fixed.
            for (int i = 1; i < steps; i++)
            {
                var controlPoint = controlPoints[i];
                float dx = controlPoint.movement.x * dt;
                float dy = controlPoint.movement.y * dt;
                float dz = controlPoint.movement.z * dt;

                float sqr = dx * dx + dy * dy + dz * dz;
                controlPoint.movedDistSq += sqr;

                controlPoint.position.x += dx;
                controlPoint.position.y += dy;
                controlPoint.position.z += dz;

                if (controlPoint.movedDistSq > controlPoint.totalDistSq)
                {
                    // The point jumps to its previous destination, and any overshoot is dropped.
                    controlPoint.Set(controlPoint.destination, GetRandomPositionForControlPoint(i));
                }
            }

            UpdateSprites();
        }

        bool IsRunning()
        {
            // A livedTime equal to the duration already counts as finished.
            return !(livedTime >= config.duration);
        }

        public void Update()
        {
            float dt = Time.deltaTime;
            // Outside play mode the real time since the last Update is used instead. editorTime
            // starts at 0, so the first editor frame counts all the time since startup.
            if (Application.isPlaying == false)
            {
                dt = Time.realtimeSinceStartup - editorTime;
                editorTime = Time.realtimeSinceStartup;
            }

            if (IsRunning() == false)
                return;

            livedTime += dt;
            freezeTimeWaited += dt;
            // Points move at most once per frame. freezeTime is subtracted rather than zeroed, so
            // leftover time carries over. Build starts freezeTimeWaited between freezeTime and
            // twice that, so the first move happens on the first running frame.
            if (freezeTimeWaited >= config.freezeTime)
            {
                float sum = config.volatility * freezeTimeWaited;
                UpdateControlPointsAndSprites(sum);
                freezeTimeWaited -= config.freezeTime;
            }

            // Checked again after livedTime grows, so cleanup happens on the frame the duration is
            // reached.
            if (IsRunning() == false)
            {
                controlPoints.Clear();
                CleanupSprites();
                // In edit mode the object is kept so the effect can be fired again from the
                // context menu.
                if (Application.isPlaying)
                    GameObject.Destroy(this.gameObject);
            }
        }
    }
}
