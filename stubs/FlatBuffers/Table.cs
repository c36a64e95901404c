// Stand-in for the FlatBuffers 1.x C# runtime (Table): base class of the generated message tables; the vtable,
// vector and string lookups are handed on to Google.FlatBuffers.Table over the same buffer.
namespace FlatBuffers
{
    public abstract class Table
    {
        protected int bb_pos;
        protected ByteBuffer bb;

        private global::Google.FlatBuffers.Table Real { get { return new global::Google.FlatBuffers.Table(bb_pos, bb.Inner); } }

        // Offset of a field from the table start, or 0 when the field is absent.
        protected int __offset(int vtableOffset) { return Real.__offset(vtableOffset); }

        protected int __indirect(int offset) { return Real.__indirect(offset); }

        protected string __string(int offset) { return Real.__string(offset); }

        protected int __vector_len(int offset) { return Real.__vector_len(offset); }

        // Position of the first element of the vector held by the field at this offset.
        protected int __vector(int offset) { return Real.__vector(offset); }

        protected static bool __has_identifier(ByteBuffer bb, string ident)
        {
            return global::Google.FlatBuffers.Table.__has_identifier(bb.Inner, ident);
        }
    }
}
