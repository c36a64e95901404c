namespace Zeus.UI
{
    /// <summary>
    /// Atypical screen sizes can be implemented to this enum to allow selected screens to animate differently
    /// </summary>
    public enum AtypicalScreenTypes
    {
        /// <summary>
        /// none is 0, so it is the default when no atypical screen type is set.
        /// </summary>
        none,
        iPhoneX
    }
}
