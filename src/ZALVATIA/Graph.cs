using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// A visual-scripting graph at run time: its nodes, variables and the execution paths that run through it.
	/// Each tick (Update) clears every node's Processed flag, so data outputs are pulled afresh, and then runs each
	/// execution path from where it waited: an entry node (an execution node that no execution flow leads into,
	/// such as an event node) starts a path; IGraphNodeExecution.Execute returning false waits for the next tick,
	/// true with a next node goes on, true with none returns to the node last pushed (PushExecutionNodeToStack,
	/// as loops do) or ends the path. A node the flow enters afresh is initialised (its counters and timers start
	/// over); a node that has run takes the flows that led into it as spent (their ActivePath cleared).
	/// </summary>
	public sealed class Graph
	{
		private const int MaximumStepsPerTick = 10000;

		private sealed class ExecutionPath
		{
			public IGraphNodeExecution entry;
			public IGraphNodeExecution current;
			public readonly Stack<IGraphNodeExecution> stack = new Stack<IGraphNodeExecution>();
		}

		private readonly List<GraphNode> nodes = new List<GraphNode>();
		private readonly List<ExecutionPath> paths = new List<ExecutionPath>();
		private readonly GraphVariableManager variableManager;
		private readonly GraphNodeRedirectionManager redirectionManager = new GraphNodeRedirectionManager();
		private ExecutionPath runningPath;
		private int nextNodeID = 1;

		public Graph()
		{
			variableManager = new GraphVariableManager(this);
		}

		public List<GraphNode> Nodes
		{
			get { return nodes; }
		}

		public GraphVariableManager VariableManager
		{
			get { return variableManager; }
		}

		public GraphNodeRedirectionManager RedirectionManager
		{
			get { return redirectionManager; }
		}

		/// <summary>
		/// The component that runs the graph on its GameObject.
		/// </summary>
		public GraphController Controller { get; set; }

		/// <summary>
		/// The length of the current tick in seconds, as the graph's time modifier gives it.
		/// </summary>
		public float DeltaTime { get; set; }

		/// <summary>
		/// The time step handed to the execution nodes this tick.
		/// </summary>
		public float TimeStep { get; set; }

		/// <summary>
		/// Where the graph editor was scrolled to (kept with the data).
		/// </summary>
		public Vector2 ScrollPosition { get; set; }

		/// <summary>
		/// The graph editor's zoom (kept with the data).
		/// </summary>
		public float Zoom { get; set; }

		public bool Initialised { get; private set; }

		/// <summary>
		/// When set, an execution path that ends is dropped instead of starting again from its entry (a thread).
		/// </summary>
		public bool RunOnce { get; set; }

		/// <summary>
		/// The execution paths still running or waiting.
		/// </summary>
		public int ActivePathCount
		{
			get { return paths.Count; }
		}

		/// <summary>
		/// Creates a node of the type (a GraphNode) in this graph, with a fresh ID.
		/// </summary>
		public GraphNode AddGraphNode(Type type)
		{
			if (type == null || !typeof(GraphNode).IsAssignableFrom(type) || type.IsAbstract)
			{
				return null;
			}
			GraphNode node = Activator.CreateInstance(type) as GraphNode;
			if (node != null)
			{
				node.OwnerGraph = this;
				node.ID = nextNodeID++;
				nodes.Add(node);
			}
			return node;
		}

		public GraphNode FindGraphNode(int id)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				if (nodes[i].ID == id)
				{
					return nodes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Initialises every node, works out the dependencies of the nodes that track them and sets up an
		/// execution path for every entry node.
		/// </summary>
		public void Initialise()
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				if (nodes[i].ID >= nextNodeID)
				{
					nextNodeID = nodes[i].ID + 1;
				}
			}

			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].OwnerGraph = this;
				nodes[i].Initialise();
			}

			for (int i = 0; i < nodes.Count; i++)
			{
				GraphNode node = nodes[i];
				if (node is IGraphNodeTrackDependencies)
				{
					List<GraphNode> dependencies = node.DependencyNodes;
					dependencies.Clear();
					for (int c = 0; c < node.InputConnectors.Count; c++)
					{
						GraphNodeInputConnectorBase input = node.InputConnectors[c];
						if (input.IsExecutionFlow() || input.IsEventFlow())
						{
							continue;
						}
						List<GraphNode> sources = GraphNodesConnectedToInput(input, true);
						for (int s = 0; s < sources.Count; s++)
						{
							if (sources[s] != node)
							{
								dependencies.AddUnique(sources[s]);
							}
						}
					}
				}
			}

			paths.Clear();
			for (int i = 0; i < nodes.Count; i++)
			{
				IGraphNodeExecution execution = nodes[i] as IGraphNodeExecution;
				if (execution != null && IsEntryNode(nodes[i]))
				{
					paths.Add(new ExecutionPath { entry = execution });
				}
			}

			Initialised = true;
		}

		/// <summary>
		/// Runs one tick of the graph.
		/// </summary>
		public void Update(float deltaTime)
		{
			if (!Initialised)
			{
				Initialise();
			}

			DeltaTime = deltaTime;
			TimeStep = deltaTime;

			for (int i = 0; i < paths.Count; i++)
			{
				if (RunPath(paths[i]) && RunOnce)
				{
					paths.RemoveAt(i--);
				}
			}
			runningPath = null;
		}

		/// <summary>
		/// Remembers the node to return to when the current execution path ends (a loop pushes itself before
		/// running its body).
		/// </summary>
		public void PushExecutionNodeToStack(IGraphNodeExecution node)
		{
			if (runningPath != null && node != null)
			{
				runningPath.stack.Push(node);
			}
		}

		/// <summary>
		/// The nodes whose outputs feed the input, and (recursive) the nodes feeding those in turn.
		/// </summary>
		public List<GraphNode> GraphNodesConnectedToInput(GraphNodeInputConnectorBase inputConnector, bool recursive)
		{
			List<GraphNode> result = new List<GraphNode>();
			CollectNodesConnectedToInput(inputConnector, recursive, result);
			return result;
		}

		/// <summary>
		/// The output connectors connected to the input, and (recursive) those feeding their nodes' inputs.
		/// </summary>
		public List<GraphNodeOutputConnectorBase> OutputsConnectedToInput(GraphNodeInputConnectorBase inputConnector, bool recursive)
		{
			List<GraphNodeOutputConnectorBase> result = new List<GraphNodeOutputConnectorBase>();
			List<GraphNode> visited = new List<GraphNode>();
			CollectOutputsConnectedToInput(inputConnector, recursive, result, visited);
			return result;
		}

		// PRIVATE.

		private bool IsEntryNode(GraphNode node)
		{
			return !node.HasBoundInputExecutionFlowConnector();
		}

		/// <summary>
		/// Runs the path until it waits (false) or ends (true).
		/// </summary>
		private bool RunPath(ExecutionPath path)
		{
			runningPath = path;

			for (int steps = 0; steps < MaximumStepsPerTick; steps++)
			{
				IGraphNodeExecution node = path.current ?? path.entry;
				GraphNode graphNode = node as GraphNode;

				if (graphNode != null)
				{
					ClearProcessed();
					if (graphNode is IGraphNodeTrackDependencies)
					{
						List<GraphNode> dependencies = graphNode.DependencyNodes;
						for (int d = 0; d < dependencies.Count; d++)
						{
							dependencies[d].Processed = false;
						}
					}
					graphNode.Active = true;
				}

				IGraphNodeExecution next;
				bool done = node.Execute(TimeStep, out next);

				if (graphNode != null)
				{
					graphNode.Active = false;
				}

				if (done && graphNode != null)
				{
					SpendInputFlows(graphNode);
				}

				if (!done)
				{
					// wait here until the next tick
					path.current = node;
					return false;
				}

				if (next != null)
				{
					(next as GraphNode)?.Initialise();
					path.current = next;
				}
				else if (path.stack.Count > 0)
				{
					path.current = path.stack.Pop();
				}
				else
				{
					// the path has ended: it starts again from its entry next tick
					path.current = null;
					return true;
				}
			}

			Debug.LogError("Graph: an execution path ran " + MaximumStepsPerTick + " steps in one tick; stopping it for this tick");
			return false;
		}

		private static void SpendInputFlows(GraphNode node)
		{
			for (int i = 0; i < node.InputConnectors.Count; i++)
			{
				GraphNodeInputConnector<ExecutionFlow> input = node.InputConnectors[i] as GraphNodeInputConnector<ExecutionFlow>;
				if (input != null && input.IsBound() && input.Value != null)
				{
					input.Value.ActivePath = false;
				}
			}
		}

		private void ClearProcessed()
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].Processed = false;
			}
		}

		private void CollectNodesConnectedToInput(GraphNodeInputConnectorBase inputConnector, bool recursive, List<GraphNode> result)
		{
			for (int n = 0; n < nodes.Count; n++)
			{
				GraphNode source = nodes[n];
				List<GraphNodeOutputConnectorBase> outputs = source.OutputConnectors;
				for (int o = 0; o < outputs.Count; o++)
				{
					List<GraphNodeConnection> connections = outputs[o].Connections;
					for (int c = 0; c < connections.Count; c++)
					{
						if (ReferenceEquals(connections[c].TargetInput, inputConnector) && !result.Contains(source))
						{
							result.Add(source);
							if (recursive)
							{
								for (int i = 0; i < source.InputConnectors.Count; i++)
								{
									GraphNodeInputConnectorBase sourceInput = source.InputConnectors[i];
									if (!sourceInput.IsExecutionFlow() && !sourceInput.IsEventFlow())
									{
										CollectNodesConnectedToInput(sourceInput, true, result);
									}
								}
							}
						}
					}
				}
			}
		}

		private void CollectOutputsConnectedToInput(GraphNodeInputConnectorBase inputConnector, bool recursive, List<GraphNodeOutputConnectorBase> result, List<GraphNode> visited)
		{
			for (int n = 0; n < nodes.Count; n++)
			{
				GraphNode source = nodes[n];
				List<GraphNodeOutputConnectorBase> outputs = source.OutputConnectors;
				for (int o = 0; o < outputs.Count; o++)
				{
					List<GraphNodeConnection> connections = outputs[o].Connections;
					for (int c = 0; c < connections.Count; c++)
					{
						if (ReferenceEquals(connections[c].TargetInput, inputConnector))
						{
							result.AddUnique(outputs[o]);
							if (recursive && !visited.Contains(source))
							{
								visited.Add(source);
								for (int i = 0; i < source.InputConnectors.Count; i++)
								{
									CollectOutputsConnectedToInput(source.InputConnectors[i], true, result, visited);
								}
							}
						}
					}
				}
			}
		}
	}
}
