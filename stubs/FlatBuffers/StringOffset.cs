// Stand-in for the FlatBuffers 1.x C# runtime (StringOffset): the offset of a string in a builder.
namespace FlatBuffers
{
    public struct StringOffset
    {
        public int Value;

        public StringOffset(int value) { Value = value; }
    }
}
