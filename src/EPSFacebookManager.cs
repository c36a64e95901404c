/*
 * Wraps the Facebook SDK's static FB calls: login initializes the SDK first when needed, and
 * status, user id and invites read from it or go through it.
 */
using System;
using Facebook.Unity;

/// <summary>
/// The game's Facebook sign-in and requests, through the Facebook SDK (started at the first login).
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
		// Only CONNECTED or NOT_LINKED come out here, decided by FB.IsLoggedIn.
		return FB.IsLoggedIn ? FBStatus.CONNECTED : FBStatus.NOT_LINKED;
	}

	public static bool IsLoggedIn()
	{
		return FB.IsLoggedIn;
	}

	public static string UserId()
	{
		return FB.IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : string.Empty;
	}

	public static void PerformEPSFacebookLogin(Action<bool> onComplete)
	{
		// Init's callback re-enters this method, which then finds the SDK initialized and goes on
		// to the login.
		if (!FB.IsInitialized)
		{
			FB.Init(delegate { PerformEPSFacebookLogin(onComplete); });
			return;
		}
		FB.LogInWithReadPermissions(new[] { "public_profile", "email", "user_friends" }, delegate(ILoginResult result)
		{
			if (onComplete != null)
			{
				// The callback gets FB.IsLoggedIn after the attempt rather than anything read from
				// the result.
				onComplete(FB.IsLoggedIn);
			}
		});
	}

	public static void PostInvite(string message, Action<IAppRequestResult> onComplete)
	{
		FB.AppRequest(message, callback: delegate(IAppRequestResult result)
		{
			if (onComplete != null)
			{
				onComplete(result);
			}
		});
	}
}
