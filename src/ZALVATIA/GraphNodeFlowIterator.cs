/*
 * Walks a collection one element per run. Each step publishes the element and its zero-based index
 * on the outputs and follows the Iterator path. Once the enumerator is exhausted it follows the
 * Completed path instead. Before following the Iterator path it pushes itself onto the owner
 * graph's execution stack. Initialise resets the index and restarts any cached collection.
 */
using System.Collections.Generic;

namespace ZALVATIA
{
    [GraphNodeAttribute("Flow/Iterator")]
    public class GraphNodeFlowIterator : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<IEnumerable<object>> inputConnectorCollection;

        protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorExecutionFlowIterator;
        protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorExecutionFlowComplete;
        protected GraphNodeOutputConnector<object> outputConnectorObject;
        protected GraphNodeOutputConnector<int> outputConnectorCurrentIndex;

        protected IEnumerable<object> collection;
        protected IEnumerator<object> enumerator;

        protected int currentIndex;

        public GraphNodeFlowIterator()
        {
            inputConnectorCollection = AddInputConnector<IEnumerable<object>>("COL", "Collection", "Collection to iterate over");

            outputConnectorExecutionFlowIterator = AddOutputConnector<ExecutionFlow>("EXI", "Iterator ▶", "Execution Path For Each Iteration", true);
            outputConnectorExecutionFlowComplete = AddOutputConnector<ExecutionFlow>("EXC", "Completed ▶", "Execution Path on Completion of Iteration", true);
            outputConnectorObject = AddOutputConnector<object>("OB", "Object", "Current Object", true);
            outputConnectorCurrentIndex = AddOutputConnector<int>("CI", "Index", "Current Loop Index", true);
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            // A collection cached on an earlier run is kept even if the input has since changed. A
            // null input leaves both fields null and goes straight to Completed.
            if (collection == null)
                collection = inputConnectorCollection.Value;

            if (collection != null && enumerator == null)
                enumerator = collection.GetEnumerator();

            if (enumerator != null)
            {
                if (enumerator.MoveNext())
                {
                    outputConnectorObject.Value = enumerator.Current;
                    // Post-increment publishes the current count, so a three-element collection
                    // yields indices 0, 1 and 2 and leaves currentIndex at 3.
                    outputConnectorCurrentIndex.Value = currentIndex++;
                    OwnerGraph.PushExecutionNodeToStack(this);
                    nextNode = outputConnectorExecutionFlowIterator.GetExecutionTarget();
                }
                else
                    nextNode = outputConnectorExecutionFlowComplete.GetExecutionTarget();
            }
            else
                nextNode = outputConnectorExecutionFlowComplete.GetExecutionTarget();
            return true;
        }

        public override void Initialise()
        {
            base.Initialise();

            currentIndex = 0;

            // Initialise does not reread the input, so before the first Execute there is no
            // collection and this step is skipped.
            if (collection != null)
                enumerator = collection.GetEnumerator();
        }
    }
}
