/*
 * Defines three FlatBuffers tables used as game messages: two player scores, a combatant's id,
 * position and target id, and a tick count. Each type works both ways. The static
 * Start/Add/End/Finish methods write a table into a FlatBufferBuilder, while GetRootAs and the
 * property getters read one straight from a ByteBuffer. Finish writes the root offset together
 * with a four-character identifier, and the matching BufferHasIdentifier check lets a receiver
 * confirm which table a buffer holds before reading it. A reader instance keeps only a buffer
 * reference and a position, so __init can point one object at another buffer.
 */
namespace Zeus.Messaging
{

using global::System;
using global::FlatBuffers;

public sealed class UpdatePlayerScores : Table {
  public static UpdatePlayerScores GetRootAsUpdatePlayerScores(ByteBuffer _bb) { return GetRootAsUpdatePlayerScores(_bb, new UpdatePlayerScores()); }
  /// <summary>
  /// The first int at the buffer's position is the root table's offset relative to that position.
  /// Adding the two gives the absolute table start, which is stored in bb_pos. Passing an existing
  /// obj reuses it instead of allocating a new one.
  /// </summary>
  public static UpdatePlayerScores GetRootAsUpdatePlayerScores(ByteBuffer _bb, UpdatePlayerScores obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool UpdatePlayerScoresBufferHasIdentifier(ByteBuffer _bb) { return Table.__has_identifier(_bb, "ZUPS"); }
  public UpdatePlayerScores __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// __offset(4) looks up the first field's slot in the table's vtable and returns 0 when the field
  /// was not written. The getter then falls back to 0, matching the default used when writing.
  /// </summary>
  public int Player1Score { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Player2Score { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static Offset<UpdatePlayerScores> CreateUpdatePlayerScores(FlatBufferBuilder builder,
      int player1Score = 0,
      int player2Score = 0) {
    // Both fields are added between StartObject(2) and EndObject. Each Add names its slot index,
    // so the order of these calls changes only the byte layout, not which property reads the
    // value.
    builder.StartObject(2);
    UpdatePlayerScores.AddPlayer2Score(builder, player2Score);
    UpdatePlayerScores.AddPlayer1Score(builder, player1Score);
    return UpdatePlayerScores.EndUpdatePlayerScores(builder);
  }

  public static void StartUpdatePlayerScores(FlatBufferBuilder builder) { builder.StartObject(2); }
  /// <summary>
  /// The last argument is the default value. FlatBuffers skips writing an int equal to it, so a
  /// score of 0 takes no space and reads back as 0 through the getter's fallback.
  /// </summary>
  public static void AddPlayer1Score(FlatBufferBuilder builder, int player1Score) { builder.AddInt(0, player1Score, 0); }
  public static void AddPlayer2Score(FlatBufferBuilder builder, int player2Score) { builder.AddInt(1, player2Score, 0); }
  public static Offset<UpdatePlayerScores> EndUpdatePlayerScores(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdatePlayerScores>(o);
  }
  /// <summary>
  /// Finish must follow End. It records the table as the buffer root and writes the identifier that
  /// UpdatePlayerScoresBufferHasIdentifier tests for.
  /// </summary>
  public static void FinishUpdatePlayerScoresBuffer(FlatBufferBuilder builder, Offset<UpdatePlayerScores> offset) { builder.Finish(offset.Value, "ZUPS"); }
};

public sealed class UpdateTargetCombatant : Table {
  public static UpdateTargetCombatant GetRootAsUpdateTargetCombatant(ByteBuffer _bb) { return GetRootAsUpdateTargetCombatant(_bb, new UpdateTargetCombatant()); }
  public static UpdateTargetCombatant GetRootAsUpdateTargetCombatant(ByteBuffer _bb, UpdateTargetCombatant obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool UpdateTargetCombatantBufferHasIdentifier(ByteBuffer _bb) { return Table.__has_identifier(_bb, "ZUTC"); }
  public UpdateTargetCombatant __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  public int Id { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  /// <summary>
  /// Each read of Position allocates a new GridVector. Callers that read it repeatedly can pass
  /// their own object to GetPosition instead.
  /// </summary>
  public GridVector Position { get { return GetPosition(new GridVector()); } }
  /// <summary>
  /// Unlike the int fields, an absent position yields null rather than a default value, so callers
  /// need a null check.
  /// </summary>
  public GridVector GetPosition(GridVector obj) { int o = __offset(6); return o != 0 ? obj.__init(o + bb_pos, bb) : null; }
  public int TargetId { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  /// <summary>
  /// This table has no Create helper, so writers call Start, the three Add methods and End
  /// themselves.
  /// </summary>
  public static void StartUpdateTargetCombatant(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddId(FlatBufferBuilder builder, int id) { builder.AddInt(0, id, 0); }
  /// <summary>
  /// AddStruct stores the struct inline in the table. FlatBuffers requires that struct to be the
  /// last thing written to the builder when this is called.
  /// </summary>
  public static void AddPosition(FlatBufferBuilder builder, Offset<GridVector> positionOffset) { builder.AddStruct(1, positionOffset.Value, 0); }
  public static void AddTargetId(FlatBufferBuilder builder, int targetId) { builder.AddInt(2, targetId, 0); }
  public static Offset<UpdateTargetCombatant> EndUpdateTargetCombatant(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdateTargetCombatant>(o);
  }
  public static void FinishUpdateTargetCombatantBuffer(FlatBufferBuilder builder, Offset<UpdateTargetCombatant> offset) { builder.Finish(offset.Value, "ZUTC"); }
};

public sealed class UpdateTicksPassed : Table {
  public static UpdateTicksPassed GetRootAsUpdateTicksPassed(ByteBuffer _bb) { return GetRootAsUpdateTicksPassed(_bb, new UpdateTicksPassed()); }
  public static UpdateTicksPassed GetRootAsUpdateTicksPassed(ByteBuffer _bb, UpdateTicksPassed obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool UpdateTicksPassedBufferHasIdentifier(ByteBuffer _bb) { return Table.__has_identifier(_bb, "ZUTP"); }
  public UpdateTicksPassed __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// Reads 0 both when the tick count was 0 and when the field is absent; the two cases cannot be
  /// told apart.
  /// </summary>
  public int Ticks { get { int o = __offset(4); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static Offset<UpdateTicksPassed> CreateUpdateTicksPassed(FlatBufferBuilder builder,
      int ticks = 0) {
    builder.StartObject(1);
    UpdateTicksPassed.AddTicks(builder, ticks);
    return UpdateTicksPassed.EndUpdateTicksPassed(builder);
  }

  public static void StartUpdateTicksPassed(FlatBufferBuilder builder) { builder.StartObject(1); }
  public static void AddTicks(FlatBufferBuilder builder, int ticks) { builder.AddInt(0, ticks, 0); }
  public static Offset<UpdateTicksPassed> EndUpdateTicksPassed(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdateTicksPassed>(o);
  }
  /// <summary>
  /// The identifier differs from those of the other two tables, which lets the HasIdentifier checks
  /// separate the three message types.
  /// </summary>
  public static void FinishUpdateTicksPassedBuffer(FlatBufferBuilder builder, Offset<UpdateTicksPassed> offset) { builder.Finish(offset.Value, "ZUTP"); }
};


}
