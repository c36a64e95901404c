/*
 * Builds a body's main collider and knock-back collider from a shape type and sizes. Both
 * colliders share the same position delegate, so they move together. The body also carries its own
 * state: an enabled flag, a collide type and its own HitResults list.
 */
using System;
using System.Collections.Generic;

namespace Zeus.Simulation.Collision
{
    public class CollisionBody
    {
        #region Enums

        public enum CollideType
        {
            Default = 0,
            Blast = 1
        }

        #endregion

        #region Fields

        private readonly ColliderShape collider;
        private readonly ColliderShape knockBackCollider;

        #endregion

        #region Construction

        /// <summary>
        /// Passing a zero knock-back size yields a knock-back collider whose NotNull returns false.
        /// </summary>
        public CollisionBody(Zeus.Simulation.Collision.ColliderShapeType colliderShape, GridVector colliderSize, Func<GridVector> position)
            : this(colliderShape, colliderSize, position, GridVector.zero)
        {
        }

        public CollisionBody(ColliderShapeType colliderShape, GridVector colliderSize, Func<GridVector> position, GridVector knockBackSize)
        {
            ColliderShape = colliderShape;

            // Each body gets its own list, so hits recorded for one body never appear in
            // another's.
            HitResults = new List<CollisionResolver.HitInfo>();

            // Circle uses only the x of each size as its radius, Ellipse takes the vector as
            // radii, and Rectangle takes it as half extents. A shape type outside these three
            // cases leaves both colliders null.
            switch (colliderShape)
            {
                case ColliderShapeType.Circle:
                    this.collider = new Circle { Centre = position, Radius = colliderSize.x };
                    this.knockBackCollider = new Circle { Centre = position, Radius = knockBackSize.x };
                    break;
                case ColliderShapeType.Ellipse:
                    this.collider = new Ellipse { Centre = position, Radius = colliderSize };
                    this.knockBackCollider = new Ellipse { Centre = position, Radius = knockBackSize };
                    break;
                case ColliderShapeType.Rectangle:
                    this.collider = new Rectangle { Centre = position, HalfExtents = colliderSize };
                    this.knockBackCollider = new Rectangle { Centre = position, HalfExtents = knockBackSize };
                    break;
            }

            IsEnabled = true;

            CollisionType = CollideType.Default;
        }

        #endregion

        #region Properties

        public CollideType CollisionType { get; set; }

        public Zeus.Simulation.Collision.ColliderShapeType ColliderShape { get; private set; }

        public bool IsEnabled { get; set; }

        public List<CollisionResolver.HitInfo> HitResults { get; private set; }

        public ColliderShape Collider
        {
            get { return this.collider; }
        }

        public ColliderShape KnockBackCollider
        {
            get { return this.knockBackCollider; }
        }

        #endregion
    }
}
