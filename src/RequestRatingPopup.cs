/*
 * Popup that asks the player to rate the game. QueuePopup sets a static flag, and CheckIfPopupDue
 * later launches the popup and clears the flag. Any answer or close writes the
 * "HasBeenPromptedToRate" preference, which HasRespondedToPopup reads. The close option is held
 * back for three seconds. Static helpers read the OS version from SystemInfo.operatingSystem and
 * compare it with a dotted target version.
 */
using UnityEngine;
using System.Collections;

public class RequestRatingPopup : AbstractPopupController
{
    private static bool InvokePopup = false;
    private const string prefabPath = "UIScreensTemp/Popup/RequestReviewPopup";
    public GameObject CloseButton;
    public static RequestRatingPopup Launch()
    {
        var clone = Instantiate(Resources.Load<RequestRatingPopup>(prefabPath));
        clone.RevealCloseButton();
        clone.CanExitWithNoResponse = true;
        // Launch sets the flag itself, and CheckIfPopupDue clears it right after calling Launch.
        InvokePopup = true;
        return clone;
    }

    public void RevealCloseButton()
    {
        StartCoroutine(ShowCloseButton());
    }

    IEnumerator ShowCloseButton()
    {
        CloseButton.SetActive(false);
        yield return new WaitForSeconds(3);
        CloseButton.SetActive(true);
    }

    public enum CompareOutcome
    {
        Failed,
        Equal,
        Earlier,
        Later
    }

    const string GOOGLE_STORE_URL = "https://play.google.com/store/apps/details?id=YOUR_GOOGLE_PLAY_APP_ID";
    const string GOOGLE_ID = "YOUR_GOOGLE_PLAY_APP_ID";
    const string APPLE_ID = "YOUR_APPLE_APP_ID";

    /// <summary>
    /// A positive answer opens the store page for the app id. A negative answer opens
    /// TellUsWhyPopup after this popup closes. Both record the response and send a RateGame
    /// analytics event.
    /// </summary>
    public void OnRatePressed(bool response)
    {
        if (response)
        {
            RegisterResponse(response);
            Application.OpenURL("market://details?id="+GOOGLE_ID);

            LogAnalytics(response);
            CloseButtonPressed();
        }
        else
        {
            RegisterResponse(response);
            LogAnalytics(response);
            CloseButtonPressed();

            TellUsWhyPopup newPopup = TellUsWhyPopup.Launch();
            PopupManager.LaunchPopup(newPopup, false);
        }
    }

    void LogAnalytics(bool outcome)
    {
        MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Metagame.RateGame(outcome), null);
    }

    public void OnStartup()
    {
        StartCoroutine(ShowClose());
    }
  
    /// <summary>
    /// For those three seconds, both the close button and exiting without a response are disabled.
    /// </summary>
    public IEnumerator ShowClose()
    {
        CloseButton.SetActive(false);
        CanExitWithNoResponse = false;
        yield return new WaitForSeconds(3);
        CanExitWithNoResponse = true;
        CloseButton.SetActive(true);
    }

    public static bool HasRespondedToPopup()
    {
        return PlayerPrefsHelper.ReadBool("HasBeenPromptedToRate", false);
    }

    /// <summary>
    /// Writes true whatever the response is, and saves the preferences at once so the answer is
    /// kept even if the app quits.
    /// </summary>
    private static void RegisterResponse(bool response)
    {
        PlayerPrefsHelper.WriteBool("HasBeenPromptedToRate", true);
        PlayerPrefs.Save();
    }

    public static void QueuePopup()
    {
        InvokePopup = true;
    }

    public static bool CheckIfPopupDue()
    {
        if (InvokePopup)
        {
            RequestRatingPopup newPopup = RequestRatingPopup.Launch();
            if(newPopup != null)
            {
                newPopup.OnStartup();
                PopupManager.LaunchPopup(newPopup, false);
            }
            InvokePopup = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Every close marks the player as prompted, so an answer that already called RegisterResponse
    /// writes the same value again.
    /// </summary>
    public override void CloseButtonPressed()
    {
        RegisterResponse(false);
        base.CloseButtonPressed();
    }

    /// <summary>
    /// Takes the text after "OS " and parses it as a single float. Any failure returns -1: for
    /// example "14.2" gives 14.2, while "14.2.1" does not parse and gives -1.
    /// </summary>
    static float getIOSVersion(string requiredDevice = "")
    {
        float fVersion = -1;

        string os = SystemInfo.operatingSystem;
        if (os.Contains(requiredDevice + " OS"))
        {
            string version = os.Split(new string[] { "OS " }, System.StringSplitOptions.None)[1];

            if (!float.TryParse(version, out fVersion))
            {
                fVersion = -1;
            }
        }
        
        return fVersion;
    }

    /// <summary>
    /// Splits a dotted version such as "14.2.0" into segments for the array overload.
    /// </summary>
    public static CompareOutcome CompareVersionNumberWithOS(string targetVersionNumber)
    {
        string[] versionNumberSplit = targetVersionNumber.Split('.');

        return CompareVersionNumberWithOS(versionNumberSplit);
    }

    /// <summary>
    /// Compares segments from left to right. Later means the target is above the OS version,
    /// Earlier means it is below, and Failed means a segment did not parse or no " OS" was found.
    /// For an OS version of 14.2: target 15 gives Later, 14 gives Earlier, and 14.2.0 gives Equal.
    /// </summary>
    public static CompareOutcome CompareVersionNumberWithOS(string[] targetVersionNumber)
    {
        string os = SystemInfo.operatingSystem;
        if (os.Contains(" OS"))
        {
            string version = os.Split(new string[] { "OS " }, System.StringSplitOptions.None)[1];

            string[] versionSplit = version.Split('.');

            for (int i = 0; i < targetVersionNumber.Length; i++)
            {
                if (i < versionSplit.Length)
                {
                    int targetInt;
                    int versionInt;
                    if (int.TryParse(targetVersionNumber[i], out targetInt) && int.TryParse(versionSplit[i], out versionInt))
                    {
                        if(targetInt == versionInt)
                        {
                            continue;
                        }
                        else
                        {
                            if(targetInt > versionInt)
                            {
                                return CompareOutcome.Later;
                            }
                            else
                            {
                                return CompareOutcome.Earlier;
                            }
                        }
                    }
                    else
                    {
                        return CompareOutcome.Failed;
                    }
                }
                else
                {
                    break;
                }
                
            }

            // Previous loop did not determine a result, check whether the core version segments match
            if (targetVersionNumber.Length > versionSplit.Length)
            {
                for (int i = versionSplit.Length; i < targetVersionNumber.Length; i++)
                {
                    // Extra target segments count as equal only if they are the literal string
                    // "0", so "00" counts as Later.
                    if (targetVersionNumber[i] != "0")
                    {
                        return CompareOutcome.Later;
                    }
                }

                // Only extra segments on the target string were zero, they are a match
                return CompareOutcome.Equal;
            }
            else if(targetVersionNumber.Length < versionSplit.Length)
            {
                // A shorter target whose segments all matched, such as 14 against 14.2, counts as
                // Earlier than the OS version.
                return CompareOutcome.Earlier;
            }
            else
            {
                return CompareOutcome.Equal;
            }
        }

        return CompareOutcome.Failed;
    }
}
