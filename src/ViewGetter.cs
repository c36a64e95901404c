using Zeus;

/// <summary>
/// Looks up the view of a combatant (troop, tower or castle) by its simulation id.
/// </summary>
public interface ViewGetter
{
    SimEmitterView TryGetEmitterView(int id);
}
