/// <summary>
/// Settings of how the scene groups load their scenes.
/// </summary>
public static class SceneCollection
{
	/// <summary>
	/// When set, scene roots loaded additively survive the next scene load (they are moved out of their scene).
	/// </summary>
	public static bool additiveLoadingHack = false;
}
