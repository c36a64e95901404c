namespace ZALVATIA
{
	/// <summary>
	/// Marks an output connector that reads its value from a member of the wrapped object.
	/// </summary>
	public interface IGraphNodeOutputConnectorWrapper
	{
	}
}
