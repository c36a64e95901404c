// Stand-in for the FlatBuffers 1.x C# runtime (VectorOffset): the offset of a vector in a builder.
namespace FlatBuffers
{
    public struct VectorOffset
    {
        public int Value;

        public VectorOffset(int value) { Value = value; }
    }
}
