using System;
using UnityEngine;

/// <summary>
/// The gameplay camera: keeps the battlefield's width on screen whatever the screen's aspect (the orthographic size
/// follows the aspect), plays the intro zoom and the outro, and shakes on impacts.
/// </summary>
[RequireComponent(typeof(Camera))]
public class ScaleWithCamera : MonoBehaviour
{
    [Header("Field of view")]
    [SerializeField] private float designWidth = 20.8f;     // world units the battlefield needs across the screen
    [SerializeField] private float minOrthographicSize = 5.2f;

    [Header("Intro / outro")]
    [SerializeField] private float introZoomFrom = 1.25f;   // the intro starts zoomed out by this factor
    [SerializeField] private float introDuration = 1.6f;
    [SerializeField] private float outroZoomTo = 1.1f;
    [SerializeField] private float outroDuration = 1f;

    [Header("Shakes")]
    [SerializeField] private float smallShakeMagnitude = 0.08f;
    [SerializeField] private float smallShakeDuration = 0.25f;
    [SerializeField] private float clashShakeMagnitude = 0.25f;
    [SerializeField] private float clashShakeDuration = 0.5f;

    public event Action OnIntroEnded;

    private Camera cam;
    private Vector3 restPosition;
    private float shakeTimeLeft;
    private float shakeDuration;
    private float shakeMagnitude;

    private float zoom = 1f;
    private float zoomFrom = 1f;
    private float zoomTo = 1f;
    private float zoomTime;
    private float zoomDuration;
    private bool introRunning;

    public float orthographicSize { get { return cam != null ? cam.orthographicSize : 0f; } }

    private void Awake()
    {
        cam = GetComponent<Camera>();
        restPosition = transform.localPosition;
    }

    private float BaseOrthographicSize()
    {
        float aspect = cam != null && cam.aspect > 0f ? cam.aspect : (float) Screen.width / Mathf.Max(1, Screen.height);
        if (aspect <= 0f)
        {
            return minOrthographicSize;
        }
        return Mathf.Max(minOrthographicSize, designWidth * 0.5f / aspect);
    }

    private void LateUpdate()
    {
        if (zoomDuration > 0f)
        {
            zoomTime += Time.deltaTime;
            float t = Mathf.Clamp01(zoomTime / zoomDuration);
            zoom = Mathf.Lerp(zoomFrom, zoomTo, t);
            if (t >= 1f)
            {
                zoomDuration = 0f;
                if (introRunning)
                {
                    EndIntro();
                }
            }
        }

        if (cam != null)
        {
            cam.orthographicSize = BaseOrthographicSize() * zoom;
        }

        Vector3 offset = Vector3.zero;
        if (shakeTimeLeft > 0f)
        {
            shakeTimeLeft -= Time.deltaTime;
            float strength = shakeMagnitude * Mathf.Clamp01(shakeTimeLeft / shakeDuration);
            offset = new Vector3(UnityEngine.Random.Range(-1f, 1f) * strength, UnityEngine.Random.Range(-1f, 1f) * strength, 0f);
        }
        transform.localPosition = restPosition + offset;
    }

    private void ZoomTo(float from, float to, float duration)
    {
        zoomFrom = from;
        zoomTo = to;
        zoomTime = 0f;
        zoomDuration = duration;
        zoom = duration > 0f ? from : to;
    }

    private void Shake(float magnitude, float duration)
    {
        // a stronger shake wins over a weaker one still running
        if (shakeTimeLeft > 0f && shakeMagnitude > magnitude)
        {
            return;
        }
        shakeMagnitude = magnitude;
        shakeDuration = Mathf.Max(0.01f, duration);
        shakeTimeLeft = shakeDuration;
    }

    private void EndIntro()
    {
        introRunning = false;
        if (OnIntroEnded != null)
        {
            OnIntroEnded();
        }
    }

    /// <summary>A short shake; intensity scales it (a deployed hero's landing passes its delay as intensity).</summary>
    public void TriggerSmallShake(float intensity = 1f)
    {
        Shake(smallShakeMagnitude * (intensity > 0f ? intensity : 1f), smallShakeDuration);
    }

    /// <summary>The strong shake when the two islands clash in the intro.</summary>
    public void TriggerClashShake()
    {
        Shake(clashShakeMagnitude, clashShakeDuration);
    }

    /// <summary>The intro: zoom in from afar onto the battlefield; OnIntroEnded fires at the end.</summary>
    public void TriggerIntro()
    {
        introRunning = true;
        ZoomTo(introZoomFrom, 1f, introDuration);
    }

    /// <summary>No intro (rejoining): the camera is set at once and the intro counts as ended.</summary>
    public void TriggerSkipIntro()
    {
        introRunning = true;
        ZoomTo(1f, 1f, 0f);
        EndIntro();
    }

    /// <summary>The outro at game over: a slow zoom out.</summary>
    public void TriggerOutro()
    {
        introRunning = false;
        ZoomTo(zoom, outroZoomTo, outroDuration);
    }
}
