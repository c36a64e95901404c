/// <summary>
/// Called when an advert has been shown: the result as an int (AdvertManager.AdvertResult) and the provider's id.
/// </summary>
public delegate void PostAdvertHandler(int result, string adProvider);
