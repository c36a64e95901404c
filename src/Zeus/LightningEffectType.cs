namespace Zeus
{
    /// <summary>The path a lightning bolt follows from its origin to its destination.</summary>
    public enum LightningEffectType
    {
        Linear,
        Parabolic
    }
}
