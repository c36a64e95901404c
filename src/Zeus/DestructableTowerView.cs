/*
 * Builds a tower's visuals and drives its health, hit and pulse-flash display. BuildTowerView
 * instantiates a blue layer for a player-owned tower or a red one otherwise, parents it under this
 * emitter, and can add a VFX overlay drawn one sort order above it. Health updates go to the tower
 * layer, the overlay or both, as the options value selects. BeginFlashPulse stores a curve and
 * tint, OnFixedUpdate loops that curve each tick to scale the tint, and EndFlashPulse sets a delay
 * after which the last colour sent is black. Every call skips layers that were never built.
 */
using Zeus.Gameplay;
using Zeus.Messaging;
using UnityEngine;

namespace Zeus
{
    public class DestructableTowerView : SimEmitterView
    {
        [Header("Destructable View")]
        [SerializeField] private DestructableTowerLayer blueDestructableTowerPrefab;
        [SerializeField] private DestructableTowerLayer redDestructableTowerPrefab;
        [SerializeField] private DestructableTowerLayer vfxOverlayPrefab;
        [Space(10)]
        protected DestructableTowerLayer destructableTowerView;
        private DestructableTowerLayer vfxOverlayView;

        /// <summary>
        /// Chooses which built layers UpdateViewBasedOnHealth passes the ratio to.
        /// </summary>
        public enum UpdateHealthOptions
        {
            UpdateView,
            UpdateVfx,
            UpdateBoth
        }

        private bool isOwnedByPlayer = false;

        private bool isPulseFlashing = false;
        private bool endingPulseFlash = false;
        private float endFlashPulseTimer = 0.0f;
        private float pulseFlashAnimationTime = 0.0f;
        private Color pulseFlashTintColour = new Color();

        private AnimationCurve pulseFlashCurve = null;

        public void BuildTowerView(bool isTowerOwnedByPlayer, Material addSpriteMaterial)
        {
            isOwnedByPlayer = isTowerOwnedByPlayer;
            // The sort order comes from world height; the overlay uses this value plus one so it
            // draws above the tower.
            int towerSortOrder = MapHelper.GetSortOrderForHeight(transform.position.y);

            // With no prefab for this ownership, neither the tower nor the overlay is built.
            var destructableTowerLayer = isTowerOwnedByPlayer ? blueDestructableTowerPrefab : redDestructableTowerPrefab;
            if (destructableTowerLayer != null)
            {
                //Build Destructable Tower
                destructableTowerView = Instantiate(destructableTowerLayer);
                destructableTowerView.transform.SetParent(transform);
                destructableTowerView.transform.localScale = Vector3.one;
                destructableTowerView.transform.localPosition = destructableTowerView.TowerOffset;
                destructableTowerView.Setup(towerSortOrder, addSpriteMaterial);

                if (vfxOverlayPrefab != null)
                {
                    //Build Vfx
                    vfxOverlayView = Instantiate(vfxOverlayPrefab);
                    // Without a VfxLocator, the overlay hangs off the tower root at its own
                    // TowerOffset; with one, it sits exactly on the locator.
                    Transform vfxAttachLocation = destructableTowerView.VfxLocator == null ? destructableTowerView.transform : destructableTowerView.VfxLocator;
                    vfxOverlayView.transform.SetParent(vfxAttachLocation);
                    vfxOverlayView.transform.localScale = Vector3.one; 
                    vfxOverlayView.transform.localPosition = destructableTowerView.VfxLocator == null ? vfxOverlayView.TowerOffset : Vector3.zero;
                    vfxOverlayView.Setup(towerSortOrder + 1, addSpriteMaterial);

                }
            }
        }

        public void UpdateViewBasedOnHealth(float healthRatio, UpdateHealthOptions options)
        {
            if (destructableTowerView != null)
            {
                if (options == UpdateHealthOptions.UpdateView || options == UpdateHealthOptions.UpdateBoth)
                {
                    destructableTowerView.UpdateViewBasedOnHealth(healthRatio);
                }
            }
            if (vfxOverlayView != null)
            {
                if (options == UpdateHealthOptions.UpdateVfx || options == UpdateHealthOptions.UpdateBoth)
                {
                    vfxOverlayView.UpdateViewBasedOnHealth(healthRatio);
                }
            }
        }

        public virtual void Hit()
        {
            if(destructableTowerView != null)
            {
                // Passes ownership and both hit-flash colours so the layer receives everything it
                // needs for either side.
                destructableTowerView.Hit(isOwnedByPlayer, BLUE_HIT_FLASH, RED_HIT_FLASH);
            }
        }
        

        #region Flash Animation
        public void BeginFlashPulse(AnimationCurve curve, Color colour)
        {
            isPulseFlashing = true;
            // Restarting sets the time to zero, so the pulse begins from the start of the curve.
            pulseFlashAnimationTime = 0;
            pulseFlashTintColour = colour;

            pulseFlashCurve = curve;
        }

        public void EndFlashPulse(float delay)
        {
            endingPulseFlash = true;
            // The pulse keeps animating for this many seconds, counted down in OnFixedUpdate,
            // before it stops.
            endFlashPulseTimer = delay;
        }


        protected virtual void UpdatePulseFlash(Color colour)
        {
            if (destructableTowerView != null)
            {
                destructableTowerView.UpdatePulseFlash(colour);
            }
        }

        private float GetPulseAnimationDuration()
        {
            // The cycle length is the time of the curve's last key, so the curve needs at least
            // one key.
            return pulseFlashCurve.keys[pulseFlashCurve.keys.Length - 1].time;
        }
        #endregion
        protected void OnFixedUpdate(float deltaTime)
        {
            if (isPulseFlashing)
            {
                pulseFlashAnimationTime += deltaTime;

                float duration = GetPulseAnimationDuration();
                // Wraps by one period. For example, with duration 1.0, time 0.95 plus a 0.1 tick
                // gives 1.05, which becomes 0.05.
                if (pulseFlashAnimationTime > duration)
                {
                    pulseFlashAnimationTime -= duration;
                }

                float pulseMultiplier = pulseFlashCurve.Evaluate(pulseFlashAnimationTime);
                // Scales only RGB by the curve value and keeps alpha. For example, tint (1, 0.5,
                // 0, 1) at multiplier 0.4 gives (0.4, 0.2, 0, 1).
                Color currentPulseColour = pulseFlashTintColour * new Color(pulseMultiplier, pulseMultiplier, pulseMultiplier, 1);

                if (endingPulseFlash)
                {

                    // Counts down the delay set by EndFlashPulse; when it runs out, both flags
                    // clear and this tick sends black.
                    endFlashPulseTimer -= Time.deltaTime;
                    if (endFlashPulseTimer <= 0.0f)
                    {
                        isPulseFlashing = false;
                        endingPulseFlash = false;

                        currentPulseColour = Color.black;
                    }

                }

                // Sent on every tick while flashing, including the final black one.
                UpdatePulseFlash(currentPulseColour);
            }
        }
    }
}
