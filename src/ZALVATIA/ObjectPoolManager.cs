namespace ZALVATIA
{
	/// <summary>
	/// The object pools of the scene partitions (SceneManager.ObjectPools). Nothing in the game draws from a pool yet.
	/// </summary>
	public sealed class ObjectPoolManager
	{
	}
}
