/*
 * Get node whose getter must yield a float; behaviour comes from GraphNodeGet<float>.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Get/float")]
    public class GraphNodeGetFloat : GraphNodeGet<float>
    {
        public GraphNodeGetFloat()
        {
            
        }
    }
}
