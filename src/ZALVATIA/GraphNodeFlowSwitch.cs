/*
 * A switch node family. The generic base adds a hidden output-count input and a switch-value input
 * of type T. The integer switch rebuilds its numbered case outputs in Setup the same way Sequence
 * does, then adds a Default output at the end. Execute compares the switch value with each case's
 * display label and falls back to Default when none match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// Graph Node Flow Switch
    /// </summary>
    public abstract class GraphNodeFlowSwitch<T> : GraphNodeFlow
    {
        protected GraphNodeInputConnector<T> inputConnectorSwitch;
        /// <summary>
        /// A hidden input whose value stores the number of case outputs; it defaults to 2 and is
        /// lowered when a case is removed.
        /// </summary>
        protected GraphNodeInputConnector<int> inputConnectorOutputCount;
        /// <summary>
        /// The case outputs in display order, filled by the subclass's Setup.
        /// </summary>
        protected List<GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow>> outputConnectorExecutionFlowCase;

        public GraphNodeFlowSwitch() : base ()
        {
            inputConnectorOutputCount = AddInputConnector<int> ("OC", string.Empty, string.Empty);

            inputConnectorSwitch = AddInputConnector<T> ("SWT", "Switch", "Switch (Value)");

            outputConnectorExecutionFlowCase = new List<GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow>>(4);

            // Always Collapse
            inputConnectorOutputCount.WriteFlag (GraphNodeConnector.ConnectorFlags.CollapseConnector
                | GraphNodeConnector.ConnectorFlags.HideInInspector, true);

            inputConnectorOutputCount.SetDefaultValue (2);
        }
    }

    /// <summary>
    /// Graph Node Switch Integer
    /// </summary>
    [GraphNode ("Flow/Switch/Int")]
    public class GraphNodeFlowSwitchInt : GraphNodeFlowSwitch<int>, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionDefault;
        protected GraphNodeOutputConnector<GraphNodeConnector.ActionButton> outputConnectorAddButton;

        public GraphNodeFlowSwitchInt() : base ()
        {
        }

        /// <summary>
        /// Caches case connections by reference name, deletes every output including Default, and
        /// recreates the cases with shifted connections. Default is re-added last, so it always
        /// follows the case outputs.
        /// </summary>
        public override void Setup()
        {
            base.Setup ();

            // Cache Connections

            Dictionary<string, List<GraphNodeConnection>> connections = new Dictionary<string, List<GraphNodeConnection>> ();
            // int.MaxValue means no case was flagged for removal; if several are flagged, the last
            // one wins.
            int removeIndex = int.MaxValue;

            for (int i = 0; i < outputConnectorExecutionFlowCase.Count; ++i)
            {
                List<GraphNodeConnection> outputs = outputConnectorExecutionFlowCase [i].Connections;

                if (outputs.Count > 0)
                {
                    connections.Add (outputConnectorExecutionFlowCase [i].ReferenceName, outputs);
                }

                if (outputConnectorExecutionFlowCase [i].ReadFlag (GraphNodeConnector.ConnectorFlags.Remove))
                {
                    removeIndex = i;
                }
            }

            // Remove Existing Output Connectors

            outputConnectorExecutionFlowCase.Clear();
            RemoveAllOutputConnectors();

            if (removeIndex != int.MaxValue)
            {
                // The reduced count is written as the input's default value, which the rebuild
                // below reads.
                inputConnectorOutputCount.SetDefaultValue (inputConnectorOutputCount.Value - 1);
            }

            // Create Case OutputConnectors

            int outputCount = inputConnectorOutputCount.Value;
            int index = 0;
            int targetIndex = 0;

            for (int i = 0; i < outputCount; ++i)
            {
                index = i;

                // Cases at or after the removed position take the connections cached from the next
                // old case. For example, removing case 2 of 3 gives the new case 2 the old EX3
                // links.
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

                outputConnectorExecutionFlowCase.Add (output);

                // Restore Connections

                List<GraphNodeConnection> original;

                if (connections.TryGetValue ("EX" + target, out original))
                {
                    for (int j = 0; j < original.Count; ++j)
                    {
                        output.AddConnection (original[j].TargetNode, original[j].TargetInput, true);
                    }
                }

                // Cases are marked Removable only while more than one exists.
                if (outputCount > 1)
                {
                    output.WriteFlag (GraphNodeConnector.ConnectorFlags.Removable, true);
                }
            }

            // Create Default OutputConnector

            outputConnectorExecutionDefault = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("DEF", "Default", "Default Case", true);
        }

        /// <summary>
        /// Cases are matched by their display label "n ▶" rather than by position. Case i is
        /// labelled i+1, so with three cases a value of 3 selects the third. A value of 0, a
        /// negative value or a value above the count falls through to Default.
        /// </summary>
        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            int switchValue = inputConnectorSwitch.Value;

            for (int i = 0; i < outputConnectorExecutionFlowCase.Count; ++i)
            {
                if (string.CompareOrdinal (outputConnectorExecutionFlowCase [i].DisplayName, switchValue.ToString() + " ▶") == 0)
                {
                    nextNode = outputConnectorExecutionFlowCase [i].GetExecutionTarget();
                    return true;
                }
            }
            // Always returns true, even when no case matched.
            nextNode = outputConnectorExecutionDefault.GetExecutionTarget();
            return true;
        }
    }
}
