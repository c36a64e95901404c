using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Zeus.Particles;

namespace Zeus
{
    /// <summary>
    /// Swaps between the damage-stage objects of a tower and tints its sprites when it is hit.
    /// Setup sets sorting orders, activates only the first stage and sets the tint sprites to
    /// black. UpdateViewBasedOnHealth then picks the stage whose threshold fits the health ratio,
    /// switches which stage object is active and emits that stage's particles. Hit flashes the tint
    /// sprites in the owner's colour and fades them back to black. UpdatePulseFlash sets a colour
    /// directly.
    /// </summary>
    public class DestructableTowerLayer : MonoBehaviour
    {
        [Serializable]
        public class DestructableLayer
        {
            /// <summary>
            /// The health ratio at or below which this stage can be chosen. The search expects
            /// later entries to have lower thresholds.
            /// </summary>
            public float threshold;
            public GameObject layer;
        }

        [SerializeField]
        private DestructableLayer[] orderedDestructableLayers;

        [SerializeField]
        private SpriteRenderer[] tintableSpriteRenderers;

        [SerializeField]
        private Vector3 towerOffset;
        public Vector3 TowerOffset { get { return towerOffset; } }

        [SerializeField]
        private Transform vfxLocator;
        public Transform VfxLocator { get { return vfxLocator; } }

        private int currentLayer;

        private List<DG.Tweening.Tween> activeTweens = new List<DG.Tweening.Tween>();

        public void Setup(int sortingOrder, Material addSpriteMaterial)
        {
            if (orderedDestructableLayers != null)
            {
                currentLayer = 0;
                for (int i = 0; i < orderedDestructableLayers.Length; i++)
                {
                    var towerLayer = orderedDestructableLayers[i];
                    var renderers = towerLayer.layer.GetComponentsInChildren<Renderer>();
                    for (int r = 0; r < renderers.Length; r++)
                    {
                        // Only renderers left at sorting order 0 take the tower's order. Renderers
                        // already set to another value keep theirs.
                        if (renderers[r].sortingOrder == 0)
                        {
                            renderers[r].sortingOrder = sortingOrder;
                        }
                    }

                    var particleSystems = towerLayer.layer.GetComponentsInChildren<ParticleSystemContainer>();
                    for (int p = 0; p < particleSystems.Length; p++)
                    {
                        if (particleSystems[p].SortingOrder == 0)
                        {
                            particleSystems[p].SortingOrder = sortingOrder;
                        }

                        // Only stage 0, the one made active below, emits its particles during
                        // Setup.
                        if (currentLayer == i)
                        {
                            particleSystems[p].Emit();
                        }
                    }

                    towerLayer.layer.SetActive(currentLayer == i);
                }
            }

            if (tintableSpriteRenderers != null)
            {
                for (int i = 0; i < tintableSpriteRenderers.Length; i++)
                {
                    var spriteRenderer = tintableSpriteRenderers[i];
                    spriteRenderer.material = addSpriteMaterial;
                    // Black is the resting tint that Hit fades back to.
                    spriteRenderer.color = Color.black;
                }
            }
        }

        public void UpdateViewBasedOnHealth(float healthRatio)
        {
            if (healthRatio <= 0)
            {
                foreach (var spriteRenderer in tintableSpriteRenderers)
                {
                    spriteRenderer.gameObject.SetActive(false);
                }
            }

            //No window/gate destroyed layers
            if (orderedDestructableLayers == null) return;

            //Use the orderedDestructableLayers layers to find current view layer
            int newLayer = currentLayer;
            // Searching from the last stage, the first stage whose threshold is at least the ratio
            // wins. With thresholds 1.0, 0.6 and 0.3, a ratio of 0.5 picks stage 1 and a ratio of
            // 0.2 picks stage 2. If no threshold is at least the ratio, the current stage stays.
            for (int i = orderedDestructableLayers.Length - 1; i >= 0; i--)
            {
                var towerLayer = orderedDestructableLayers[i];
                if (healthRatio <= towerLayer.threshold)
                {
                    //This tower is damaged more than the current tower state 
                    newLayer = i;
                    break;
                }
            }

            //If the tower layer has changed update the tower
            if (newLayer != currentLayer)
            {
                var oldLayer = orderedDestructableLayers[currentLayer];
                oldLayer.layer.SetActive(false);
                currentLayer = newLayer;
                var layer = orderedDestructableLayers[currentLayer];

                layer.layer.SetActive(true);

                // Unlike Setup, particles here are looked up only on the stage's root object.
                var particleSystems = layer.layer.GetComponent<ParticleSystemContainerList>();
                if (particleSystems != null)
                {
                    particleSystems.Emit();
                }
            }
        }

        public void Hit(bool isOwnedByPlayer, Color playerColour, Color enemyColour)
        {
            // Fades still running from an earlier hit are killed without completing, so they stop
            // writing colour before the new flash is set.
            for (int i = 0; i < activeTweens.Count; i++)
            {
                if (activeTweens[i] != null)
                {
                    activeTweens[i].Kill(false);
                }
            }

            activeTweens.Clear();


            for (int i = 0; i < tintableSpriteRenderers.Length; i++)
            {
                var spriteRenderer = tintableSpriteRenderers[i];

                if (isOwnedByPlayer)
                {
                    // The flash keeps each sprite's current alpha, but the fade's target is opaque
                    // black.
                    spriteRenderer.color = new Color(playerColour.r, playerColour.g, playerColour.b, spriteRenderer.color.a);
                }
                else
                {
                    spriteRenderer.color = new Color(enemyColour.r, enemyColour.g, enemyColour.b, spriteRenderer.color.a);
                }

                // Each sprite waits 0.1 s and then fades to black over 0.2 s.
                var tween = DG.Tweening.DOTween.To(() => spriteRenderer.color,
                        x => spriteRenderer.color = x,
                        Color.black, 0.2f)
                        .SetDelay(0.1f);
                activeTweens.Add(tween);
            }
        }

        public void UpdatePulseFlash(Color colour)
        {
            for (int i = 0; i < tintableSpriteRenderers.Length; i++)
            {
                var spriteRenderer = tintableSpriteRenderers[i];
                // The colour is set without killing hit fades, which keep writing their own colour
                // while they run.
                spriteRenderer.color = colour;
            }
        }
    }
}
