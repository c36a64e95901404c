/*
 * Overlap tests for circles, axis-aligned ellipses and axis-aligned rectangles, each returning
 * whether the shapes touch and a CollisionInfo with a push direction and depth. Ellipse pairs are
 * approximated by summing each ellipse's radius along the line between the centres.
 * Ellipse–rectangle tests rescale y so the ellipse becomes a circle, reuse the circle–rectangle
 * test and scale the answer back. Circle–rectangle tests check the four edges as line segments and
 * then containment. Reversed argument orders call the forward test and negate the normal.
 */
using System;


namespace Zeus.Simulation.Collision
{
    public static class CollisionSolver
    {
        /// <summary>
        /// Below this distance a direction cannot be normalised, so the tests fall back to
        /// GridVector.up.
        /// </summary>
        public static readonly float Epsilon = 0.00002f;

        /// <summary>
        /// Normal is the direction to move the first shape and Overlap the distance. Both stay zero
        /// when there is no contact.
        /// </summary>
        public struct CollisionInfo
        {
            public GridVector Normal;
            public float Overlap;
        }

        public static bool TestCollision(Circle a, Circle b, out CollisionInfo collision)
        {
            collision = new CollisionInfo();

            float collideDistance = a.Radius + b.Radius;
            GridVector toCentreB = a.Centre() - b.Centre();
            float distanceBetweenCentres = toCentreB.Magnitude();

            // Touching counts: radii 10 and 5 with centres 15 apart return true with Overlap 0.
            if (collideDistance >= distanceBetweenCentres)
            {
                // a − b normalised moves a away from b; coincident centres use up instead.
                collision.Normal = distanceBetweenCentres < Epsilon ? GridVector.up : toCentreB / distanceBetweenCentres;
                collision.Overlap = collideDistance - distanceBetweenCentres;
                return true;
            }

            return false;
        }

        // Solve for the length of the ellipse's radius in the direction normal, using the point r * n lying on the ellipse
        //  => 1 = (r n.x / Ax)^2 + (r n.y / Ay)^2
        //    (Rearrange to find r, note that n is defined as unit vector)
        //  => r = Ax Ay / (n.x^2 Ay^2 + n.y^2 Ax^2)^0.5
        public static float GetSoftRadius(GridVector normal, GridVector radius)
        {
            // For radius (50, 40) this gives 50 along (1, 0) and 40 along (0, 1).
            return radius.x * radius.y / (new GridVector(radius.y, radius.x) * normal).Magnitude();
        }

