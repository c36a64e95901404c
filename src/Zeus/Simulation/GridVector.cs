/*
 * A two-float value type for positions and directions. Its arithmetic operators work component by
 * component, and equality compares the floats exactly. All instances share one Random for jitter,
 * guarded by a lock.
 */
using System;

namespace Zeus.Simulation
{
    /// <summary>
    /// A position or a direction on the battle map's grid, in grid units.
    /// </summary>
    public struct GridVector : IEquatable<GridVector>
    {
        /// <summary>
        /// System.Random is not thread-safe, so WithRandomOffset locks this shared instance around
        /// each use.
        /// </summary>
        private static readonly Random random = new Random();

        public float x;
        public float y;

        public static readonly GridVector zero = new GridVector(0, 0);
        public static readonly GridVector one = new GridVector(1, 1);
        public static readonly GridVector up = new GridVector(0, 1);
        public static readonly GridVector down = new GridVector(0, -1);
        public static readonly GridVector left = new GridVector(-1, 0);
        public static readonly GridVector right = new GridVector(1, 0);

        public GridVector(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Lets integer cell coordinates be passed without casts. They are stored as floats.
        /// </summary>
        public GridVector(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static float Dot(GridVector a, GridVector b)
        {
            return a.x * b.x + a.y * b.y;
        }

        /// <summary>
        /// t is not clamped. From (0,0) to (4,2), t 0.5 gives (2,1), and t 2 extrapolates to (8,4).
        /// </summary>
        public static GridVector Lerp(GridVector from, GridVector to, float t)
        {
            return new GridVector(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t);
        }

        /// <summary>
        /// The instance form takes t first, unlike the static Lerp.
        /// </summary>
        public GridVector Lerp(float t, GridVector to)
        {
            return Lerp(this, to, t);
        }

        public float Distance(GridVector other)
        {
            return (other - this).Magnitude();
        }

        public float SquareDistance(GridVector other)
        {
            // Skips the square root. This is enough when comparing distances against each other or
            // against a squared radius.
            return (other - this).SquareMagnitude();
        }

        public float Magnitude()
        {
            return (float)Math.Sqrt(SquareMagnitude());
        }

        public float SquareMagnitude()
        {
            return x * x + y * y;
        }

        /// <summary>
        /// The unit vector in this direction, or zero for the zero vector.
        /// </summary>
        public GridVector Normalised()
        {
            float magnitude = Magnitude();
            // (3,4) has magnitude 5 and becomes (0.6,0.8). The check avoids dividing zero by zero.
            return magnitude > 0 ? this / magnitude : zero;
        }

        public GridVector Swapped()
        {
            return new GridVector(y, x);
        }

        /// <summary>
        /// This vector turned a quarter counter-clockwise.
        /// </summary>
        public GridVector CCW90()
        {
            // (1,0) becomes (0,1), and (0,1) becomes (-1,0).
            return new GridVector(-y, x);
        }

        /// <summary>
        /// This position moved by up to half the given spread on each axis.
        /// </summary>
        public GridVector WithRandomOffset(float spreadX, float spreadY)
        {
            lock (random)
            {
                // NextDouble is in [0,1), so each offset lies in [-0.5, 0.5) times the spread. A
                // spread of 2 moves a coordinate by between -1 and just under 1.
                return new GridVector(x + ((float)random.NextDouble() - 0.5f) * spreadX, y + ((float)random.NextDouble() - 0.5f) * spreadY);
            }
        }

        public static GridVector operator +(GridVector a, GridVector b)
        {
            return new GridVector(a.x + b.x, a.y + b.y);
        }

        public static GridVector operator -(GridVector a, GridVector b)
        {
            return new GridVector(a.x - b.x, a.y - b.y);
        }

        public static GridVector operator -(GridVector a)
        {
            return new GridVector(-a.x, -a.y);
        }

        public static GridVector operator *(GridVector a, GridVector b)
        {
            // This is a per-axis product, not a dot product: (2,3)*(4,5) is (8,15). Use Dot for
            // the scalar.
            return new GridVector(a.x * b.x, a.y * b.y);
        }

        public static GridVector operator *(GridVector a, float f)
        {
            return new GridVector(a.x * f, a.y * f);
        }

        public static GridVector operator *(float f, GridVector a)
        {
            return new GridVector(a.x * f, a.y * f);
        }

        public static GridVector operator /(GridVector a, float f)
        {
            return new GridVector(a.x / f, a.y / f);
        }

        public static bool operator ==(GridVector a, GridVector b)
        {
            // The floats are compared exactly, so results that differ only by rounding are
            // unequal.
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(GridVector a, GridVector b)
        {
            return !(a == b);
        }

        public bool Equals(GridVector other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is GridVector other && this == other;
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR. The factor spreads x's hash so that swapped
            // coordinates such as (1,2) and (2,1) usually hash differently.
            return x.GetHashCode() * 397 ^ y.GetHashCode();
        }

        public override string ToString()
        {
            // String concatenation formats each float with the current culture.
            return x + "," + y;
        }
    }
}
