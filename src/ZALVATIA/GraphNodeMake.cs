/*
 * Base for nodes that build a new T value, with one output labelled by the friendly name of T.
 */
namespace ZALVATIA
{
    public class GraphNodeMake<T> : GraphNode
    {
        protected GraphNodeOutputConnector<T> outputConnector;

        public GraphNodeMake()
        {
            outputConnector = AddOutputConnector<T>("OUT", GraphHelper.FriendlyName(typeof(T)), "New Value", true);
        }

    }
}
