namespace Zeus.Simulation
{
    /// <summary>
    /// The way a combatant attacks (melee, missiles, beams...), ticked with the combatant.
    /// </summary>
    public interface ICombat : ITickable
    {
        BonusValue DamageBonus { get; }

        bool IsFrozen { get; }

        bool IsWindingDown { get; set; }

        bool IsForcelyOverridden { get; set; }

        TagSet Whitelist { get; }

        TagSet Blacklist { get; }

        bool IsTargetInRange(ZeusGameState state);

        void StopForTicks(int ticksFrozen);
    }
}
