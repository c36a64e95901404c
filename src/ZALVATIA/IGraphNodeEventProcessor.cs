namespace ZALVATIA
{
	/// <summary>
	/// A node that receives the event packets sent along an event flow connected to it.
	/// </summary>
	public interface IGraphNodeEventProcessor
	{
		void ProcessEvent(GraphEventPacket eventPacket);
	}
}
