/*
 * Lists the three shapes a collider can take: circle, ellipse and rectangle.
 */
namespace Zeus.Simulation.Collision
{
    public enum ColliderShapeType
    {
        Circle,
        Ellipse,
        Rectangle
    }
}
