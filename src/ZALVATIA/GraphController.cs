using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Runs a visual-scripting graph (GraphData) on its GameObject: builds the graph on first use, ticks it every
	/// frame by the object's time modifier, and hands the Unity events (enable, disable, update, collisions) to the
	/// event nodes that subscribed to them. A thread controller (IsThread, made by GraphNodeFlowThread) runs a
	/// copied part of a graph and removes itself once that has run.
	/// </summary>
	public sealed class GraphController : MonoBehaviour
	{
		public GraphData graphData;

		[SerializeField, HideInInspector]
		private GraphDataStream defaultValueStream = new GraphDataStream();
		[SerializeField, HideInInspector]
		private List<GraphDataStream.StreamAccessor> defaultValueStreamAccessor = new List<GraphDataStream.StreamAccessor>();
		[SerializeField, HideInInspector]
		private GraphDataStream variableStream = new GraphDataStream();
		[SerializeField, HideInInspector]
		private List<GraphDataStream.StreamAccessor> variableStreamAccessor = new List<GraphDataStream.StreamAccessor>();
		[SerializeField, HideInInspector]
		private List<int> breakPoints = new List<int>();

		private Graph graph;
		private readonly TimeModifierRef timeModifierRef = new TimeModifierRef();
		private Action onUpdate;
		private Action onEnable;
		private Action onDisable;
		private Action<Collision> onCollisionEnter;
		private Action<Collision> onCollisionStay;
		private Action<Collision> onCollisionExit;

		/// <summary>
		/// Whether this controller runs a thread split off another graph.
		/// </summary>
		public bool IsThread { get; set; }

		public GraphDataStream DefaultValueStream
		{
			get { return defaultValueStream; }
		}

		public List<GraphDataStream.StreamAccessor> DefaultValueStreamAccessor
		{
			get { return defaultValueStreamAccessor; }
		}

		public GraphDataStream VariableStream
		{
			get { return variableStream; }
		}

		public List<GraphDataStream.StreamAccessor> VariableStreamAccessor
		{
			get { return variableStreamAccessor; }
		}

		/// <summary>
		/// The IDs of the nodes the graph editor has breakpoints on.
		/// </summary>
		public List<int> BreakPoints
		{
			get { return breakPoints; }
		}

		/// <summary>
		/// The graph, built from the graph data on first use.
		/// </summary>
		public Graph GetGraph()
		{
			if (graph == null && graphData != null)
			{
				graph = graphData.GetGraph(this);
			}
			return graph;
		}

		/// <summary>
		/// Runs a graph built elsewhere (GraphJSON.ConstructGraphFromJSON) on this controller.
		/// </summary>
		public void SetGraph(Graph newGraph)
		{
			ClearSubscriptions();
			graph = newGraph;
			if (graph != null)
			{
				graph.Controller = this;
				graph.Initialise();
			}
		}

		public void SubscribeUpdate(Action action)
		{
			onUpdate += action;
		}

		public void SubscribeOnEnable(Action action)
		{
			onEnable += action;
		}

		public void SubscribeOnDisable(Action action)
		{
			onDisable += action;
		}

		public void SubscribeOnCollisionEnter(Action<Collision> action)
		{
			onCollisionEnter += action;
		}

		public void SubscribeOnCollisionStay(Action<Collision> action)
		{
			onCollisionStay += action;
		}

		public void SubscribeOnCollisionExit(Action<Collision> action)
		{
			onCollisionExit += action;
		}

		// UNITY INTERFACE.

		private void Start()
		{
			if (IsThread && graphData != null)
			{
				// a thread's data was written by ConstructDataFromNodesOnController: build it now
				graph = graphData.ConstructGraphFromData(this, true);
				graph.RunOnce = true;
			}
			GetGraph();
			if (onEnable != null)
			{
				onEnable();
			}
		}

		private void OnEnable()
		{
			if (graph != null && onEnable != null)
			{
				onEnable();
			}
		}

		private void OnDisable()
		{
			if (onDisable != null)
			{
				onDisable();
			}
		}

		private void OnDestroy()
		{
			ClearSubscriptions();
			if (graphData != null)
			{
				graphData.DestroyGraph();
			}
			graph = null;
		}

		private void Update()
		{
			Graph g = GetGraph();
			if (g == null)
			{
				return;
			}

			if (onUpdate != null)
			{
				onUpdate();
			}

			float deltaTime = Time.deltaTime;
			ITimeModifier timeModifier = timeModifierRef.GetTimeModifierInterface(this);
			if (timeModifier != null)
			{
				deltaTime = timeModifier.DeltaTime;
			}
			g.Update(deltaTime);

			if (IsThread && g.ActivePathCount == 0)
			{
				Destroy(gameObject);
			}
		}

		private void OnCollisionEnter(Collision collision)
		{
			if (onCollisionEnter != null)
			{
				onCollisionEnter(collision);
			}
		}

		private void OnCollisionStay(Collision collision)
		{
			if (onCollisionStay != null)
			{
				onCollisionStay(collision);
			}
		}

		private void OnCollisionExit(Collision collision)
		{
			if (onCollisionExit != null)
			{
				onCollisionExit(collision);
			}
		}

		// PRIVATE.

		private void ClearSubscriptions()
		{
			onUpdate = null;
			onEnable = null;
			onDisable = null;
			onCollisionEnter = null;
			onCollisionStay = null;
			onCollisionExit = null;
		}
	}
}
