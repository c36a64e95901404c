/*
 * Declares the contracts between the simulation and its consumers. ICombatEventListener receives
 * combat outcomes: hits, kills, tower destruction, collisions and castle activation.
 * SimObstacle.Tick, for example, calls OnActivateCastle. IClientEventListener receives world
 * changes on the client side: server corrections, objects being instantiated, upgraded, sold or
 * destroyed, troop spawns and reinforcements, bonuses, board clearing, and each stage of
 * special-power markers, enemy special powers and cooldowns. ISimObjectPipe is a registry of
 * ISimView objects, addressed by the int that AddSimObject returns.
 */
#pragma warning disable S1104 // Fields should not have public accessibility

using System.Collections.Generic;
using Zeus.Simulation.Collision;
using Grid2DLite;
using Zeus.Simulation.Components.Movement;

namespace Zeus.Simulation
{

	/// <summary>
	/// Combat callbacks. Each one receives the object's id together with its data definition.
	/// </summary>
	public interface ICombatEventListener
    {
        void OnHitTower(int id, TowerData data, int damage, bool submitFull);
        void OnHitCharacter(int id, CharacterData data, int damage, bool submitFull);
        /// <summary>
        /// The tower kill has a proximity variant of its own, so listeners can tell the two kinds
        /// of kill apart.
        /// </summary>
        void OnTowerKillCharacter(int towerId, int id, CharacterData data);
        void OnProximityTowerKillCharacter(int towerId, int id, CharacterData data);
        void OnDestroyTower(int id, TowerData data);
        void OnProjectileHit(int id, ProjectileData data, List<Target> targets);
        void OnExplosionHit(int id, ExplosionData data, List<Target> targets);
        void OnSpecialPowerMarkerHit(int id, SpecialPowerData data, List<Target> targets);
        void OnCharacterChanged(int id, CharacterData data, bool submitFull);
        void OnActivateCastle(int id);
        void OnCharactersCollided(int id, CharacterData data, int otherId, CharacterData dataA);
	}

    /// <summary>
    /// Client-side world-change callbacks. Several methods carry level and upgrade-path values so
    /// the receiver can build or refresh the matching view.
    /// </summary>
    public interface IClientEventListener
    {
		void OnGameStateChangedByServer(TowerInstantiationsToBeCorrected corrections);
        void OnObstacleInstantiated(int id, ObstacleData data, int level, Grid2DLobbyInfo.Faction faction, GridVector position);
        void OnTowerInstantiated(int id, TowerData data, int level, GridVector position, int plotId, int upgradePath0, int upgradePath1);
        void OnTowerUpgraded(int id, TowerData data, int level, int upgradePath0, int upgradePath1);
        void OnTroopsSpawned(CharacterData data, int teamId, int count, int level, GridVector spawnPoint, int ownerId);
        void OnTroopReinforcementsUses(int ownerId, int remainingUses);
        void OnTowerAwardBonus(int receiverId, BonusType bonusType, float bonusValue, float timeout);
        void OnTowersSold(List<int> towerIds);
        void OnClearBoard();
        void OnDestroyCharacter(int id, CharacterData data, int overkillDamage);
        void OnDestroyTower(int id, TowerData data);
        /// <summary>
        /// Gives both the processed and the unprocessed tower hits in one call.
        /// </summary>
        void OnTowerHitsProcessed(TowerInstantiationsToBeCorrected hitsProcessed, TowerInstantiationsToBeCorrected hitsNotProcessed);
        void OnProjectileInstantiated(int id, int ownerId, ProjectileData data, int level, List<Target> targets, GridVector startPosition, bool useCustomSpeed, float customSpeed);
        void OnExplosionInstantiated(int id, int ownerId, ExplosionData data, int level, List<Target> targets, bool useCustomDuration, float customDuration, GridVector position);
        /// <summary>
        /// Marker callback carrying positions, durations with randomness, colliders, the special
        /// power's destinations and a delay in milliseconds.
        /// </summary>
        void OnSpecialPowerMarkerInstantiated(int id, int owner, SpecialPowerData specialPowerData, int level, SpecialPowerMarkerData markerData, List<GridVector> markerPositions, int markerDurationMs,
            int markerDurationMsRandomness, Collider markerColliders, int id1, List<Target> destinationsOfSpecialPower, int delayMs, bool useCustomDuration);
        void OnSpecialPowerMarkerUndeployed(int id);
        void OnEnemySpecialPowerInstantiated(int id, int owner, SpecialPowerData specialPowerData, int level,  int timeUntilDeployment, List<GridVector> destinationPosition);
        void OnEnemySpecialPowerTargetSet(int id, List<GridVector> destination, List<GridVector> destinationPosition);
        void OnEnemySpecialPowerDeployed(int id, int owner, SpecialPowerData specialPowerData, int level, List<GridVector> destination);
        void OnEnemySpecialPowerDecayed(int id, int owner, SpecialPowerData specialPowerData, int level);
        void OnSpecialPowerChaosActivated(int level);
        void OnSpecialPowerCooldownStarted(int spellId, float durationSeconds, float manaCost);
        void OnSpecialPowerCooldownChanged(int spellId, float remainingChargeTime);
    }

    /// <summary>
    /// Objects are added and then addressed by the returned int. HasSimObjectOfType lets a caller
    /// check the type before calling GetSimObject.
    /// </summary>
    public interface ISimObjectPipe
    {
        int AddSimObject(ISimView simObject);
        void RemoveSimObject(int id);
        void Clear();
        T GetSimObject<T>(int id) where T : ISimView;
        bool HasSimObjectOfType<T>(int id) where T : ISimView;
    }
}
