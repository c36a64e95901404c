/*
 * Reads and writes a FlatBuffers table that holds two floats, one multiplier per player. Writers
 * call Start, the Add methods and End, then Finish, or use the one-call Create helper. Readers
 * call GetRootAs on a finished buffer and read the properties, and each property finds its field
 * through the table's vtable.
 */
namespace Zeus.Messaging
{

using FlatBuffers;

public sealed class TutorialElixirMultiplier : Table {
  public TutorialElixirMultiplier() { }
  public static TutorialElixirMultiplier GetRootAsTutorialElixirMultiplier(ByteBuffer _bb) { return GetRootAsTutorialElixirMultiplier(_bb, new TutorialElixirMultiplier()); }
  /// <summary>
  /// Reinitializes the instance it is given instead of allocating a new one. The root uoffset
  /// stored at Position is relative to Position, so adding the two gives the table start.
  /// </summary>
  public static TutorialElixirMultiplier GetRootAsTutorialElixirMultiplier(ByteBuffer _bb, TutorialElixirMultiplier obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool TutorialElixirMultiplierBufferHasIdentifier(ByteBuffer _bb) { return Table.__has_identifier(_bb, "ZTEM"); }
  public TutorialElixirMultiplier __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// __offset returns 0 when the vtable has no slot for the field, which happens when the writer
  /// left the value at its 0.0 default, so the getter then falls back to 0.0.
  /// </summary>
  public float Player1Multiplier { get { int o = __offset(4); return o != 0 ? bb.GetFloat(o + bb_pos) : (float)0.0f; } }
  public float Player2Multiplier { get { int o = __offset(6); return o != 0 ? bb.GetFloat(o + bb_pos) : (float)0.0f; } }

  public static Offset<TutorialElixirMultiplier> CreateTutorialElixirMultiplier(FlatBufferBuilder builder,
      float player1Multiplier = 0.0f,
      float player2Multiplier = 0.0f) {
    builder.StartObject(2);
    // Each slot number comes from the first argument of its Add method, so adding player 2 before
    // player 1 does not swap the values.
    TutorialElixirMultiplier.AddPlayer2Multiplier(builder, player2Multiplier);
    TutorialElixirMultiplier.AddPlayer1Multiplier(builder, player1Multiplier);
    return TutorialElixirMultiplier.EndTutorialElixirMultiplier(builder);
  }

  public static void StartTutorialElixirMultiplier(FlatBufferBuilder builder) { builder.StartObject(2); }
  public static void AddPlayer1Multiplier(FlatBufferBuilder builder, float player1Multiplier) { builder.AddFloat(0, player1Multiplier, 0.0); }
  public static void AddPlayer2Multiplier(FlatBufferBuilder builder, float player2Multiplier) { builder.AddFloat(1, player2Multiplier, 0.0); }
  public static Offset<TutorialElixirMultiplier> EndTutorialElixirMultiplier(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<TutorialElixirMultiplier>(o);
  }
  /// <summary>
  /// Writes the ZTEM identifier that TutorialElixirMultiplierBufferHasIdentifier checks.
  /// </summary>
  public static void FinishTutorialElixirMultiplierBuffer(FlatBufferBuilder builder, Offset<TutorialElixirMultiplier> offset) { builder.Finish(offset.Value, "ZTEM"); }
};


}
