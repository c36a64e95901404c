/*
 * Rebuilds a Graph from its JSON description. ConstructGraphFromJSON deserializes the text into
 * GraphJSON and registers a typed GraphVariable for each variable that has a value. It then
 * creates each node from its type name with its stored ID, converts each default-value string for
 * the named input connector, and calls Setup. A second pass, run once every node exists, links
 * output connectors to input connectors by node ID and connector name. Default values are text,
 * with comma-separated components, and UnityEngine.Object values are indexes into the objects
 * list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ZALVATIA {
    public class GraphJSON {

        [Serializable]
        public class GraphNodeDefaultJSON {
            public string iC;                                       // input connector
            public string v;                                        // value
        }

        [Serializable]
        public class GraphNodeConnectionJSON {
            public string oC;                                        // output connector
            public int tID;                                         // node to link to
            public string tC;                                       // input connector on that node
        }

        [Serializable]
        public class GraphNodeGroupJSON {
            public Vector2 p;                                       // group position
            public Vector2 s;                                       // group size
            public string c;                                        // group comment
        }

        [Serializable]
        public class GraphNodeVariableJSON {
            public string n;                                        // name of varaible
            public object v;                                        // value of variable
        }

        [Serializable]
        public class GraphNodeJSON {
            public int id;                                          // node ID, must be globally unique for the graph
            public Vector2 p;                                       // position of node on screen
            public string t;                                        // type of Node type (with path)
            public List<GraphNodeDefaultJSON> d;                    // default values collection
            public List<GraphNodeConnectionJSON> c;                 // connections collection
        }

        public List<UnityEngine.Object> objects;             // external UnityEngine.Objects referenced in the graph (for serialisation support)
        public List<GraphNodeJSON> nodes;                       // the nodes in the graph
        public List<GraphNodeVariableJSON> variables;           // variable list
        public List<GraphNodeGroupJSON> groups;                 // external graph node groups

        public GraphJSON() {
        }

        /// <summary>
        /// Floats parse in the invariant culture, so "2.5" reads the same under every locale.
        /// </summary>
        private static bool ParseFloat(string s, out float f) {
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
        }

        /// <summary>
        /// Turns one stored default-value string into an object of valueType. Text that fails to
        /// parse, or has the wrong number of components, falls through to the end, giving the
        /// type's default for value types and null for reference types. For example, "1,2" as a
        /// Vector3 yields the zero vector.
        /// </summary>
        public object ConvertValueToObject(Type valueType, string v) {
            if (valueType == typeof(float)) {
                float f;
                if (ParseFloat(v, out f))
                    return f;
            }
            else if (valueType == typeof(int)) {
                int i;
                // Ints parse with the current culture, unlike the floats.
                if (int.TryParse(v, out i))
                    return i;
            }
            else if (valueType == typeof(bool)) {
                // Accepts "1", "t", "y", "yes" or "true" in any case; anything else, including
                // null, is false.
                return GraphDataStream.BoolParser.IsTrue(v);
            }
            else if (valueType == typeof(string)) {
                return v;
            }
            else if (valueType == typeof(Vector2)) {
                // Components are split only on commas, with no parentheses stripped, so "1,2.5"
                // gives Vector2(1, 2.5). NumberStyles.Float lets spaces around each number
                // through.
                var vComponents = v.Split(new char[] { ',' });
                if (vComponents.Length == 2) {
                    var o = new Vector2();
                    if (ParseFloat(vComponents[0], out o.x) && ParseFloat(vComponents[1], out o.y)) {
                        return o;
                    }
                }
            }
            else if (valueType == typeof(Vector3)) {
                var vComponents = v.Split(new char[] { ',' });
                if (vComponents.Length == 3) {
                    var o = new Vector3();
                    if (ParseFloat(vComponents[0], out o.x) && ParseFloat(vComponents[1], out o.y) && ParseFloat(vComponents[2], out o.z)) {
                        return o;
                    }
                }
            }
            else if (valueType == typeof(Vector4)) {
                var vComponents = v.Split(new char[] { ',' });
                if (vComponents.Length == 4) {
                    var o = new Vector4();
                    if (ParseFloat(vComponents[0], out o.x) && ParseFloat(vComponents[1], out o.y) && ParseFloat(vComponents[2], out o.z) && ParseFloat(vComponents[3], out o.w)) {
                        return o;
                    }
                }
            }
            else if (valueType == typeof(Quaternion)) {
                var vComponents = v.Split(new char[] { ',' });
                if (vComponents.Length == 4) {
                    var o = new Quaternion();
                    if (ParseFloat(vComponents[0], out o.x) && ParseFloat(vComponents[1], out o.y) && ParseFloat(vComponents[2], out o.z) && ParseFloat(vComponents[3], out o.w)) {
                        return o;
                    }
                }
            }
            else if (valueType == typeof(Color)) {
                var vComponents = v.Split(new char[] { ',' });
                if (vComponents.Length == 4) {
                    var o = new Color();
                    if (ParseFloat(vComponents[0], out o.r) && ParseFloat(vComponents[1], out o.g) && ParseFloat(vComponents[2], out o.b) && ParseFloat(vComponents[3], out o.a)) {
                        return o;
                    }
                }
            }
            else if (valueType.IsSubclassOf(typeof(Enum))) {
                // Takes the enum member name; Enum.Parse throws for an unknown name instead of
                // falling back.
                return Enum.Parse(valueType, v);
            }
            else if (valueType == typeof(GraphNodeConnector.EaseEvent)) {
                // Expects name,time. The event is still returned when the time does not parse,
                // with Time left as constructed.
                var components = v.Split(new char[] { ',' });
                if (components.Length == 2) {
                    var o = new GraphNodeConnector.EaseEvent();
                    if (o != null) {
                        float t = 0.0f;
                        o.Name = components[0];
                        if (ParseFloat(components[1], out t))
                            o.Time = t;
                        return o;
                    }
                }
            }
            else if (EPSSystemExtensions._IsClass(valueType) && (valueType == typeof(UnityEngine.Object) || valueType.IsSubclassOf(typeof(UnityEngine.Object)))) {   // UnityEngine.Object, class reference will need to be mapped also in the context of the file
                // The text is an index into objects; an index at or past objects.Count gives null.
                int index;
                if (int.TryParse(v, out index)) {
                    if (index < objects.Count)
                        return objects[index];
                }
            }
            else if (valueType.IsArray) {
                // Each comma-separated piece converts recursively with the element type, so
                // "1,2,3" as int[] gives {1, 2, 3}. A piece that fails leaves that element at the
                // element type's default.
                var cStrArray = v.Split(new char[] { ',' });
                if (cStrArray.Length > 0) {
                    Type arrayType = valueType.GetElementType();
                    Array array = Array.CreateInstance(arrayType, cStrArray.Length);
                    for (int i = 0; i < cStrArray.Length; i++) {
                        array.SetValue(ConvertValueToObject(arrayType, cStrArray[i]), i);
                    }
                    return array;
                }
            }
            if (valueType.IsValueType)
                return Activator.CreateInstance(valueType);

            return null;
        }

        public static string ConstructJSONFromGraph(Graph graph, bool strip) {
            var json = string.Empty;

            return json;
        }

        /// <summary>
        /// Returns null when the JSON does not deserialize. variables, and each node's d and c
        /// lists, are read without null checks, so the JSON must contain them, even if they are
        /// empty.
        /// </summary>
        public static Graph ConstructGraphFromJSON(string json) {
            Graph _graph = null;

            var graphJSON = EPSJson.ToObject<GraphJSON>(json, EPSJson.JsonLib.UnityJson);
            if (graphJSON != null) {
                _graph = new Graph();
                if (_graph != null) {
                    // construct the variable list
                    var variablesManager = _graph.VariableManager;
                    if (variablesManager != null) {
                        for (int i = 0; i < graphJSON.variables.Count; ++i) {
                            if (graphJSON.variables[i].v == null)
                                continue;                           // the engine's serializer reads no object-typed value: the variable nodes register theirs
                            // The GraphVariable<T> is closed over the runtime type of the stored
                            // value and created through its parameterless constructor; an instance
                            // that is not a GraphVariable is skipped.
                            Type genericClass = typeof(GraphVariable<>).MakeGenericType(new Type[] { graphJSON.variables[i].v.GetType() });
                            var instance = Activator.CreateInstance(genericClass) as GraphVariable;
                            if (instance != null) {
                                instance.SetValue(graphJSON.variables[i].v);
                                variablesManager.Variables.Add(graphJSON.variables[i].n, instance);
                            }
                        }
                    }
                    if (graphJSON.nodes != null) {
                        for (int i = 0; i < graphJSON.nodes.Count; ++i) {
                            // The stored type name is resolved with ToType, and when AddGraphNode
                            // returns null, that entry's defaults are skipped.
                            var node = _graph.AddGraphNode(graphJSON.nodes[i].t.ToType());
                            if (node != null) {
                                var graphNodeJSON = graphJSON.nodes[i];
                                // The node takes the JSON ID so the connection pass can find it
                                // with FindGraphNode by the IDs stored in tID.
                                node.ID = graphNodeJSON.id;
                                for (int j = 0; j < graphNodeJSON.d.Count; ++j) {
                                    var nodeDefaultJSON = graphNodeJSON.d[j];
                                    if (nodeDefaultJSON != null) {
                                        var inputConnector = node.FindInputConnector(nodeDefaultJSON.iC);
                                        if (inputConnector != null) {
                                            // The connector's generic type picks the parse rule,
                                            // so the same text can mean different values on
                                            // different connectors. Defaults naming a connector
                                            // the node lacks are ignored.
                                            var valueType = inputConnector.GenericType;
                                            inputConnector.SetDefaultValue(graphJSON.ConvertValueToObject(valueType, nodeDefaultJSON.v));
                                        }
                                    }
                                }

                                node.Setup();   // Fixup Editor or any other side cases for startup that need to operate on the default values
                            }
                        }
                        // Connections run after all nodes exist, so a link to a node listed later
                        // in the JSON still finds its target.
                        for (int i = 0; i < graphJSON.nodes.Count; ++i) {
                            var nodeJSON = graphJSON.nodes[i];
                            for (int j = 0; j < nodeJSON.c.Count; ++j) {
                                var con = nodeJSON.c[j];
                                if (con != null) {
                                    var node = _graph.FindGraphNode(nodeJSON.id);
                                    var tNode = _graph.FindGraphNode(con.tID);
                                    if (node != null && tNode != null) {
                                        // Both connectors are looked up by name; the link is added
                                        // only when both exist and cast to the base connector
                                        // types.
                                        var g = node.FindOutputConnector(con.oC) as GraphNodeOutputConnectorBase;
                                        var h = tNode.FindInputConnector(con.tC) as GraphNodeInputConnectorBase;
                                        if (g != null && h != null) {
                                            g.AddConnection(tNode, h, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return _graph;
        }
    }
}
