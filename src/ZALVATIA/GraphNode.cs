/*
 * Provides the abstract base for graph nodes that a simulator steps through. Each node holds an
 * id, an owner graph, ordered lists of input and output connectors, and a bitfield of runtime and
 * configuration flags that bool properties read and write. Initialise first resets the flow
 * outputs and then clears the runtime bits while setting Initialised, so CanProcess can return
 * true. The add and insert helpers give each connector its names and this node as owner.
 * AddOutputConnector also points an EventFlow value back at its own connector, which is the
 * connector whose Connections BroadcastEvent walks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZALVATIA
{
	public abstract class GraphNode : IGraphNode, IDisposable
	{
		/// <summary>
		/// Each member is a distinct bit, so several can be set together; for example
		/// Active|Processed is 1+4 = 5.
		/// </summary>
		[Flags]
		protected enum Flags
		{
			Active                      = 1 << 0,   // Is currently being processed by the simulator
			Processing					= 1 << 1,	// Is in the process of being processed (internal use)
			Processed                   = 1 << 2,   // Has been through the simulator
			Initialised					= 1 << 3,	// Has been initialised
			Breakpoint					= 1 << 4,	// Debug flag, define a breakpoint on this node
			ForceCompleteInSimulation	= 1 << 5,	// Run to completion in simulation, regardless of the state of the input connectors
			AlwaysProcess				= 1 << 6,	// Always process this node, even if its execution pins aren't attached
			InitialiseFlowOutputs		= 1 << 7	// Reset Execution Pins
		}

		/// <summary>
		/// Members after General take the next integer, so Comparison is 1 and Utility is 15.
		/// NotSet is -1 and lies outside that run.
		/// </summary>
		public enum NodeFamily { NotSet = -1, General = 0, Comparison, Math, Iterator, Get, Set, Split, Combine, Variable, Time, Flow, Debug, Event, Logic, Device, Utility }
		

		
		private int id;
		protected List<GraphNodeInputConnectorBase> inputConnectors;
		protected List<GraphNodeOutputConnectorBase> outputConnectors;
		protected Graph graph;
		/// <summary>
		/// Starts at zero with every bit clear, so CanProcess returns false until Initialise or
		/// ResetRuntimeData sets Initialised.
		/// </summary>
		protected Flags flags;
		/// <summary>
		/// Stays null until the DependencyNodes getter first creates it.
		/// </summary>
		protected List<GraphNode> dependencyNodes;

		/// <summary>
		/// Both connector lists are created here, so the add, insert and remove helpers can use
		/// them without a null check.
		/// </summary>
		public GraphNode()
		{
			inputConnectors = new List<GraphNodeInputConnectorBase>();
			outputConnectors = new List<GraphNodeOutputConnectorBase>();
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Dispose() calls this with true, and the body here is empty, so any release work has to
		/// come from an override.
		/// </summary>
		public virtual void Dispose(bool disposing)
		{
			
		}

		public int ID
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public Graph OwnerGraph
		{
			get
			{
				return graph;
			}
			set
			{
				graph = value;
			}
		}

		/// <summary>
		/// Returns true if any bit of the mask is set; for a combined mask that means at least one
		/// of them.
		/// </summary>
		private bool ReadFlag(Flags field)
		{
			return ((flags & field) != 0);
		}

		/// <summary>
		/// Sets or clears every bit in the mask at once, which lets ResetRuntimeData clear three
		/// states in one call.
		/// </summary>
		private void WriteFlag(Flags field, bool value)
		{
			if (value)
			{
				flags |= field;
			}
			else
			{
				flags &= ~field;
			}
		}

		public bool Active
		{
			get
			{
				return ReadFlag(Flags.Active);
			}
			set
			{
				WriteFlag(Flags.Active, value);
			}
		}

		public bool Processing
		{
			get
			{
				return ReadFlag(Flags.Processing);
			}
			set
			{
				WriteFlag(Flags.Processing, value);
			}
		}

		public bool Processed
		{
			get
			{
				return ReadFlag(Flags.Processed);
			}
			set
			{
				WriteFlag(Flags.Processed, value);
			}
		}

		public bool Initialised
		{
			get
			{
				return ReadFlag(Flags.Initialised);
			}
			set
			{
				WriteFlag(Flags.Initialised, value);
			}
		}

		public bool Breakpoint
		{
			get
			{
				return ReadFlag(Flags.Breakpoint);
			}
			set
			{
				WriteFlag(Flags.Breakpoint, value);
			}
		}

		public bool ForceCompleteInSimulation
		{
			get
			{
				return ReadFlag(Flags.ForceCompleteInSimulation);
			}
			set
			{
				WriteFlag(Flags.ForceCompleteInSimulation, value);
			}
		}

		public bool AlwaysProcess
		{
			get
			{
				return ReadFlag(Flags.AlwaysProcess);
			}
			set
			{
				WriteFlag(Flags.AlwaysProcess, value);
			}
		}

		public bool InitialiseFlowOutputs
		{
			get
			{
				return ReadFlag(Flags.InitialiseFlowOutputs);
			}
			set
			{
				WriteFlag(Flags.InitialiseFlowOutputs, value);
			}
		}

		/// <summary>
		/// Only the three runtime bits change, and configuration bits survive. Example: flags 21
		/// (Active 1 + Processed 4 + Breakpoint 16) becomes 16 after the clear and 24 after
		/// Initialised (8) is set.
		/// </summary>
		public void ResetRuntimeData()
		{
			WriteFlag(Flags.Active | Flags.Processing | Flags.Processed, false);
			WriteFlag(Flags.Initialised, true);
		}

		/// <summary>
		/// A null assigned through the setter is replaced by a new empty list on the next get, so
		/// the getter never returns null.
		/// </summary>
		public List<GraphNode> DependencyNodes
		{
			get
			{
				if (this.dependencyNodes == null)
				{
					this.dependencyNodes = new List<GraphNode>();
				}
				return this.dependencyNodes;
			}
			set
			{
				this.dependencyNodes = value;
			}
		}

		/// <summary>
		/// Returns the live list, so a caller that changes it changes this node's connectors.
		/// </summary>
		public List<GraphNodeInputConnectorBase> InputConnectors
		{
			get
			{
				return inputConnectors;
			}
		}
		
		public List<GraphNodeOutputConnectorBase> OutputConnectors
		{
			get
			{
				return outputConnectors;
			}
		}
				
		public virtual void Setup()
		{
			
		}
		
		/// <summary>
		/// Flow outputs are reset first, and ResetRuntimeData then leaves the node Initialised and
		/// neither Active, Processing nor Processed.
		/// </summary>
		public virtual void Initialise()
		{
			// initialise flows
			InitialiseFlowOutputConnectors();
			// set the runtime data
			this.ResetRuntimeData();
		}

		/// <summary>
		/// Execution outputs get ActivePath cleared. Event outputs have their recorded event
		/// packets cleared, which EventFlow.Initialise does only when its Connector has been set.
		/// </summary>
		public void InitialiseFlowOutputConnectors()
		{
			if (outputConnectors != null)
			{
				for (int i = 0; i < outputConnectors.Count; i++)
				{
					if (outputConnectors[i].IsExecutionFlow())
					{
						GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> fp = outputConnectors[i] as GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow>;
						if (fp != null)
						{
							fp.Value.ActivePath = false;
						}
					}
					else if (outputConnectors[i].IsEventFlow())
					{
						GraphNodeOutputConnector<GraphNodeConnector.EventFlow> ep = outputConnectors[i] as GraphNodeOutputConnector<GraphNodeConnector.EventFlow>;
						if (ep != null)
						{
							ep.Value.Initialise();
						}
					}
				}
			}
		}

		/// <summary>
		/// Example: right after ResetRuntimeData this returns true. Once Processing or Processed is
		/// set it returns false until the next reset.
		/// </summary>
		public bool CanProcess()
		{
			if (this.Initialised == true && this.Processed == false && this.Processing == false)
			{
				return true;
			}
			
			return false;
		}
		
		public virtual void Process()
		{
			
		}

		protected void ProcessDependencies(float timeStep)
		{
			
		}

		/// <summary>
		///  Add an input port of type T to the node
		/// </summary>
		public GraphNodeInputConnector<T> AddInputConnector<T>(string referenceName, string displayName, string toolTip = "")
		{
			GraphNodeInputConnector<T> newInput = new GraphNodeInputConnector<T>();

			if (newInput != null)
			{
				// Names are set before the owner link. Appending keeps the list in the order
				// connectors were added.
				newInput.Initialise(referenceName, displayName, toolTip);
				newInput.OwnerNode = this;

				inputConnectors.Add(newInput);
			}

			return newInput;
		}

		/// <summary>
		/// List.Insert throws ArgumentOutOfRangeException unless position is between 0 and Count
		/// inclusive.
		/// </summary>
		public GraphNodeInputConnector<T> InsertInputConnector<T>(int position, string referenceName, string displayName, string toolTip = "")
		{
			GraphNodeInputConnector<T> newInput = new GraphNodeInputConnector<T>();

			if (newInput != null)
			{
				newInput.Initialise(referenceName, displayName, toolTip);
				newInput.OwnerNode = this;

				inputConnectors.Insert(position, newInput);
			}

			return newInput;
		}
		
		/// <summary>
		/// Does nothing when no match is found, and removes only the one instance returned by the
		/// lookup.
		/// </summary>
		public void RemoveInputConnector<T>(string referenceName)
		{
			GraphNodeInputConnector<T> connector = FindInputConnector<T>(referenceName);
			
			if (connector != null)
			{
				inputConnectors.Remove(connector);
			}
		}
		
		public GraphNodeInputConnectorBase FindInputConnector(string referenceName)
		{
			GraphNodeInputConnectorBase inConnector = null;
			
			if (inputConnectors != null)
			{
				// Uses the first connector whose ReferenceName equals the given name, whatever its
				// value type, and returns null if none matches.
				inConnector = inputConnectors.Find(x => x.ReferenceName == referenceName);
			}
			
			return inConnector;
		}
		
		public GraphNodeInputConnector<T> FindInputConnector<T>(string referenceName)
		{
			GraphNodeInputConnector<T> inConnector = null;
			
			if (inputConnectors != null)
			{
				inConnector = inputConnectors.Find(x => x.ReferenceName == referenceName && x.GetType().Name == typeof(GraphNodeInputConnector<T>).Name) as GraphNodeInputConnector<T>;
			}
			
			return inConnector;
		}

		/// <summary>
		///  Add an output port of type T to the node
		/// </summary>
		public GraphNodeOutputConnector<T> AddOutputConnector<T>(string referenceName, string displayName, string toolTip = "", bool createInstance = true)
		{
			GraphNodeOutputConnector<T> newOutput = new GraphNodeOutputConnector<T>(createInstance);

			if (newOutput != null)
			{
				newOutput.Initialise(referenceName, displayName, toolTip);
				newOutput.OwnerNode = this;

				// if it is an event connector we must link them
				GraphNodeOutputConnector<GraphNodeConnector.EventFlow> eventConnector = newOutput as GraphNodeOutputConnector<GraphNodeConnector.EventFlow>;
				// Linking the EventFlow value back to this connector lets BroadcastEvent reach
				// this connector's Connections and lets Initialise clear its packet list.
				if (eventConnector != null)
				{
					eventConnector.Value.Connector = eventConnector;
				}

				// add
				outputConnectors.Add(newOutput);
			}

			return newOutput;
		}

		public GraphNodeOutputConnector<T> InsertOutputConnector<T>(int position, string referenceName, string displayName, string toolTip = "", bool createInstance = true)
		{
			GraphNodeOutputConnector<T> newOutput = new GraphNodeOutputConnector<T>(createInstance);

			if (newOutput != null)
			{
				newOutput.Initialise(referenceName, displayName, toolTip);
				newOutput.OwnerNode = this;

				outputConnectors.Insert(position, newOutput);
			}

			return newOutput;
		}

		public void RemoveOutputConnector<T>(string referenceName)
		{
			GraphNodeOutputConnector<T> connector = FindOutputConnector<T>(referenceName);

			if (connector != null)
			{
				outputConnectors.Remove(connector);
			}
		}

		/// <summary>
		/// Repeatedly removes the first element until the list is empty.
		/// </summary>
		public void RemoveAllOutputConnectors()
		{
			while (outputConnectors.Count > 0)
			{
				outputConnectors.Remove(outputConnectors[0]);
			}
		}

		/// <summary>
		/// Name-only lookup, in which the first match wins and null means no match.
		/// </summary>
		public GraphNodeOutputConnectorBase FindOutputConnector(string referenceName)
		{
			GraphNodeOutputConnectorBase outConnector = null;

			if (outputConnectors != null)
			{
				outConnector = outputConnectors.Find(x => x.ReferenceName == referenceName);
			}

			return outConnector;
		}

		public GraphNodeOutputConnector<T> FindOutputConnector<T>(string referenceName)
		{
			GraphNodeOutputConnector<T> outConnector = null;

			if (outputConnectors != null)
			{
				outConnector = outputConnectors.Find(x => x.ReferenceName == referenceName && x.GetType().Name == typeof(GraphNodeOutputConnector<T>).Name) as GraphNodeOutputConnector<T>;
			}

			return outConnector;
		}

		/// <summary>
		/// Returns true if at least one input is an execution flow that IsBound reports as bound.
		/// An empty input list gives false.
		/// </summary>
		public bool HasBoundInputExecutionFlowConnector()
		{
			if (inputConnectors != null)
			{
				for (int i = 0; i < inputConnectors.Count; i++)
				{
					if (inputConnectors[i].IsExecutionFlow() == true && inputConnectors[i].IsBound() == true)
					{
						return true;
					}
				}
			}
			return false;
		}
				
		/// <summary>
		/// Checks inputs and then outputs, and returns true for any execution flow connector, bound
		/// or not.
		/// </summary>
		public bool HasExecutionConnectors()
		{
			if (inputConnectors != null)
			{
				for (int i = 0; i < inputConnectors.Count; i++)
				{
					if (inputConnectors[i].IsExecutionFlow() == true)
					{
						return true;
					}
				}
			}
			
			if (outputConnectors != null)
			{
				for (int i = 0; i < outputConnectors.Count; i++)
				{
					if (outputConnectors[i].IsExecutionFlow() == true)
					{
						return true;
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Same scan as HasExecutionConnectors, but it looks for event flow connectors.
		/// </summary>
		public bool HasEventConnectors()
		{
			if (inputConnectors != null)
			{
				for (int i = 0; i < inputConnectors.Count; i++)
				{
					if (inputConnectors[i].IsEventFlow() == true)
					{
						return true;
					}
				}
			}

			if (outputConnectors != null)
			{
				for (int i = 0; i < outputConnectors.Count; i++)
				{
					if (outputConnectors[i].IsEventFlow() == true)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Compares by reference identity, so only connections to this exact input instance match.
		/// The break means each output connector loses at most one matching connection.
		/// </summary>
		public void RemoveOutputConnectionsToInput(GraphNodeInputConnectorBase inputConnector)
		{
			for (int y = 0; y < outputConnectors.Count; y++)
			{
				for (int i = 0; i < outputConnectors[y].Connections.Count; i++)
				{
					if (ReferenceEquals(outputConnectors[y].Connections[i].TargetInput, inputConnector))
					{
						outputConnectors[y].Connections.RemoveAt(i);
						break;
					}
				}
			}
		}
	}
}
