/*
 * Flow-control nodes that share one execution input. Branch picks one of two outputs from a
 * boolean. For Loop, While and Sequence run one step per Execute call and push themselves onto the
 * owner graph's execution stack before handing control to their body or next output, so that stack
 * entry is how later calls reach them. Sequence rebuilds its numbered outputs in Setup from a
 * hidden count input. It keeps existing connections and shifts them down when an output is flagged
 * for removal.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Graph Node Flow
	/// </summary>
	public class GraphNodeFlow : GraphNode
	{
		/// <summary>
		/// The execution input that every flow node inherits.
		/// </summary>
		protected GraphNodeInputConnector<GraphNodeConnector.ExecutionFlow> inputConnectorExecutionFlow;

		public GraphNodeFlow() : base ()
		{
			inputConnectorExecutionFlow = AddInputConnector<GraphNodeConnector.ExecutionFlow> ("EX", "▶", string.Empty);
		}
	}

    /// <summary>
    /// Graph Node Branch
    /// </summary>
    [GraphNode ("Flow/Branch")]
    public class GraphNodeFlowBranch : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<bool> inputConnectorCondition;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowTrue;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowFalse;

        public GraphNodeFlowBranch() : base ()
        {
            inputConnectorCondition = AddInputConnector<bool> ("CON", "Condition", "Condition");
            outputConnectorExecutionFlowTrue = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXT", "True ▶",
                "Execution Path if Condition is True", true);
            outputConnectorExecutionFlowFalse = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXF", "False ▶",
                "Execution Path if Condition is False", true);
        }

        /// <summary>
        /// Always returns true, whichever output is chosen.
        /// </summary>
        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            bool condition = inputConnectorCondition.Value;

            if (condition)
            {
                nextNode = outputConnectorExecutionFlowTrue.GetExecutionTarget();
            }
            else
            {
                nextNode = outputConnectorExecutionFlowFalse.GetExecutionTarget();
            }

            return true;
        }
    }

    /// <summary>
    /// Graph Node For Loop
    /// </summary>
    [GraphNode ("Flow/For Loop")]
    public class GraphNodeFlowForLoop : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<int> inputConnectorStartIndex;
        protected GraphNodeInputConnector<int> inputConnectorEndIndex;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowLoop;
        protected GraphNodeOutputConnector<int> outputConnectorCurrentIndex;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowComplete;
        /// <summary>
        /// The next index to emit; it persists across the repeated Execute calls of one loop.
        /// </summary>
        protected int currentIndex;

        public GraphNodeFlowForLoop() : base ()
        {
            inputConnectorStartIndex = AddInputConnector<int> ("SI", "Start", "Start Index");
            inputConnectorEndIndex = AddInputConnector<int> ("EI", "End", "End Index");
            outputConnectorExecutionFlowLoop = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXL", "Loop Body ▶",
                "Execution Path For Each Loop Iteration", true);
            outputConnectorCurrentIndex = AddOutputConnector<int> ("CI", "Index", "Current Loop Index", true);
            outputConnectorExecutionFlowComplete = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXC", "Completed ▶",
                "Execution Path on Completion of Loop", true);
        }

        /// <summary>
        /// Each call performs one iteration, and End is inclusive. For example, with Start 0 and
        /// End 2, calls emit 0, 1 and 2, and the fourth call takes Completed and resets the index
        /// to 0. End is re-read on every call, and if End is below Start the first call completes
        /// at once.
        /// </summary>
        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            int endIndex = inputConnectorEndIndex.Value;

            if (currentIndex <= endIndex)
            {
                // The node pushes itself before taking the loop body, since each further iteration
                // needs another Execute call on this node.
                OwnerGraph.PushExecutionNodeToStack (this);
                // Post-increment: the Index output gets the current value while the field moves on
                // to the next one.
                outputConnectorCurrentIndex.Value = currentIndex++;
                nextNode = outputConnectorExecutionFlowLoop.GetExecutionTarget();
            }
            else
            {
                // Resetting to Start on completion lets the loop run again from the beginning the
                // next time it is triggered.
                currentIndex = inputConnectorStartIndex.Value;
                nextNode = outputConnectorExecutionFlowComplete.GetExecutionTarget();
            }

            return true;
        }

        public override void Initialise()
        {
            base.Initialise ();

            // Both the field and the Index output start at Start, so the output has a value before
            // the first iteration.
            currentIndex = inputConnectorStartIndex.Value;
            outputConnectorCurrentIndex.Value = currentIndex;
        }
    }

    /// <summary>
    /// Graph Node While
    /// </summary>
    [GraphNode ("Flow/While")]
    public class GraphNodeFlowWhile : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<bool> inputConnectorCondition;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowLoop;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowComplete;

        public GraphNodeFlowWhile() : base ()
        {
            inputConnectorCondition = AddInputConnector<bool> ("CON", "Condition", "Condition");
            outputConnectorExecutionFlowLoop = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXL", "Loop Body ▶",
                "Execution Path For Each Loop Iteration", true);
            outputConnectorExecutionFlowComplete = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXC", "Completed ▶",
                "Execution Path on Completion of Loop", true);
        }

        /// <summary>
        /// No counter is kept. Condition is re-read on each call, and the node pushes itself and
        /// takes the body while the condition is true, then takes Completed.
        /// </summary>
        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            bool condition = inputConnectorCondition.Value;

            if (condition)
            {
                OwnerGraph.PushExecutionNodeToStack (this);
                nextNode = outputConnectorExecutionFlowLoop.GetExecutionTarget();
            }
            else
            {
                nextNode = outputConnectorExecutionFlowComplete.GetExecutionTarget();
            }

            return true;
        }
    }

    /// <summary>
    /// Graph Node Flow Sequence
    /// </summary>
    [GraphNode ("Flow/Sequence")]
    public class GraphNodeFlowSequence : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        /// <summary>
        /// A hidden input whose value stores how many numbered outputs exist; it defaults to 2 and
        /// is changed by Setup when one is removed.
        /// </summary>
        protected GraphNodeInputConnector<int> inputConnectorOutputCount;
        protected List<GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow>> outputConnectorExecutionSequence;
        protected GraphNodeOutputConnector<GraphNodeConnector.ActionButton> outputConnectorAddButton;
        /// <summary>
        /// The position of the next output to fire.
        /// </summary>
        protected int currentIndex;

        public GraphNodeFlowSequence() : base ()
        {
            inputConnectorOutputCount = AddInputConnector<int> ("OC", string.Empty, string.Empty);

            outputConnectorExecutionSequence = new List<GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow>>(4);

            // Always Collapse
            inputConnectorOutputCount.WriteFlag (GraphNodeConnector.ConnectorFlags.CollapseConnector
                | GraphNodeConnector.ConnectorFlags.HideInInspector, true);

            inputConnectorOutputCount.SetDefaultValue (2);
        }

        /// <summary>
        /// Rebuilds the numbered outputs. It first caches each connected output's connections by
        /// reference name and finds the output flagged Remove. It then deletes every output, lowers
        /// the count if one was removed, and recreates outputs EX1..EXn, each taking the
        /// connections of the old name it maps to. For example, with EX1..EX3 and EX2 flagged,
        /// removeIndex is 1 and the count becomes 2. The new EX1 keeps EX1's connections and the
        /// new EX2 takes EX3's.
        /// </summary>
        public override void Setup()
        {
            base.Setup ();

            // Cache Connections

            Dictionary<string, List<GraphNodeConnection>> connections = new Dictionary<string, List<GraphNodeConnection>> ();
            // int.MaxValue means no output was flagged; if several are flagged, the last one found
            // wins.
            int removeIndex = int.MaxValue;

            for (int i = 0; i < outputConnectorExecutionSequence.Count; ++i)
            {
                List<GraphNodeConnection> outputs = outputConnectorExecutionSequence [i].Connections;

                if (outputs.Count > 0)
                {
                    connections.Add (outputConnectorExecutionSequence [i].ReferenceName, outputs);
                }

                if (outputConnectorExecutionSequence [i].ReadFlag (GraphNodeConnector.ConnectorFlags.Remove))
                {
                    removeIndex = i;
                }
            }

            // Remove Existing Output Connectors

            currentIndex = 0;
            outputConnectorExecutionSequence.Clear();
            // This deletes the live connectors, which is why their connections were cached above.
            RemoveAllOutputConnectors();

            if (removeIndex != int.MaxValue)
            {
                // The lowered count is stored as the input's default value, which is the value
                // read below.
                inputConnectorOutputCount.SetDefaultValue (inputConnectorOutputCount.Value - 1);
            }

            // Create OutputConnectors

            int outputCount = inputConnectorOutputCount.Value;
            int index = 0;
            int targetIndex = 0;

            for (int i = 0; i < outputCount; ++i)
            {
                index = i;

                // At or after the removed position, each new output takes its connections from the
                // old output one place further along.
                if (i >= removeIndex)
                {
                    targetIndex = (i + 1);
                }
                else
                {
                    targetIndex = i;
                }

                string namePrefix = (index + 1).ToString ();
                string target = (targetIndex + 1).ToString ();

                GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> output = AddOutputConnector<GraphNodeConnector.ExecutionFlow>
                    ("EX" + namePrefix, namePrefix + " ▶", "Execution Path", true);

                outputConnectorExecutionSequence.Add (output);

                // Restore Connections

                List<GraphNodeConnection> original;

                if (connections.TryGetValue ("EX" + target, out original))
                {
                    for (int j = 0; j < original.Count; ++j)
                    {
                        output.AddConnection (original[j].TargetNode, original[j].TargetInput, true);
                    }
                }

                // Outputs are marked Removable only when more than one exists, so a single
                // remaining output never is.
                if (outputCount > 1)
                {
                    output.WriteFlag (GraphNodeConnector.ConnectorFlags.Removable, true);
                }
            }
        }

        public override void Initialise()
        {
            base.Initialise ();

            // Restarting at 0 means each run begins with the first output.
            currentIndex = 0;
        }

        /// <summary>
        /// Each call fires the next output in order and pushes the node back on the stack. After
        /// the last output it resets to 0 and returns a null next node, still returning true. With
        /// two outputs, calls go to EX1, then EX2, then end.
        /// </summary>
        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            if (currentIndex >= outputConnectorExecutionSequence.Count)
            {
                currentIndex = 0;
                nextNode = null;
            }
            else
            {
                GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> output = outputConnectorExecutionSequence[currentIndex++];

                OwnerGraph.PushExecutionNodeToStack (this);
                nextNode = output.GetExecutionTarget();
            }

            return true;
        }
    }
}
