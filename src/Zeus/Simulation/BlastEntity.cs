using Zeus.Messaging;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Components.Collision;

namespace Zeus.Simulation
{
    /// <summary>
    /// The client's mirror of a blast (BlastManager.CreateBlast on the server): a single-tick collision entity that
    /// knocks the troops it touches back, so the client's collision pass pushes them as the server did.
    /// </summary>
    public class BlastEntity : ICollisionEntity
    {
        private readonly GridVector position;

        public BlastEntity(Faction faction, GridVector position, GridVector radius, GridVector knockBackRadius, float mass, CollisionResolver.CollisionLayer layer)
        {
            this.Faction = faction;
            this.position = position;

            Collision = new CollisionComponent(this, new CombatantData());
            int colliderId = Collision.AddCollider(radius, ColliderShapeType.Ellipse, knockBackRadius);
            Collision.GetColliderBody(colliderId).CollisionType = CollisionBody.CollideType.Blast;
            Collision.FallbackMass = mass;
            Collision.FallbackCollisionLayer = layer;
        }

        public CollisionComponent Collision { get; private set; }

        public float Mass => Collision.Mass;

        public Faction Faction { get; private set; }

        public void MoveFromExternalSource(GridVector displacement)
        {
        }

        public void ResolveFullSpeedAfterImmovableCollision()
        {
        }

        public GridVector GetSimPosition()
        {
            return position;
        }

        public GridVector GetMovementDirection()
        {
            return GridVector.zero;
        }
    }
}
