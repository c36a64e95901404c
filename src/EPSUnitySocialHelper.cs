using System;
using UnityEngine;

/// <summary>
/// The platform's game services (sign-in, achievements), brought up by the Boot scene and kept for the whole game.
/// On this player no service is signed in: sign-in reports not signed in and achievement progress is not reported.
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
		return false;
	}

	public void SignIn(Action<bool, bool, string> onSignedIn, InitCallbackStage stage = InitCallbackStage.AfterInitComplete, bool silent = false)
	{
		if (onSignedIn != null)
		{
			onSignedIn(false, false, null);
		}
	}

	public string GetUserID()
	{
		return string.Empty;
	}

	public void SetAchievementRemaps(string[] keys)
	{
		achievementRemaps = keys ?? new string[0];
	}

	public void ReportAchievementProgress(string achievementId, double progress, ReportAchievementDelegate onReport)
	{
		if (onReport != null)
		{
			onReport(false);
		}
	}

	public void ReportAchievementProgress(string achievementId, int newStep, int maxStep, ReportAchievementDelegate onReport)
	{
		ReportAchievementProgress(achievementId, maxStep > 0 ? 100.0 * newStep / maxStep : 0.0, onReport);
	}

	public void ShowAchievementUI()
	{
	}
}
