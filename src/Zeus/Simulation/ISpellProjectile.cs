using Zeus.Messaging;

namespace Zeus.Simulation
{
    /// <summary>
    /// A targeted spell travelling from its origin to its target position.
    /// </summary>
    public interface ISpellProjectile
    {
        int ID { get; }
        /// <summary>
        /// Both counts are in simulation ticks.
        /// </summary>
        int TotalTicks { get; }
        int TicksLeft { get; }
        GridVector OriginPosition { get; }
        GridVector TargetPosition { get; }
        float ChargeDuration { get; }
        GridVector EffectArea { get; }
        Faction Faction { get; }
        SpellProjectileType ProjectileType { get; }
        /// <summary>
        /// SpellId is separate from ID, matching the separate id and spellId parameters of
        /// OnTargetedSpellCast.
        /// </summary>
        int SpellId { get; }
        int Cost { get; }
    }
}
