// Stand-in for the FlatBuffers 1.x C# runtime (FlatBufferBuilder): builds a buffer back to front under the 1.x
// names (StartObject/EndObject...); the encoding is handed on to Google.FlatBuffers.FlatBufferBuilder.
namespace FlatBuffers
{
    public class FlatBufferBuilder
    {
        private readonly global::Google.FlatBuffers.FlatBufferBuilder real;

        public FlatBufferBuilder(int initialSize)
        {
            real = new global::Google.FlatBuffers.FlatBufferBuilder(initialSize);
        }

        // Bytes written so far, counted from the end of the buffer.
        public int Offset { get { return real.Offset; } }

        public void Prep(int size, int additionalBytes) { real.Prep(size, additionalBytes); }

        // Raw writes (struct fields, written last field first after a Prep).
        public void PutBool(bool x) { real.PutBool(x); }
        public void PutSbyte(sbyte x) { real.PutSbyte(x); }
        public void PutByte(byte x) { real.PutByte(x); }
        public void PutShort(short x) { real.PutShort(x); }
        public void PutInt(int x) { real.PutInt(x); }
        public void PutFloat(float x) { real.PutFloat(x); }

        // Aligned writes (vector elements, added last element first).
        public void AddBool(bool x) { real.AddBool(x); }
        public void AddSbyte(sbyte x) { real.AddSbyte(x); }
        public void AddByte(byte x) { real.AddByte(x); }
        public void AddShort(short x) { real.AddShort(x); }
        public void AddInt(int x) { real.AddInt(x); }
        public void AddUint(uint x) { real.AddUint(x); }
        public void AddLong(long x) { real.AddLong(x); }
        public void AddFloat(float x) { real.AddFloat(x); }
        public void AddOffset(int off) { real.AddOffset(off); }

        public void StartVector(int elemSize, int count, int alignment) { real.StartVector(elemSize, count, alignment); }

        public VectorOffset EndVector() { return new VectorOffset(real.EndVector().Value); }

        public StringOffset CreateString(string s) { return new StringOffset(real.CreateString(s).Value); }

        public void StartObject(int numfields) { real.StartTable(numfields); }

        public int EndObject() { return real.EndTable(); }

        // Table fields: field slot o, value x, left out when x equals the schema default d.
        public void AddBool(int o, bool x, bool d) { real.AddBool(o, x, d); }
        public void AddSbyte(int o, sbyte x, int d) { real.AddSbyte(o, x, (sbyte)d); }
        public void AddByte(int o, byte x, int d) { real.AddByte(o, x, (byte)d); }
        public void AddShort(int o, short x, int d) { real.AddShort(o, x, d); }
        public void AddInt(int o, int x, int d) { real.AddInt(o, x, d); }
        public void AddUint(int o, uint x, uint d) { real.AddUint(o, x, d); }
        public void AddLong(int o, long x, long d) { real.AddLong(o, x, d); }
        public void AddFloat(int o, float x, double d) { real.AddFloat(o, x, d); }
        public void AddOffset(int o, int x, int d) { real.AddOffset(o, x, d); }
        public void AddStruct(int o, int x, int d) { real.AddStruct(o, x, d); }

        public void Finish(int rootTable) { real.Finish(rootTable); }

        public void Finish(int rootTable, string fileIdentifier) { real.Finish(rootTable, fileIdentifier); }

        // The finished buffer, from its start to the end.
        public byte[] SizedByteArray() { return real.SizedByteArray(); }
    }
}
