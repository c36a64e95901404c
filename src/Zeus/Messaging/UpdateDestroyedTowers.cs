/*
 * Reads and writes a FlatBuffers table whose single field is a vector of references to
 * TowerDestroyed tables. Every TowerDestroyed must be built and ended before the vector is built.
 * The vector must then be built before StartUpdateDestroyedTowers, because the builder cannot nest
 * objects. The reader walks the vector by index, up to TowersLength.
 */
namespace Zeus.Messaging
{

using FlatBuffers;

public sealed class UpdateDestroyedTowers : Table {
  public UpdateDestroyedTowers() { }
  public static UpdateDestroyedTowers GetRootAsUpdateDestroyedTowers(ByteBuffer _bb) { return GetRootAsUpdateDestroyedTowers(_bb, new UpdateDestroyedTowers()); }
  public static UpdateDestroyedTowers GetRootAsUpdateDestroyedTowers(ByteBuffer _bb, UpdateDestroyedTowers obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool UpdateDestroyedTowersBufferHasIdentifier(ByteBuffer _bb) { return Table.__has_identifier(_bb, "ZUDT"); }
  public UpdateDestroyedTowers __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public TowerDestroyed GetTowers(int j) { return GetTowers(new TowerDestroyed(), j); }
  /// <summary>
  /// Vector elements are 4-byte uoffsets, so element j sits j*4 bytes past the vector start (j=2
  /// gives 8), and __indirect follows that offset to the table. j must be below TowersLength, and a
  /// missing field yields null.
  /// </summary>
  public TowerDestroyed GetTowers(TowerDestroyed obj, int j) { int o = __offset(4); return o != 0 ? obj.__init(__indirect(__vector(o) + j * 4), bb) : null; }
  public int TowersLength { get { int o = __offset(4); return o != 0 ? __vector_len(o) : 0; } }

  public static Offset<UpdateDestroyedTowers> CreateUpdateDestroyedTowers(FlatBufferBuilder builder,
      VectorOffset towersOffset = default(VectorOffset)) {
    builder.StartObject(1);
    UpdateDestroyedTowers.AddTowers(builder, towersOffset);
    return UpdateDestroyedTowers.EndUpdateDestroyedTowers(builder);
  }

  public static void StartUpdateDestroyedTowers(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddTowers(FlatBufferBuilder builder, VectorOffset towersOffset) { builder.AddOffset(0, towersOffset.Value, 0); }
  /// <summary>
  /// The builder writes from back to front, so pushing from the last element down leaves data[0] at
  /// index 0. Each element is 4 bytes with 4-byte alignment.
  /// </summary>
  public static VectorOffset CreateTowersVector(FlatBufferBuilder builder, Offset<TowerDestroyed>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static void StartTowersVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<UpdateDestroyedTowers> EndUpdateDestroyedTowers(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdateDestroyedTowers>(o);
  }
  public static void FinishUpdateDestroyedTowersBuffer(FlatBufferBuilder builder, Offset<UpdateDestroyedTowers> offset) { builder.Finish(offset.Value, "ZUDT"); }
};


}
