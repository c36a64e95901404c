/*
 * Wraps Unity's Social API in one object that survives scene loads: sign-in passes its success and
 * the user id to a callback, achievement progress goes to the platform as a percentage, and the
 * platform's achievements screen opens on request.
 */
using System;
using UnityEngine;

/// <summary>
/// The platform's game services (sign-in, achievements) through Unity's Social API, brought up by the Boot scene and
/// kept for the whole game.
/// </summary>
public sealed class EPSUnitySocialHelper : MonoSingleton<EPSUnitySocialHelper>
{
	public enum InitCallbackStage
	{
		BeforeInitComplete,
		AfterInitComplete
	}

	public delegate void ReportAchievementDelegate(bool success);

	private string[] achievementRemaps = new string[0];

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public bool IsUserAuthenticated()
	{
		return Social.localUser.authenticated;
	}

	public void SignIn(Action<bool, bool, string> onSignedIn, InitCallbackStage stage = InitCallbackStage.AfterInitComplete, bool silent = false)
	{
		Social.localUser.Authenticate(delegate(bool success)
		{
			if (onSignedIn != null)
			{
				// The user id is read only on success; a failed sign-in gives the callback null.
				onSignedIn(success, false, success ? GetUserID() : null);
			}
		});
	}

	public string GetUserID()
	{
		return Social.localUser.id;
	}

	public void SetAchievementRemaps(string[] keys)
	{
		achievementRemaps = keys ?? new string[0];
	}

	public void ReportAchievementProgress(string achievementId, double progress, ReportAchievementDelegate onReport)
	{
		Social.ReportProgress(achievementId, progress, delegate(bool success)
		{
			if (onReport != null)
			{
				onReport(success);
			}
		});
	}

	public void ReportAchievementProgress(string achievementId, int newStep, int maxStep, ReportAchievementDelegate onReport)
	{
		// Steps become a percentage: step 3 of 12 gives 100.0 * 3 / 12 = 25.0, and a maxStep of
		// zero or less reports 0 instead of dividing by zero.
		ReportAchievementProgress(achievementId, maxStep > 0 ? 100.0 * newStep / maxStep : 0.0, onReport);
	}

	public void ShowAchievementUI()
	{
		Social.ShowAchievementsUI();
	}
}
