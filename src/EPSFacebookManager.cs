using System;
using Facebook.Unity;

/// <summary>
/// The game's Facebook sign-in and requests. No Facebook account is linked on this player: login reports not
/// signed in, and the status stays NOT_LINKED.
/// </summary>
public static class EPSFacebookManager
{
	public enum FBStatus
	{
		NOT_STARTED,
		NOT_LINKED,
		DISCONNECTED,
		CONNECTED
	}

	public class UserProfile
	{
		public string name;
		public string email;
		public string gender;
		public string location;
		public int numFriends;
	}

	public static Action LogoutDel;

	public static UserProfile LastUserProfile { get; private set; }

	public static FBStatus GetFacebookStatus()
	{
		return FBStatus.NOT_LINKED;
	}

	public static bool IsLoggedIn()
	{
		return false;
	}

	public static string UserId()
	{
		return string.Empty;
	}

	public static void PerformEPSFacebookLogin(Action<bool> onComplete)
	{
		if (onComplete != null)
		{
			onComplete(false);
		}
	}

	public static void PostInvite(string message, Action<IAppRequestResult> onComplete)
	{
	}
}
