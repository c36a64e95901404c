namespace ZALVATIA
{
	/// <summary>
	/// An input connector that writes its value into a member of the wrapped object when processed.
	/// </summary>
	public interface IGraphNodeInputConnectorWrapper
	{
		void Process();
	}
}
