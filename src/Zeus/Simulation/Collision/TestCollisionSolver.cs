/*
 * Builds fixed shapes and checks only the boolean answer of CollisionSolver.TestCollision for
 * separated, just-touching, overlapping and contained cases; normals and overlaps are never
 * checked. RunTests runs the circle, ellipse, circle–rectangle and ellipse–rectangle groups in
 * that order. It logs the first failing group and returns false at once, so later groups are
 * skipped.
 */
using log4net;

namespace Zeus.Simulation.Collision
{
    public static class TestCollisionSolver
    {
        /// <summary>
        /// The logger is created for the ZeusSimulation type, not this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ZeusSimulation));

        public static bool RunTests()
        {
            Logger.Info("Running collision test");

            if (!RunCircleToCircleCollision())
            {
                Logger.Error("Circle to circle collision tests failed");
                return false;
            }

            if (!RunEllipseToEllipseCollision())
            {
                Logger.Error("Ellipse to Ellipse collision tests failed");
                return false;
            }

            if (!RunCircleToRectangleCollision())
            {
                Logger.Error("Circle to Rectangle collision tests failed");
                return false;
            }

            if (!RunEllipseToRectangleCollision())
            {
                Logger.Error("Ellipse to Rectangle collision tests failed");
                return false;
            }

            return true;
        }

        public static bool RunEllipseToRectangleCollision()
        {
            CollisionSolver.CollisionInfo result;
            Logger.Info("Running ellipse to rectangle collision test");
            // The ellipse reaches x = 10 and the rectangle starts at x = 15, so this must miss.
            Ellipse e1 = new Ellipse { Centre = () => GridVector.zero, Radius = new GridVector(10, 8) };
            Rectangle r1 = new Rectangle { Centre = () => new GridVector(25, 0), HalfExtents = new GridVector(10, 20) };

            if (CollisionSolver.TestCollision(e1, r1, out result))
            {
                Logger.Error("An ellipse and rectangle that are expected not to collide are reporting a collision.");
                return false;
            }

            // The squeeze moves the rectangle centre to y = 14.2 − 1.25 × 14.2 = −3.55. The circle
            // of radius 10 at x = 0.8 is still 14.2 short of the edge at x = 15.
            Ellipse e2 = new Ellipse { Centre = () => new GridVector(0.8f, 14.2f), Radius = new GridVector(10.0f, 8.0f) };
            if (CollisionSolver.TestCollision(e2, r1, out result))
            {
                Logger.Error("An ellipse and rectangle that are expected not to collide are reporting a collision.");
                return false;
            }

            // No edge reaches the circle, so this passes only through the containment branch;
            // after the squeeze the half-height is 15.
            Rectangle r1b = new Rectangle { Centre = () => GridVector.zero, HalfExtents = new GridVector(12.0f, 12.0f) };
            if (!CollisionSolver.TestCollision(e1, r1b, out result))
            {
                Logger.Error("An ellipse fully inside of a rectangle are not reporting a collision.");
                return false;
            }

            // The circle of radius 10 at x = 19 crosses the left edge at x = 15.
            Ellipse e3 = new Ellipse { Centre = () => new GridVector(19.0f, 0.0f), Radius = new GridVector(10.0f, 8.0f) };
            if (!CollisionSolver.TestCollision(e3, r1, out result))
            {
                Logger.Error("An ellipse colliding with a rectangle is not reporting a collision.");
                return false;
            }

            return true;
        }

