/*
 * Reads and writes a three-field FlatBuffers table that carries a faction, a health value and a
 * damage value. Writers use CreateUpdatePlayerHealth, or the Start/Add/End sequence followed by
 * Finish with the ZUPH identifier. Readers check that identifier, take the root, and read each
 * field, which yields 0 when the writer left it out.
 */
namespace Zeus.Messaging
{

using FlatBuffers;

public sealed class UpdatePlayerHealth : Table {
  public UpdatePlayerHealth() { }
  public static UpdatePlayerHealth GetRootAsUpdatePlayerHealth(ByteBuffer _bb) { return GetRootAsUpdatePlayerHealth(_bb, new UpdatePlayerHealth()); }
  public static UpdatePlayerHealth GetRootAsUpdatePlayerHealth(ByteBuffer _bb, UpdatePlayerHealth obj) { return (obj.__init(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public static bool UpdatePlayerHealthBufferHasIdentifier(ByteBuffer _bb) { return Table.__has_identifier(_bb, "ZUPH"); }
  public UpdatePlayerHealth __init(int _i, ByteBuffer _bb) { bb_pos = _i; bb = _bb; return this; }

  /// <summary>
  /// The faction is stored as one signed byte and cast back to the enum. An absent field reads as 0
  /// cast to Faction.
  /// </summary>
  public Faction Faction { get { int o = __offset(4); return (Faction)(o != 0 ? bb.GetSbyte(o + bb_pos) : (sbyte)0); } }
  public int Health { get { int o = __offset(6); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }
  public int Damage { get { int o = __offset(8); return o != 0 ? bb.GetInt(o + bb_pos) : (int)0; } }

  public static Offset<UpdatePlayerHealth> CreateUpdatePlayerHealth(FlatBufferBuilder builder,
      Faction faction = Faction.Unassigned,
      int health = 0,
      int damage = 0) {
    builder.StartObject(3);
    // Adding the two 4-byte ints before the 1-byte faction keeps padding out from between them.
    // The slots still come from the index that each Add passes.
    UpdatePlayerHealth.AddDamage(builder, damage);
    UpdatePlayerHealth.AddHealth(builder, health);
    UpdatePlayerHealth.AddFaction(builder, faction);
    return UpdatePlayerHealth.EndUpdatePlayerHealth(builder);
  }

  public static void StartUpdatePlayerHealth(FlatBufferBuilder builder) { builder.StartObject(3); }
  public static void AddFaction(FlatBufferBuilder builder, Faction faction) { builder.AddSbyte(0, (sbyte)faction, 0); }
  public static void AddHealth(FlatBufferBuilder builder, int health) { builder.AddInt(1, health, 0); }
  public static void AddDamage(FlatBufferBuilder builder, int damage) { builder.AddInt(2, damage, 0); }
  public static Offset<UpdatePlayerHealth> EndUpdatePlayerHealth(FlatBufferBuilder builder) {
    int o = builder.EndObject();
    return new Offset<UpdatePlayerHealth>(o);
  }
  public static void FinishUpdatePlayerHealthBuffer(FlatBufferBuilder builder, Offset<UpdatePlayerHealth> offset) { builder.Finish(offset.Value, "ZUPH"); }
};


}
