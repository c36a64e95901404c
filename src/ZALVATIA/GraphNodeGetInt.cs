/*
 * Get node whose getter must yield an int; behaviour comes from GraphNodeGet<int>.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Get/Int")]
    public class GraphNodeGetInt : GraphNodeGet<int>
    {
        public GraphNodeGetInt()
        {
            
        }
    }
}