        public static bool RunCircleToRectangleCollision()
        {
            CollisionSolver.CollisionInfo result;
            Logger.Info("Running circle to rectangle collision test");
            Circle c1 = new Circle { Centre = () => GridVector.zero, Radius = 10.0f };
            Rectangle r1 = new Rectangle { Centre = () => new GridVector(25, 0), HalfExtents = new GridVector(10, 20) };

            // The circle ends at x = 10 and the rectangle's left edge is at x = 15, a gap of 5.
            if (CollisionSolver.TestCollision(c1, r1, out result))
            {
                Logger.Error("A circle and rectangle that are expected not to collide are reporting a collision.");
                return false;
            }

            // The nearest edge is 14.2 away horizontally, beyond the radius of 10.
            Circle c2 = new Circle { Centre = () => new GridVector(0.8f, 14.2f), Radius = 10.0f };
            if (CollisionSolver.TestCollision(c2, r1, out result))
            {
                Logger.Error("A circle and rectangle that are expected not to collide are reporting a collision.");
                return false;
            }

            // Found by the containment check, with Overlap 22 along up.
            Rectangle r1b = new Rectangle { Centre = () => GridVector.zero, HalfExtents = new GridVector(12.0f, 12.0f) };
            if (!CollisionSolver.TestCollision(c1, r1b, out result))
            {
                Logger.Error("A circle fully inside of a rectangle are not reporting a collision.");
                return false;
            }

            Circle c3 = new Circle { Centre = () => new GridVector(19.0f, 0.0f), Radius = 10.0f };
            if (!CollisionSolver.TestCollision(c3, r1, out result))
            {
                Logger.Error("A circle colliding with a rectangle is not reporting a collision.");
                return false;
            }

            return true;
        }

        private static bool RunEllipseToEllipseCollision()
        {
            Logger.Info("Running ellipse to ellipse collision test");
            Ellipse e1 = new Ellipse { Centre = () => GridVector.zero, Radius = new GridVector(50, 40) };
            // The centres are 65 apart. Along that line the soft radii are about 41.1 and 8.2,
            // summing to about 49.3, so there is no contact.
            Ellipse e2 = new Ellipse { Centre = () => new GridVector(25, 60), Radius = new GridVector(10, 8) };
            CollisionSolver.CollisionInfo result;

            // This pair will not touch
            if (CollisionSolver.TestCollision(e1, e2, out result))
            {
                Logger.Error("Two ellipses that are apart have shown to collide.");
                return false;
            }

            // Along x the radii are 50 and 10, exactly the distance of 60, and the >= test reports
            // a touch with Overlap 0.
            Ellipse e3 = new Ellipse { Centre = () => new GridVector(60, 0), Radius = new GridVector(10, 8) };

            // edge case, will they just touch?
            if (!CollisionSolver.TestCollision(e1, e3, out result))
            {
                Logger.Error("Two ellipses that should just be touching show as not colliding.");
                return false;
            }

            // Radii 50 and 20 sum to 70 against a distance of 20.
            Ellipse e4 = new Ellipse { Centre = () => new GridVector(20, 0), Radius = new GridVector(20, 20) };

            // Will these collide?
            if (!CollisionSolver.TestCollision(e1, e4, out result))
            {
                Logger.Error("Two ellipses that overlap show as not colliding.");
                return false;
            }

            return true;
        }

        private static bool RunCircleToCircleCollision()
        {
            Logger.Info("Running circle to circle collision test");
            CollisionSolver.CollisionInfo result;
            Circle c1 = new Circle { Centre = () => GridVector.zero, Radius = 10 };
            // Centres 15.2 apart against radii summing to 15.
            Circle c2 = new Circle { Centre = () => new GridVector(15.2f, 0), Radius = 5 };

            // This pair will not touch
            if (CollisionSolver.TestCollision(c1, c2, out result))
            {
                Logger.Error("Two circles that are apart have shown to collide.");
                return false;
            }

            // Exactly 15 apart, accepted because the test uses >=.
            Circle c3 = new Circle { Centre = () => new GridVector(15, 0), Radius = 5 };

            // Check they are just touching
            if (!CollisionSolver.TestCollision(c1, c3, out result))
            {
                Logger.Error("Two circles that should just be touching show as not colliding.");
                return false;
            }

            // Centres 10 apart against 15, an overlap of 5.
            Circle c4 = new Circle { Centre = () => new GridVector(10, 0), Radius = 5 };

            // Check they are overlapping
            if (!CollisionSolver.TestCollision(c1, c4, out result))
            {
                Logger.Error("Two circles that overlap show as not colliding.");
                return false;
            }

            return true;
        }
    }
}
