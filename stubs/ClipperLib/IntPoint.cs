// Stand-in for ClipperLib's IntPoint (Angus Johnson's Clipper 6, as shipped for Unity in namespace ClipperLibUnity):
// an integer polygon vertex. The clipping itself is done by the NuGet package Clipper2 (see Clipper.cs).
namespace ClipperLibUnity
{
    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public IntPoint(double x, double y)
        {
            X = (long)x;
            Y = (long)y;
        }

        public void Set(long x, long y)
        {
            X = x;
            Y = y;
        }

        public static bool operator ==(IntPoint a, IntPoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(IntPoint a, IntPoint b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is IntPoint && this == (IntPoint)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return "(" + X + ", " + Y + ")";
        }
    }
}
