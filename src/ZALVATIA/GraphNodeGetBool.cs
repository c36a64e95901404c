/*
 * Get node whose getter must yield a bool; behaviour comes from GraphNodeGet<bool>.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Get/Bool")]
    public class GraphNodeGetBool : GraphNodeGet<bool>
    {
        public GraphNodeGetBool()
        {
            
        }
    }
}
