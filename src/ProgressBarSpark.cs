/*
 * Slides a spark effect along a bar's width to its fill point, starting it on the first update;
 * StopEffect halts it.
 */
using UnityEngine;

public class ProgressBarSpark : MonoBehaviour
{
    [SerializeField]
    RectTransform Bar;
    [SerializeField]
    ParticleSystem Spark;

    public void UpdateEffectPosition(float fillAmount)
    {
        Rect barRect = Bar.rect;
        Vector3 position = transform.localPosition;
        // For example, xMin -100, width 200 and fill 0.25 give x = -50; the fill is clamped to
        // 0–1.
        position.x = barRect.xMin + barRect.width * Mathf.Clamp01(fillAmount);
        transform.localPosition = position;

        if (!Spark.isPlaying)
        {
            Spark.Play();
        }
    }

    public void StopEffect()
    {
        Spark.Stop();
    }
}
