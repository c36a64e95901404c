/*
 * Reads a value of type T from a GameObject by reflection. The Component input names a component
 * on the object, and the Getter input names a parameterless method, a property or a field on it.
 * When no such component is found, the GameObject itself is used. Methods are tried first, then
 * properties, then fields, each matched by exact name and exact type T, static and non-public
 * included. GraphNodeGetComplex is a wrapper node set to Get mode.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace ZALVATIA
{
    public abstract class GraphNodeGet<T> : GraphNode
    {
        protected GraphNodeInputConnector<GameObject> inputConnectorGameObject;
        protected GraphNodeInputConnector<string> inputConnectorComponent;
        protected GraphNodeInputConnector<string> inputConnectorGetter;
        protected GraphNodeOutputConnector<T> outputConnector;

        public GraphNodeGet()
        {
            inputConnectorGameObject = AddInputConnector<GameObject>("INA", "GameObject", "GameObject");
            inputConnectorComponent = AddInputConnector<string>("INB", "Component", "Component");
            inputConnectorGetter = AddInputConnector<string>("INC", "Getter", "Getter Method/Property");
            outputConnector = AddOutputConnector<T>("OUTA", "Result", "Result returned from getter", true);

            // Component and Getter are edited through a custom inspector rather than wired, so
            // their connectors are hidden.
            inputConnectorComponent.WriteFlag(ConnectorFlags.HideConnector | ConnectorFlags.CustomInspector, true);
            inputConnectorGetter.WriteFlag(ConnectorFlags.HideConnector | ConnectorFlags.CustomInspector, true);
        }

        public override void Process()
        {
            base.Process();

            // work with value here is better than using input / output directly as cached binds retain value
            GameObject go = inputConnectorGameObject.Value;
            if (go != null)
            {
                // GetComponent by type name returns null when no component of that name is
                // attached, which makes the GameObject the target.
                Component component = go.GetComponent(inputConnectorComponent.Value);
                string getter = inputConnectorGetter.Value;

                object instance;
                Type type;

                if (component != null)
                {
                    type = component.GetType();
                    instance = component;
                }
                else
                {
                    type = go.GetType();
                    instance = go;
                }

                MethodInfo method = GetMethodInfo(type, getter);
                T result = default(T);
                if (method != null)
                {
                    // Static methods are invoked the same way, since reflection ignores the
                    // instance argument for them.
                    result = (T)method.Invoke(instance, null);
                }
                else
                {
                    PropertyInfo property = GetPropertyInfo(type, getter);
                    if (property != null)
                    {
                        // GetGetMethod() returns only a public getter. A property with a
                        // non-public getter therefore yields default(T), and fields are not tried.
                        MethodInfo propMethod = property.GetGetMethod();
                        if (propMethod != null)
                            result = (T)propMethod.Invoke(instance, null);
                    }
                    else
                    {
                        FieldInfo field = GetFieldInfo(type, getter);
                        if (field != null)
                        {
                            result = (T)field.GetValue(instance);
                        }
                    }
                }
                // Reached with default(T) when nothing matched, so Get/Float shows 0 for a
                // misspelled getter. A null GameObject skips this and leaves the old output.
                outputConnector.Value = result;
            }
        }

        private MethodInfo GetMethodInfo(Type type, string getterName)
        {
            MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            for (int n = 0; n < methods.Length; n++)
            {
                if (methods[n].GetParameters().Length == 0 && methods[n].Name == getterName)
                {
                    Type mType = methods[n].ReturnType;
                    // Both branches compare ReturnType to typeof(T) exactly, so with T float a
                    // method returning int or a derived type is not matched.
                    if (mType.IsGenericType)
                    {
                        if (mType == typeof(T))
                            return methods[n];
                    }
                    else
                    {
                        if (mType == typeof(T))
                            return methods[n];
                    }
                }
            }
            return null;
        }

        private PropertyInfo GetPropertyInfo(Type type, string getterName)
        {
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            for (int n = 0; n < properties.Length; n++)
            {
                if (properties[n].PropertyType == typeof(T) && properties[n].Name == getterName)
                    return properties[n];
            }
            return null;
        }

        private FieldInfo GetFieldInfo(Type type, string getterName)
        {
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            for (int n = 0; n < fields.Length; n++)
            {
                if (fields[n].FieldType == typeof(T) && fields[n].Name == getterName)
                    return fields[n];
            }
            return null;
        }
    }

    public class GraphNodeGetComplex<T> : GraphNodeWrapper<T> where T: class
    {
        public GraphNodeGetComplex()
        {
            // Setting Mode in the constructor makes Get the default before Setup hides the Mode
            // input.
            inputConnectorMode.SetDefaultValue(GraphNodeWrapper<Transform>.Mode.Get);
        }

        public override void Setup()
        {
            base.Setup();

            inputConnectorMode.WriteFlag(ConnectorFlags.HideInInspector, true);

            // Applied on each Setup: the instance input is shown and expanded, while the instance
            // output is collapsed and hidden.
            inputConnectorInstance.WriteFlag(ConnectorFlags.CollapseConnector | ConnectorFlags.HideInInspector, false);
            outputConnectorInstance.WriteFlag(ConnectorFlags.CollapseConnector | ConnectorFlags.HideInInspector, true);
        }
    }
}
