/*
 * Fills a loading bar with a progress fraction and shows a status message and a percentage label.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens {
    public class GameLoadingUI : MonoBehaviour {
        public Image ProgressBarImage;
        public TextMeshProUGUI MessageText;
        public TextMeshProUGUI PercentText;

        [PublicAPI]
        public void UpdateProgress(float progress, string message) {
            ProgressBarImage.fillAmount = progress;
            MessageText.text = message;

            // 0.456 rounds to 46%. Values outside 0..1 are clamped only in the text, so 1.2 shows
            // 100%.
            var percent = Mathf.Round(progress * 100);
            PercentText.text = Mathf.Clamp(percent, 0, 100) + "%";
        }
    }
}
