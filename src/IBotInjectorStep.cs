/// <summary>
/// Supplies a card string and an integer position, both as read-only properties.
/// </summary>
public interface IBotInjectorStep
{
    string GetInjectedCard { get; }

    int GetCardPosition { get; }
}
