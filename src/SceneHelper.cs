using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene loading helpers for the scene groups.
/// </summary>
public static class SceneHelper
{
	/// <summary>
	/// Loads the scene on top of those already loaded; the coroutine ends when it has loaded.
	/// </summary>
	public static IEnumerator LoadSceneAdditive(string sceneName)
	{
		DebugLog.Info("SceneHelper.LoadSceneAdditive({0})", sceneName);
		AsyncOperation operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
		if (operation != null)
		{
			yield return operation;
		}
	}
}
