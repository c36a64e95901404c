/*
 * Resolves overlaps between combatants in two phases that share the HitResults lists stored on
 * each CollisionBody. DetectCollisions must run first. It clears every movable collider's list,
 * tests each unordered pair of movable combatants once and records a mirrored hit on both bodies.
 * UpdatePositionsOfCollidedCombatants then reads those lists to split pushes by mass. It tests
 * solid bodies against immovable combatants afresh, and finally pushes ellipse solid bodies back
 * inside a fixed box. Collides dispatches on the two shape types to CollisionSolver, and
 * CorrectToAvoidDeadlock turns a push that points straight against the movement into a sideways
 * one.
 */
using System.Collections.Generic;

using log4net;


namespace Zeus.Simulation.Collision
{
    public static class CollisionResolver
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CollisionResolver));

        // Where we're considered to be stuck
        private const float DeadlockThreshold = 0.9f; // Close to 1.0 normalized vectors dot gives the cosine of the angle between them

        /// <summary>
        /// The box used by UpdatePositionsFromOutOfBounds spans x from 100 to 900 and y from 0 to
        /// 480, with the bottom edge at the smaller y.
        /// </summary>
        private static readonly GridVector bottomLeftBound = new GridVector(100, 0);
        private static readonly GridVector topRightBound = new GridVector(900, 480);

        /// <summary>
        /// Colliders of the same combatant are never tested against each other, and immovable
        /// combatants are left to UpdatePositionsFromImmovableBodies.
        /// </summary>
        public static void DetectCollisions(ICollisionObjectState state)
        {
            // Every list is cleared before any pair is tested, enabled or not, because each hit is
            // written to both bodies. Clearing inside the pair loop would wipe hits already given
            // to combatants at later indices.
            foreach (ICollisionEntity combatant in state.MovableCollisionCombatants)
            {
                foreach (KeyValuePair<int, CollisionBody> cp in combatant.Collision.Colliders)
                {
                    cp.Value.HitResults.Clear();
                }
            }

            // Starting j at i + 1 visits each unordered pair once, and the mirrored hit gives the
            // second combatant its own copy of the contact. Testing (j, i) as well would record
            // every contact twice. len is read once, so the list must not change size during the
            // pass.
            for (int i = 0, len = state.MovableCollisionCombatants.Count; i < len; ++i)
            {
                ICollisionEntity thisCombatant = state.MovableCollisionCombatants[i];
                foreach (KeyValuePair<int, CollisionBody> cp in thisCombatant.Collision.Colliders)
                {
                    int thisColliderId = cp.Key;
                    CollisionBody thisColliderBody = cp.Value;

                    if (!thisColliderBody.IsEnabled)
                    {
                        continue;
                    }

                    // Start at i + 1 for movable/movable collisions
                    for (int j = i + 1; j < len; ++j)
                    {
                        ICollisionEntity otherCombatant = state.MovableCollisionCombatants[j];
                        foreach (KeyValuePair<int, CollisionBody> otherCp in otherCombatant.Collision.Colliders)
                        {
                            int otherColliderId = otherCp.Key;
                            CollisionBody otherColliderBody = otherCp.Value;

                            if (!otherColliderBody.IsEnabled)
                            {
                                continue;
                            }

                            CollisionSolver.CollisionInfo result;
                            // The other body receives the same overlap with the normal negated, so
                            // each list describes the contact from its own side. Shape pairs that
                            // Collides does not handle, such as ellipse with circle, never produce
                            // a hit.
                            if (Collides(thisColliderBody, otherColliderBody, out result))
                            {
                                HitInfo hit = new HitInfo { CollisionResult = result, Combatant = otherCombatant, ColliderId = otherColliderId };
                                CollisionSolver.CollisionInfo inverseResult =
                                    new CollisionSolver.CollisionInfo { Normal = -result.Normal, Overlap = result.Overlap };
                                HitInfo inverseHit = new HitInfo { CollisionResult = inverseResult, Combatant = thisCombatant, ColliderId = thisColliderId };
                                thisColliderBody.HitResults.Add(hit);
                                otherColliderBody.HitResults.Add(inverseHit);
                            }
                        }
                    }
                }
            }
        }

        //This is called every move due to the constant velocity adjusting, even if there's no collisions
        public static void UpdatePositionsOfCollidedCombatants(ICollisionObjectState state)
        {
            // The order matters. The movable phase reads the HitResults recorded by
            // DetectCollisions, and the immovable phase then tests the positions that phase
            // produced. The bounds phase runs last, so a body pushed out of the box by the earlier
            // phases is put back inside before the move ends.
            UpdatePositionsFromMovableBodies(state.MovableCollisionCombatants);
            UpdatePositionsFromImmovableBodies(state.MovableCollisionCombatants, state.ImmovableCollisionCombatants);
            UpdatePositionsFromOutOfBounds(state.MovableCollisionCombatants);
        }

        /// <summary>
        /// Only ellipse solid bodies are held in the box. IsEllipseInBounds reports one side per
        /// call, so a body past two edges is corrected on one axis at a time. Example: a centre of
        /// (105, 200) with radius (30, 20) puts the left extent at 75. That is 25 short of 100, so
        /// the body moves 25 along GridVector.right.
        /// </summary>
        private static void UpdatePositionsFromOutOfBounds(List<ICollisionEntity> movableBodies)
        {
            foreach (ICollisionEntity combatant in movableBodies)
            {
                int solidBodyId = combatant.Collision.SolidBodyId;
                // Ignore combatants without a solid body
                if (solidBodyId == 0)
                {
                    continue;
                }

                CollisionBody colliderBody = combatant.Collision.GetColliderBody(solidBodyId);
                CollisionSolver.CollisionInfo result;
                if (colliderBody.ColliderShape == ColliderShapeType.Ellipse &&
                    !CollisionSolver.IsEllipseInBounds(colliderBody.Collider as Ellipse, bottomLeftBound, topRightBound, out result))
                {
                    combatant.MoveFromExternalSource(result.Normal * result.Overlap);
                }
            }
        }

        /// <summary>
        /// Immovable bodies never move, so each movable solid body takes the whole overlap rather
        /// than a mass-weighted share. The contact is recomputed with Collides on current
        /// positions, with no layer or IsEnabled check. The movable body is passed first, as in
        /// DetectCollisions.
        /// </summary>
        private static void UpdatePositionsFromImmovableBodies(List<ICollisionEntity> movableBodies, IEnumerable<ICollisionEntity> immovableBodies)
        {
            foreach (ICollisionEntity immovable in immovableBodies)
            {
                CollisionBody immovableBody = immovable.Collision.GetSolidBody();
                if (immovableBody == null)
                {
                    continue;
                }

                foreach (ICollisionEntity movable in movableBodies)
                {
                    CollisionBody solidBody = movable.Collision.GetSolidBody();
                    if (solidBody == null)
                    {
                        continue;
                    }

                    CollisionSolver.CollisionInfo result;
                    if (Collides(solidBody, immovableBody, out result))
                    {
                        GridVector displacement = result.Normal * result.Overlap;
                        GridVector directionOfMovement = movable.GetMovementDirection();

                        // ResolveFullSpeedAfterImmovableCollision runs once per contact, so a
                        // combatant touching two immovables gets two calls.
                        GridVector newDisplacement = CorrectToAvoidDeadlock(displacement, directionOfMovement);
                        movable.MoveFromExternalSource(newDisplacement);

                        movable.ResolveFullSpeedAfterImmovableCollision();
                    }
                }
            }
        }

        /// <summary>
        /// Only hits recorded on this combatant's solid body count, and they are summed into one
        /// push that is applied once. The pushes come from the lists filled by DetectCollisions, so
        /// moving one combatant does not change the push computed for the next in this pass.
        /// </summary>
        private static void UpdatePositionsFromMovableBodies(IEnumerable<ICollisionEntity> movableBodies)
        {
            foreach (ICollisionEntity thisCombatant in movableBodies)
            {
                CollisionBody solidBody = thisCombatant.Collision.GetSolidBody();
                if (solidBody == null)
                {
                    continue;
                }

                GridVector unstuckVector = GridVector.zero;
                float combatantMass = thisCombatant.Mass;
                float combatantMassSquared = combatantMass * combatantMass;

                foreach (HitInfo hit in solidBody.HitResults)
                {
                    // A hit against a combatant in a different layer pushes nothing, though it
                    // stays in the list.
                    if (!AreInSameCollisionLayer(thisCombatant, hit.Combatant))
                    {
                        continue;
                    }

                    // A hit on the other combatant's solid body always pushes. A hit on one of its
                    // other colliders pushes only when that collider is a Blast and the factions
                    // differ.
                    if (hit.IsSolidBody)
                    {
                        float otherCombatantMass = hit.Combatant.Mass;
                        float otherCombatantMassSquared = otherCombatantMass * otherCombatantMass;
                        // Squared masses split the overlap. With this mass 1 and the other mass 3,
                        // the factor is 9 / (9 + 1) = 0.9. The other combatant, reading the
                        // mirrored hit, gets 1 / (1 + 9) = 0.1. Together the two moves cover the
                        // whole overlap, and the lighter body moves further.
                        float moveFactor = otherCombatantMassSquared / (otherCombatantMassSquared + combatantMassSquared);

                        unstuckVector += hit.CollisionResult.Normal * hit.CollisionResult.Overlap * moveFactor;
                    }
                    else
                    {
                        CollisionBody colliderBody = hit.GetColliderBody();

                        if (colliderBody.CollisionType == CollisionBody.CollideType.Blast && hit.Combatant.Faction != thisCombatant.Faction)
                        {
                            float otherCombatantMass = hit.Combatant.Mass;
                            float otherCombatantMassSquared = otherCombatantMass * otherCombatantMass;
                            float moveFactor = otherCombatantMassSquared / (otherCombatantMassSquared + combatantMassSquared);

                            unstuckVector += hit.CollisionResult.Normal * hit.CollisionResult.Overlap * moveFactor;
                        }
                    }
                }

                GridVector directionOfMovement = thisCombatant.GetMovementDirection();
                // With no contributing hit the push is zero, which CorrectToAvoidDeadlock returns
                // unchanged, so MoveFromExternalSource still runs with a zero vector.
                GridVector newDisplacement = CorrectToAvoidDeadlock(unstuckVector, directionOfMovement);
                thisCombatant.MoveFromExternalSource(newDisplacement);
            }
        }

        /// <summary>
        /// The push is negated and normalised to get the direction into the obstacle. When that
        /// direction lies within the threshold of the movement direction, the push rotated by CCW90
        /// is returned so the body slides sideways. Pushes no longer than Epsilon, including zero,
        /// come back unchanged, which also avoids dividing by zero. Example: push (0, 3) with
        /// movement (0, -1) gives a dot of 1 &gt; 0.9, so the rotated push is returned. With
        /// movement (1, 0) the dot is 0, and (0, 3) is returned.
        /// </summary>
        public static GridVector CorrectToAvoidDeadlock(GridVector displacement, GridVector movementDirection)
        {
            float magnitude = displacement.Magnitude();
            if (magnitude > CollisionSolver.Epsilon)
            {
                GridVector normalizedCollision = -displacement / magnitude;
                // The dot is a cosine only when movementDirection has unit length; 0.9 then means
                // within about 25.8 degrees.
                float cosineAngle = GridVector.Dot(normalizedCollision, movementDirection);
                if (cosineAngle > DeadlockThreshold)
                {
                    // There's no solution in this direction, our best effort is to move out of the collision
                    return displacement.CCW90();
                }
            }

            return displacement;
        }

        /// <summary>
        /// One contact as held in a body's HitResults: the other combatant, which of its colliders
        /// was hit, and the result for this side.
        /// </summary>
        public struct HitInfo
        {
            public CollisionSolver.CollisionInfo CollisionResult;
            public ICollisionEntity Combatant;
            public int ColliderId;

            public bool IsSolidBody
            {
                // Compared against the combatant's current SolidBodyId each time it is read.
                get { return ColliderId == Combatant.Collision.SolidBodyId; }
            }

            public CollisionBody GetColliderBody()
            {
                return Combatant.Collision.GetColliderBody(ColliderId);
            }
        }

        /// <summary>
        /// All equals Air | Ground, but AreInSameCollisionLayer compares whole values rather than
        /// testing bits.
        /// </summary>
        public enum CollisionLayer
        {
            None = 0,
            Air = 1 << 0,
            Ground = 1 << 1,
            All = Air | Ground
        }

        /// <summary>
        /// None on either side never matches, and All on either side matches anything but None.
        /// Other values must be equal. For example, Air with Ground is false, Air with All is true,
        /// and All with None is false.
        /// </summary>
        private static bool AreInSameCollisionLayer(ICollisionEntity combatant1, ICollisionEntity combatant2)
        {
            CollisionLayer combatant1Layer = combatant1.Collision.CollisionLayer;
            if (combatant1Layer == CollisionLayer.None)
            {
                return false;
            }

            CollisionLayer combatant2Layer = combatant2.Collision.CollisionLayer;
            if (combatant2Layer == CollisionLayer.None)
            {
                return false;
            }

            if (combatant1Layer == CollisionLayer.All)
            {
                return true;
            }

            if (combatant2Layer == CollisionLayer.All)
            {
                return true;
            }

            return combatant1Layer == combatant2.Collision.CollisionLayer;
        }

        /// <summary>
        /// Handles ellipse with ellipse or rectangle, rectangle with ellipse or circle, and circle
        /// with circle or rectangle. Every other pairing returns false with the zeroed result. The
        /// casts assume Collider holds the type named by ColliderShape. The normal always comes
        /// from the main colliders, while AdjustKnockBack may replace the overlap.
        /// </summary>
        public static bool Collides(CollisionBody body1, CollisionBody body2, out CollisionSolver.CollisionInfo result)
        {
            result = new CollisionSolver.CollisionInfo();
            switch (body1.ColliderShape)
            {
                case ColliderShapeType.Ellipse:
                {
                    Ellipse e1 = (Ellipse) body1.Collider;
                    switch (body2.ColliderShape)
                    {
                        case ColliderShapeType.Ellipse:
                        {
                            Ellipse e2 = (Ellipse) body2.Collider;
                            bool collides = CollisionSolver.TestCollision(e1, e2, out result);
                            result.Overlap = AdjustKnockBack(collides, result.Overlap, body1, body2);
                            return collides;
                        }
                        case ColliderShapeType.Rectangle:
                        {
                            Rectangle r2 = (Rectangle) body2.Collider;
                            bool collides = CollisionSolver.TestCollision(e1, r2, out result);
                            result.Overlap = AdjustKnockBack(collides, result.Overlap, body1, body2);
                            return collides;
                        }
                        default:
                            return false;
                    }
                }
                case ColliderShapeType.Rectangle:
                {
                    Rectangle r1 = (Rectangle) body1.Collider;
                    switch (body2.ColliderShape)
                    {
                        case ColliderShapeType.Ellipse:
                        {
                            Ellipse e2 = (Ellipse) body2.Collider;
                            bool collides = CollisionSolver.TestCollision(r1, e2, out result);
                            result.Overlap = AdjustKnockBack(collides, result.Overlap, body1, body2);
                            return collides;
                        }
                        case ColliderShapeType.Circle:
                        {
                            Circle c2 = (Circle) body2.Collider;
                            bool collides = CollisionSolver.TestCollision(r1, c2, out result);
                            result.Overlap = AdjustKnockBack(collides, result.Overlap, body1, body2);
                            return collides;
                        }
                        default:
                            return false;
                    }
                }
                case ColliderShapeType.Circle:
                {
                    Circle c1 = (Circle) body1.Collider;
                    switch (body2.ColliderShape)
                    {
                        case ColliderShapeType.Circle:
                        {
                            Circle c2 = (Circle) body2.Collider;
                            bool collides = CollisionSolver.TestCollision(c1, c2, out result);
                            result.Overlap = AdjustKnockBack(collides, result.Overlap, body1, body2);
                            return collides;
                        }
                        case ColliderShapeType.Rectangle:
                        {
                            Rectangle r2 = (Rectangle) body2.Collider;
                            bool collides = CollisionSolver.TestCollision(c1, r2, out result);
                            result.Overlap = AdjustKnockBack(collides, result.Overlap, body1, body2);
                            return collides;
                        }
                        default:
                            return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This runs only on a real hit where at least one body has a knockback collider. Each
        /// knockback collider stands in for its body's Collider while the bodies' ColliderShape
        /// types are kept, so it must be of that same shape type for the casts to succeed. A
        /// positive re-test overlap replaces the original. Otherwise the original is kept, as with
        /// 0 from knockback shapes that do not touch or -1 from an unhandled pair. Example: main
        /// overlap 2 and knockback overlap 6 gives 6.
        /// </summary>
        private static float AdjustKnockBack(bool collides, float knockback, CollisionBody body1, CollisionBody body2)
        {
            if (collides)
            {
                bool isKnockBack1 = body1.KnockBackCollider.NotNull();
                bool isKnockBack2 = body2.KnockBackCollider.NotNull();

                // If either of them are knockbacks then check again
                if (isKnockBack1 || isKnockBack2)
                {
                    ColliderShape collider1 = isKnockBack1 ? body1.KnockBackCollider : body1.Collider;
                    ColliderShape collider2 = isKnockBack2 ? body2.KnockBackCollider : body2.Collider;

                    float retypedKnockBack = AdjustKnockBack(body1.ColliderShape, body2.ColliderShape, collider1, collider2);

                    if (retypedKnockBack > 0)
                    {
                        knockback = retypedKnockBack;
                    }
                }
            }

            return knockback;
        }

        /// <summary>
        /// Returns the overlap whatever TestCollision decides; unhandled pairs fall through the
        /// breaks to -1.
        /// </summary>
        private static float AdjustKnockBack(ColliderShapeType shapeType1, ColliderShapeType shapeType2, ColliderShape c1, ColliderShape c2)
        {
            switch (shapeType1)
            {
                case ColliderShapeType.Ellipse:
                {
                    Ellipse e1 = (Ellipse) c1;
                    switch (shapeType2)
                    {
                        case ColliderShapeType.Ellipse:
                        {
                            Ellipse e2 = (Ellipse) c2;
                            CollisionSolver.CollisionInfo result;
                            CollisionSolver.TestCollision(e1, e2, out result);
                            return result.Overlap;
                        }
                        case ColliderShapeType.Rectangle:
                        {
                            Rectangle r2 = (Rectangle) c2;
                            CollisionSolver.CollisionInfo result;
                            CollisionSolver.TestCollision(e1, r2, out result);
                            return result.Overlap;
                        }
                    }
                    break;
                }
                case ColliderShapeType.Rectangle:
                {
                    Rectangle r1 = (Rectangle) c1;
                    switch (shapeType2)
                    {
                        case ColliderShapeType.Ellipse:
                        {
                            Ellipse e2 = (Ellipse) c2;
                            CollisionSolver.CollisionInfo result;
                            CollisionSolver.TestCollision(r1, e2, out result);
                            return result.Overlap;
                        }
                        case ColliderShapeType.Circle:
                        {
                            Circle circle2 = (Circle) c2;
                            CollisionSolver.CollisionInfo result;
                            CollisionSolver.TestCollision(r1, circle2, out result);
                            return result.Overlap;
                        }
                    }
                    break;
                }
                case ColliderShapeType.Circle:
                {
                    Circle circle1 = (Circle) c1;
                    switch (shapeType2)
                    {
                        case ColliderShapeType.Circle:
                        {
                            Circle circle2 = (Circle) c2;
                            CollisionSolver.CollisionInfo result;
                            CollisionSolver.TestCollision(circle1, circle2, out result);
                            return result.Overlap;
                        }
                        case ColliderShapeType.Rectangle:
                        {
                            Rectangle r2 = (Rectangle) c2;
                            CollisionSolver.CollisionInfo result;
                            CollisionSolver.TestCollision(circle1, r2, out result);
                            return result.Overlap;
                        }
                    }
                    break;
                }
            }

            return -1;
        }
    }
}
