namespace ZALVATIA
{
	/// <summary>
	/// Marks a node of a visual-scripting graph (GraphNode).
	/// </summary>
	public interface IGraphNode
	{
	}
}
