/*
 * Bridges the game to Amplitude analytics and keeps local session accounting, in-app time and
 * onboarding idle tracking. Session start, end and count are stored in PlayerPrefs as Unix
 * seconds. StartSession either resumes a session that ended under fifteen minutes ago or sends an
 * account event for the previous one and resets per-provider ad counters, which the Record methods
 * then update and persist. Focus, pause and quit handlers do nothing until SetFirstLaunch has run,
 * which StartSession(true) does. LoadData applies a server-delivered event configuration, and Send
 * filters events by kind and sample rate before logging them; funnel events must pass through
 * SendFunnelEvent so each step is sent once.
 */
using UnityEngine;
using Zeus.UI;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using LitJson;
using System;
using System.Collections;
using log4net;

public class Analytics : MonoSingletonAuto<Analytics>
{
    private static readonly log4net.ILog logger = LogManager.GetLogger(typeof(Analytics));

    /// <summary>
    /// Set by SetFirstLaunch; until then the focus, pause and quit handlers return early, so no
    /// session bookkeeping happens before the first StartSession(true).
    /// </summary>
    private bool firstLaunchCleared;

    #region OnboardingPulse
    /// <summary>
    /// Both thresholds are in seconds, come from LoadData, and leave their event disabled while
    /// zero.
    /// </summary>
    private float OnboardingPostIdleTime; //sent when you return from idledeck with the first interaction
    private float OnboardingIdlePulseTime; //sent regularly when you are in idledeck state

    /// <summary>
    /// UTC moment focus was lost, compared against on regaining focus.
    /// </summary>
    private DateTime LostFocus;

    public string AdvertisingID = null;
    public bool TrackingEnabled = false;
    /// <summary>
    /// Seconds since the last touch; Update adds frame time while idle and resets it to zero on any
    /// touch.
    /// </summary>
    public double OnboardingTime { get; private set; }

    #endregion

    public Analytics()
    {
        // Starting with an empty object lets ClearResponse and the Try methods work before any
        // response has been retained.
        Response = new JsonData();
    }

    private static string APIKey
    {
        get
        {
            //Use prod key in prod
            if (ZALVATIA.EPSBuildSettings.AnalyticsProduction)
                return "AMPLITUDE_PRODUCTION_API_KEY"; //Production key
            else
                return "AMPLITUDE_TEST_API_KEY"; //Test key
        }
    }

