/*
 * Get node whose getter must yield a Vector2; behaviour comes from GraphNodeGet<Vector2>.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNodeAttribute("Get/Vector2")]
    public class GraphNodeGetVector2 : GraphNodeGet<Vector2>
    {
        public GraphNodeGetVector2()
        {
            
        }
    }
}
