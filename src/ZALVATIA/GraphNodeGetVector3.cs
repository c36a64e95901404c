/*
 * Get node whose getter must yield a Vector3; behaviour comes from GraphNodeGet<Vector3>.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNodeAttribute("Get/Vector3")]
    public class GraphNodeGetVector3 : GraphNodeGet<Vector3>
    {
        public GraphNodeGetVector3()
        {
            
        }
    }
}
