/*
 * Builds UIElementData packets, each a set of elements plus a per-item delay, and writes them to
 * the "DAT" output that the transition controller reads. The variants take their elements from one
 * element, from an array, from a parent's children filtered by type and name, or from the children
 * of elements named in incoming transition events. Output is written only when at least one
 * element is found; otherwise the previous value stays in place. The event-driven variant collects
 * parents in ProcessEvent and builds the packet on the next Process call. Initialise events for it
 * bypass the packet and go straight out as broadcasts.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// Shared base that only adds the data output. Subclasses fill it in Process.
    /// </summary>
    public abstract class GraphNodeUITransitionDataProvider : GraphNode
    {
        protected GraphNodeOutputConnector<UIElementData> outputConnectorData;

        public GraphNodeUITransitionDataProvider() : base()
        {
            outputConnectorData = AddOutputConnector<UIElementData>("DAT", "Data", "Data", true);
        }
    }

    [GraphNode("UI/Transition/Data Provider/UIElement")]
    public class GraphNodeUITransitionDataProviderElement : GraphNodeUITransitionDataProvider
    {
        protected GraphNodeInputConnector<UIElement> inputConnectorElement;

        public GraphNodeUITransitionDataProviderElement() : base()
        {
            inputConnectorElement = AddInputConnector<UIElement>("EL", "UIElement", "UIElement");
        }

        public override void Process()
        {
            base.Process();

            UIElement element = inputConnectorElement.Value;
            if (element != null)
            {
                // A single element is wrapped with zero delay. A null input leaves the output
                // unwritten.
                outputConnectorData.Value = new UIElementData(new UIElement[] { element }, 0f);
            }
        }
    }

    [GraphNode("UI/Transition/Data Provider/UIElement[]")]
    public class GraphNodeUITransitionDataProviderElementArray : GraphNodeUITransitionDataProvider
    {
        protected GraphNodeInputConnector<UIElement[]> inputConnectorElementArray;
        protected GraphNodeInputConnector<float> inputConnectorDelay;

        public GraphNodeUITransitionDataProviderElementArray() : base()
        {
            inputConnectorElementArray = AddInputConnector<UIElement[]>("ELA", "UIElement Array", "UIElement Array");
            inputConnectorDelay = AddInputConnector<float>("DEL", "Delay", "Delay between each item of data");
        }

        public override void Process()
        {
            base.Process();

            UIElement[] elementArray = inputConnectorElementArray.Value;
            // A null or empty array leaves the output unwritten. Otherwise the delay input is
            // passed through unchanged.
            if (elementArray != null && elementArray.Length > 0)
            {
                outputConnectorData.Value = new UIElementData(elementArray, inputConnectorDelay.Value);
            }
        }
    }

    [GraphNode("UI/Transition/Data Provider/Children of UIElement")]
    public class GraphNodeUITransitionDataProviderChildrenOfElement : GraphNodeUITransitionDataProvider
    {
        protected GraphNodeInputConnector<UIElement> inputConnectorParentElement;
        protected GraphNodeInputConnector<float> inputConnectorDelay;
        protected GraphNodeInputConnector<bool> inputConnectorImmediateOnly;
        protected GraphNodeInputConnector<UIElementType> inputConnectorChildType;
        protected GraphNodeInputConnector<string> inputConnectorChildName;

        public GraphNodeUITransitionDataProviderChildrenOfElement() : base()
        {
            inputConnectorParentElement = AddInputConnector<UIElement>("ELP", "Parent UIElement", "Parent UIElement");
            inputConnectorDelay = AddInputConnector<float>("DEL", "Delay", "Delay between each item of data");
            inputConnectorImmediateOnly = AddInputConnector<bool>("IMM", "Immediate Only", "Immediate children if ticked, full child hierarchy search if not");
            inputConnectorChildType = AddInputConnector<UIElementType>("ELT", "Child Type", "Constrain by Type");
            inputConnectorChildName = AddInputConnector<string>("ELN", "Child Name", "Constrain by Name");
        }

        public override void Process()
        {
            base.Process();

            UIElement parent = inputConnectorParentElement.Value;
            if (parent != null)
            {
                UIElementType type = inputConnectorChildType.Value;
                string name = inputConnectorChildName.Value;

                List<UIElement> children = new List<UIElement>();
                if (inputConnectorImmediateOnly.Value)
                {
                    // Immediate mode copies the parent's Children list as it is.
                    children.AddRange(parent.Children);
                }
                else
                {
                    // With includeInactive false, Unity skips inactive objects. The search also
                    // returns the parent's own component, so it is removed next.
                    parent.GetComponentsInChildren(false, children);
                    children.Remove(parent);
                }

                for (int i = 0; i < children.Count; i++)
                {
                    // A type other than None is resolved by looking up the enum member's name as a
                    // type name. Children whose type is not assignable to it are set to null.
                    if (type != UIElementType.None)
                    {
                        System.Type curType = children[i].GetType();
                        System.Type compareType = System.Type.GetType(System.Enum.GetName(typeof(UIElementType), (int)type));

                        if (!compareType.IsAssignableFrom(curType))
                        {
                            children[i] = null;
                        }
                    }
                    // The name filter is a case-sensitive substring test on the GameObject name.
                    // It is skipped for a null or empty name and runs only on children the type
                    // filter kept.
                    if (children[i] != null && !string.IsNullOrEmpty(name) && !children[i].name.Contains(name))
                    {
                        children[i] = null;
                    }
                }

                // Filtered-out slots are dropped while the children keep their search order.
                UIElement[] childElements = children.Where(x => x != null).ToArray();
                if (childElements.Length > 0)
                {
                    outputConnectorData.Value = new UIElementData(childElements, inputConnectorDelay.Value);
                }
            }
        }
    }

    [GraphNode("UI/Transition/Data Provider/Children of Event")]
    public class GraphNodeUITransitionDataProviderChildrenOfFetchEvent : GraphNodeUITransitionDataProvider, IGraphNodeEventProcessor
    {
        protected GraphNodeInputConnector<GraphNodeConnector.EventFlow> inputConnectorEventFlow;
        protected GraphNodeInputConnector<UITransitionEvent> inputConnectorDataProvideEvent;
        protected GraphNodeInputConnector<float> inputConnectorDelay;
        protected GraphNodeInputConnector<bool> inputConnectorImmediateOnly;
        protected GraphNodeInputConnector<UIElementType> inputConnectorChildType;
        protected GraphNodeInputConnector<string> inputConnectorChildName;

        protected GraphNodeOutputConnector<GraphNodeConnector.EventFlow> outputConnectorEventFlow;

        /// <summary>
        /// Parents named by non-init events, waiting for the next Process call. AddUnique keeps
        /// each parent only once.
        /// </summary>
        protected List<UIElement> parentElements;

        public GraphNodeUITransitionDataProviderChildrenOfFetchEvent() : base()
        {
            inputConnectorEventFlow = AddInputConnector<GraphNodeConnector.EventFlow>("EVI", "▶ Event", "Event Flow");
            inputConnectorDataProvideEvent = AddInputConnector<UITransitionEvent>("DFE", "Data Provide Event", "Event used to trigger provider");
            inputConnectorDelay = AddInputConnector<float>("DEL", "Delay", "Delay between each item of data");
            inputConnectorImmediateOnly = AddInputConnector<bool>("IMM", "Immediate Only", "Immediate children if ticked, full child hierarchy search if not");
            inputConnectorChildType = AddInputConnector<UIElementType>("ELT", "Child Type", "Constrain by Type");
            inputConnectorChildName = AddInputConnector<string>("ELN", "Child Name", "Constrain by Name");

            outputConnectorEventFlow = AddOutputConnector<GraphNodeConnector.EventFlow>("EVO", "Event ▶", "Event Flow", true);

            inputConnectorEventFlow.WriteFlag(GraphNodeConnector.ConnectorFlags.AcceptAnyEvent, true);
        }

        public override void Initialise()
        {
            base.Initialise();

            if (parentElements == null)
            {
                parentElements = new List<UIElement>();
            }
            parentElements.Clear();
        }

        public override void Process()
        {
            base.Process();

            // Work happens only after events have queued parents. Their children are combined into
            // one packet in parent order.
            if (parentElements.Count > 0)
            {
                List<UIElement> children = new List<UIElement>();
                for (int i = 0; i < parentElements.Count; i++)
                {
                    children.AddRange(GetChildElements(parentElements[i]));
                }

                if (children.Count > 0)
                {
                    outputConnectorData.Value = new UIElementData(children.ToArray(), inputConnectorDelay.Value);
                }

                // Cleared so that each batch of parents is published only once.
                parentElements.Clear();
            }
        }

        private List<UIElement> GetChildElements(UIElement parent)
        {
            List<UIElement> children = new List<UIElement>();

            if (parent != null)
            {
                string strType = System.Enum.GetName(typeof(UIElementType), inputConnectorChildType.Value);
                string name = inputConnectorChildName.Value;

                // None means the base UIElement type. Any other value is resolved from the enum
                // name, and an unresolved type yields an empty list.
                System.Type type = inputConnectorChildType.Value == UIElementType.None ? typeof(UIElement) : System.Type.GetType(strType);
                if (type != null)
                {
                    List<Component> childComponents = new List<Component>();
                    if (inputConnectorImmediateOnly.Value)
                    {
                        // Immediate children are kept only if they are instances of the resolved
                        // type.
                        childComponents.AddRange(parent.Children.Where(x => type.IsInstanceOfType(x)));
                    }
                    else
                    {
                        // Inactive objects are excluded, and the parent's own matching component
                        // is removed, the same as in the element-based variant.
                        childComponents.AddRange(parent.GetComponentsInChildren(type, false));
                        childComponents.Remove(parent);
                    }

                    // Non-matching names are set to null here. The loop below drops nulls through
                    // the as cast, along with anything that is not a UIElement.
                    if (!string.IsNullOrEmpty(name))
                    {
                        for (int i = 0; i < childComponents.Count; i++)
                        {
                            if (!childComponents[i].name.Contains(name))
                            {
                                childComponents[i] = null;
                            }
                        }
                    }

                    for (int i = 0; i < childComponents.Count; i++)
                    {
                        UIElement child = childComponents[i] as UIElement;
                        if (child != null)
                        {
                            children.Add(child);
                        }
                    }
                }
            }

            return children;
        }

        public void ProcessEvent(GraphEventPacket eventPacket)
        {
            if (eventPacket != null)
            {
                // Acts only on events whose name matches, by ordinal comparison, the enum name of
                // the selected UITransitionEvent.
                if (string.CompareOrdinal(eventPacket.EventName, System.Enum.GetName(typeof(UITransitionEvent), inputConnectorDataProvideEvent.Value)) == 0)
                {
                    object[] data = eventPacket.EventData;
                    // Expects the three-item layout the transition controller sends: element, init
                    // flag, time.
                    if (data != null && data.Length == 3)
                    {
                        UIElement parent = data[0] as UIElement;
                        if (parent != null)
                        {
                            bool init = (bool)data[1];
                            // Init events broadcast "Initialise" to each matching child straight
                            // away with time 0, so eases can set start values without waiting for
                            // a packet.
                            if (init)
                            {
                                // Send initialise events immediately

                                List<UIElement> children = GetChildElements(parent);
                                for (int i = 0; i < children.Count; i++)
                                {
                                    outputConnectorEventFlow.RawValue.BroadcastEvent("Initialise", children[i], true, 0f);
                                }
                            }
                            else
                            {
                                // Clearing Processed and Processing marks the node as not yet
                                // processed, so a later Process call turns the stored parents into
                                // a packet.
                                parentElements.AddUnique<UIElement>(parent);

                                Processed = false;
                                Processing = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
