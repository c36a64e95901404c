// Stand-in for ClipperLib's enums (Clipper 6, namespace ClipperLibUnity), mapped onto Clipper2 by Clipper.cs.
namespace ClipperLibUnity
{
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor }

    public enum PolyType { ptSubject, ptClip }

    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative }
}
