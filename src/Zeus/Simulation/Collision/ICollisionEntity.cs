/*
 * Declares what collision resolution needs from an entity: its collision component, position,
 * movement direction, mass and faction, plus calls to displace it and to restore full speed after
 * immovable contact.
 */
using Zeus.Messaging;
using Zeus.Simulation.Components.Collision;

namespace Zeus.Simulation.Collision
{
    /// <summary>
    /// An entity which takes part in collision resolution.
    /// </summary>
    public interface ICollisionEntity
    {
        CollisionComponent Collision { get; }
        void MoveFromExternalSource(GridVector displacement);
        void ResolveFullSpeedAfterImmovableCollision();
        GridVector GetSimPosition();
        GridVector GetMovementDirection();
        float Mass { get; }
        Faction Faction { get; }
    }
}
