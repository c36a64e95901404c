using UnityEngine;

/// <summary>
/// The object that holds the game's global managers for the whole run, set up once at start-up.
/// </summary>
public static class SingletonGlobals
{
	public static GameObject Root { get; private set; }

	public static void Init()
	{
		if (Root == null)
		{
			Root = new GameObject("SingletonGlobals");
			Object.DontDestroyOnLoad(Root);
		}
	}
}
