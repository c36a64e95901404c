/*
 * Get node whose getter must yield a Color; behaviour comes from GraphNodeGet<Color>.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNodeAttribute("Get/Colour")]
    public class GraphNodeGetColour : GraphNodeGet<Color>
    {
        public GraphNodeGetColour()
        {
            
        }
    }
}