    private static string APISecret
    {
        get
        {
            //Use prod key in prod
            if (ZALVATIA.EPSBuildSettings.AnalyticsProduction)
                return "AMPLITUDE_PRODUCTION_API_SECRET";
            else
                return "AMPLITUDE_TEST_API_SECRET";
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (!firstLaunchCleared)
            return;

        if (hasFocus)
        {
            // Only absences over 15 minutes start a new session here; StartSession then makes its
            // own gap check against the stored end time.
            if (DateTime.UtcNow - LostFocus > TimeSpan.FromMinutes(15))
            {
                StartSession(false);
            }
        }
        else
        {
            LostFocus = DateTime.UtcNow;
        }
    }

    #region InAppTime

    private const string InAppTimeKey = "Analytics::InAppTime"; //Player pref of TimeSpan
    private float SessionInAppTime; //The last recorded touch, from session start. Updated in GetInAppTime

    /// <summary>
    /// Adds the time since the last cached point to the stored total. With 10 minutes stored,
    /// SessionTime 125.5 and SessionInAppTime 100, the delta is 25.5 s, giving 10:25.5. With cache
    /// true the total is written back and the cached point moves to now, so the same interval is
    /// never added twice; with cache false the estimate is returned without saving.
    /// </summary>
    public TimeSpan GetInAppTime(bool cache = true)
    {
        //Load the existing time stored in preferences
        TimeSpan time = PlayerPrefsHelper.ReadTimeSpan(InAppTimeKey, default(TimeSpan));

        //As we aren't caching time when the player is doing something in game, we need to figure out how long has passed after the last input "event" (i.e pinch/drag)
        float currentTime = SessionTime; //Total time spent in current running session
        float timeDeltaSinceLastEvent = currentTime - SessionInAppTime; //How long has elapsed between the last event and right now

        //Convert payload to TimeSpan
        int delta = (int)timeDeltaSinceLastEvent;
        // Whole seconds plus the fractional part as milliseconds: 25.5 becomes 25 s and 500 ms.
        TimeSpan diff = new TimeSpan(0, 0, 0, delta, (int)((timeDeltaSinceLastEvent - delta) * 1000));

        //Add the total
        time = time.Add(diff);

        if (cache)
        {
            PlayerPrefsHelper.WriteTimeSpan(InAppTimeKey, time);
            SessionInAppTime = currentTime;
        }

        return time;
    }

    #endregion

    public float SessionTime
    {
        // Real time since startup is unaffected by Time.timeScale, so paused gameplay still
        // counts.
        get { return Time.realtimeSinceStartup; }
    }

    #region ImplementsAnalyticsPlatform
    public string Type
    {
        get
        {
            return "amplitude";
        }
    }

    public JsonData Response { get; private set; }


    public void ClearResponse()
    {
        Response.Clear();
    }

    /// <summary>
    /// A null response clears the current one instead of being stored, keeping Response non-null.
    /// </summary>
    public void RetainResponse(JsonData response)
    {
        if (response != null)
        {
            Response = response;

        }
        else
        {
            Response.Clear();
        }
    }

    /// <summary>
    /// Reads cnvRa, cnvEr, actsuc, cnvFi and cnvCur in that order and returns false at the first
    /// missing key or an unparsable rate, leaving ref values read before that point already
    /// assigned. When every key is present, the result is the boolean in cnvCur.
    /// </summary>
    public bool TryGetResponseVariables(ref string file, ref int errorCode, ref float rate, ref bool actionSuccess)
    {
        if (Response == null)
        {
            return false;
        }

        if (!Response.IsObject)
        {
            return false;
        }

        IDictionary asObject = Response;
        if (asObject == null)
        {
            return false;
        }

        if (!asObject.Contains("cnvRa"))
        {
            return false;
        }

        //Unpack conversion rate
        JsonData cnvRa = (JsonData)asObject["cnvRa"];
        // The rate must arrive as a JSON string holding the number, since it is cast to string
        // before parsing.
        if (!float.TryParse((string)cnvRa, out rate))
        {
            return false;
        }

        if (!asObject.Contains("cnvEr"))
        {
            return false;
        }

        //Unpack Error Code
        JsonData cnvEr = (JsonData)asObject["cnvEr"];
        errorCode = (int)cnvEr;

        if (!asObject.Contains("actsuc"))
        {
            return false;
        }
        JsonData actsuc = (JsonData)asObject["actsuc"];
        actionSuccess = (bool) actsuc;

        if (!asObject.Contains("cnvFi"))
        {
            return false;
        }

        //Unpack File Data
        JsonData cnvFi = (JsonData)asObject["cnvFi"];
        file = (string)cnvFi;

        if (!asObject.Contains("cnvCur"))
        {
            return false;
        }

        JsonData cnvCur = (JsonData)asObject["cnvCur"];
        return (bool)cnvCur;
    }

    public void SetFirstLaunch()
    {
        firstLaunchCleared = true;
    }
    #endregion


    //Use this to GetResponse vars
    public bool TryGetResponseVaraible<T>(string key, ref object result)
    {
        T test = default(T);
        if (Response == null)
        {
            return false;
        }

        if (!Response.IsObject)
        {
            return false;
        }

        IDictionary asObject = Response;
        if (asObject == null)
        {
            return false;
        }

        // Returns true only when Response is a JSON object containing the key.
        if (!asObject.Contains(key))
        {
            return false;
        }
        return true;
    }

    Zeus.UI.UIManager UIManager;

    public Zeus.UI.UIManager getUIManager()
    {
        if (UIManager == null)
        {
            // Searched for while the cached reference is null and reused once found.
            UIManager = FindObjectOfType<Zeus.UI.UIManager>();
        }

        return UIManager;
    }

    //Sends a player_action Onboarding event on input after idling, and pulse events while idle
    public void Update()
    {
        //Reset OnboardingTime if we did something in the game
        if (Input.touchCount > 0)
        {
            //If the event fires in time enough to not have expired
            //Only way for it to be valid is to not have been registered too early
            if (OnboardingPostIdleTime > 0 && OnboardingPostIdleTime <= this.OnboardingTime)
            {
                // The player_action event needs a positive threshold and an idle time that has
                // reached it: with a threshold of 30, touching after 45 idle seconds sends it,
                // touching after 10 does not. Screen history is attached when a UI manager exists.
                Send(AnalyticsEvents.Gameplay.Onboarding("player_action", new string[0], getUIManager() != null ? getUIManager().ScreenHistory.ToArray() : null));
            }
            
            // Reset on every frame with a touch, so a held touch keeps idle time at zero.
            OnboardingTime = 0;
        }
        else
        {
            double previous = OnboardingTime;
            OnboardingTime += Time.deltaTime;

            //If we haven't sent a pulse, and we're over the threshold, send.
            if (OnboardingIdlePulseTime > 0
                && ((int)(OnboardingTime/OnboardingIdlePulseTime) > (int)(previous / OnboardingIdlePulseTime)))
            {
                // Fires when idle time crosses a multiple of the pulse interval: with 60, going
                // from 59.98 to 60.01 moves the quotient from 0 to 1 and sends once, and the next
                // pulse comes at 120.
                Send(AnalyticsEvents.Gameplay.Onboarding("pulse", new string[0], getUIManager() != null ? getUIManager().ScreenHistory.ToArray() : null));
            }
        }
    }

    public void OnApplicationPause(bool pause)
    {
        if (!firstLaunchCleared)
            return;

        if (pause)
        {
            // The end time is stored before the Amplitude session ends, so StartSession on resume
            // can measure the gap.
            PlayerPrefs.SetInt(SessionEndTime, MakeUnix(DateTime.UtcNow));
            endSession();
        }
        else
        {
            // Local accounting runs first, then the Amplitude session is restarted.
            StartSession(false);
            startSession();
        }
    }

    public void OnApplicationQuit()
    {
        if (!firstLaunchCleared)
            return;

        PlayerPrefs.SetInt(SessionEndTime, MakeUnix(DateTime.UtcNow));
        // Saved explicitly because quitting gives no later chance to flush preferences.
        PlayerPrefs.Save();
        endSession();
    }

    public void SetUserId(string userId)
    {
        Amplitude.Instance.setUserId(userId);
    }

    public static void NotifySeasonOver()
    {
        // Season count lives only in PlayerPrefs and starts at 0; GetCurrentSeason reads the same
        // key.
        int last = PlayerPrefs.GetInt(PLAYER_PREFS_KEY_SEASON, 0);
        PlayerPrefs.SetInt(PLAYER_PREFS_KEY_SEASON, last + 1);
    }

    public int GetCurrentSeason()
    {
        return PlayerPrefs.GetInt(PLAYER_PREFS_KEY_SEASON, 0);
    }

    public string GetDeviceId()
    {
        return Amplitude.Instance.getDeviceId();
    }
    public void Init()
    {
        Amplitude.Instance.init(APIKey);
    }

    #region Session Accounting

    private int MakeUnix(DateTime time)
    {
        // Whole seconds since 1970, rounded to the nearest second; callers pass UTC times.
        return (int)Math.Round((time - unixEpoch).TotalSeconds);
    }

    DateTime FromUnix(int time)
    {
        return unixEpoch.AddSeconds(time);
    }

    private const string SessionStartTime = "Analytics::SessionStart";
    private const string SessionEndTime = "Analytics::SessionEnd";
    private const string SessionCounter = "Analytics::SessionCounter";
    private const string SessionAdReqs = "Analytics::SessionAdReqs"; // Loaded as a json Dictionary<string, int>
    private const string SessionAdStarts = "Analytics::SessionAdStarts"; // Loaded as a json Dictionary<string, int>
    private const string SessionAdSeens = "Analytics::SessionAdSeens"; // Loaded as a json Dictionary<string, int>
    private const string SessionAdSeenWhys = "Analytics::SessionAdSeenWhys"; // Loaded as a json Dictionary<string, int>

    /// <summary>
    /// Counters keyed by provider id (adSeenWhys by reason); they stay null until StartSession
    /// runs, so the Record methods depend on it having been called.
    /// </summary>
    Dictionary<string, int> adRequests;
    Dictionary<string, int> adStarts;
    Dictionary<string, int> adSeens;
    Dictionary<string, int> adSeenWhys;

    public void startSession()
    {
        Amplitude.Instance.startSession();
    }
    public void endSession()
    {
        Amplitude.Instance.endSession();
    }

    private static readonly string PLAYER_PREFS_KEY_SEASON = "ANALYTICS_CURRENT_SEASON";

    /* We could use calculations around the event times to determine the session time,
     * but changing the time on the device would box for that.
     */

    /// <summary>
    /// Opens a new session
    /// </summary>
    public void StartSession(bool firstLaunch)
    {
        if (firstLaunch)
        {
            SetFirstLaunch();
        }
            

		// -1 marks that no session has ever ended, such as on a fresh install; that case skips the
		// account event and starts a new session directly.
		int lastEnded = PlayerPrefs.GetInt(SessionEndTime, -1);

        if (lastEnded != -1)
        {
            DateTime lastTime = FromUnix(lastEnded);
            // Counters are restored from preferences so a quick resume keeps counting into the
            // same session.
            adRequests = EPSJson.ToObject<Dictionary<string, int>>(PlayerPrefs.GetString(SessionAdReqs, "{}"), EPSJson.JsonLib.LitJson);
            adStarts = EPSJson.ToObject<Dictionary<string, int>>(PlayerPrefs.GetString(SessionAdStarts, "{}"), EPSJson.JsonLib.LitJson);
            adSeens = EPSJson.ToObject<Dictionary<string, int>>(PlayerPrefs.GetString(SessionAdSeens, "{}"), EPSJson.JsonLib.LitJson);
            adSeenWhys = EPSJson.ToObject<Dictionary<string, int>>(PlayerPrefs.GetString(SessionAdSeenWhys, "{}"), EPSJson.JsonLib.LitJson);

            // With the last end ten minutes ago and no first launch, the method returns, keeping
            // the restored counters and original start time. Twenty minutes ago, or on first
            // launch, the previous session is reported and execution falls through to start a
            // fresh one.
            if ((DateTime.UtcNow - lastTime).TotalMinutes > 15 || firstLaunch)
            {
                SendSessionAccount();
            }
            else
            {
                return;
            }
        }

        // A new session gets empty counters, start and end stamped now, and the session counter
        // incremented.
        adRequests = new Dictionary<string, int>();
        adStarts = new Dictionary<string, int>();
        adSeens = new Dictionary<string, int>();
        adSeenWhys = new Dictionary<string, int>();
        PlayerPrefs.SetInt(SessionStartTime, MakeUnix(DateTime.UtcNow));
        PlayerPrefs.SetInt(SessionEndTime, MakeUnix(DateTime.UtcNow));
        PlayerPrefs.SetInt(SessionCounter, PlayerPrefs.GetInt(SessionCounter, 0) + 1);
        PlayerPrefs.Save();
    }

    void SendSessionAccount()
    {
        // Duration is end minus start in seconds: start 1000 and end 1600 report 600.
        uint start = (uint)PlayerPrefs.GetInt(SessionStartTime);
        uint end = (uint)PlayerPrefs.GetInt(SessionEndTime);

        // The last argument is the number of days since the profile's first login, rounded to the
        // nearest day.
        Send(AnalyticsEvents.Standard.SessionAccount(
            start,
            end,
            end - start,
            PlayerPrefs.GetInt(SessionCounter, 0),
            string.Empty, string.Empty,
            adRequests, adStarts, adSeens, adSeenWhys,
            Mathf.RoundToInt((float) MonoSingletonAuto<ProfileManager>.Instance.GetProfile().FirstLogin.AbsSpanFromServer().TotalDays)
        ));
    }

    public void RecordAdRequest(string provider)
    {
        if (adRequests.ContainsKey(provider))
            adRequests[provider]++;
        else
            adRequests[provider] = 1;

        // Persisted on every request and read back with LitJson in StartSession; only this method
        // calls Save, so the other counters are flushed by later saves.
        PlayerPrefs.SetString(SessionAdReqs, EPSJson.ToJson(adRequests, EPSJson.JsonLib.MiniJson));
        Debug.Log(PlayerPrefs.GetString(SessionAdReqs));
        PlayerPrefs.Save();
    }

    public void RecordAdStart(string provider)
    {
        if (adStarts.ContainsKey(provider))
            adStarts[provider]++;
        else
            adStarts[provider] = 1;

        PlayerPrefs.SetString(SessionAdStarts, EPSJson.ToJson(adStarts, EPSJson.JsonLib.MiniJson));
    }

    public void RecordAdSeen(string provider, string why)
    {
        if (adSeens.ContainsKey(provider))
            adSeens[provider]++;
        else
            adSeens[provider] = 1;

        // Reasons are counted separately from providers, so one view increments both dictionaries.
        if (adSeenWhys.ContainsKey(why))
            adSeenWhys[why]++;
        else
            adSeenWhys[why] = 1;

        PlayerPrefs.SetString(SessionAdSeens, EPSJson.ToJson(adSeens, EPSJson.JsonLib.MiniJson));
        PlayerPrefs.SetString(SessionAdSeenWhys, EPSJson.ToJson(adSeenWhys, EPSJson.JsonLib.MiniJson));
    }

    #endregion 

    public int EnumerateData()
    {
        return 1;
    }

    public void LoadData()
    {
        // The configuration arrives asynchronously. Onboarding thresholds are set only if present,
        // and within each category every known event whose name appears is reconfigured by
        // FromJson. Events missing from the file keep their settings, and unknown names in the
        // file are ignored.
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("AnalyticsEvents.JSON", (string data) =>
        {
            Dictionary<string, object> response = EPSJson.ToObject<Dictionary<string, object>>(data, EPSJson.JsonLib.MiniJson);
            object tempObj;
            object events;
            object eventObj;

            if (response.TryGetValue("OnboardingPostIdleTime", out tempObj))
            {
                OnboardingPostIdleTime = Convert.ToSingle(tempObj);
            }

            if (response.TryGetValue("OnboardingIdlePulseTime", out tempObj))
            {
                OnboardingIdlePulseTime = Convert.ToSingle(tempObj);
            }

            if (response.TryGetValue("standard", out events))
            {
                // Each category is expected to be a JSON object keyed by event name.
                Dictionary<string, object> eventList = (Dictionary<string, object>)events;
                foreach (AnalyticsEvents.Standard standardEvent in AnalyticsEvents.Standard.Values)
                {
                    if(eventList.TryGetValue(standardEvent.Name, out eventObj))
                    {
                        Dictionary<string, object> eventRoot = (Dictionary<string, object>)eventObj;
                        standardEvent.FromJson(eventRoot);
                    }
                }
            }
            if (response.TryGetValue("metagame", out events))
            {
                Dictionary<string, object> eventList = (Dictionary<string, object>)events;
                foreach (AnalyticsEvents.Metagame metagameEvent in AnalyticsEvents.Metagame.Values)
                {
                    if (eventList.TryGetValue(metagameEvent.Name, out eventObj))
                    {
                        Dictionary<string, object> eventRoot = (Dictionary<string, object>)eventObj;
                        metagameEvent.FromJson(eventRoot);
                    }
                }
            }

            if (response.TryGetValue("gameplay", out events))
            {
                Dictionary<string, object> eventList = (Dictionary<string, object>)events;
                foreach (AnalyticsEvents.Gameplay gameplayEvent in AnalyticsEvents.Gameplay.Values)
                {
                    if (eventList.TryGetValue(gameplayEvent.Name, out eventObj))
                    {
                        Dictionary<string, object> eventRoot = (Dictionary<string, object>)eventObj;
                        gameplayEvent.FromJson(eventRoot);
                    }
                }
            }

            if (response.TryGetValue("funnel", out events))
            {
                Dictionary<string, object> eventList = (Dictionary<string, object>)events;
                foreach (AnalyticsEvents.Funnel funnelEvent in AnalyticsEvents.Funnel.Values)
                {
                    if (eventList.TryGetValue(funnelEvent.Name, out eventObj))
                    {
                        Dictionary<string, object> eventRoot = (Dictionary<string, object>)eventObj;
                        funnelEvent.FromJson(eventRoot);
                    }
                }
            }

            if (response.TryGetValue("technical", out events))
            {
                Dictionary<string, object> eventList = (Dictionary<string, object>)events;
                foreach (AnalyticsEvents.Technical technicalEvent in AnalyticsEvents.Technical.Values)
                {
                    if (eventList.TryGetValue(technicalEvent.Name, out eventObj))
                    {
                        Dictionary<string, object> eventRoot = (Dictionary<string, object>)eventObj;
                        technicalEvent.FromJson(eventRoot);
                    }
                }
            }
        });
    }

    #region Send

    /// <summary>
    /// True only while SendFunnelEvent calls Send, which is how Send tells permitted funnel sends
    /// apart.
    /// </summary>
    bool isFunnelEvent = false;
    public void SendFunnelEvent(AnalyticsEvents.Funnel e, Dictionary<string, object> vars = null)
    {
        // The highest step sent per funnel name persists across launches. With 2 stored, an
        // event_index of 3 is sent and 3 stored; a later index of 2 or 3 is skipped.
        int maxEventFunnel = PlayerPrefsHelper.ReadInt("MaxFunnelStep_" + e.Name, 0);
        int eventFunnel = (int)e.EventParameters["event_index"];

        //If this funnel is above the previous best, and since we have capped the maximum event index,
        //if this is the max, then we aren't allowed to send more. 
        if (eventFunnel > maxEventFunnel)
        {
            // The index is removed before sending so it does not appear in the logged parameters.
            e.EventParameters.Remove("event_index");
            isFunnelEvent = true;
            Send(e, vars);
            isFunnelEvent = false;

            PlayerPrefsHelper.WriteInt("MaxFunnelStep_" + e.Name, eventFunnel);
            PlayerPrefs.Save();
        }
    }

    readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
    public void Send(AnalyticsEvents.Base e, Dictionary<string, object> parameters = null)
    {
        //Funnel events may only be sent through SendFunnelEvent
        if (e is AnalyticsEvents.Funnel && !isFunnelEvent)
        {
            // Funnel events sent directly would bypass the once-per-step record, so they are
            // rejected.
            throw new ArgumentException("Funnel events should be sent via the SendFunnelEvent method only.");
        }

        if (e is AnalyticsEvents.Technical)
        {
            // No amplitude events from error log to avoid spin loops
            return;
        }

        // Sampling: with SampleRate 0.25, a draw of 0.6 drops the event and a draw of 0.1 sends
        // it.
        if (e.SampleRate <= MonoSingletonAuto<ProfileManager>.Instance.Random())
        {
            return;
        }

        if (parameters != null)
        {
            foreach (KeyValuePair<string, object> kvp in parameters)
            {
                // Caller parameters overwrite same-named keys in the event's own dictionary and
                // remain there for later sends of the same event object.
                e.EventParameters[kvp.Key] = kvp.Value;
            }
        }

        e.GatherUserProperties();

        //Modify IapConfirmed event based on revenue source
        if (e == AnalyticsEvents.Standard._IapConfirmed)
        {
            // The purchase-confirmed event is logged as revenue only when serversideRevenue is
            // off; when it is on, this event is not logged from the client at all.
            if (!(bool)MetaConstsManager.metaConsts.serversideRevenue)
            {
                object productId = string.Empty;
                if (e.EventParameters.TryGetValue("product_id", out productId))
                {
                    e.EventParameters.Remove("product_id");
                }

                // A missing key makes TryGetValue reset the default to null, and the Convert calls
                // below turn null into 0 or an empty string.
                object quantity = 0;
                if (e.EventParameters.TryGetValue("quantity", out quantity))
                {
                    e.EventParameters.Remove("quantity");
                }


                object receipt = string.Empty;
                if (e.EventParameters.TryGetValue("receipt", out receipt))
                {
                    e.EventParameters.Remove("receipt");
                }

                object receiptSignature = string.Empty;
                if (e.EventParameters.TryGetValue("receipt_signature", out receiptSignature))
                {
                    e.EventParameters.Remove("receipt_signature");
                }

                // Currency value and code are read but left in the parameters, which are passed
                // along with the revenue call.
                object currencyValue = 0;
                e.EventParameters.TryGetValue("currency_value", out currencyValue);

                object currencyCode = string.Empty;
                e.EventParameters.TryGetValue("currency_code", out currencyCode);

                Amplitude.Instance.logRevenue(Convert.ToString(productId), Convert.ToInt32(quantity), Convert.ToSingle(currencyValue), Convert.ToString(receipt), Convert.ToString(receiptSignature), Convert.ToString(currencyCode), e.EventParameters);
            }
        }
        else
        {
            //These user props persist until it is reloaded from the server, or the app is relaunched.
            Amplitude.Instance.setUserProperties(e.UserProperties);
            // Every other event is logged by name with its parameters, after the user properties
            // gathered above.
            Amplitude.Instance.logEvent(e.Name, e.EventParameters);
        }
    }

    public class ListEventItem
    {
        public List<AnalyticsEvents.Base> data;
    }

    #endregion
}
