/*
 * Creates a blast as a combatant at the given position and faction. The combatant gets empty
 * CombatantData, a fresh id from the state and one ellipse collider typed as Blast, sized and
 * weighted from the blast data.
 */
using Zeus.Simulation;
using Zeus.Simulation.Collision;

public static class BlastManager
{
    public static void CreateBlast(BlastData modelData, Zeus.Messaging.Faction faction, GridVector position, ZeusSimulation simulation, ZeusGameState state, ICombatEventListener listener)
    {
        var data = new CombatantData();
        var combatant = new SimCombatant(simulation, data, 0, faction, state.IssueID(), position);

        // The returned id is needed to fetch this collider's body, so the Blast collide type can
        // be set on it.
        int colliderId = combatant.Collision.AddCollider(modelData.Radius, ColliderShapeType.Ellipse, modelData.KnockBackRadius);
        combatant.Collision.GetColliderBody(colliderId).CollisionType = CollisionBody.CollideType.Blast;
        combatant.Collision.FallbackMass = modelData.Mass;
        combatant.Collision.FallbackCollisionLayer = modelData.Layer;

        state.AddSingleTickCombatant(combatant);

        // A null listener is allowed: the blast is still created and registered, and only the
        // event is skipped.
        if (listener != null)
        {

            listener.Blast(faction, position, modelData);
        }
    }
}
