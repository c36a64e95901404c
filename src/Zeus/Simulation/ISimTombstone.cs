/*
 * Declares the targeting enums and the small interfaces that simulation objects expose: position,
 * combat data, tower controls, projectile, area-effect, special-power and marker behaviour.
 * SimObstacleLite and SimTowerLite implement ISimCombatant, and SimTowerLite also implements
 * ISimTowerLite.
 */
#pragma warning disable S1104 // Fields should not have public accessibility

using System.Collections.Generic;
using UnityEngine;
using Zeus.Simulation;
using Zeus.Simulation.Components;
using Zeus.Simulation.Data;

namespace Zeus.Simulation
{
	public enum Targeting
	{
		Aggressive,
		BackTowers
	}

	public enum RangedRules
	{
		IgnoreRanged,
		AttackRanged,
		OnlyAttackRanged
	}

    /// <summary>
    /// GetPosition and GetSimPosition are separate methods, though the Lite classes return the same
    /// value from both.
    /// </summary>
    public interface ISimPosition
    {
        GridVector GetPosition();

        GridVector GetSimPosition();
    }

    /// <summary>
    /// Repeats ISimPosition's two methods, so ISimTowerLite, which extends both, needs only one
    /// implementation of each.
    /// </summary>
    public interface ISimCombatant
    {
        GridVector GetPosition();

        GridVector GetSimPosition();

        CombatantData GetCombatantData();

        int Id { get; }
    }

    public interface ISimTower
    {
        BaseGridVector GetPosition();

        void SetTargetingRules(TargetingRules targetingRules);

        TargetingRules TargetingRules { get; }

        void Pause();

        void Resume();
    }

    /// <summary>
    /// Marker that joins position and combatant access, with no members of its own.
    /// </summary>
    public interface ISimTowerLite : ISimPosition, ISimCombatant
    {
    }

    public interface ISimProjectile : ISimPosition
    {
        void SetMovementComponent(MovementComponentBase movementComponent);

        int Id { get; }

        int OwnerId { get; }

        GridVector Destination { get; }

        SimProjectileView GetView();

        void Snap();
    }

    public interface ISimPredeterminedAOE : ISimPosition
    {
        void Snap();
    }

    public interface ISimDynamicAOE : ISimPosition
    {
        ISimCharacter CentralTarget { get; }
    }

    public interface ISimSpecialPower
    {
        GridVector GetPosition();

        int Id { get; }

        string SpecialPowerData { get; }

        void SetPredeterminedTargets(List<GridVector> targets);
    }

    public interface ISimMarker : ISimPosition
    {
        void SetEnabled(bool bEnabled);
    }
}
