/*
 * Generic base for the split nodes, holding one input connector of type T that is labelled with
 * T's friendly name.
 */
using UnityEngine;

namespace ZALVATIA {

  public class GraphNodeSplit<T> : GraphNode {
    protected readonly GraphNodeInputConnector<T> inputConnector;

    public GraphNodeSplit() : base() {
      inputConnector = this.AddInputConnector<T>("IN", GraphHelper.FriendlyName(typeof(T)), "Value to Split");
    }
  }
}