        public static bool TestCollision(Ellipse a, Ellipse b, out CollisionInfo collision)
        {
            GridVector toCentreB = b.Centre() - a.Centre();
            float distanceBetweenCentres = toCentreB.Magnitude();
            // This normal points from a to b, so the reported Normal is its negation, matching the
            // circle test's direction away from b.
            GridVector normal = distanceBetweenCentres < Epsilon ? GridVector.up : toCentreB / distanceBetweenCentres;

            float aSoftRadius = GetSoftRadius(normal, a.Radius);
            float bSoftRadius = GetSoftRadius(normal, b.Radius);
            float collideDistance = aSoftRadius + bSoftRadius;

            collision = new CollisionInfo();

            if (collideDistance >= distanceBetweenCentres)
            {
                collision.Normal = -normal;
                collision.Overlap = collideDistance - distanceBetweenCentres;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The same ellipse test without a result, taking centres and radii directly.
        /// </summary>
        public static bool TestCollision(GridVector positionA, GridVector radiusA, GridVector positionB, GridVector radiusB)
        {
            GridVector positionDelta = positionB - positionA;
            float distance = positionDelta.Magnitude();
            GridVector normal = distance < Epsilon ? GridVector.up : positionDelta / distance;

            float aSoftRadius = GetSoftRadius(normal, radiusA);
            float bSoftRadius = GetSoftRadius(normal, radiusB);
            float collideDistance = aSoftRadius + bSoftRadius;

            return collideDistance >= distance;
        }

        public static bool TestCollision(Ellipse e, Rectangle r, out CollisionInfo collision)
        {
            // Squeeze the rectangle up and down around the ellipse centre so the ellipse becomes a circle, which makes collision detection with it a bit easier.
            float eccentricity = e.Radius.x / e.Radius.y;
            // Example: radius (10, 8) gives eccentricity 1.25. A rectangle centred 8 below the
            // ellipse with half-height 4 becomes centred 10 below with half-height 5, and the
            // ellipse becomes a circle of radius 10.
            float dy = r.Centre().y - e.Centre().y;
            float rectangleMiddleY = e.Centre().y + eccentricity * dy;
            float halfExtentsY = r.HalfExtents.y * eccentricity;
            GridVector newRectangleCentre = new GridVector(r.Centre().x, rectangleMiddleY);
            GridVector newRectangleExtents = new GridVector(r.HalfExtents.x, halfExtentsY);
            Rectangle newRectangle = new Rectangle { Centre = () => newRectangleCentre, HalfExtents = newRectangleExtents };
            // The circle shares the ellipse's Centre delegate and uses the horizontal radius.
            Circle e2 = new Circle { Centre = e.Centre, Radius = e.Radius.x };

            if (TestCollision(e2, newRectangle, out collision))
            {
                // The squeeze is undone on the whole push vector, not on the normal alone. The
                // vector is then split again into a length and a unit direction, with up as the
                // fallback for a near-zero push.
                GridVector deSqueezedNormal = collision.Normal * collision.Overlap;
                deSqueezedNormal.y /= eccentricity;
                collision.Overlap = deSqueezedNormal.Magnitude();
                collision.Normal = collision.Overlap < Epsilon ? GridVector.up : deSqueezedNormal / collision.Overlap;
                return true;
            }

            return false;
        }

        public static bool TestCollision(Rectangle r, Ellipse e, out CollisionInfo collision)
        {
            if (TestCollision(e, r, out collision))
            {
                collision.Normal = -collision.Normal;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Solves |Start + t·lVec − Centre|² = r² for t. With b = 2·halfB, d is the discriminant b²
        /// − 4ac and negHalfB holds −b, so t1 &gt;= t2. A root in [0, 1] is a boundary crossing on
        /// the segment. When both roots fall outside, the segment either misses the circle or lies
        /// wholly inside it, and false is returned either way.
        /// </summary>
        public static bool CircleIntersectsLineSegment(Circle c, LineSegment l, out CollisionInfo collision)
        {
            collision = new CollisionInfo();

            GridVector lVec = l.End - l.Start;
            GridVector relativeCentre = l.Start - c.Centre();
            float halfB = GridVector.Dot(lVec, relativeCentre);
            float lMagSqr = GridVector.Dot(lVec, lVec);

            float d = 4 * halfB * halfB - 4 * lMagSqr * (GridVector.Dot(relativeCentre, relativeCentre) - c.Radius * c.Radius);
            if (d < 0)
            {
                return false;
            }

            float negHalfB = -2 * halfB;
            float rootLMagSqrtD = (float) Math.Sqrt(d);
            float lMag2 = 2 * lMagSqr;

            float t1 = (negHalfB + rootLMagSqrtD) / lMag2;
            float t2 = (negHalfB - rootLMagSqrtD) / lMag2;

            bool intersectionPointWithinSegment1 = t1 >= 0 && t1 <= 1;
            bool intersectionPointWithinSegment2 = t2 >= 0 && t2 <= 1;

            // The rectangle test walks its edges clockwise, so this CCW90 turn gives the same
            // perpendicular side on every edge.
            GridVector toEdge = lVec.CCW90().Normalised();

            if (intersectionPointWithinSegment1)
            {
                // Here t2 < 0 <= t1 unless both roots lie on the segment, which puts Start inside
                // the circle. halfB <= 0 means the centre projects at or past Start, so the push
                // is along toEdge by the depth of the circle's deepest point below the line.
                // Otherwise the circle is pushed straight away from Start by its radius minus its
                // distance to Start.
                if (intersectionPointWithinSegment2 || halfB <= 0)
                {
                    collision.Normal = toEdge;
                    GridVector point = c.Centre() - c.Radius * toEdge;
                    GridVector parallel = lVec.Normalised();
                    GridVector toPoint = point - l.Start;
                    GridVector nearestPointOnSegment = l.Start + parallel * GridVector.Dot(toPoint, parallel);
                    collision.Overlap = (nearestPointOnSegment - point).Magnitude();
                }
                else
                {
                    collision.Normal = -relativeCentre.Normalised();
                    collision.Overlap = (l.Start - (c.Centre() - collision.Normal * c.Radius)).Magnitude();
                }

                return true;
            }

            if (intersectionPointWithinSegment2)
            {
                GridVector relativeOverflow = l.End - c.Centre();
                float toOverflowDotCross = GridVector.Dot(lVec, relativeOverflow);
                // The same choice at End, which lies inside the circle here: a non-negative dot
                // means the centre projects at or before End.
                if (toOverflowDotCross >= 0)
                {
                    collision.Normal = toEdge;
                    GridVector point = c.Centre() - c.Radius * toEdge;
                    GridVector parallel = lVec.Normalised();
                    GridVector toPoint = point - l.Start;
                    GridVector nearestPointOnSegment = l.Start + parallel * GridVector.Dot(toPoint, parallel);
                    collision.Overlap = (nearestPointOnSegment - point).Magnitude();
                }
                else
                {
                    collision.Normal = (c.Centre() - l.End).Normalised();
                    collision.Overlap = (l.End - (c.Centre() - collision.Normal * c.Radius)).Magnitude();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Edges are tested in a fixed order and the first crossing wins, so a circle touching two
        /// edges gets the earlier edge's result.
        /// </summary>
        public static bool TestCollision(Circle c, Rectangle r, out CollisionInfo collision)
        {
            GridVector topLeft = new GridVector(r.Centre().x - r.HalfExtents.x, r.Centre().y + r.HalfExtents.y);
            GridVector topRight = r.Centre() + r.HalfExtents;
            // First test the top segment
            if (CircleIntersectsLineSegment(c, new LineSegment { Start = topLeft, End = topRight }, out collision))
            {
                return true;
            }

            GridVector bottomRight = new GridVector(r.Centre().x + r.HalfExtents.x, r.Centre().y - r.HalfExtents.y);
            // Second test the right segment
            if (CircleIntersectsLineSegment(c, new LineSegment { Start = topRight, End = bottomRight }, out collision))
            {
                return true;
            }

            GridVector bottomLeft = r.Centre() - r.HalfExtents;
            // Third test the bottom segment
            if (CircleIntersectsLineSegment(c, new LineSegment { Start = bottomRight, End = bottomLeft }, out collision))
            {
                return true;
            }

            // Last test the left segment
            if (CircleIntersectsLineSegment(c, new LineSegment { Start = bottomLeft, End = topLeft }, out collision))
            {
                return true;
            }

            // Circle is fully within the rectangle, or the rectangle is fully within the circle
            if (r.Contains(c.Centre()) || (topLeft - c.Centre()).Magnitude() <= c.Radius)
            {
                // With no edge crossed, one corner inside the circle means the whole rectangle is.
                // The push runs along the axis needing the smaller move, away from the rectangle
                // centre, and ties go to y. Example: radius 10, half-extents (12, 12) and equal
                // centres give 22 on both axes, so Normal is up and Overlap 22.
                GridVector delta = c.Centre() - r.Centre();
                float overlapX = r.HalfExtents.x + c.Radius - Math.Abs(delta.x);
                float overlapY = r.HalfExtents.y + c.Radius - Math.Abs(delta.y);
                if (overlapX < overlapY)
                {
                    collision.Normal = delta.x < 0 ? GridVector.left : GridVector.right;
                    collision.Overlap = overlapX;
                }
                else
                {
                    collision.Normal = delta.y < 0 ? GridVector.down : GridVector.up;
                    collision.Overlap = overlapY;
                }
                return true;
            }

            return false;
        }

        public static bool TestCollision(Rectangle r, Circle c, out CollisionInfo collision)
        {
            if (TestCollision(c, r, out collision))
            {
                collision.Normal = -collision.Normal;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the ellipse's axis extents with the box and stops at the first side outside,
        /// checking bottom, left, top, then right, so the result covers one side only. Normal
        /// points back into the box and Overlap is how far that side sticks out.
        /// </summary>
        public static bool IsEllipseInBounds(Ellipse e, GridVector bottomLeft, GridVector topRight, out CollisionInfo collision)
        {
            float bottom = e.Centre().y - e.Radius.y;
            if (bottom < bottomLeft.y)
            {
                collision = new CollisionInfo { Normal = GridVector.up, Overlap = bottomLeft.y - bottom };
                return false;
            }

            float left = e.Centre().x - e.Radius.x;
            if (left < bottomLeft.x)
            {
                collision = new CollisionInfo { Normal = GridVector.right, Overlap = bottomLeft.x - left };
                return false;
            }

            float top = e.Centre().y + e.Radius.y;
            if (top > topRight.y)
            {
                collision = new CollisionInfo { Normal = GridVector.down, Overlap = top - topRight.y };
                return false;
            }

            float right = e.Centre().x + e.Radius.x;
            if (right > topRight.x)
            {
                collision = new CollisionInfo { Normal = GridVector.left, Overlap = right - topRight.x };
                return false;
            }

            collision = new CollisionInfo();
            return true;
        }
    }
}
