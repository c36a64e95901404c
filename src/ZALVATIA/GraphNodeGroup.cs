/*
 * Holds no state and has only a parameterless constructor.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeGroup
    {
        public GraphNodeGroup()
        { }
    }
}
