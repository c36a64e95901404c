/// <summary>
/// Advert source contract; a null placement ID is the default for both checking and showing.
/// </summary>
public interface IAdvertProvider
{
    string ProviderId { get; }

    bool CanShowAdd(string placementID = null);

    void Init();

    void ShowAdvert(string placementID = null, PostAdvertHandler del = null);
}
