namespace ZALVATIA
{
	/// <summary>
	/// Marks an execution node whose data inputs are pulled afresh before each Execute: the graph fills its
	/// DependencyNodes with the nodes feeding its inputs and clears their Processed flag first.
	/// </summary>
	public interface IGraphNodeTrackDependencies
	{
	}
}
