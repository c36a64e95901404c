// Stand-in for the FlatBuffers 1.x C# runtime (Struct): base class of the generated struct readers
// (fixed-size inline data read from bb at bb_pos).
namespace FlatBuffers
{
    public abstract class Struct
    {
        protected int bb_pos;
        protected ByteBuffer bb;
    }
}
