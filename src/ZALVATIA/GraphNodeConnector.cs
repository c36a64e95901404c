using System.Text;
using System.Collections.Generic;
using System;
using System.Reflection;
using UnityEngine.Events;

namespace ZALVATIA
{
	/// <summary>
	/// Base for input and output connectors. Each connector keeps its own names, tooltip, owner and
	/// behaviour flags.
	/// </summary>
	public abstract class GraphNodeConnector
	{
		[Flags]
		public enum ConnectorFlags
		{
			HideConnector                   = 1 << 0,   // Don't show the connector at all
			CustomInspector					= 1 << 1,	// Node has custom inspector
			DoNotSaveDefaultValue			= 1 << 2,   // Prevents the Repository from recording this default value - user cannot disable
			ShowValueInsteadOfName			= 1 << 3,   // Only visible if this Connector is unbound
			ShowNameAndValue				= 1 << 4,	// Only visible if this Connector is unbound
			CollapseConnector				= 1 << 5,	// Don't show the value editor
			Removable						= 1 << 6,	// Connector position in the node inspector can be removed
			Remove							= 1 << 7,	// If true it will remove the connector
			HideInInspector					= 1 << 8,	// Hide the property in the node insepctor
			HideInInspectorIfNotBound		= 1 << 9,	// Hide the property if it's not bound and it changes value or it is not bound, this allows user to 
														// define this connector later directly from the inspector, similar to unity component referencing
														// if the connector gets bound then 1 frame later the connector is hidden in the inspector
			ConvertBoundToDefault			= 1 << 10,	// Set the connector back to default when it gets bound
			AcceptAnyEvent					= 1 << 11,	// Accepts any events from any dispatchers that connect too it
			DoNotProcess					= 1 << 12,	// Stops this connector from being processed
			AllowMultipleConnections		= 1 << 13,	// Allows this connector to accept multiple different connections regardless of type specified				
			ForceDrawOutputValue			= 1 << 14,	// Forces a node that has no inspector ui editor custom inspector to draw its output connectors variable
		}

		public class ExecutionFlow
		{
			public ExecutionFlow()
			{

			}

			public bool ActivePath
			{
				get
				{
					return activePath;
				}
				set
				{
					activePath = value;
				}
			}

			// Exeution flow
			protected bool activePath;
		}

		/// <summary>
		/// Value wrapper whose setter assigns first and then runs the ProcessSet hook, so overrides
		/// see the new value.
		/// </summary>
		public abstract class ComplexType<T>
		{
			protected ComplexType()
			{
				
			}

			// Types which derive from this class force the compiler to forgo boxing.
			public static implicit operator T(ComplexType<T> v)
			{
				return v.Value;
			}

			public T Value
			{
				get
				{
					return this.value;
				}
				set
				{
					this.value = value;
                    ProcessSet();
                }
			}

			public override string ToString()
			{
				return value.ToString();
			}

			protected virtual void ProcessSet()
			{
				
			}

			protected T value;
		}

		public class Variable<T> : GraphNodeConnector.ComplexType<T>
		{
			// Default constructor to preserve implicit constructor
			public Variable()
			{
				// Create an instance of the value type T
				this.value = default(T);

				graphNode = null;
			}

			// Types which derive from this class force the compiler to forgo boxing.
			public static implicit operator T(GraphNodeConnector.Variable<T> v)
			{
				return v.Value;
			}

			public GraphNode OwnerNode
			{
				get
				{
					return graphNode;
				}
				set
				{
					graphNode = value;
				}
			}

			/// <summary>
			/// Each assignment is forwarded only when the owner is a GraphNodeVariable&lt;T&gt; of
			/// the same T. Any other owner is ignored.
			/// </summary>
			protected override void ProcessSet()
			{
				GraphNodeVariable<T> varNode = graphNode as GraphNodeVariable<T>;
				if (varNode != null)
				{
					varNode.ValueSet(value);
				}
			}

			private GraphNode graphNode;
		}

		public class EventFlow
		{
			public EventFlow()
			{

			}

			public GraphNodeOutputConnector<GraphNodeConnector.EventFlow> Connector
			{
				get
				{
					return connector;
				}
				set
				{
					connector = value;
				}
			}

			/// <summary>
			/// History is kept only once a connector back reference exists. Until then eventPackets
			/// stays null and broadcasts are delivered without being recorded.
			/// </summary>
			public void Initialise()
			{
				// clear all current event packets
				if (this.connector != null && typeof(GraphNodeOutputConnectorBase).IsAssignableFrom(this.connector.GetType()) == true)
				{
					if (this.eventPackets == null)
					{
						this.eventPackets = new List<GraphEventPacket>();
					}
					this.eventPackets.Clear();
				}
			}

			/// <summary>
			/// Only enums are forwarded, as their name string. Values of any other type are dropped
			/// without notice. e must not be null, since GetType is called on it.
			/// </summary>
			public void BroadcastEvent(object e)
			{
				Type type = e.GetType();
				if (type != null && type.IsEnum == true)
				{
					BroadcastEvent(e.ToString());
				}
			}

			public void BroadcastEvent(string e)
			{
				BroadcastEvent(e, null);
			}

			public void BroadcastEvent(object e, object[] data)
			{
				Type type = e.GetType();
				if (type != null && type.IsEnum == true)
				{
					BroadcastEvent(e.ToString(), data);
				}
			}

