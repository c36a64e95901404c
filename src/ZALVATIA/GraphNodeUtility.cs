/*
 * Routes graph connections by integer ID instead of drawn wires, and defines typed variable nodes.
 * Each redirect node carries an ID. The From nodes register with the graph's redirection manager
 * as outputs, the To nodes register as inputs, and both re-register whenever their ID changes.
 * When a From node initialises, it connects whatever feeds its IN connector directly to every
 * input fed by To nodes of the same type and ID, and each To node's output binding resolves to
 * that same feeding output. Variable nodes read and write a named value through the graph's
 * variable manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Keeps two ID-keyed tables: on the input side an ID maps to a list of To nodes, and on the
	/// output side an ID maps to at most one From node. Both dictionaries start null and are
	/// created on first add, which is why every lookup tests for null first.
	/// </summary>
	public class GraphNodeRedirectionManager
	{
		/*
		 *	When looking for an input connection to redirect, check the value of the UID, and return that associated output connection.
		 * 
		 *	Mapping of an input to an output via ID number.
		 *	The idea is to create one-directional arrows that flow from input to output with no crossing of lines.
		 *	Useful to change output node connections without affect other inputs, especially if connections are common throughout a project.
		 */

		//	Using a list because it's common to have 3+ inputs associated and an output. 
		private Dictionary<int, List<GraphNodeUtilityRedirectBase>>	inputs;
		/// <summary>
		/// Holds one node per ID. AddOutput ignores any node whose ID is already present, so the
		/// first node registered keeps the slot until it is removed.
		/// </summary>
		private Dictionary<int, GraphNodeUtilityRedirectBase>		outputs;

		public GraphNodeRedirectionManager()
		{
			return;
		}

		/// <summary>
		/// Returns true only when the node is in the list under this ID; the same node filed under
		/// a different ID gives false.
		/// </summary>
		public bool ContainsInput(int id, GraphNodeUtilityRedirectBase input)
		{
			if (inputs != null)
			{
				List<GraphNodeUtilityRedirectBase> list;

				if (inputs.TryGetValue(id, out list) == true)
				{
					if (list.Contains(input) == true)
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool ContainsOutput(int id)
		{
			if (outputs != null)
			{
				if (outputs.ContainsKey(id) == true)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Uses the node's current "ID" connector value as the key, and a node without that
		/// connector is not registered. A node already listed under the ID is not added again, so
		/// repeated calls leave a single entry.
		/// </summary>
		public void AddInput(GraphNodeUtilityRedirectBase input)
		{
			GraphNodeInputConnector<int> inputConnectorID = input.FindInputConnector<int>("ID");

			if (inputConnectorID != null)
			{
				int id = inputConnectorID.Value;

				if (ContainsInput(id, input) == false)
				{
					if (inputs == null)
					{
						inputs = new Dictionary<int, List<GraphNodeUtilityRedirectBase>>();
					}

					if (inputs.ContainsKey(id) == true)
					{
						inputs[id].Add(input);
					}
					else
					{
						inputs.Add(id, new List<GraphNodeUtilityRedirectBase>() { input });
					}
				}
			}
		}

		/// <summary>
		/// If any node already holds the ID, including this one, the call does nothing.
		/// </summary>
		public void AddOutput(GraphNodeUtilityRedirectBase output)
		{
			GraphNodeInputConnector<int> inputConnectorID = output.FindInputConnector<int>("ID");

			if (inputConnectorID != null)
			{
				int id = inputConnectorID.Value;

				if (ContainsOutput(id) == false)
				{
					if (outputs == null)
					{
						outputs = new Dictionary<int, GraphNodeUtilityRedirectBase>();
					}

					outputs.Add(id, output);
				}
			}
		}

		/// <summary>
		/// With byID, only the list under the node's current ID is searched; otherwise every list
		/// is scanned, which finds the node whatever ID it was filed under. A list that becomes
		/// empty is dropped, so the ID stops being reported by ContainsInput and
		/// GetInputsLinkedToOutput.
		/// </summary>
		public void RemoveInput(GraphNodeUtilityRedirectBase input, bool byID)
		{
			if (inputs != null)
			{
				if (byID == true)
				{
					GraphNodeInputConnector<int> inputConnectorID = input.FindInputConnector<int>("ID");

					if (inputConnectorID != null)
					{
						int id = inputConnectorID.Value;

						if (ContainsInput(id, input) == true)
						{
							List<GraphNodeUtilityRedirectBase> list = inputs[id];

							if ((list != null) && (list.Contains(input) == true))
							{
								list.Remove(input);

								if (list.Count == 0)
								{
									inputs.Remove(id);
								}
							}
						}
					}
				}
				else
				{
					// Only the first list containing the node is changed, and the loop breaks
					// right after the removal.
					foreach (KeyValuePair<int, List<GraphNodeUtilityRedirectBase>> pair in inputs)
					{
						List<GraphNodeUtilityRedirectBase> list = pair.Value;

						if ((list != null) && (list.Contains(input) == true))
						{
							if (list.Contains(input) == true)
							{
								list.Remove(input);

								if (list.Count == 0)
								{
									inputs.Remove(pair.Key);
								}

								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// By ID, the entry is removed only if it is this very instance, so a node whose ID
		/// collides with another registered output does not evict it. Without byID, the scan
		/// removes whichever key holds this instance.
		/// </summary>
		public void RemoveOutput(GraphNodeUtilityRedirectBase output, bool byID)
		{
			if (outputs != null)
			{
				if (byID == true)
				{
					GraphNodeInputConnector<int> inputConnectorID = output.FindInputConnector<int>("ID");

					if (inputConnectorID != null)
					{
						int id = inputConnectorID.Value;

						if ((ContainsOutput(id) == true) && (object.ReferenceEquals(outputs[id], output) == true))
						{
							outputs.Remove(id);
						}
					}
				}
				else
				{
					foreach (KeyValuePair<int, GraphNodeUtilityRedirectBase> pair in outputs)
					{
						if (object.ReferenceEquals(pair.Value, output) == true)
						{
							outputs.Remove(pair.Key);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the manager's own list rather than a new one, or null when no input uses the ID,
		/// so callers see later additions and removals.
		/// </summary>
		public List<GraphNodeUtilityRedirectBase> GetInputsLinkedToOutput(int id)
		{
			if (inputs != null)
			{
				if (inputs.ContainsKey(id) == true)
				{
					return inputs[id];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null when no output is registered under this ID.
		/// </summary>
		public GraphNodeUtilityRedirectBase GetOutputLinkedToInput(int id)
		{
			if (outputs != null)
			{
				if (outputs.ContainsKey(id) == true)
				{
					return outputs[id];
				}
			}

			return null;
		}
	}

	/// <summary>
	/// Base class for redirect nodes. It adds the "ID" input connector and routes changes to that
	/// connector's default value into IDChanged, where each side re-registers with the manager.
	/// AlwaysProcess is set for every redirect node.
	/// </summary>
	public abstract class GraphNodeUtilityRedirectBase : GraphNode
	{
		protected GraphNodeInputConnector<int> inputConnectorID;

		protected abstract void IDChanged(int oldValue, int newValue);

		public GraphNodeUtilityRedirectBase()
			: base()
		{
			inputConnectorID = AddInputConnector<int>("ID", "ID", "ID");
			inputConnectorID.DefaultValueChangedHandler(IDChanged);
			AlwaysProcess = true;
		}
	}

	/// <summary>
	/// Adds a pass-through pair, IN and OUT of type T, both labelled with GraphHelper.FriendlyName
	/// of T. The properties expose them so the From and To sides can reach each other's connectors.
	/// </summary>
	public abstract class GraphNodeUtilityRedirect<T> : GraphNodeUtilityRedirectBase
	{
		protected GraphNodeInputConnector<T> inputConnector;
		protected GraphNodeOutputConnector<T> outputConnector;

		public GraphNodeUtilityRedirect()
			: base()
		{
			inputConnector = AddInputConnector<T>("IN", GraphHelper.FriendlyName(typeof(T)), string.Empty);
			outputConnector = AddOutputConnector<T>("OUT", GraphHelper.FriendlyName(typeof(T)), string.Empty, true);
		}

		public GraphNodeInputConnector<T> InputConnector
		{
			get
			{
				return inputConnector;
			}
		}

		public GraphNodeOutputConnector<T> OutputConnector
		{
			get
			{
				return outputConnector;
			}
		}
	}
	/// <summary>
	/// The From side, registered as the manager's single output for its ID.
	/// </summary>
	public class GraphNodeUtilityRedirectOut<T> : GraphNodeUtilityRedirect<T>
	{
		public GraphNodeUtilityRedirectOut()
			: base()
		{
		}

		/// <summary>
		/// Unregisters under its current ID after base disposal. Because RemoveOutput checks
		/// identity, another node holding the same ID stays registered.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			OwnerGraph.RedirectionManager.RemoveOutput(this, true);
		}

		/// <summary>
		/// Removes the node by scanning, then re-adds it under the new ID. If another From node
		/// already holds that ID, AddOutput leaves this node unregistered.
		/// </summary>
		protected override void IDChanged(int oldValue, int newValue)
		{
			Graph graph = OwnerGraph;

			if (graph != null)
			{
				graph.RedirectionManager.RemoveOutput(this, false);
				graph.RedirectionManager.AddOutput(this);
			}
		}

		/// <summary>
		/// Turns the indirection into direct links. It gathers every output feeding IN and every
		/// input fed by the OUT of each To node with this ID, then connects each source to each
		/// target unless that connection already exists. For example, one source and two To nodes
		/// each feeding one input produce two new connections on the first run and none on later
		/// runs.
		/// </summary>
		public override void Initialise()
		{
			base.Initialise();

			List<GraphNodeOutputConnectorBase> allsources = OwnerGraph.OutputsConnectedToInput(inputConnector, true);
			List<GraphNodeInputConnectorBase> alltargets = new List<GraphNodeInputConnectorBase>();

			List<GraphNodeUtilityRedirectBase> list = graph.RedirectionManager.GetInputsLinkedToOutput(inputConnectorID.Value);
			if (list != null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					// To nodes of a different T fail this cast and are skipped, so an ID shared
					// across types only links nodes of matching types.
					GraphNodeUtilityRedirectIn<T> redirection = list[i] as GraphNodeUtilityRedirectIn<T>;
					if (redirection != null)
					{
						List<GraphNodeConnection> connections = redirection.OutputConnector.Connections;

						for (int j = 0; j < connections.Count; j++)
						{
							if (connections[j] != null)
							{
								GraphNodeInputConnectorBase targetinput = connections[j].TargetInput;
								if (targetinput != null)
								{
									alltargets.Add(targetinput);
								}
							}
						}
					}
				}
			}

			for (int i = 0; i < allsources.Count; i++)
			{
				for (int j = 0; j < alltargets.Count; j++)
				{
					// Existing connections are matched on target input by reference, so running
					// Initialise again does not duplicate links.
					bool foundconnection = false;

					for (int k = 0; k < allsources[i].Connections.Count; k++)
					{
						if (object.ReferenceEquals(allsources[i].Connections[k].TargetInput, alltargets[j]) == true)
						{
							foundconnection = true;
							break;
						}
					}

					if (foundconnection == false)
					{
						GraphNodeConnection connection = allsources[i].AddConnection(alltargets[j].OwnerNode, alltargets[j], false);
					}
				}
			}
		}

		public override void Process()
		{
			base.Process();
		}
	}
	[GraphNode("Utility/Redirect/From/Float")]
	public class GraphNodeUtilityRedirectOutFloat : GraphNodeUtilityRedirectOut<float>
	{
		public GraphNodeUtilityRedirectOutFloat()
			: base()
		{
		}
	}
	[GraphNode("Utility/Redirect/From/Int")]
	public class GraphNodeUtilityRedirectOutInt : GraphNodeUtilityRedirectOut<int>
	{
		public GraphNodeUtilityRedirectOutInt()
			: base()
		{
		}
	}
	[GraphNode("Utility/Redirect/From/Bool")]
	public class GraphNodeUtilityRedirectOutBool : GraphNodeUtilityRedirectOut<bool>
	{
		public GraphNodeUtilityRedirectOutBool()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/From/Vector2")]
	public class GraphNodeUtilityRedirectOutVector2 : GraphNodeUtilityRedirectOut<Vector2>
	{
		public GraphNodeUtilityRedirectOutVector2()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/From/Vector3")]
	public class GraphNodeUtilityRedirectOutVector3 : GraphNodeUtilityRedirectOut<Vector3>
	{
		public GraphNodeUtilityRedirectOutVector3()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/From/Vector4")]
	public class GraphNodeUtilityRedirectOutVector4 : GraphNodeUtilityRedirectOut<Vector4>
	{
		public GraphNodeUtilityRedirectOutVector4()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/From/Color")]
	public class GraphNodeUtilityRedirectOutColour : GraphNodeUtilityRedirectOut<Color>
	{
		public GraphNodeUtilityRedirectOutColour()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/From/Event")]
	public class GraphNodeUtilityRedirectOutEvent : GraphNodeUtilityRedirectOut<GraphNodeConnector.EventFlow>
	{
		public GraphNodeUtilityRedirectOutEvent()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/From/Execution Flow")]
	public class GraphNodeUtilityRedirectOutFlow : GraphNodeUtilityRedirectOut<GraphNodeConnector.ExecutionFlow>
	{
		public GraphNodeUtilityRedirectOutFlow()
			: base()
		{
		}
	}

	/// <summary>
	/// The To side. Many of these may share one ID, and they are filed in the manager's input
	/// lists.
	/// </summary>
	public class GraphNodeUtilityRedirectIn<T> : GraphNodeUtilityRedirect<T>
	{
		public GraphNodeUtilityRedirectIn()
			: base()
		{
			// The OUT binding is resolved when called. It finds the From node for the current ID,
			// then searches the nodes connected to that node's IN for an output connector with a
			// connection targeting that IN, and returns it. It returns null when no From node of
			// this T has the ID or nothing feeds it. If several outputs feed the IN, the first
			// found in node, connector and connection order wins.
			outputConnector.BindingTarget = delegate (GraphNodeOutputConnectorBase x)
			{
				GraphNodeUtilityRedirectOut<T> redirectOut = graph.RedirectionManager.GetOutputLinkedToInput(inputConnectorID.Value) as GraphNodeUtilityRedirectOut<T>;

				if (redirectOut == null)
				{
					return null;
				}

				List<GraphNode> precedingGraphNodes = graph.GraphNodesConnectedToInput(redirectOut.InputConnector, true);

				for (int j = 0; j < precedingGraphNodes.Count; j++)
				{
					List<GraphNodeOutputConnectorBase> outputConnectors = precedingGraphNodes[j].OutputConnectors;

					for (int k = 0; k < outputConnectors.Count; k++)
					{
						List<GraphNodeConnection> connections = outputConnectors[k].Connections;

						for (int l = 0; l < connections.Count; l++)
						{
							if (object.ReferenceEquals(connections[l].TargetInput, redirectOut.InputConnector) == true)
							{
								return outputConnectors[k];
							}
						}
					}
				}

				return null;
			};
		}

		/// <summary>
		/// Unregisters under its current ID after base disposal.
		/// </summary>
		public override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			OwnerGraph.RedirectionManager.RemoveInput(this, true);
		}

		/// <summary>
		/// Uses the same scan-remove then add as the From side. Input IDs allow many nodes each, so
		/// the re-add succeeds whenever the node has an ID connector.
		/// </summary>
		protected override void IDChanged(int oldValue, int newValue)
		{
			Graph graph = OwnerGraph;

			if (graph != null)
			{
				graph.RedirectionManager.RemoveInput(this, false);
				graph.RedirectionManager.AddInput(this);
			}
		}

		public override void Process()
		{
			base.Process();
		}
	}
	[GraphNode("Utility/Redirect/To/Float")]
	public class GraphNodeUtilityRedirectInFloat : GraphNodeUtilityRedirectIn<float>
	{
		public GraphNodeUtilityRedirectInFloat()
			: base()
		{
		}
	}
	[GraphNode("Utility/Redirect/To/Int")]
	public class GraphNodeUtilityRedirectInInt : GraphNodeUtilityRedirectIn<int>
	{
		public GraphNodeUtilityRedirectInInt()
			: base()
		{
		}
	}
	[GraphNode("Utility/Redirect/To/Bool")]
	public class GraphNodeUtilityRedirectInBool : GraphNodeUtilityRedirectIn<bool>
	{
		public GraphNodeUtilityRedirectInBool()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/To/Vector2")]
	public class GraphNodeUtilityRedirectInVector2 : GraphNodeUtilityRedirectIn<Vector2>
	{
		public GraphNodeUtilityRedirectInVector2()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/To/Vector3")]
	public class GraphNodeUtilityRedirectInVector3 : GraphNodeUtilityRedirectIn<Vector3>
	{
		public GraphNodeUtilityRedirectInVector3()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/To/Vector4")]
	public class GraphNodeUtilityRedirectInVector4 : GraphNodeUtilityRedirectIn<Vector4>
	{
		public GraphNodeUtilityRedirectInVector4()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/To/Color")]
	public class GraphNodeUtilityRedirectInColour : GraphNodeUtilityRedirectIn<Color>
	{
		public GraphNodeUtilityRedirectInColour()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/To/Event")]
	public class GraphNodeUtilityRedirectInEvent : GraphNodeUtilityRedirectIn<GraphNodeConnector.EventFlow>
	{
		public GraphNodeUtilityRedirectInEvent()
			: base()
		{
		}
	}

	[GraphNode("Utility/Redirect/To/Execution Flow")]
	public class GraphNodeUtilityRedirectInFlow : GraphNodeUtilityRedirectIn<GraphNodeConnector.ExecutionFlow>
	{
		public GraphNodeUtilityRedirectInFlow()
			: base()
		{
		}
	}
	/// <summary>
	/// Node tied to a named variable of type T in the graph's variable manager. The VAR input holds
	/// the name, the VAL input's default value goes through the manager, and the VAL output carries
	/// a Variable&lt;T&gt; wrapper.
	/// </summary>
	public class GraphNodeVariable<T> : GraphNode
	{
		protected GraphNodeInputConnector<string> inputConnectorVariable;
		protected GraphNodeInputConnector<T> inputConnectorValue;
		protected GraphNodeOutputConnector<GraphNodeConnector.Variable<T>> outputConnectorValue;

		public GraphNodeVariable()
			: base()
		{
			inputConnectorVariable = AddInputConnector<string>("VAR", "Variable", "Variable Name");
			inputConnectorValue = AddInputConnector<T>("VAL", "Value", "Value");

			outputConnectorValue = AddOutputConnector<GraphNodeConnector.Variable<T>>("VAL", "Value", "Value", true);
			// Points the output's wrapper back at this node.
			outputConnectorValue.Value.OwnerNode = this;

			inputConnectorVariable.DefaultValueChangedHandler(VariableChanged);
			// ValueSet and ValueGet are handed to the value connector, so its default value is
			// written and read through the variable manager under the current name.
			inputConnectorValue.RedirectDefaultValueHandler(ValueSet, ValueGet);

			// we dont need these extra input connectors that GraphNodeConnector<T> provides,
			// so just hide them in the view layer
			inputConnectorVariable.WriteFlag(GraphNodeConnector.ConnectorFlags.HideConnector
											 | GraphNodeConnector.ConnectorFlags.ShowValueInsteadOfName, true);

			inputConnectorValue.WriteFlag(GraphNodeConnector.ConnectorFlags.HideConnector
										  | GraphNodeConnector.ConnectorFlags.DoNotSaveDefaultValue
										  | GraphNodeConnector.ConnectorFlags.ShowValueInsteadOfName, true);
		}

		/// <summary>
		/// Deregisters the old name and then registers the new one, both as T. This code copies no
		/// stored value across a rename.
		/// </summary>
		private void VariableChanged(string oldValue, string newValue)
		{
			GraphVariableManager variableManager = OwnerGraph.VariableManager;
			variableManager.DeRegister<T>(oldValue);
			variableManager.Register<T>(newValue);
		}

		/// <summary>
		/// Writes under whatever name VAR holds at the moment of the call.
		/// </summary>
		public void ValueSet(T value)
		{
			GraphVariableManager variableManager = OwnerGraph.VariableManager;
			variableManager.Set<T>(inputConnectorVariable.Value, value);
		}

		public T ValueGet()
		{
			GraphVariableManager variableManager = OwnerGraph.VariableManager;
			T result;
			// The return value of Get is ignored, so the result is whatever Get writes to the out
			// parameter.
			variableManager.Get<T>(inputConnectorVariable.Value, out result);
			return result;
		}

		/// <summary>
		/// On every Process, the manager's current value for the name is copied into the wrapper
		/// held by the output connector.
		/// </summary>
		public override void Process()
		{
			base.Process();
			GraphNodeConnector.Variable<T> value = outputConnectorValue.Value;
			value.Value = ValueGet();
		}
	}
	[GraphNode("Variable/Bool")]
	public class GraphNodeVariableBool : GraphNodeVariable<bool>
	{
		public GraphNodeVariableBool()
			: base()
		{
		}
	}

	[GraphNode("Variable/Int")]
	public class GraphNodeVariableInt : GraphNodeVariable<int>
	{
		public GraphNodeVariableInt()
			: base()
		{
		}
	}

	[GraphNode("Variable/Float")]
	public class GraphNodeVariableFloat : GraphNodeVariable<float>
	{
		public GraphNodeVariableFloat()
			: base()
		{
		}
	}

	[GraphNode("Variable/Vector2")]
	public class GraphNodeVariableVector2 : GraphNodeVariable<Vector2>
	{
		public GraphNodeVariableVector2()
			: base()
		{
		}
	}

	[GraphNode("Variable/Vector3")]
	public class GraphNodeVariableVector3 : GraphNodeVariable<Vector3>
	{
		public GraphNodeVariableVector3()
			: base()
		{
		}
	}

	[GraphNode("Variable/Vector4")]
	public class GraphNodeVariableVector4 : GraphNodeVariable<Vector4>
	{
		public GraphNodeVariableVector4()
			: base()
		{
		}
	}

	[GraphNode("Variable/Color")]
	public class GraphNodeVariableColour : GraphNodeVariable<Color>
	{
		public GraphNodeVariableColour()
			: base()
		{
		}
	}

	[GraphNode("Variable/String")]
	public class GraphNodeVariableString : GraphNodeVariable<string>
	{
		public GraphNodeVariableString()
			: base()
		{
		}
	}

	/// <summary>
	/// The same variable node, holding an int array.
	/// </summary>
	[GraphNode("Variable/Array/Int")]
	public class GraphNodeVariableArrayInt : GraphNodeVariable<int[]>
	{
		public GraphNodeVariableArrayInt()
			: base()
		{
		}
	}
}
