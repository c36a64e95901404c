/*
 * Finds components on a GameObject by a type name chosen in the inspector. The base class turns
 * the Component string into a Type during Setup. Its two subclasses use that Type in Process to
 * fetch one component or an array, searching children, optionally including inactive ones, when In
 * Children is set. A missing GameObject or an unresolved type gives a null output.
 */
using UnityEngine;
using System;

namespace ZALVATIA
{
    public class GraphNodeGetComponentBase : GraphNode
    {
        protected GraphNodeInputConnector<GameObject> inputConnectorGameObject;
        protected GraphNodeInputConnector<string> inputConnectorComponent;
        protected GraphNodeInputConnector<bool> inputConnectorInChildren;
        protected GraphNodeInputConnector<bool> inputConnectorInactive;

        /// <summary>
        /// Resolved only in Setup, so a Component name changed afterwards takes effect on the next
        /// Setup.
        /// </summary>
        protected Type componentType;

        public GraphNodeGetComponentBase()
        {
            inputConnectorGameObject = AddInputConnector<GameObject>("INA", "GameObject", "Game Object");
            inputConnectorComponent = AddInputConnector<string>("INB", "Component", "Component");
            inputConnectorInChildren = AddInputConnector<bool>("INC", "In Children", "Include children in search");
            inputConnectorInactive = AddInputConnector<bool>("IND", "Inactive", "Include inactive children in search");

            inputConnectorComponent.WriteFlag(ConnectorFlags.HideConnector | ConnectorFlags.CustomInspector | ConnectorFlags.ShowValueInsteadOfName, true);
            inputConnectorInChildren.WriteFlag(ConnectorFlags.HideConnector, true);
            inputConnectorInactive.WriteFlag(ConnectorFlags.HideConnector, true);
        }

        public override void Setup()
        {
            base.Setup();

            string componentName = inputConnectorComponent.Value;
            // Type.GetType needs a namespace-qualified name, and an assembly-qualified one outside
            // the calling assembly and mscorlib, so a bare name such as Rigidbody resolves to
            // null. A null name keeps the previous type.
            if (componentName != null)
                componentType = Type.GetType(componentName);
        }
    }

    [GraphNodeAttribute("Get/Component")]
    public class GraphNodeGetComponent : GraphNodeGetComponentBase
    {
        protected GraphNodeOutputConnector<Component> outputConnector;

        public GraphNodeGetComponent()
        {
            outputConnector = AddOutputConnector<Component>("OUTA", "Component", "Component", true);
        }

        public override void Process()
        {
            base.Process();

            GameObject go = inputConnectorGameObject.Value;
            Component component = null;

            if (go != null && componentType != null)
            {
                // GetComponentInChildren checks go itself before its descendants, and Inactive
                // applies only to that children search.
                if (inputConnectorInChildren.Value)
                    component = go.GetComponentInChildren(componentType, inputConnectorInactive.Value);
                else
                    component = go.GetComponent(componentType);
            }
            // Assigned on every run, so a null GameObject clears a previous result.
            outputConnector.Value = component;
        }
    }

    [GraphNodeAttribute("Get/Components")]
    public class GraphNodeGetComponents : GraphNodeGetComponentBase
    {
        protected GraphNodeOutputConnector<Component[]> outputConnector;

        public GraphNodeGetComponents()
        {
            outputConnector = AddOutputConnector<Component[]>("OUTA", "Component[]", "Component Array", true);
        }

        public override void Process()
        {
            base.Process();

            GameObject go = inputConnectorGameObject.Value;
            Component[] components = null;

            if (go != null && componentType != null)
            {
                // GetComponentsInChildren includes components on go itself as well as on its
                // descendants.
                if (inputConnectorInChildren.Value)
                    components = go.GetComponentsInChildren(componentType, inputConnectorInactive.Value);
                else
                    components = go.GetComponents(componentType);
            }
            outputConnector.Value = components;
        }
    }
}
