public enum CurrencyType
{
    GOLD,
    GEMS,
    // Names of other versions' callers
    Soft = GOLD,
    /// <summary>
    /// Aliases share values, so ToString may return any of the equal names.
    /// </summary>
    SOFT = GOLD,
    Hard = GEMS
}
