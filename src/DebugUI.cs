/*
 * Shows a running frame-rate readout. Start applies targetFPS and hides the label when
 * EPSBuildSettings.AnalyticsProduction is set. Otherwise Update feeds UpdateFPS every frame, and
 * UpdateFPS averages the samples and rewrites the label every updateInterval seconds.
 */
using UnityEngine;
using ZALVATIA;
using TMPro;


public class DebugUI : MonoBehaviour {

	[SerializeField] private TextMeshProUGUI fpsText;

	private float accum = 0;
	private int frames = 0;
	/// <summary>
	/// Starts at 0, so the first call to UpdateFPS already ends an interval and writes a one-frame
	/// average.
	/// </summary>
	private float timeleft;
	[SerializeField] private float updateInterval = 0.5F;
	[SerializeField] private int targetFPS = 60;

	private string redFormat = "<color=#FF0000>{0:F2}/{1:F2}";
	private string greenFormat = "<color=#00FF00>{0:F2}/{1:F2}";


	void Start () {
		Application.targetFrameRate = targetFPS;

		if (EPSBuildSettings.AnalyticsProduction) {
			fpsText.gameObject.SetActive(false);
		}
	}


	void Update() {
			
			if (!EPSBuildSettings.AnalyticsProduction) {
					UpdateFPS();
			}
	}

    void UpdateFPS()
    {
        timeleft -= Time.deltaTime;
        // Adds this frame's instantaneous rate scaled by timeScale; at deltaTime 0.02 and
        // timeScale 1 that adds 50.
        accum  += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if( timeleft <= 0.0 )
        {
            // display two fractional digits (f2 format)
            float fps = accum/frames;
            string format = System.String.Format(fps < 50 ? redFormat : greenFormat, fps, Application.targetFrameRate);

            if (fpsText != null)
            {

                fpsText.text = format;
            }

            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;
        }
    }
}
