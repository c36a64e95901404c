/*
 * Records the target node and target input of a link. When bind is true, the constructor binds the
 * target input to the source output, which is not kept afterwards. Dispose unbinds the target
 * input.
 */
namespace ZALVATIA
{
	public class GraphNodeConnection : System.IDisposable
	{
		private GraphNodeConnection()
		{

		}

		public GraphNodeConnection(GraphNode targetNode, GraphNodeInputConnectorBase targetInput, GraphNodeOutputConnectorBase sourceOutput, bool bind)
		{
			this.targetNode = targetNode;
			this.targetInput = targetInput;

			// Bind the source connector to the target
			if (bind == true)
			{
				this.targetInput.Bind(sourceOutput);
			}
		}

		public GraphNode TargetNode
		{
			get
			{
				return targetNode;
			}
		}

		public GraphNodeInputConnectorBase TargetInput
		{
			get
			{
				return targetInput;
			}
		}

		// Dispose
		public void Dispose()
		{
			if (targetInput != null)
			{
				targetInput.UnBind();
			}
		}

		private GraphNode targetNode;
		private GraphNodeInputConnectorBase targetInput;
	}
}
