/*
 * Loading screen whose progress bar eases toward the latest reported progress instead of jumping
 * to it.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    public class LoadingUI : MonoBehaviour
    {
        public Image ProgressBarImage;
        public Text MessageText;
        public Text PercentText;
        public GameObject Backgroud;

        public float currentProgress;
        public float expectedProgress;
        public float percentPerSecond = 0.1f; //Max percent we allow the progress bar to animate at, per second

        [PublicAPI]
        public void UpdateProgress(float progress, string message)
        {
            MessageText.text = message;
            expectedProgress = progress;
        }

        private void Awake()
        {
            Backgroud.SetActive(true);
        }

        private void Update()
        {
            // The bar only moves forward; a reported progress lower than the shown value is
            // ignored.
            if (expectedProgress > currentProgress) 
            {
                // The bar advances at most percentPerSecond per second and is capped at the
                // target; at 0.1 per second, going from 0 to 0.5 takes five seconds.
                currentProgress = Mathf.Min(currentProgress + percentPerSecond * Time.deltaTime, expectedProgress);
                ProgressBarImage.fillAmount = currentProgress;
                var percent = Mathf.Round(currentProgress * 100F);
                // The shown percentage is rounded and clamped to the 0 to 100 range.
                PercentText.text = Mathf.Clamp(percent, 0, 100) + "%";
            }
        }
    }
}
