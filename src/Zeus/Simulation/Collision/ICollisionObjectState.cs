using System.Collections.Generic;

namespace Zeus.Simulation.Collision
{
    /// <summary>
    /// Holds the entities which are checked against each other for collisions.
    /// </summary>
    public interface ICollisionObjectState
    {
        /// <summary>
        /// Movable and immovable entities are kept in separate mutable lists that callers can
        /// change in place.
        /// </summary>
        List<ICollisionEntity> MovableCollisionCombatants { get; }
        List<ICollisionEntity> ImmovableCollisionCombatants { get; }
    }
}
