using UnityEngine;

namespace Zeus.Simulation
{
    /// <summary>
    /// Gives both a grid position and a Unity world position for the same combatant.
    /// </summary>
    public interface ISimCombatant
    {
        GridVector GetPosition();
        Vector3 GetWorldPosition();
        int Id { get; }
        CombatantData GetCombatantData();
    }
    
    public interface ICombatant
    {
        /// <summary>
        /// Retrieves the <see cref="SimCombatant"/> which represents an entity's behavior in the context of the simulation.
        /// </summary>
        /// <returns></returns>
        SimCombatant GetCombatant();
    }
    
    /// <summary>
    /// Pairs a tower's ID with its plot's ID, the two values OnTowerDeath passes on.
    /// </summary>
    public interface ISimTowerLite
    {
        int IdOfPlot {get;}
        int Id {get;}
    }
}
