/*
 * Reads and writes a FlatBuffers table that holds a hand and a card named Next. The hand is an
 * inline vector of CardData structs, and Next is one CardData struct stored inside the table.
 * Writers build the hand vector first, with StartHandVector, the structs and builder.EndVector.
 * They then call StartUpdatePlayerDeck and AddHand, write Next's struct, call AddNext, and finish
 * with End.
 */
namespace Zeus.Messaging
{

using FlatBuffers;

public sealed class UpdatePlayerDeck : Table {
  public UpdatePlayerDeck() { }
  public static UpdatePlayerDeck GetRootAsUpdatePlayerDeck(ByteBuffer _bb) { return GetRootAsUpdatePlayerDeck(_bb, new UpdatePlayerDeck()); }
  public static UpdatePlayerDeck GetRootAsUpdatePlayerDeck(ByteBuffer _bb, UpdatePlayerDeck obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool UpdatePlayerDeckBufferHasIdentifier(ByteBuffer _bb) { return Table.__has_identifier(_bb, "UPDS"); }
  public UpdatePlayerDeck __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public CardData GetHand(int j) { return GetHand(new CardData(), j); }
  /// <summary>
  /// Structs are stored inline with no indirection and take 8 bytes each, so element j starts j*8
  /// bytes into the vector; for example, j=3 starts at 24.
  /// </summary>
  public CardData GetHand(CardData obj, int j) { int o = __offset(4); return o != 0 ? obj.__init(__vector(o) + j * 8, bb) : null; }
  public int HandLength { get { int o = __offset(4); return o != 0 ? __vector_len(o) : 0; } }
  public CardData Next { get { return GetNext(new CardData()); } }
  public CardData GetNext(CardData obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }

  public static void StartUpdatePlayerDeck(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddHand(FlatBufferBuilder builder, VectorOffset handOffset) { builder.AddOffset(0, handOffset.Value, 0); }
  public static void StartHandVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 4); }
  /// <summary>
  /// AddStruct expects an inline struct, so the CardData must be written right before this call
  /// while the table is still open.
  /// </summary>
  public static void AddNext(FlatBufferBuilder builder, Offset<CardData> nextOffset) { builder.AddStruct(1, nextOffset.Value, 0); }
  public static Offset<UpdatePlayerDeck> EndUpdatePlayerDeck(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdatePlayerDeck>(o);
  }
  public static void FinishUpdatePlayerDeckBuffer(FlatBufferBuilder builder, Offset<UpdatePlayerDeck> offset) { builder.Finish(offset.Value, "UPDS"); }
};


}
