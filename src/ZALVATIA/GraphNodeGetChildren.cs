/*
 * Publishes the list that Helper.FetchChildList returns for the Parent GameObject's transform.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZALVATIA
{
    [GraphNodeAttribute("Get/Children")]
    public class GraphNodeGetChildren : GraphNode
    {
        protected GraphNodeInputConnector<GameObject> inputConnectorGameObject;
        protected GraphNodeOutputConnector<List<GameObject>> outputConnectorChildren;

        public GraphNodeGetChildren()
        {
            inputConnectorGameObject = AddInputConnector<GameObject>("GO", "Parent", "Parent GameObject");
            outputConnectorChildren = AddOutputConnector<List<GameObject>>("CHLD", "List<GameObject>", "Child GameObject List", true);
        }

        public override void Process()
        {
            base.Process();

            GameObject go = inputConnectorGameObject.Value;
            // With no parent, the output keeps whatever list it held from an earlier run rather
            // than being cleared.
            if (go != null)
            {
                outputConnectorChildren.Value = Helper.FetchChildList(go.transform);
            }
        }

    }
}
