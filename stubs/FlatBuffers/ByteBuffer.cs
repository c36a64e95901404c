// Stand-in for the FlatBuffers 1.x C# runtime (ByteBuffer): a byte array read little-endian at absolute
// positions; the reading is handed on to Google.FlatBuffers.ByteBuffer over the same array.
namespace FlatBuffers
{
    public class ByteBuffer
    {
        private readonly byte[] data;

        internal readonly global::Google.FlatBuffers.ByteBuffer Inner;

        public ByteBuffer(byte[] buffer)
        {
            data = buffer;
            Inner = new global::Google.FlatBuffers.ByteBuffer(buffer);
        }

        public byte[] Data { get { return data; } }

        public int Position
        {
            get { return Inner.Position; }
            set { Inner.Position = value; }
        }

        public byte Get(int index) { return Inner.Get(index); }
        public sbyte GetSbyte(int index) { return Inner.GetSbyte(index); }
        public short GetShort(int index) { return Inner.GetShort(index); }
        public ushort GetUshort(int index) { return Inner.GetUshort(index); }
        public int GetInt(int index) { return Inner.GetInt(index); }
        public uint GetUint(int index) { return Inner.GetUint(index); }
        public long GetLong(int index) { return Inner.GetLong(index); }
        public float GetFloat(int index) { return Inner.GetFloat(index); }
    }
}
