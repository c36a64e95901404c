// Stand-in for ClipperLib's Clipper class (Clipper 6, namespace ClipperLibUnity), as UIClipper calls it.
// The polygon clipping is done by the NuGet package Clipper2 (Clipper2Lib.Clipper64).
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLibUnity
{
    public class Clipper
    {
        private readonly Paths64 subjects = new Paths64();
        private readonly Paths64 clips = new Paths64();
        private readonly Paths64 openSubjects = new Paths64();

        public void Clear()
        {
            subjects.Clear();
            clips.Clear();
            openSubjects.Clear();
        }

        public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
        {
            if (path == null || path.Count < (closed ? 3 : 2))
            {
                return false;
            }
            Path64 converted = ToPath64(path);
            if (polyType == PolyType.ptClip)
            {
                if (!closed)
                {
                    // An open clip path is refused with false here, whereas Clipper 6 throws a
                    // ClipperException because open paths must be subjects.
                    return false;
                }
                clips.Add(converted);
            }
            else if (closed)
            {
                subjects.Add(converted);
            }
            else
            {
                openSubjects.Add(converted);
            }
            return true;
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            solution.Clear();
            var clipper = new Clipper64();
            if (subjects.Count > 0)
            {
                clipper.AddSubject(subjects);
            }
            if (openSubjects.Count > 0)
            {
                clipper.AddOpenSubject(openSubjects);
            }
            if (clips.Count > 0)
            {
                clipper.AddClip(clips);
            }
            var closedResult = new Paths64();
            var openResult = new Paths64();
            // clipFillType is ignored here and the subject fill rule applies to both, whereas
            // Clipper 6 fills clip paths by clipFillType.
            if (!clipper.Execute(ToClipType(clipType), ToFillRule(subjFillType), closedResult, openResult))
            {
                return false;
            }
            // Clipped open paths are dropped here, whereas Clipper 6 throws when open subjects are
            // executed into a path list instead of a PolyTree.
            foreach (Path64 path in closedResult)
            {
                solution.Add(FromPath64(path));
            }
            return true;
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution)
        {
            return Execute(clipType, solution, PolyFillType.pftEvenOdd, PolyFillType.pftEvenOdd);
        }

        /// <summary>0 when the point is outside, +1 inside, -1 on the polygon's edge.</summary>
        public static int PointInPolygon(IntPoint pt, List<IntPoint> path)
        {
            if (path == null || path.Count < 3)
            {
                return 0;
            }
            switch (Clipper2Lib.Clipper.PointInPolygon(new Point64(pt.X, pt.Y), ToPath64(path)))
            {
                case PointInPolygonResult.IsInside:
                    return 1;
                case PointInPolygonResult.IsOn:
                    return -1;
                default:
                    return 0;
            }
        }

        public static double Area(List<IntPoint> path)
        {
            return Clipper2Lib.Clipper.Area(ToPath64(path));
        }

        public static bool Orientation(List<IntPoint> path)
        {
            return Area(path) >= 0;
        }

        private static Path64 ToPath64(List<IntPoint> path)
        {
            var result = new Path64(path.Count);
            for (int i = 0; i < path.Count; i++)
            {
                result.Add(new Point64(path[i].X, path[i].Y));
            }
            return result;
        }

        private static List<IntPoint> FromPath64(Path64 path)
        {
            var result = new List<IntPoint>(path.Count);
            for (int i = 0; i < path.Count; i++)
            {
                result.Add(new IntPoint(path[i].X, path[i].Y));
            }
            return result;
        }

        private static Clipper2Lib.ClipType ToClipType(ClipType clipType)
        {
            switch (clipType)
            {
                case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
                case ClipType.ctDifference: return Clipper2Lib.ClipType.Difference;
                case ClipType.ctXor: return Clipper2Lib.ClipType.Xor;
                default: return Clipper2Lib.ClipType.Intersection;
            }
        }

        private static FillRule ToFillRule(PolyFillType fillType)
        {
            switch (fillType)
            {
                case PolyFillType.pftNonZero: return FillRule.NonZero;
                case PolyFillType.pftPositive: return FillRule.Positive;
                case PolyFillType.pftNegative: return FillRule.Negative;
                default: return FillRule.EvenOdd;
            }
        }
    }
}
