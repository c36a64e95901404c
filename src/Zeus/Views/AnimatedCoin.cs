/*
 * Moves a UI coin along a quadratic curve from one transform to another using DOTween. A tweened
 * parameter runs from 0 to 1 over the duration. Each step places the coin on a curve whose control
 * point lies percentage of the way along the straight line and height units above it. The coin is
 * hidden until the delay ends and shown when the tween starts. Optional callbacks fire at start
 * and at completion.
 */
using System;
using DG.Tweening;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace Zeus.Views
{
    public class AnimatedCoin : MonoBehaviour
    {
        private const float Z_DEPTH = -200f;

        private Vector3 startPosition;
        private Vector3 targetPosition;
        private float parabolicMidpointPercentage;
        private float parabolicMidpointHeight;
        private float tweenPositionTime;

        public void AnimateTo(
            Transform from, 
            Transform to, 
            float duration, 
            float delay, 
            float percentage = 0.5f, 
            float height = 1f, 
            Action onStart = null, 
            Action onComplete = null
            )
        {
            this.startPosition = from.position;
            this.targetPosition = to.position;
            this.parabolicMidpointPercentage = percentage;
            this.parabolicMidpointHeight = height;
            // Resetting to 0 makes a repeated call restart the curve from its beginning.
            tweenPositionTime = 0;
            RectTransform rt = transform as RectTransform;
            rt.localPosition = new Vector3(rt.localPosition.x, rt.localPosition.y, Z_DEPTH);
            gameObject.SetActive(false);
            
            float durationEaseTime = duration * 0.1f;
            DOTween.To(()=> tweenPositionTime, (x) => {
                tweenPositionTime = x;
                // Strength 1 applies the full midpoint height.
                this.transform.position = GetPositionAtTime(tweenPositionTime, 1f);
            }, 1f, duration).SetDelay(delay).OnStart(()=>
            {
                this.gameObject.SetActive(true);
                onStart?.Invoke();
            }).OnComplete(()=>
            {
                onComplete?.Invoke();
            });
        }

        private Vector3 GetPositionAtTime(float t, float strength = 1f)
        {
            // For example, start (0,0,0), target (4,0,0), percentage 0.5 and height 1 give control
            // point (2,1,0). At t = 0.5 this yields 0.5·(2,1,0) + 0.25·(4,0,0) = (2,0.5,0), so the
            // arc peaks at half the given height.
            Vector3 parabolicMidpoint = Vector3.Lerp(startPosition, targetPosition, parabolicMidpointPercentage);
            parabolicMidpoint.y += (parabolicMidpointHeight * strength);
            Vector3 quadPointOne = ((1.0f-t) * (1.0f-t) * startPosition);
            Vector3 quadPointTwo = (2.0f * t * (1.0f-t) * parabolicMidpoint);
            Vector3 quadPointThree = (t * t * targetPosition);
            return quadPointOne + quadPointTwo + quadPointThree;
        }
    }
}
