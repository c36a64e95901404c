/*
 * Shows a tutorial progress popup. Start sets the bar to InformedStep/NumSteps and takes the step
 * text as a format string, then Animate waits and grows the bar by about one step. Afterwards,
 * Animate increments the controller's InformedStep, waits again and closes the popup, which Close
 * destroys.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tutorial;

public class TutorialProgressPopup : AbstractPopupController
{
    public Image ProgressFill = null;
    public TextMeshProUGUI StepIndicator = null;
    public float PreAnimateTime = 1.0f;
    public float ProgressAnimateTime = 1.0f;
    public float PostAnimateTime = 1.0f;

    string IndicatorFormat = string.Empty;
    /// <summary>
    /// One step as a fraction of the bar; for example, NumSteps of 4 gives 0.25.
    /// </summary>
    float ProgressDelta = 0.0f;
    float Progress = 0.0f;

    void Start()
    {
        // Float division, so step 1 of 4 gives 0.25.
        Progress = (float)TutorialController.Instance.InformedStep / TutorialController.Instance.NumSteps;
        ProgressDelta = 1.0f / TutorialController.Instance.NumSteps;
        if (ProgressFill != null)
        {
            ProgressFill.fillAmount = Progress;
        }
        if (StepIndicator != null)
        {
            // The label's prefab text serves as the format, with {0} for the step and {1} for the
            // total.
            IndicatorFormat = StepIndicator.text;
            StepIndicator.text = string.Format(IndicatorFormat, TutorialController.Instance.InformedStep, TutorialController.Instance.NumSteps);
        }

        StartCoroutine(Animate());
    }

    IEnumerator Animate()
    {
        yield return new WaitForSeconds(PreAnimateTime);
        float time = ProgressAnimateTime;
        while (time > 0.0f)
        {
            time -= Time.deltaTime;
            // Progress grows by ProgressDelta per second, so it adds exactly one step only when
            // ProgressAnimateTime is 1 second.
            Progress += ProgressDelta * Time.deltaTime;
            if (ProgressFill != null)
            {
                ProgressFill.fillAmount = Progress;
            }

            if (StepIndicator != null)
            {
                // The shown step stays at InformedStep until time drops to 0 or below, when it
                // truncates to the next step.
                StepIndicator.text = string.Format(IndicatorFormat, (int)(TutorialController.Instance.InformedStep + (1.0f - time)), TutorialController.Instance.NumSteps);
            }

            yield return new WaitForEndOfFrame();
        }

        if (StepIndicator != null)
        {
            // The pre-increment writes back to TutorialController, so each popup advances
            // InformedStep by one, and the label shows the new value.
            StepIndicator.text = string.Format(IndicatorFormat, ++TutorialController.Instance.InformedStep, TutorialController.Instance.NumSteps);
        }

        yield return new WaitForSeconds(PostAnimateTime);

        CloseButtonPressed();

        yield break;
    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    public override void SetInteractive(bool isInteractive)
    {
    }
}
