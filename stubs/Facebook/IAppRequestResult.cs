// Stand-in for the Facebook SDK for Unity (Facebook.Unity) as the game's files use it: QuestRefreshPopup and InviteUI
// have `using Facebook.Unity;`, and InviteUI reads the IAppRequestResult that EPSFacebookManager.PostInvite hands
// back (RequestID, To). The SDK's calls that EPSFacebookManager makes are in FB.cs.
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>The answer to an SDK call.</summary>
    public interface IResult
    {
    }

    /// <summary>The answer to an app request (an invite): its id and the ids of the friends it went to.</summary>
    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }
}
