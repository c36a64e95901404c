/*
 * Get node whose getter must yield a Vector4; behaviour comes from GraphNodeGet<Vector4>.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNodeAttribute("Get/Vector4")]
    public class GraphNodeGetVector4 : GraphNodeGet<Vector4>
    {
        public GraphNodeGetVector4()
        {
            
        }
    }
}