			public void BroadcastEvent(string e, params object[] data)
			{
				BroadcastEvent(new GraphEventPacket(e, this.connector, data));
			}

			/// <summary>
			/// Delivery goes to every connection whose target node implements
			/// IGraphNodeEventProcessor and whose target input is an EventFlow input. Without
			/// AcceptAnyEvent, the event name must match the input's ReferenceName exactly,
			/// compared ordinally and case-sensitively.
			/// </summary>
			public void BroadcastEvent(GraphEventPacket eventPacket)
			{
				// get the node from the output connector
				if (eventPacket != null && this.connector != null)
				{
					// keep track of the event packets
					if (this.eventPackets != null)
					{
						this.eventPackets.Add(eventPacket);
					}

					// process the event packet
					for (int i = 0; i < this.connector.Connections.Count; i++)
					{
						// event processor
						IGraphNodeEventProcessor procNode = this.connector.Connections[i].TargetNode as IGraphNodeEventProcessor;
						if (procNode != null)
						{
							GraphNodeInputConnector<GraphNodeConnector.EventFlow> eventConnector = this.connector.Connections[i].TargetInput as GraphNodeInputConnector<GraphNodeConnector.EventFlow>;
							if (eventConnector != null)
							{
								// if the event connector has the flag set to accept any event process the event packet
								if (eventConnector.ReadFlag(ConnectorFlags.AcceptAnyEvent) == true)
								{
									procNode.ProcessEvent(eventPacket);
								}
								else
								{
									// otherwise compare the name of the input event connector and process it if it matches
									if (string.CompareOrdinal(eventPacket.EventName, eventConnector.ReferenceName) == 0)
									{
										procNode.ProcessEvent(eventPacket);
									}
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Recorded event names, one per line, for example "Start\nStop". Empty when nothing is
			/// recorded.
			/// </summary>
			public override string ToString()
			{
				StringBuilder strBuilder = new StringBuilder();
				
				if (this.eventPackets != null)
				{
					for (int i = 0; i < this.eventPackets.Count; i++)
					{
						if (i > 0)
						{
							strBuilder.Append("\n");
						}
						strBuilder.Append(this.eventPackets[i].EventName);
					}
				}

				return strBuilder.ToString();
			}

			// Event flow
			private GraphNodeOutputConnector<GraphNodeConnector.EventFlow> connector;
			private List<GraphEventPacket> eventPackets;
		}

		public class ActionButton : GraphNodeConnector.ComplexType<Action>
		{
			public ActionButton()
			{
				this.value = null;
				graphNode = null;
			}

			public GraphNode OwnerNode
			{
				get
				{
					return graphNode;
				}
				set
				{
					graphNode = value;
				}
			}

			/// <summary>
			/// A null action makes a press do nothing.
			/// </summary>
			public void OnPressed()
			{
				Action action = Value;
				if (action != null)
				{
					action();
				}
			}

			private GraphNode graphNode;
		}

		public class EaseEvent
		{
			public EaseEvent()
			{
			
			}
			
			public string Name
			{
				get
				{
					return name;
				}
				set
				{
					name = value;
				}
			}

			public float Time
			{
				get
				{
					return time;
				}
				set
				{
					time = value;
				}
			}

			public override string ToString()
			{
				// Invariant culture keeps the decimal point fixed, for example "Fade, 0.5" on
				// every locale.
				return string.Format("{0}, {1}", name, time.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			
			private string name;
			private float time;
		}

		protected GraphNodeConnector()
		{

		}

		public string ReferenceName
		{
			get
			{
				return referenceName;
			}
		}

		public string ToolTip
		{
			get
			{
				return toolTip;
			}
		}

		public virtual bool IsExecutionFlow()
		{
			return false;
		}

		public virtual bool IsActionButton()
		{
			return false;
		}

		public virtual bool IsEventFlow()
		{
			return false;
		}

		public virtual Type GenericType
		{
			get
			{
				return null;
			}
		}

		public string DisplayName
		{
			get
			{
				return displayName;
			}
			set
			{
				displayName = value;
			}
		}
		
		public GraphNode OwnerNode
		{
			get
			{
				return ownerNode;
			}
			set
			{
				ownerNode = value;
			}
		}

		/// <summary>
		/// Returns true if any bit in the mask is set.
		/// </summary>
		public bool ReadFlag(ConnectorFlags field)
		{
			return ((flags & field) != 0);
		}
		
		public void WriteFlag(ConnectorFlags field, bool value)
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

		public virtual void Initialise(string referenceName, string displayName, string toolTip)
		{
			this.referenceName = referenceName;
			this.displayName = displayName;
			this.toolTip = toolTip;
		}
		
		public virtual void Reset()
		{
			
		}

		private string referenceName;		// The unchanged name given to the connector in code, for example an input connector called "Motor RPM" has the referenceName of "Motor RPM"
		private string displayName;			// The name shown on the user interface, for example that input connector called "Motor RPM" has the displayName "Motor RPM"	
		private string toolTip;				// The tooltip shown on the user interface
		private ConnectorFlags flags;		// Various flags used to alter behaviour
		protected GraphNode ownerNode;		// The node this connector belongs too
	}
}
