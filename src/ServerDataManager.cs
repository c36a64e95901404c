/*
 * Commands, data-file fetches and the DLC fetch are all appended as PendingRequest entries to one
 * list, and a single Pump coroutine drains that list. Commands wait until a login reply has set
 * loggedIn; the login command and file fetches go out at once. SendCommand posts the JSON body and
 * resends once after a stale-nonce answer. HandleReply records the uid, sets the shared error
 * state, hands each reply key to its registered line handler and the Response value to the caller,
 * then reports. errorType and errorString are shared by every request, so they hold whatever the
 * last request wrote, and callers should read them inside their completion delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

//==================================================================================
// The client's link to the backend. Every command goes through one queue: one request in flight at a time, in
// order, each carrying the player's uid, a nonce that increases and the command with its CardMessageRequest payload.
// Data files are fetched from the backend's data endpoint with RequestDataFile and DrainRequestedDataFiles.
// The backend's address comes from the ServerSettings data file.
//==================================================================================
public class ServerDataManager : MonoSingletonAuto<ServerDataManager>
{
    //==================================================================================
    public enum ServerErrorType
    {
        /// <summary>
        /// HandleReply matches the reply's Error.Type text to these member names with
        /// Enum.TryParse, so renaming a member changes which backend types are recognised; an
        /// unknown name becomes GracefulFail.
        /// </summary>
        None,
        GracefulFail,
        LinkError,
        SocialError
    }

    // The name some callers use for ServerErrorType.
    public static class ErrorType
    {
        /// <summary>
        /// Each constant equals the enum member of the same name, so values from either spelling
        /// compare equal.
        /// </summary>
        public const ServerErrorType None = ServerErrorType.None;
        public const ServerErrorType GracefulFail = ServerErrorType.GracefulFail;
        public const ServerErrorType LinkError = ServerErrorType.LinkError;
        public const ServerErrorType SocialError = ServerErrorType.SocialError;
    }

    // error: the request failed (no answer, or an answer that refuses it as a link or social error).
    public delegate void ServerResponseDel(bool error);
    /// <summary>
    /// Receives the raw text of a fetched file; an exception it throws is caught in FetchFiles and
    /// counted as a failed file.
    /// </summary>
    public delegate void ServerResponseDataFile(string data);
    /// <summary>
    /// Receives one reply line, or a command's Response value (an empty JsonData when the reply has
    /// none).
    /// </summary>
    public delegate void ProfileResponseDel(JsonData line);
    /// <summary>
    /// loaded counts files finished in this drain, failed ones included, out of total.
    /// </summary>
    public delegate void DataFileProgressDel(int loaded, int total);

    /// <summary>
    /// The only command sent before login; it always carries Nonce 0 and does not advance the
    /// nonce.
    /// </summary>
    public const string LoginCommand = "login";
    private const string StaleNonceError = "staleNonce";
    private const string SettingsFile = "ServerSettings";
    private const string UIDFileName = "uid.txt";
    /// <summary>
    /// Measured in unscaled time from the first file asked for since the last drain: asked for at
    /// 10.0, an Update at 12.1 drains it.
    /// </summary>
    private const float UndrainedFileSeconds = 2.0f;

    //==================================================================================
    private class ServerSettings
    {
        /// <summary>
        /// Host and port form the base URL for the cmd, data and dlc paths.
        /// </summary>
        public string BackendHost;
        public int BackendPort;
        public string GameServerHost;
        public int GameServerPort;
        /// <summary>
        /// Extra tries after the first call: with 3, Send makes at most 4 calls.
        /// </summary>
        public int RequestRetries = 3;
        public float RetryDelaySeconds = 1.0f;
        /// <summary>
        /// Set as the timeout of each UnityWebRequest.
        /// </summary>
        public int TimeoutSeconds = 10;
    }

    //==================================================================================
    private class PendingRequest
    {
        /// <summary>
        /// Null for file fetches; a non-null Files list is what marks a fetch.
        /// </summary>
        public string Command;
        public CardMessageRequest Message;
        public ServerResponseDel Del;
        public ProfileResponseDel LineDel;

        // a fetch of data files instead of a command
        public List<KeyValuePair<string, ServerResponseDataFile>> Files;
        public DataFileProgressDel Progress;
        /// <summary>
        /// Snapshot of dataFileFailures when queued: queued at 2 and the counter is 3 when the
        /// fetch ends, so the drain reports an error.
        /// </summary>
        public int FailuresBefore;
    }

    //==================================================================================
    private readonly List<PendingRequest> queue = new List<PendingRequest>();
    /// <summary>
    /// Files asked for but not yet drained; duplicates are kept, and each is fetched and each
    /// delegate called.
    /// </summary>
    private readonly List<KeyValuePair<string, ServerResponseDataFile>> requestedFiles = new List<KeyValuePair<string, ServerResponseDataFile>>();
    /// <summary>
    /// One handler per reply key, compared case-sensitively; registering again replaces it.
    /// </summary>
    private readonly Dictionary<string, ProfileResponseDel> lineHandlers = new Dictionary<string, ProfileResponseDel>(StringComparer.Ordinal);

    private ServerSettings settings;
    private float firstRequestedFileTime;
    /// <summary>
    /// Only ever grows; drains compare it against their snapshot instead of resetting it.
    /// </summary>
    private int dataFileFailures;
    private string uid;
    /// <summary>
    /// Advanced before each non-login command and replaced by the login reply's nonce.
    /// </summary>
    private long nonce;
    /// <summary>
    /// Set only by a login reply carrying a UID and no Error, so a uid read from disk alone does
    /// not release waiting commands.
    /// </summary>
    private bool loggedIn;
    /// <summary>
    /// Keeps StartPump from starting a second Pump while one runs.
    /// </summary>
    private bool pumping;
    private bool inFlight;

    /// <summary>
    /// The last error any request wrote, cleared at the start of each reply and by error-free
    /// drains.
    /// </summary>
    private ServerErrorType errorType = ServerErrorType.None;
    private string errorString = string.Empty;

    //==================================================================================
    public override void OnCreate()
    {
        // Only restores the uid; loggedIn stays false until a login reply arrives.
        uid = ReadUIDFile();
    }

    //==================================================================================
    void Update()
    {
        // Files that a loader asked for and that nobody drains are fetched after a while.
        if (requestedFiles.Count > 0 && Time.unscaledTime - firstRequestedFileTime > UndrainedFileSeconds)
        {
            Debug.LogWarning("[SDM] fetching data files nobody drained: " + string.Join(", ", requestedFiles.ConvertAll(f => f.Key).ToArray()));
            // No progress or completion delegate here: failures are only logged and counted.
            DrainRequestedDataFiles(null, null);
        }
    }

    //==================================================================================
    // Commands
    //==================================================================================
    public void AddMessage(string command, CardMessageRequest message, ServerResponseDel del, ProfileResponseDel lineDel)
    {
        // A null message becomes an empty one, so the body always carries a Msg value.
        queue.Add(new PendingRequest
        {
            Command = command,
            Message = message ?? new CardMessageRequest(),
            Del = del,
            LineDel = lineDel
        });
        StartPump();
    }

    public void AddMessage(string command, CardMessageRequest message, ServerResponseDel del)
    {
        AddMessage(command, message, del, null);
    }

    public int RequestsInQueue()
    {
        // The request being sent counts too: two queued and one in flight gives 3. File fetches
        // are counted as well.
        return queue.Count + (inFlight ? 1 : 0);
    }

    public void RollBackNonce()
    {
        // Undoes one increment from SendCommand and never goes below 0.
        if (nonce > 0)
        {
            nonce--;
        }
    }

    //==================================================================================
    // Errors
    //==================================================================================
    public ServerErrorType GetErrorType()
    {
        return errorType;
    }

    // "key=text", or the key alone for a refusal without a text (e.g. "donationLimitReached").
    public string GetErrorString()
    {
        return errorString;
    }

    public void ClearServerError()
    {
        errorType = ServerErrorType.None;
        errorString = string.Empty;
    }

    private void SetServerError(ServerErrorType type, string key, string text)
    {
        errorType = type;
        // ("LinkError", "timeout") gives "LinkError=timeout"; a null or empty text leaves the key
        // alone.
        errorString = string.IsNullOrEmpty(text) ? key : key + "=" + text;
    }

    //==================================================================================
    // The player's uid
    //==================================================================================
    public string GetUID()
    {
        return uid;
    }

    public bool IsLoggedIn()
    {
        return loggedIn;
    }

    /// <summary>
    /// Ends the session: afterwards commands wait again until a new login.
    /// </summary>
    public void DeleteUIDFile()
    {
        string path = UIDFilePath();
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        uid = null;
        loggedIn = false;
        nonce = 0;
    }

    private static string UIDFilePath()
    {
        return Path.Combine(Application.persistentDataPath, UIDFileName);
    }

    private static string ReadUIDFile()
    {
        string path = UIDFilePath();
        if (!File.Exists(path))
        {
            return null;
        }
        // Trimming keeps a trailing newline out of the uid; a whitespace-only file counts as no
        // uid.
        string text = File.ReadAllText(path).Trim();
        return string.IsNullOrEmpty(text) ? null : text;
    }

    private static void WriteUIDFile(string value)
    {
        string path = UIDFilePath();
        // The directory is created if absent so the write cannot fail on a missing folder; an
        // existing file is overwritten.
        string dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
        File.WriteAllText(path, value);
    }

    //==================================================================================
    // Reply lines: each key of a reply other than Nonce, Error and Response is a line for the handler of that key.
    //==================================================================================
    public void RegisterResponseHandler(string lineKey, ProfileResponseDel handler)
    {
        // A null handler unregisters the key, so its lines are then ignored.
        if (handler == null)
        {
            lineHandlers.Remove(lineKey);
        }
        else
        {
            lineHandlers[lineKey] = handler;
        }
    }

    //==================================================================================
    // Data files
    //==================================================================================
    // Asks for a data file; DrainRequestedDataFiles fetches every file asked for so far.
    public void RequestDataFile(string file, ServerResponseDataFile del)
    {
        // The timer starts only with the first file since the last drain, so later requests do not
        // postpone the Update fallback.
        if (requestedFiles.Count == 0)
        {
            firstRequestedFileTime = Time.unscaledTime;
        }
        requestedFiles.Add(new KeyValuePair<string, ServerResponseDataFile>(file, del));
    }

    public void DrainRequestedDataFiles(DataFileProgressDel progress, ServerResponseDel del)
    {
        // Copying and clearing first means files asked for while this fetch runs go into the next
        // drain. An empty list still queues a request, which reports when the requests ahead of it
        // are done.
        var files = new List<KeyValuePair<string, ServerResponseDataFile>>(requestedFiles);
        requestedFiles.Clear();

        queue.Add(new PendingRequest
        {
            Files = files,
            Progress = progress,
            Del = del,
            FailuresBefore = dataFileFailures
        });
        StartPump();
    }

    public void GetDLCFile(ServerResponseDel del, ServerResponseDataFile dataDel)
    {
        // A null key marks the dlc endpoint instead of a data file; logs call it "DLC".
        queue.Add(new PendingRequest
        {
            Files = new List<KeyValuePair<string, ServerResponseDataFile>>
            {
                new KeyValuePair<string, ServerResponseDataFile>(null, dataDel)
            },
            Del = del,
            FailuresBefore = dataFileFailures
        });
        StartPump();
    }

    //==================================================================================
    // Sending
    //==================================================================================
    private void StartPump()
    {
        // StartCoroutine needs an active object; while inactive, requests stay queued until a
        // later call starts the pump.
        if (!pumping && gameObject.activeInHierarchy)
        {
            StartCoroutine(Pump());
        }
    }

    private IEnumerator Pump()
    {
        pumping = true;
        while (queue.Count > 0)
        {
            // The first runnable entry is taken, so file fetches and login overtake commands
            // queued before login.
            PendingRequest request = NextRequest();
            if (request == null)
            {
                // only commands wait in the queue, and no one has logged in yet
                yield return null;
                continue;
            }

            // Removed before sending, so requests added meanwhile are ordered after it.
            queue.Remove(request);
            inFlight = true;
            if (request.Files != null)
            {
                // Yielding on the nested coroutine keeps one request in flight at a time.
                yield return StartCoroutine(FetchFiles(request));
            }
            else
            {
                yield return StartCoroutine(SendCommand(request));
            }
            inFlight = false;
        }
        pumping = false;
    }

    private PendingRequest NextRequest()
    {
        foreach (var request in queue)
        {
            if (loggedIn || request.Files != null || request.Command == LoginCommand)
            {
                return request;
            }
        }
        return null;
    }

    private IEnumerator SendCommand(PendingRequest request)
    {
        // The nonce advances once per command, not per attempt, so the stale-nonce resend reuses
        // the corrected value.
        bool login = request.Command == LoginCommand;
        if (!login)
        {
            nonce++;
        }

        // At most two sends; the second happens only after a stale-nonce answer.
        for (int attempt = 0; attempt < 2; attempt++)
        {
            // A null uid is sent as an empty string.
            string body = "{\"UID\":" + JsonMapper.ToJson(uid ?? string.Empty)
                          + ",\"Nonce\":" + (login ? 0 : nonce)
                          + ",\"Cmd\":" + JsonMapper.ToJson(request.Command)
                          + ",\"Msg\":" + JsonMapper.ToJson(request.Message) + "}";

            string replyText = null;
            string failure = null;
            yield return StartCoroutine(Post("cmd", body, text => replyText = text, err => failure = err));

            // Failure here comes after Send's retries; no line handlers run for this request.
            if (failure != null)
            {
                Debug.LogWarning("[SDM] " + request.Command + " failed: " + failure);
                SetServerError(ServerErrorType.LinkError, "LinkError", failure);
                Report(request.Del, true);
                yield break;
            }

            JsonData reply;
            try
            {
                reply = JsonMapper.ToObject(replyText);
            }
            catch (Exception e)
            {
                SetServerError(ServerErrorType.LinkError, "LinkError", "unreadable reply: " + e.Message);
                Report(request.Del, true);
                yield break;
            }

            // Reply Nonce 41 sets nonce to 42 and resends; a second staleNonce answer goes through
            // HandleReply as a normal error.
            if (attempt == 0 && ErrorKey(reply) == StaleNonceError && reply.ContainsKey("Nonce"))
            {
                // the backend has seen a newer nonce: continue from its nonce and send once more
                nonce = (long)reply["Nonce"] + 1;
                continue;
            }

            HandleReply(request, reply, login);
            yield break;
        }
    }

    private void HandleReply(PendingRequest request, JsonData reply, bool login)
    {
        // Cleared first so a successful reply leaves no error from an earlier request.
        ClearServerError();
        if (reply == null || !reply.IsObject)
        {
            SetServerError(ServerErrorType.LinkError, "LinkError", "empty reply");
            Report(request.Del, true);
            return;
        }

        if (login && reply.ContainsKey("UID") && reply["UID"] != null && !reply.ContainsKey("Error"))
        {
            uid = (string)reply["UID"];
            // Without a Nonce in the reply the count restarts at 0.
            nonce = reply.ContainsKey("Nonce") ? (long)reply["Nonce"] : 0;
            loggedIn = true;
            // The uid is persisted so OnCreate can restore it next run.
            WriteUIDFile(uid);
        }

        bool error = false;
        JsonData errorData = reply.ContainsKey("Error") ? reply["Error"] : null;
        if (errorData != null)
        {
            // A missing Type means GracefulFail, and so does a name that TryParse rejects.
            ServerErrorType type = ServerErrorType.GracefulFail;
            string typeName = errorData.IsObject && errorData.ContainsKey("Type") ? (string)errorData["Type"] : null;
            if (!string.IsNullOrEmpty(typeName) && !Enum.TryParse(typeName, out type))
            {
                type = ServerErrorType.GracefulFail;
            }
            // Error may be a plain string holding the key, or an object with Key and optional
            // Text.
            string key = errorData.IsObject ? (string)errorData["Key"] : (string)errorData;
            string text = errorData.IsObject && errorData.ContainsKey("Text") ? (string)errorData["Text"] : null;
            SetServerError(type, key, text);

            // A graceful fail is an answer: the caller reads the error string. Link and social errors refuse it.
            error = type != ServerErrorType.GracefulFail;
            Debug.LogWarning("[SDM] " + request.Command + " answered " + type + ": " + errorString);
        }

        // A copy of the keys is walked, so the loop is unaffected if a handler changes the reply.
        // Lines are dispatched even when the reply carries an Error.
        foreach (string key in new List<string>(reply.Keys))
        {
            // Reserved keys are skipped; keys with no registered handler are ignored.
            if (key == "Nonce" || key == "Error" || key == "Response" || key == "UID")
            {
                continue;
            }
            ProfileResponseDel handler;
            if (lineHandlers.TryGetValue(key, out handler))
            {
                // A throwing handler is logged; the other lines are still dispatched and the
                // request still reported.
                try
                {
                    handler(reply[key]);
                }
                catch (Exception e)
                {
                    Debug.LogError("[SDM] reply line " + key + " of " + request.Command + ": " + e);
                }
            }
        }

        // Any error, graceful ones included, skips the Response callback.
        if (errorData == null && request.LineDel != null)
        {
            request.LineDel(reply.ContainsKey("Response") && reply["Response"] != null ? reply["Response"] : new JsonData());
        }

        // Reported last, so the caller sees state already updated by the line handlers.
        Report(request.Del, error);
    }

    private static string ErrorKey(JsonData reply)
    {
        if (reply == null || !reply.IsObject || !reply.ContainsKey("Error") || reply["Error"] == null)
        {
            return null;
        }
        JsonData errorData = reply["Error"];
        // The key comes from either error form; null when there is no error or the object has no
        // Key.
        return errorData.IsObject ? (errorData.ContainsKey("Key") ? (string)errorData["Key"] : null) : (string)errorData;
    }

    // A drain reports an error when one of its files, or of the drains queued before it, failed since it was queued.
    private IEnumerator FetchFiles(PendingRequest request)
    {
        int loaded = 0;
        int total = request.Files.Count;

        foreach (var file in request.Files)
        {
            // The file name is escaped for the URL: "a b" becomes "data/a%20b".
            string path = file.Key == null ? "dlc" : "data/" + Uri.EscapeDataString(file.Key);
            string name = file.Key ?? "DLC";
            string data = null;
            string failure = null;
            yield return StartCoroutine(Get(path, text => data = text, err => failure = err));

            // A failed file does not stop the drain; each later failure overwrites the error text.
            if (failure != null)
            {
                Debug.LogError("[SDM] data file " + name + " failed: " + failure);
                SetServerError(ServerErrorType.LinkError, "LinkError", name + ": " + failure);
                dataFileFailures++;
            }
            else
            {
                // The entry count only feeds this log line.
                Debug.Log("[SDM] data file " + name + " loaded: " + CountEntries(data) + " entries (" + data.Length + " bytes)");
                try
                {
                    if (file.Value != null)
                    {
                        file.Value(data);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("[SDM] data file " + name + " could not be read: " + e);
                    // A file that arrived but that its delegate could not take is a GracefulFail,
                    // yet it still counts toward the drain's error.
                    SetServerError(ServerErrorType.GracefulFail, "DataFile", name + ": " + e.Message);
                    dataFileFailures++;
                }
            }

            // Progress advances for failed files too, so it always ends at loaded == total.
            loaded++;
            if (request.Progress != null)
            {
                request.Progress(loaded, total);
            }
        }

        // The error state is cleared only when no file failed since this drain was queued.
        if (dataFileFailures == request.FailuresBefore)
        {
            ClearServerError();
        }
        Report(request.Del, dataFileFailures > request.FailuresBefore);
    }

    // The entries of a data file: the items of an array, the items of the arrays of an object, or the keys of an object.
    private static int CountEntries(string data)
    {
        try
        {
            // "[1,2,3]" gives 3; {"a":[1,2],"b":[3],"c":5} gives 3; {"a":1,"b":2} gives 2; a bare
            // 7 gives 1; unreadable text gives 0.
            JsonData json = JsonMapper.ToObject(data);
            if (json == null)
            {
                return 0;
            }
            if (json.IsArray)
            {
                return json.Count;
            }
            if (!json.IsObject)
            {
                return 1;
            }
            int items = 0;
            bool arrays = false;
            foreach (string key in json.Keys)
            {
                if (json[key] != null && json[key].IsArray)
                {
                    arrays = true;
                    items += json[key].Count;
                }
            }
            return arrays ? items : json.Count;
        }
        catch (Exception)
        {
            return 0;
        }
    }

    private static void Report(ServerResponseDel del, bool error)
    {
        // A null delegate means nobody waits for the result.
        if (del != null)
        {
            del(error);
        }
    }

    //==================================================================================
    // HTTP: a failed call is tried again a few times before it is reported
    //==================================================================================
    private IEnumerator Post(string path, string body, Action<string> onReply, Action<string> onFailure)
    {
        // The body goes out as UTF-8; a null body in Send means GET.
        return Send(path, Encoding.UTF8.GetBytes(body), onReply, onFailure);
    }

    private IEnumerator Get(string path, Action<string> onReply, Action<string> onFailure)
    {
        return Send(path, null, onReply, onFailure);
    }

    private IEnumerator Send(string path, byte[] body, Action<string> onReply, Action<string> onFailure)
    {
        ServerSettings s = Settings();
        // Without settings the call fails at once, with no retries.
        if (s == null)
        {
            onFailure("no server settings (" + SettingsFile + ")");
            yield break;
        }

        string url = "http://" + s.BackendHost + ":" + s.BackendPort + "/" + path;
        // The loop ends only by yield break, after an answer or the last permitted failure.
        for (int attempt = 0; ; attempt++)
        {
            UnityWebRequest www;
            if (body == null)
            {
                www = UnityWebRequest.Get(url);
            }
            else
            {
                // POST with a buffer so the reply text can be read back.
                www = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body));
                www.SetRequestHeader("Content-Type", "application/json");
            }
            www.timeout = s.TimeoutSeconds;

            yield return www.SendWebRequest();

            // A network error or an HTTP error status counts as unanswered.
            bool answered = !www.isNetworkError && !www.isHttpError;
            string text = answered ? www.downloadHandler.text : null;
            string failure = answered ? null : (www.isNetworkError ? www.error : "HTTP " + www.responseCode);
            // Only an unanswered call or a failing server is worth another try.
            bool retry = www.isNetworkError || www.responseCode >= 500;
            // Disposed before the callbacks run; text and failure were copied out first.
            www.Dispose();

            if (answered)
            {
                onReply(text);
                yield break;
            }
            // With RequestRetries 3, attempts 0 to 3 give 4 calls; a 4xx status fails at the
            // first.
            if (!retry || attempt >= s.RequestRetries)
            {
                onFailure(failure);
                yield break;
            }

            Debug.LogWarning("[SDM] " + url + ": " + failure + ", trying again");
            // Waits between tries; the retry delay is scaled game time.
            yield return new WaitForSeconds(s.RetryDelaySeconds);
        }
    }

    //==================================================================================
    // Settings
    //==================================================================================
    // The realtime game server's "host:port" from the ServerSettings data file (empty when it is missing).
    public string GameServerAddress()
    {
        ServerSettings s = Settings();
        // Missing settings give an empty address.
        return s == null ? string.Empty : s.GameServerHost + ":" + s.GameServerPort;
    }

    // The backend's address and how hard to try, from the ServerSettings data file; null when it is missing.
    private ServerSettings Settings()
    {
        // Loaded once and cached; a missing asset is not cached, so each call loads again and
        // logs.
        if (settings == null)
        {
            TextAsset asset = Resources.Load<TextAsset>(SettingsFile);
            if (asset == null)
            {
                Debug.LogError("[SDM] the server settings (" + SettingsFile + ") are missing");
                return null;
            }
            // Fields absent from the file keep their initial values (3 retries, 1 second, 10
            // seconds).
            settings = JsonMapper.ToObject<ServerSettings>(asset.text);
        }
        return settings;
    }
}
