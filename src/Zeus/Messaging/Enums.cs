using System.Diagnostics.CodeAnalysis;

namespace Zeus.Messaging
{
    /// <summary>
    /// Represents the type of bonus that is given through hero power.
    /// </summary>
    public enum BonusType : sbyte
    {
        MoveSpeed,
        Damage
    };

    public enum CollisionLayer : sbyte
    {
        None,
        Air,
        Ground,
        /// <summary>
        /// Air is 1 and Ground is 2, so All is 3, and None (0) matches neither layer.
        /// </summary>
        All = Air | Ground
    }

    public enum DeathContext : sbyte
    {
        Damage,
        DeathCounter
    }

    public enum DisconnectReason : sbyte
    {
        GameFinishedNormal
    }

    /// <summary>
    /// Team owning.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")] // Needs to match serialized representation.
    public enum Faction : sbyte
    {
        /// <summary>
        /// Unassigned is 0, so a default Faction value is the neutral one.
        /// </summary>
        Unassigned, // a faction not assigned to any player (neutral)
        Player1,
        Player2,
    }

    /// <summary>
    /// Represents the result of the game.
    /// </summary>
    public enum GameOverResult : sbyte
    {
        Faction1Wins,
        Faction2Wins,
        Draw
    }

    /// <summary>
    /// An effect which is layed over the map.
    /// </summary>
    public enum GroundEffectType : sbyte
    {
        None,
        /// <summary>
        /// IF DAMAGE BEING ADDED OR CHANGED IN DESIGN, IT WILL NEED TO BE UPDATED IN DESIGN VERIFICIATION
        /// TOOLING
        /// </summary>
        FireArrows,             
        PoisonArea,
        HealSpell,
        BoostSpell,
    }
}
