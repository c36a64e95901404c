public partial class AdvertManager
{
    /// <summary>
    /// How a shown advert ended, as the int a PostAdvertHandler receives (the providers' own result order: failed,
    /// skipped, watched to the end).
    /// </summary>
    public enum AdvertResult
    {
        Failed = 0,
        Skipped = 1,
        Successful = 2
    }
}
