/*
 * Declares a callback for damage taken and an action run on death, both handed the event listener.
 */
namespace Zeus.Simulation
{
    public interface IDamageListener
    {
        void OnDamageTaken(ICombatEventListener listener, int damage);
    }
    
    public interface IDeathAction
    {
        void Perform(ICombatEventListener listener, ZeusGameState state);
    }
}
