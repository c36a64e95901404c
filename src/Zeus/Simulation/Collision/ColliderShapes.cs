/*
 * Defines the collision shapes. Each shape reads its centre through a delegate, so it follows its
 * owner's current position at every test instead of keeping a stored copy. NotNull reports whether
 * the shape has a nonzero size.
 */
using System;

namespace Zeus.Simulation.Collision
{
    public abstract class ColliderShape
    {
        public Func<GridVector> Centre;

        public abstract bool NotNull();
    }

    public class Circle : ColliderShape
    {
        public float Radius;

        /// <summary>
        /// Compares squared lengths to avoid a square root, and a point on the edge counts as
        /// inside: with Radius 2 and a point 2 away, 4 &lt;= 4 gives true.
        /// </summary>
        public bool Contains(GridVector point)
        {
            float sqrRadius = Radius * Radius;
            float sqrDist = (point - Centre()).SquareMagnitude();
            return sqrDist <= sqrRadius;
        }

        public override bool NotNull()
        {
            return Radius > 0;
        }
    }

    public class Ellipse : ColliderShape
    {
        public GridVector Radius;

        public override bool NotNull()
        {
            return Radius.Magnitude() > 0;
        }
    }

    public class Rectangle : ColliderShape
    {
        public GridVector HalfExtents;

        /// <summary>
        /// Performs only a simple axis-aligned rectangle-point test.
        /// </summary>
        /// This is not a generic shape test. It is optimised to assume only units in a 0 rotation can move, so axis aligned
        /// tests are performed.
        public bool Contains(GridVector point)
        {
            // Edges are inclusive: centre (0,0) with HalfExtents (1,2) contains (1,2) but not
            // (1.1,0). Centre() is evaluated again for each check.
            if (point.x < Centre().x - HalfExtents.x) return false;
            if (point.x > Centre().x + HalfExtents.x) return false;
            if (point.y < Centre().y - HalfExtents.y) return false;
            if (point.y > Centre().y + HalfExtents.y) return false;
            return true;
        }

        public override bool NotNull()
        {
            return HalfExtents.Magnitude() > 0;
        }
    }

    public class LineSegment : ColliderShape
    {
        public GridVector Start;
        public GridVector End;

        public LineSegment()
        {
        }

        public override bool NotNull()
        {
            return Start.Magnitude() > 0 && End.Magnitude() > 0;
        }
    }
}
