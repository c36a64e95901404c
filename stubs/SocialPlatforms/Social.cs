// Stand-in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms.ILocalUser) as NameEntryPopup
// reads it and EPSUnitySocialHelper calls it. No platform account is on this device: the local user is not
// authenticated (an Authenticate answers so), has no name or id, and achievement progress is not reported.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static readonly ILocalUser user = new LocalUser();

        public static ILocalUser localUser
        {
            get { return user; }
        }

        /// <summary>Reports an achievement's progress: only a signed-in user's progress is reported.</summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(user.authenticated);
            }
        }

        /// <summary>The platform's achievements screen: none is shown to a user not signed in.</summary>
        public static void ShowAchievementsUI()
        {
        }

        private sealed class LocalUser : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }

            public string userName
            {
                get { return string.Empty; }
            }

            public string id
            {
                get { return string.Empty; }
            }

            public void Authenticate(Action<bool> callback)
            {
                if (callback != null)
                {
                    callback(authenticated);
                }
            }
        }
    }
}
