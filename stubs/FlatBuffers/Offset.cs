// Stand-in for the FlatBuffers 1.x C# runtime (Offset<T>): a typed offset of a table or struct in a builder.
namespace FlatBuffers
{
    public struct Offset<T> where T : class
    {
        public int Value;

        public Offset(int value) { Value = value; }
    }
}
