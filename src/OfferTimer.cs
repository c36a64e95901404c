/*
 * Shows a countdown for an offer. initialise stores the end time, and each frame Update measures
 * the time left against server time and writes it through the localisation key keyText.
 */
using System;
using TMPro;
using UnityEngine;
using WyrmTale;

public class OfferTimer:MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI timerText;
    [SerializeField] private string keyText;

    private DateTime endTime;

    /// <summary>
    /// In the editor, falls back to the first child text component when none is assigned.
    /// </summary>
    private void OnValidate()
    {
        if(timerText == null)
        {
            timerText = GetComponentInChildren<TextMeshProUGUI>();
        }
    }

    public void initialise(DateTime offerEndTime)
    {
        endTime = offerEndTime;
    }

    void Update()
    {
        TimeSpan timeDif = endTime - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
        int t = (int)(timeDif.TotalMinutes / 10d);

        bool offerExpired = timeDif.TotalMinutes < 1 && timeDif.TotalSeconds > 0;

        string timerTextFormat = "{0}";
        // Once the end time has passed, the literal "{0}" is passed as the argument instead of a
        // formatted time.
        if (timeDif.TotalSeconds > 0)
        {
            timerTextFormat = LocalisationManager.Instance.MakeTime(timeDif);
        }

        timerText.text = LocalisationManager.Instance.LookupString(keyText, timerTextFormat);;
    }
}
