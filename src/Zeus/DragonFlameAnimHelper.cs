/*
 * Forwards the dragon model's swoop-finished, wing-flap and growl events to the callbacks stored
 * by Init. Init also picks the blue material for the own faction and red otherwise. An event that
 * arrives before Init, or whose callback is null, does nothing.
 */
using System;
using UnityEngine;

namespace Zeus
{
    public class DragonFlameAnimHelper : MonoBehaviour
    {
        [SerializeField] private SkinnedMeshRenderer meshRenderer;
        [SerializeField] private Material RedMaterial;
        [SerializeField] private Material BlueMaterial;

        private Action onSwoopAnimationFinished;
        private Action onWingFlapped;
        private Action onGrowl;

        public void Init(Action onSwoopAnimationFinished, Action onWingFlapped, Action onGrowl, bool ownFaction) {
            this.onSwoopAnimationFinished = onSwoopAnimationFinished;
            this.onWingFlapped = onWingFlapped;
            this.onGrowl = onGrowl;
            // The renderer must be assigned, or setting the material fails.
            meshRenderer.material = ownFaction ? BlueMaterial : RedMaterial; ;
        }

        public void OnSwoopDownAnimationFinished() {
            onSwoopAnimationFinished?.Invoke();
        }

        public void OnWingFlapped() {
            onWingFlapped?.Invoke();
        }

        public void Growl() {
            onGrowl?.Invoke();
        }
    }
}
