// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB, AccessToken) as EPSFacebookManager calls it. No Facebook
// account is on this device: Init starts the SDK, no login gives an access token (the login answers cancelled), so
// the user is never logged in and an app request (an invite) answers cancelled, sent to no one.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface ILoginResult : IResult
    {
    }

    /// <summary>The logged-in user's token: none until a login gives one.</summary>
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }

        public string UserId { get; private set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (callback != null)
            {
                // CurrentAccessToken is never set here, so IsLoggedIn stays false; in the SDK a
                // completed login sets it.
                callback(new Result());
            }
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            if (callback != null)
            {
                callback(new Result());
            }
        }

        /// <summary>A call the user did not complete: no request id, sent to no one.</summary>
        private sealed class Result : ILoginResult, IAppRequestResult
        {
            public string RequestID
            {
                get { return null; }
            }

            public IEnumerable<string> To
            {
                get { return new string[0]; }
            }
        }
    }
}
