/*
 * Owns the collision bodies of one entity, keyed by ids from a per-instance counter that starts at
 * 1. It reports mass, immovability and collision layer from the entity's SolidBodyData, or from
 * settable fallbacks when that data is absent. One body may be the solid body; the constructor
 * creates it when the data has a layer other than None. Each body is given a callback to the
 * parent's position instead of a fixed value.
 */
using System.Collections.Generic;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation.Components.Collision
{
    public class CollisionComponent
    {
        public Dictionary<int, CollisionBody> Colliders { get; private set; }
        /// <summary>
        /// Ids are pre-incremented from 0, so no collider ever gets 0 and the value can mean no
        /// solid body.
        /// </summary>
        public const int NoRigidBodyIndex = 0;

        private int nextColliderId;
        private int solidBodyId;
        private readonly SolidBodyData solidBodyData;
        
        public ICollisionEntity Parent { get; private set; }
        public float FallbackMass { get; set; }

        public CollisionComponent(ICollisionEntity parent, CombatantData data)
        {
            Colliders = new Dictionary<int, CollisionBody>();
            solidBodyData = data.SolidBodyData;

            Parent = parent;

            if (data.SolidBodyData != null
                && data.SolidBodyData.CollisionLayer != CollisionResolver.CollisionLayer.None)
            {
                // The solid body is sized by the combatant's Radius and is always an ellipse.
                AddSolidBodyCollider(data.Radius, ColliderShapeType.Ellipse);
            }
        }

        public bool IsImmovable
        {
            get
            {
                return solidBodyData == null ? false : solidBodyData.IsImmovable;
            }
        }

        public float Mass
        {
            get { return solidBodyData == null ? FallbackMass : solidBodyData.Mass; }
        }

        public int SolidBodyId
        {
            get { return solidBodyId; }
        }

        public CollisionResolver.CollisionLayer FallbackCollisionLayer { get; set; }

        public CollisionResolver.CollisionLayer CollisionLayer
        {
            get
            {
                // IsOverridingLayerToNone wins over both the data layer and the fallback layer.
                return IsOverridingLayerToNone 
                    ? CollisionResolver.CollisionLayer.None 
                    : (solidBodyData == null ? FallbackCollisionLayer : solidBodyData.CollisionLayer);
            }
        }

        public bool IsOverridingLayerToNone { get; set; }

        public int AddCollider(GridVector size, ColliderShapeType shape)
        {
            nextColliderId++;
            Colliders.Add(nextColliderId, new CollisionBody(shape, size, () => Parent.GetSimPosition()));
            return nextColliderId;
        }

        public int AddCollider(GridVector size, ColliderShapeType shape, GridVector knockBackSize)
        {
            nextColliderId++;
            Colliders.Add(nextColliderId, new CollisionBody(shape, size, () => Parent.GetSimPosition(), knockBackSize));
            return nextColliderId;
        }

        /// <summary>
        /// Unknown ids are ignored here and in EnableCollider, and GetColliderBody returns null for
        /// them.
        /// </summary>
        public void DisableCollider(int colliderId)
        {
            if (Colliders.ContainsKey(colliderId))
            {
                Colliders[colliderId].IsEnabled = false;
            }
        }

        public void EnableCollider(int colliderId)
        {
            if (Colliders.ContainsKey(colliderId))
            {
                Colliders[colliderId].IsEnabled = true;
            }
        }

        /// <summary>
        /// Only the first call creates a body; later calls return the existing id and ignore size
        /// and shape.
        /// </summary>
        public int AddSolidBodyCollider(GridVector size, ColliderShapeType shape)
        {
            if (solidBodyId == NoRigidBodyIndex)
            {
                solidBodyId = AddCollider(size, shape);
            }

            return solidBodyId;
        }

        public CollisionBody GetColliderBody(int colliderId)
        {
            return Colliders.ContainsKey(colliderId) ? Colliders[colliderId] : null;
        }

        public CollisionBody GetSolidBody()
        {
            // Returns null when no solid body was ever created.
            return solidBodyId == NoRigidBodyIndex ? null : Colliders[solidBodyId];
        }
    }
}
