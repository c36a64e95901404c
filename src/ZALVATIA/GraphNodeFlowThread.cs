/*
 * When run, gathers the execution chain hanging off its output and builds graph data from it on a
 * new child GameObject, with its own GraphController marked as a thread. The calling flow then
 * stops here. GetExecutionNodes collects the chain. Each node's dependencies are added except bind
 * nodes and whatever feeds them, which GenerateBoundDependencies finds; inputs fed by those bind
 * nodes are flagged ConvertBoundToDefault first. Thread Complete destroys the GameObject of its
 * own controller when Complete is true.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZALVATIA
{
    [GraphNodeAttribute("Flow/Thread")]
    public class GraphNodeFlowThread : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorExecutionFlow;

        protected float time;

        public GraphNodeFlowThread()
        {
            outputConnectorExecutionFlow = AddOutputConnector<ExecutionFlow>("EX", "▶", string.Empty, true);
        }

        public override void Initialise()
        {
            base.Initialise();
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            IGraphNodeExecution targetNode = outputConnectorExecutionFlow.GetExecutionTarget();
            // With nothing connected to the output no GameObject is created. Either way nextNode
            // is null, so the calling flow ends at this node.
            if (targetNode != null)
            {
                GameObject threadObject = new GameObject("Thread");
                if (threadObject != null)
                {
                    GraphController gcs = threadObject.AddComponent<GraphController>();
                    GraphData gds = ScriptableObject.CreateInstance<GraphData>();
                    gcs.IsThread = true;
                    gcs.graphData = gds;

                    // Parenting under the current controller's transform means destroying that
                    // controller's GameObject also destroys the thread object.
                    threadObject.transform.parent = graph.Controller.transform;

                    List<GraphNode> nodes = new List<GraphNode>();
                    List<IGraphNodeExecution> executionNodes = new List<IGraphNodeExecution>();
                    GetExecutionNodes(targetNode, executionNodes);
                    for (int n = 0; n < executionNodes.Count; n++)
                    {
                        GraphNode node = executionNodes[n] as GraphNode;
                        if (node != null)
                        {
                            // Works on a copy of DependencyNodes, so removing bind nodes here
                            // leaves the node's own list untouched.
                            List<GraphNode> dependencies = new List<GraphNode>(node.DependencyNodes);
                            List<GraphNode> removalDependencies = new List<GraphNode>();
                            for (int m = 0; m < dependencies.Count; m++)
                            {
                                // Bind nodes and everything feeding them are left out of the
                                // thread's node set. Instead, the inputs they feed are flagged
                                // ConvertBoundToDefault.
                                if (dependencies[m] is GraphNodeGeneralBindBase)
                                {
                                    for (int o = 0; o < dependencies[m].OutputConnectors.Count; o++)
                                    {
                                        List<GraphNodeConnection> cons = dependencies[m].OutputConnectors[o].Connections;
                                        for (int p = 0; p < cons.Count; p++)
                                        {
                                            GraphNodeInputConnectorBase inp = cons[p].TargetInput;
                                            if (inp != null)
                                                inp.WriteFlag(ConnectorFlags.ConvertBoundToDefault, true);
                                        }
                                    }
                                    // removalDependencies is shared by all bind dependencies of
                                    // this node, and GenerateBoundDependencies appends to it.
                                    removalDependencies.AddUnique(dependencies[m]);
                                    GenerateBoundDependencies(dependencies[m], removalDependencies);
                                }
                            }
                            for (int m = 0; m < removalDependencies.Count; m++)
                            {
                                dependencies.Remove(removalDependencies[m]);
                            }

                            // AddUnique stops a dependency shared by several execution nodes from
                            // appearing twice in the set.
                            nodes.AddUnique(node);
                            for (int o = 0; o < dependencies.Count; o++)
                                nodes.AddUnique(dependencies[o]);
                        }
                    }
                    gds.ConstructDataFromNodesOnController(nodes, gcs);
                }
            }
            nextNode = null;
            return true;
        }

        /// <summary>
        /// Depth-first walk over execution-flow outputs in connector order; a null target ends that
        /// branch.
        /// </summary>
        protected void GetExecutionNodes(IGraphNodeExecution executionNode, List<IGraphNodeExecution> executionNodes)
        {
            if (executionNode != null)
            {
                executionNodes.AddUnique(executionNode);
                GraphNode node = executionNode as GraphNode;
                if (node != null)
                {
                    for (int n = 0; n < node.OutputConnectors.Count; n++)
                    {
                        if (node.OutputConnectors[n].IsExecutionFlow())
                            GetExecutionNodes(node.OutputConnectors[n].GetExecutionTarget(), executionNodes);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively collects every node bound to a data input of graphNode that is not hidden or
        /// collapsed. It adds bind nodes but does not descend past them.
        /// </summary>
        private void GenerateBoundDependencies(GraphNode graphNode, List<GraphNode> dependencies)
        {
            List<GraphNode> boundNodes = new List<GraphNode>();
            for (int n = 0; n < graphNode.InputConnectors.Count; n++)
            {
                if (!graphNode.InputConnectors[n].IsExecutionFlow() &&
                    !graphNode.InputConnectors[n].ReadFlag(ConnectorFlags.HideConnector | ConnectorFlags.CollapseConnector))
                {
                    List<GraphNode> nodes = graph.GraphNodesConnectedToInput(graphNode.InputConnectors[n], false);
                    boundNodes.AddRange(nodes);
                }
            }
            for (int m = 0; m < boundNodes.Count; m++)
            {
                GraphNode node = boundNodes[m];
                dependencies.AddUnique(node);
                if (!(node is GraphNodeGeneralBindBase))
                    GenerateBoundDependencies(node, dependencies);
            }
        }
    }

    [GraphNodeAttribute("Flow/Thread Complete")]
    public class GraphNodeFlowThreadComplete : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<bool> inputConnectorComplete;

        public GraphNodeFlowThreadComplete()
        {
            inputConnectorComplete = AddInputConnector<bool>("COM", "Complete", "Complete?");
        }

        public override void Initialise()
        {
            base.Initialise();
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            // Unity defers Object.Destroy to the end of the frame, and child thread objects go
            // with it. With Complete false the node only ends the flow.
            if (inputConnectorComplete.Value)
                UnityEngine.Object.Destroy(graph.Controller.gameObject);
            nextNode = null;
            return true;
        }
    }
}
