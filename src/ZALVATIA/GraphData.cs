/*
 * Saves a node graph into a Unity asset and builds it again from that asset.
 * ConstructDataFromNodesOnController writes out nodes, input default values, output connections,
 * breakpoints and graph variables: some go into serialized lists, the rest into the controller's
 * two data streams and their accessor lists. ConstructGraphFromData reads the same data back the
 * other way. A default value is found by the key "nodeID:connectorName" and a variable by its
 * name; an array takes one Int32 count entry under its key, then one entry per element under
 * "key:index". The built graph is cached in a field that GetGraph returns until DestroyGraph
 * clears it or another construct call replaces it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Linq;

namespace ZALVATIA
{
    /// <summary>
    /// Asset for one graph. Unity stores only the fields marked SerializeField; the built Graph
    /// stays in memory only.
    /// </summary>
    [System.Serializable]
    public class GraphData : ScriptableObject
    {
        #region CLASSES
        /// <summary>
        /// One record per saved node. The save path puts the node's ID in id and its runtime type's
        /// short name in t; the rebuild turns t back into a type through GraphHelper.ToType.
        /// </summary>
        [System.Serializable]
        public class GraphNodeData
        {
            public int id;
            public Vector2 p;
            public string t;
        }

        /// <summary>
        /// One record per saved connection. oID and oC give the source node's ID and the output
        /// connector's ReferenceName; iID and iC give the target node and input connector in the
        /// same way.
        /// </summary>
        [System.Serializable]
        public class GraphNodeConnectionData
        {
            public int oID;
            public int iID;
            public string oC;
            public string iC;
        }

        [System.Serializable]
        public class GraphNodeGroupData
        {
            public Vector2 p;
            public Vector2 s;
            public string c;
        }

        [System.Serializable]
        public class GraphNodeDefaultData
        {
            public int id;
            public string iC;
            public object v;
        }
        #endregion // CLASSES

        /// <summary>
        /// Node records in the order of the node list at save time; the rebuild adds nodes in this
        /// same order.
        /// </summary>
        [SerializeField, HideInInspector]
        List<GraphNodeData> nodeData;
        /// <summary>
        /// Connection records in save order: by source node, then by output connector, then by the
        /// connector's own connection order.
        /// </summary>
        [SerializeField, HideInInspector]
        List<GraphNodeConnectionData> nodeConnectionData;
        [SerializeField, HideInInspector]
        List<GraphNodeGroupData> nodeGroupData;

        #region PROPERTIES
        /// <summary>
        /// Cached graph from ConstructGraphFromData or from ConstructDataFromGraph. It is private
        /// and has no SerializeField attribute, so Unity does not save it with the asset.
        /// </summary>
        Graph graph = null;

        /// <summary>
        /// View state, copied from the graph each time ConstructDataFromGraph runs.
        /// </summary>
        [SerializeField, HideInInspector]
        Vector2 scrollPosition = Vector2.one;
        [SerializeField, HideInInspector]
        float zoom = 1;
        #endregion // PROPERTIES

        #region PUBLIC
        /// <summary>
        /// Builds the graph on the first request, with initialise left true. Later calls return the
        /// cached instance and ignore the controller argument, so a new controller only takes
        /// effect after DestroyGraph.
        /// </summary>
        public Graph GetGraph(GraphController controller)
        {
            if (graph == null)
            {
                ConstructGraphFromData(controller);
            }

            return graph;
        }

        /// <summary>
        /// Drops only the cached graph, so the next GetGraph call builds it again. The serialized
        /// lists and the controller's streams are left as they are.
        /// </summary>
        public void DestroyGraph()
        {
            graph = null;
        }

        /// <summary>
        /// Replaces the cached graph with a new one and returns it. The new graph is built from the
        /// serialized lists and from the controller's streams, accessor lists and breakpoint IDs.
        /// Steps run in a fixed order: variables, nodes, default values with each node's Setup,
        /// connections, Initialise, then breakpoints. Nodes whose type AddGraphNode cannot add are
        /// skipped, as are connectors, accessors and breakpoints that cannot be found.
        /// </summary>
        public Graph ConstructGraphFromData(GraphController controller, bool initialise = true)
        {
            graph = new Graph();

            if (graph != null)
            {
                // backup culture
                CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;

                List<GraphDataStream.StreamAccessor> defaultValueAccessor = controller.DefaultValueStreamAccessor;
                List<GraphDataStream.StreamAccessor> variableAccessor = controller.VariableStreamAccessor;
                List<int> breakpoints = controller.BreakPoints;

                // The controller is set on the graph before any node is added or set up.
                graph.Controller = controller;

                GraphVariableManager varManager = graph.VariableManager;
                
                if (varManager != null)
                {
                    Dictionary<string, GraphVariable> variables = varManager.Variables;
                    if (variables != null)
                    {
                        GraphDataStream variableStream = controller.VariableStream;

                        // Variables are built from scratch, so any entries the manager held before
                        // this call are lost.
                        variables.Clear();
                        
                        // The array branch also moves i forward, so an array uses up its count
                        // accessor plus one accessor per element. Example: an int[] variable "hp"
                        // of length 2 is saved as hp (count 2), hp:0 and hp:1. This pass reads the
                        // count, the inner loop moves i onto the two elements, and the next pass
                        // starts after them.
                        for (int i = 0; i < variableAccessor.Count; i++)
                        {
                            GraphDataStream.StreamAccessor va = variableAccessor[i];

                            if (va != null)
                            {
                                string key = va.Key;
                                object v = va.GetValue(variableStream);

                                // GraphVariable<T> is built for the stored type and its Value
                                // property is set by reflection, because T is known only at run
                                // time.
                                Type gType = typeof(GraphVariable<>).MakeGenericType(va.ValueType);

                                PropertyInfo pInfo = gType.GetProperty("Value");

                                if (pInfo != null)
                                {
                                    if (va.ValueType.IsArray)
                                    {
                                        // The first accessor of an array holds its length. If that
                                        // value is not an Int32, the length is taken as 0 and the
                                        // array stays null, so the variable's Value is set to
                                        // null.
                                        Int32 numElements = (v is Int32) ? (Int32)v : 0;
                                        GraphVariable newGraphVariableInspector = Activator.CreateInstance(gType) as GraphVariable;
                                        Array newArray = (v is Int32) ? Array.CreateInstance(va.ValueType.GetElementType(), numElements) : null;

                                        for (Int32 j = 0; j < numElements; j++)
                                        {
                                            // Relies on an array's element accessors coming
                                            // straight after its count accessor, the order in
                                            // which the save loop adds them.
                                            va = variableAccessor[++i];
                                            v = va.GetValue(variableStream);
                                            newArray.SetValue(v, j);
                                        }

                                        pInfo.SetValue(newGraphVariableInspector, newArray, null);

                                        // If a key appears twice, the first variable read keeps it
                                        // and later ones are dropped.
                                        if (!variables.ContainsKey(key))
                                        {
                                            variables.Add(key, newGraphVariableInspector);
                                        }
                                    }
                                    else
                                    {
                                        GraphVariable newGraphVariableInspector = Activator.CreateInstance(gType) as GraphVariable;

                                        pInfo.SetValue(newGraphVariableInspector, v, null);

                                        if (!variables.ContainsKey(va.Key))
                                        {
                                            variables.Add(va.Key, newGraphVariableInspector);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // construct nodes
                if (nodeData != null)
                {
                    for (int i = 0; i < nodeData.Count; i++)
                    {
                        // The node type comes from the stored name. The saved ID is then set on
                        // the node, because connection records, default-value keys and breakpoints
                        // all refer to it.
                        GraphNode newNode = graph.AddGraphNode(GraphHelper.ToType(nodeData[i].t));

                        if (newNode != null)
                        {
                            newNode.ID = nodeData[i].id;
                        }
                    }
                }

                // set default input data
                List<GraphNode> nodes = graph.Nodes;

                if (nodes != null)
                {
                    // set default values for input nodes
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        // Each node's unbound inputs get their defaults before that node's Setup
                        // runs, and every node is set up before any connection is restored.
                        List<GraphNodeInputConnectorBase> inputConnectors = nodes[i].InputConnectors;
                        
                        if (inputConnectors != null)
                        {
                            GraphDataStream dataStream = controller.DefaultValueStream;

                            for (int j = 0; j < inputConnectors.Count; j++)
                            {
                                // only set default value if it is not bound
                                if (!inputConnectors[j].IsBound())
                                {
                                    // Same key format as the save path: node 7 with connector
                                    // "speed" gives "7:speed". If no accessor has the key, the
                                    // connector keeps the default it already has.
                                    string key = string.Format("{0}:{1}", nodes[i].ID, inputConnectors[j].ReferenceName);
                                    int accessorIndex = defaultValueAccessor.FindIndex(x => (x.Key == key));

                                    if (accessorIndex != -1)
                                    {
                                        GraphDataStream.StreamAccessor va = defaultValueAccessor[accessorIndex];

                                        if (va != null)
                                        {
                                            if (va.ValueType.IsArray)
                                            {
                                                object count = va.GetValue(dataStream);
                                                // Same layout as for variables: the count accessor
                                                // is followed by its elements, which the inner loop
                                                // reaches by moving accessorIndex forward. A count
                                                // that is not an Int32 sets DefaultValue to null.
                                                Int32 numElements = (count is Int32) ? (Int32)count : 0;
                                                Array newArray = (count is Int32) ? Array.CreateInstance(va.ValueType.GetElementType(), numElements) : null;

                                                for (int k = 0; k < numElements; k++)
                                                {
                                                    va = defaultValueAccessor[++accessorIndex];
                                                    object v = va.GetValue(dataStream);
                                                    newArray.SetValue(v, k);
                                                }

                                                inputConnectors[j].DefaultValue = newArray;
                                            }
                                            else
                                            {
                                                inputConnectors[j].DefaultValue = va.GetValue(dataStream);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        
                        // call node setup for remaining initialisation
                        nodes[i].Setup();
                    }
                }
                
                // set connections
                if (nodeConnectionData != null)
                {
                    for (int i = 0; i < nodeConnectionData.Count; i++)
                    {
                        // Both ends are found by saved ID, then by connector ReferenceName. A
                        // record is skipped if either node or either connector cannot be found.
                        GraphNode outputNode = graph.FindGraphNode(nodeConnectionData[i].oID);
                        GraphNode inputNode = graph.FindGraphNode(nodeConnectionData[i].iID);

                        if (outputNode != null && inputNode != null)
                        {
                            GraphNodeOutputConnectorBase outputConnector = outputNode.FindOutputConnector(nodeConnectionData[i].oC);
                            GraphNodeInputConnectorBase inputConnector = inputNode.FindInputConnector(nodeConnectionData[i].iC);

                            if (outputConnector != null && inputConnector != null)
                            {
                                outputConnector.AddConnection(inputNode, inputConnector, true);
                            }
                        }
                    }
                }

                // Initialise runs only after every node and connection has been added.
                if (initialise)
                {
                    graph.Initialise();
                }

                // Breakpoint IDs with no matching node are ignored.
                if (breakpoints != null)
                {
                    for (int i = 0; i < breakpoints.Count; i++)
                    {
                        GraphNode node = graph.FindGraphNode(breakpoints[i]);

                        if (node != null)
                        {
                            node.Breakpoint = true;
                        }
                    }
                }
            }

            return graph;
        }

        /// <summary>
        /// Saves the given graph. It copies the graph's view state, makes it the cached graph, then
        /// writes its nodes using the graph's own controller. A null graph changes nothing.
        /// </summary>
        public void ConstructDataFromGraph(Graph graph)
        {
            if(graph != null)
            {
                scrollPosition = graph.ScrollPosition;
                zoom = graph.Zoom;

                this.graph = graph;

                ConstructDataFromNodesOnController(graph.Nodes, graph.Controller);
            }
        }

        /// <summary>
        /// Builds all saved state again from nodes. It empties the serialized lists and the
        /// controller's accessor lists and breakpoints, then rewrites the default-value stream and
        /// the variable stream. Each stream is opened with Initialise and closed with Finalise. An
        /// accessor is added only when AddValueToDataStream returns true. graphController is used
        /// without a null check.
        /// </summary>
        public void ConstructDataFromNodesOnController(List<GraphNode> nodes, GraphController graphController)
        {
            if (nodes != null)
            {
                // The accessor lists and breakpoints belong to the controller and are emptied
                // here, so entries from any earlier save are dropped.
                List<GraphDataStream.StreamAccessor> defaultValueAccessor = graphController.DefaultValueStreamAccessor;
                List<GraphDataStream.StreamAccessor> variableAccessor = graphController.VariableStreamAccessor;
                List<int> breakpoints = graphController.BreakPoints;

                // clear current data
                defaultValueAccessor.Clear();
                variableAccessor.Clear();

                if (nodeData == null)
                {
                    nodeData = new List<GraphNodeData>();
                }
                
                if (nodeConnectionData == null)
                {
                    nodeConnectionData = new List<GraphNodeConnectionData>();
                }

                if (nodeGroupData == null)
                {
                    nodeGroupData = new List<GraphNodeGroupData>();
                }
                
                // The lists are reused rather than replaced, and group records are cleared along
                // with the others.
                nodeData.Clear();
                nodeConnectionData.Clear();
                nodeGroupData.Clear();
                
                if (breakpoints != null)
                {
                    breakpoints.Clear();
                }

                // create node data from nodes
                if (nodes != null)
                {
                    GraphDataStream dataStream = graphController.DefaultValueStream;

                    // Initialise is called once before the first node and Finalise once after the
                    // last, so every node's defaults share one stream.
                    dataStream.Initialise();

                    for (int i = 0; i < nodes.Count; i++)
                    {
                        GraphNodeData nd = new GraphNodeData();
                        nd.id = nodes[i].ID;
                        nd.t = nodes[i].GetType().Name;

                        // input connectors, default values
                        for (int j = 0; j < nodes[i].InputConnectors.Count; j++)
                        {
                            GraphNodeInputConnectorBase inputConnector = nodes[i].InputConnectors[j];
                            bool valueBound = inputConnector.IsBound();

                            // A connector flagged ConvertBoundToDefault takes its bound value as
                            // its default. The flag is then cleared so this happens only once, and
                            // the connector is saved as unbound.
                            if(inputConnector.ReadFlag(GraphNodeConnector.ConnectorFlags.ConvertBoundToDefault))
                            {
                                inputConnector.SetDefaultValueFromBinding();
                                inputConnector.WriteFlag(GraphNodeConnector.ConnectorFlags.ConvertBoundToDefault, false);
                                valueBound = false;
                            }

                            // Bound inputs and inputs flagged DoNotSaveDefaultValue get no stream
                            // entry, so the rebuild finds no accessor for them.
                            if (!valueBound && !inputConnector.ReadFlag(GraphNodeConnector.ConnectorFlags.DoNotSaveDefaultValue))
                            {
                                string key = string.Format("{0}:{1}", nodes[i].ID, inputConnector.ReferenceName);
                                
                                Type type = inputConnector.GenericType;

                                object defaultValue = inputConnector.DefaultValue;
                                UnityEngine.Object objRef = (defaultValue != null) ? defaultValue as UnityEngine.Object : null;
                                int address = 0;

                                // arrays
                                if (type.IsArray && defaultValue != null)
                                {
                                    Array a = defaultValue as Array;
                                    Type elementType = type.GetElementType();

                                    // Array layout: the length goes first as an Int32 under the
                                    // plain key, then each element under key:index. Example: a
                                    // float[] {1.5, 2} on node 3's connector "w" gives 3:w = 2,
                                    // 3:w:0 = 1.5 and 3:w:1 = 2. The count accessor keeps the
                                    // array type, which the reader tests with IsArray.
                                    if(dataStream.AddValueToDataStream(typeof(Int32), GraphDataStream.ConvertToString(a.Length), objRef, out address))
                                    {
                                        defaultValueAccessor.Add(new GraphDataStream.StreamAccessor(key, type, address));
                                    }

                                    for (int k = 0; k < a.Length; k++)
                                    {
                                        defaultValue = a.GetValue(k);
                                        // Each element gets its own object reference, so an array
                                        // of Unity objects stores one reference per element.
                                        objRef = defaultValue as UnityEngine.Object;

                                        if(dataStream.AddValueToDataStream(elementType, GraphDataStream.ConvertToString(defaultValue), objRef, out address))
                                        {
                                            defaultValueAccessor.Add(new GraphDataStream.StreamAccessor(key + ":" + k.ToString(), elementType, address));
                                        }                                        
                                    }
                                }
                                // regular
                                else
                                {
                                    // A null array default also takes this path, with the array
                                    // type and ConvertToString(null).
                                    if(dataStream.AddValueToDataStream(type, GraphDataStream.ConvertToString(defaultValue), objRef, out address))
                                    {
                                        defaultValueAccessor.Add(new GraphDataStream.StreamAccessor(key, type, address));
                                    }                                          
                                }
                            }
                        }

                        nodeData.Add(nd);

                        // output connectors
                        List<GraphNodeOutputConnectorBase> outputConnectors = nodes[i].OutputConnectors;

                        if (outputConnectors != null)
                        {
                            for (int j = 0; j < outputConnectors.Count; j++)
                            {
                                List<GraphNodeConnection> connections = outputConnectors[j].Connections;

                                if (connections != null)
                                {
                                    for (int k = 0; k < connections.Count; k++)
                                    {
                                        GraphNodeConnectionData ncd = new GraphNodeConnectionData();

                                        if (ncd != null)
                                        {
                                            // The target is stored as node ID plus input
                                            // ReferenceName, the same values
                                            // ConstructGraphFromData uses to find it.
                                            ncd.oID = nodes[i].ID;
                                            ncd.oC = outputConnectors[j].ReferenceName;
                                            ncd.iID = connections[k].TargetNode.ID;
                                            ncd.iC = connections[k].TargetInput.ReferenceName;

                                            nodeConnectionData.Add(ncd);
                                        }
                                    }
                                }
                            }
                        }

                        // breakpoints
                        if(breakpoints != null && nodes[i].Breakpoint)
                        {
                            // Only nodes whose Breakpoint is set are listed, by ID.
                            breakpoints.Add(nodes[i].ID);
                        }
                    }

                    dataStream.Finalise();
                }

                // variables
                GraphVariableManager varManager = graphController.GetGraph().VariableManager;

                // Variables come from the graph returned by graphController.GetGraph(), not from
                // the nodes argument.
                if(varManager != null)
                {
                    Dictionary<string, GraphVariable> variables = varManager.Variables;

                    if(variables != null)
                    {
                        GraphDataStream dataStream = graphController.VariableStream;

                        dataStream.Initialise();

                        // Each variable is written under its dictionary key, using the same
                        // single-value or count-plus-elements layout as the defaults.
                        foreach(var key in variables.Keys)
                        {
                            int address = 0;
                            Type type = variables[key].VariableType;

                            // Value is read by reflection on the variable's concrete type, and
                            // VariableType decides the layout. A variable whose type has no Value
                            // property is not saved.
                            PropertyInfo prop = variables[key].GetType().GetProperty("Value");

                            if (prop != null)
                            {
                                object value = prop.GetValue(variables[key], null);
                                UnityEngine.Object objRef = (value != null) ? value as UnityEngine.Object : null;

                                // arrays
                                if (type.IsArray && value != null)
                                {
                                    Array a = value as Array;
                                    Type elementType = type.GetElementType();

                                    if(dataStream.AddValueToDataStream(typeof(Int32), GraphDataStream.ConvertToString(a.Length), objRef, out address))
                                    {
                                        variableAccessor.Add(new GraphDataStream.StreamAccessor(key, type, address));
                                    }
                                    
                                    for (int i = 0; i < a.Length; i++)
                                    {
                                        value = a.GetValue(i);
                                        objRef = value as UnityEngine.Object;

                                        if(dataStream.AddValueToDataStream(elementType, GraphDataStream.ConvertToString(value), objRef, out address))
                                        {                                            
                                            variableAccessor.Add(new GraphDataStream.StreamAccessor(key + ":" + i.ToString(), elementType, address));
                                        }                                   
                                    }
                                }
                                // regular
                                else
                                {
                                    if(dataStream.AddValueToDataStream(type, GraphDataStream.ConvertToString(value), objRef, out address))
                                    {
                                        variableAccessor.Add(new GraphDataStream.StreamAccessor(key, type, address));
                                    }
                                }
                            }
                        }

                        // Closes the variable stream after every variable has been added.
                        dataStream.Finalise();
                    }
                }
            }
        }
        #endregion // PUBLIC
    }
}
