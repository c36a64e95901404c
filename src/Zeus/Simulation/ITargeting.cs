namespace Zeus.Simulation
{
    /// <summary>
    /// Provides unit AI based targeting for combatants.
    /// </summary>
    public interface ITargeting : ITickable
    {
        /// <summary>
        /// Navigation and ranged-combat targets are tracked separately by ID; the getters below
        /// look them up in the given state.
        /// </summary>
        int NavigationTargetID { get; }
        int RangedCombatTargetID { get; }
        GridVector CombatRange { get; }
        SimCombatant GetNavigationTarget(ZeusGameState state);
        SimCombatant GetRangedCombatTarget(ZeusGameState state);
    }
}
