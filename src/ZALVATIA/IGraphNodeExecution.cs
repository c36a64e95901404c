namespace ZALVATIA
{
	/// <summary>
	/// A node on an execution path. Execute returns false to wait and be run again next tick; true with a next node
	/// to go on to it; true with no next node to end the path (or return to the node pushed on the graph's stack).
	/// </summary>
	public interface IGraphNodeExecution
	{
		bool Execute(float timeStep, out IGraphNodeExecution nextNode);
	}
}
