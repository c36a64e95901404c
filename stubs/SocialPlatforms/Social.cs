// Stand-in for Unity's social API (UnityEngine.Social, UnityEngine.SocialPlatforms.ILocalUser) as NameEntryPopup
// reads it. Sign-in reports not signed in: the local user is never authenticated and has no name.
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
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
        }
    }
}
