/*
 * Pop-in effect that grows the object to targetScale at a fixed Z depth. After an idle wait, it
 * flies the object to a world position while shrinking and rotating it, then destroys it on
 * arrival.
 */
using DG.Tweening;
using UnityEngine;

namespace Zeus.Views
{
    public class ShieldCollectionView : MonoBehaviour
    {
        [SerializeField] private Vector3 targetScale;
        [SerializeField] private Vector3 targetRotation;
        [SerializeField] private float bringInTime = 1.2f;
        [SerializeField] private float zPosition = -5.0f;
        [SerializeField] private float idleWaitTime = 1f;
        [SerializeField] private float dismissTime = 1.2f;

        public void BringIn(Vector3 targetWorldPosition)
        {
            transform.localScale = Vector3.zero;
            // Only Z is replaced, so the effect stays at its spawn X and Y but moves to the
            // zPosition depth.
            transform.position = new Vector3(transform.position.x, transform.position.y, zPosition);

            DOTween.To(() => { return transform.localScale; },
            x => { transform.localScale = x; }, targetScale, bringInTime)
            .SetEase(Ease.OutBack)
            .OnComplete(() =>
            {
                // Move, shrink and rotate share the same delay and duration, so all three end
                // together before the destroy.
                transform.DOMove(targetWorldPosition, dismissTime, false).SetDelay(idleWaitTime).SetEase(Ease.InOutSine).OnComplete(() =>
                {
                    Destroy(gameObject);
                });
                transform.DOScale(Vector3.zero, dismissTime).SetDelay(idleWaitTime).SetEase(Ease.InOutSine);
                transform.DORotate(targetRotation, dismissTime, RotateMode.FastBeyond360).SetDelay(idleWaitTime).SetEase(Ease.InOutSine);
            });
            // Runs alongside the scale-in tween, and both last bringInTime.
            transform.DORotate(targetRotation, bringInTime, RotateMode.FastBeyond360);
        }
    }
}
