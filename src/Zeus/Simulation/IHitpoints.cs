using System;

namespace Zeus.Simulation
{
    /// <summary>
    /// Allows combat entities to operate around hit points, dealing damage, and making each other disposed
    /// by doing so.
    /// </summary>
    public interface IHitpoints : IEquatable<IHitpoints>, ITickable
    {
        bool IsDead { get; }
        int GetCurrentHealth();
        int GetMaxHealth();

        int TakeDamage(ZeusGameState state, ICombatEventListener listener, int damage);
        /// <summary>
        /// The additive and multiplicative parts of a heal are passed as separate values.
        /// </summary>
        int Heal(ZeusGameState state, ICombatEventListener listener, int healAdd, int healMul);
        IHitpoints Set(IHitpoints oldValue);
        bool Kill(ZeusGameState state, ICombatEventListener listener);

        /// <summary>
        /// The return type is nullable, so callers must handle the case where there is no message.
        /// </summary>
        HitpointsChangedMessage? GetMessage();
    }
}
