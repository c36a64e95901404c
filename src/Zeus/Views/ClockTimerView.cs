/*
 * Animated countdown clock. BringIn plays a sound and scales the clock up. It then fills the clock
 * from its current progress to 1, tints it to black, shrinks it and destroys the object. Setting
 * CurrentProgress drives both the fill image and a full sweep of the hand. Setting TintColour
 * recolours every tint image.
 */
using DG.Tweening;
using Fabric;
using UnityEngine;
using UnityEngine.UI;

namespace Zeus.Views
{
    [ExecuteInEditMode]
    public class ClockTimerView : MonoBehaviour
    {
        [SerializeField] private Image fillImage;
        [SerializeField] private RectTransform clockHand;
        [SerializeField] private Image[] tintImages;

        public float CurrentProgress
        {
            get => progress;
            set
            {
                progress = value;

                if (fillImage != null)
                {
                    fillImage.fillAmount = progress;
                }

                if (clockHand != null)
                {
                    // A negative Z angle turns the hand clockwise. Example: progress 0.25 gives
                    // -90 degrees, a quarter turn.
                    clockHand.localEulerAngles = new Vector3(0f, 0f, -360f * progress);
                }
            }
        }

        public Color TintColour
        {
            get => tintColor;
            set
            {
                tintColor = value;

                for (int i = 0; i < tintImages.Length; i++)
                {
                    tintImages[i].color = tintColor;
                }
            }
        }

        private float progress;
        private Color tintColor = Color.white;

        [SerializeField] private string timerSFX = "ui_countdown";

        public void BringIn(float duration = 1.0f)
        {
            EventManager.Instance.PostEvent(timerSFX);
            // The scale-in uses this 0.3 s out of the duration, and the fill gets the rest.
            // Example: a duration of 1.0 leaves a 0.7 s fill.
            float inOutDelay = 0.3f;
            DOTween.To(() => { return transform.localScale; }, x => { transform.localScale = x; }, Vector3.one, inOutDelay)
                .SetEase(Ease.OutBack)
                .OnComplete(() =>
                {
                    DOTween.To(() => { return CurrentProgress; }, x => { CurrentProgress = x; }, 1.0f, duration - inOutDelay)
                        .OnComplete(() =>
                        {
                            TintColour = Color.white;
                            // The tint fade lasts 0.4 s and the shrink is delayed by 0.4 s, so the
                            // clock shrinks only after the tint ends. The object is destroyed when
                            // the shrink finishes.
                            DOTween.To(() => { return TintColour; }, x => { TintColour = x; }, Color.black, 0.4f);
                            DOTween.To(() =>
                            {
                                return transform.localScale;
                            },
                            x =>
                            {
                                transform.localScale = x;
                            },
                            Vector3.zero, inOutDelay).SetEase(Ease.InBack).SetDelay(0.4f)
                            .OnComplete(() =>
                            {
                                Object.Destroy(gameObject);
                            });
                        });
                });
        }
    }
}
