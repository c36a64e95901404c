/*
 * Declares the events a running simulation sends to the presentation side, expressed with ids,
 * data ids, positions, factions and message types instead of simulation objects. Many mirror
 * ICombatEventListener with flattened arguments, sometimes in a different order or with different
 * types. Others have no listener counterpart, such as rejoining, score updates, card errors, hand
 * updates, taunts, tutorial timers and game finish.
 */
using Zeus.Messaging;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
    /// <summary>
    /// Receives the events of a running simulation in a form that can be presented to the player.
    /// </summary>
    public interface ISimulationEventHandler
    {
        /// <summary>
        /// Carries what a troop view needs: faction, id, position, level, data id, health at spawn
        /// and the id of the source that spawned it.
        /// </summary>
        void OnSpawnedTroop(Faction troopFaction, int troopId, GridVector troopPosition, int level, int dataId, int health, int sourceId);
        void OnTroopDeath(int id, DeathContext ctx);
        void OnCombatantMoved(int id, GridVector position, GridVector targetPosition);
        void OnUpdateTargetCombatant(int id, GridVector position, int target);
        void OnHealthChanged(int id, int currentHealth, int modifierFlags);
        void OnCombatantAttackChanged(int id, bool isAttacking);
        /// <summary>
        /// The order is health, faction, damage, the reverse of
        /// ICombatEventListener.OnFactionWallHealthChanged, which passes damage, faction, health.
        /// </summary>
        void OnPlayerHealthChanged(int health, Faction faction, int damage);
        void OnMissilePrelaunch(int combatantId, GridVector initialPosition, GridVector targetPosition, int targetId);
        /// <summary>
        /// Timing arrives as launch and impact times in milliseconds along with a view prefab name,
        /// rather than as a missile object.
        /// </summary>
        void OnMissileLaunched(string viewPrefab, int combatantId, int targetId, float launchMillis, float impactMillis, GridVector targetPosition);
        void OnTargetedSpellApplied(int spellId);
        void OnTroopAttackStarted(int troopId, int victimId);
        void OnCardCurrencyChanged(Faction faction, float currentAmount);
        void OnDrawCard(int nextCardID, Faction faction, int cardLevel);
        void OnGameOver(GameOver_v2 gameOverMsg);
        void OnTowerDeath(int towerId, int plotId);
        /// <summary>
        /// Flattens an ISpellProjectile into plain values; time to impact is a long in milliseconds
        /// while charge duration is a float.
        /// </summary>
        void OnTargetedSpellCast(int id, GridVector originPosition, GridVector targetPosition, Faction faction, GridVector effectRadius, SpellProjectileType projectileType, long timeToImpactMillis, float chargeDuration, int spellId, int cost);
        void OnSpawnedTower(Faction towerFaction, GridVector towerPosition, int towerId, int plotId, int dataId, int level, string skin, int health);
        void OnSpawnedPlot(int plotId, GridVector plotPosition, bool isEnemyObjective, int obstacleDataId);
        void OnSpawnedBaseItem(int id, int dataId, int level, GridVector position, int health);
        void OnReportCardError(ZeusSimulation.ActionResponse response, int cardId);
        void OnInteractiveCardChargeUpdate(int accumulatedCharge, int maxCharge, Faction faction, HeroPowerState state);
        void OnInteractiveCardSpawned(Faction combatantFaction, int cardID, int level);
        void OnObstacleDestroyed(int obstacleId);
        void OnTroopAttackEnded(int troopId);
        /// <summary>
        /// The radius is a single float here, unlike the GridVector radius in the listener's
        /// ShowFreezeSpell.
        /// </summary>
        void ShowFreezeSpell(int[] victimIds, GridVector origin, GridVector destination, int ticksFrozen, float radius);
        void ShowChargeBeamEffect(int originID, int destinationID);
        void StopChargeBeamEffect(int originID);
        void ShowDrainBeamEffect(int originID, int destinationID);
        void StopDrainBeamEffect(int originID);
        void ShowLightningBeamEffect(int originID, int destinationID);
        /// <summary>
        /// Stopping a lightning beam needs both ends, unlike the charge and drain beam stops, which
        /// take only the origin.
        /// </summary>
        void StopLightningBeamEffect(int originID, int destinationID);
        /// <summary>
        /// Receives the whole hand plus the next card, rather than the single drawn card that
        /// OnDrawCard reports.
        /// </summary>
        void OnPlayerHandUpdated(CardReference[] hand, CardReference next);
        void ShowFreezeSpellCast(int caster, int ticks);
        void OnShowCountdownClock(Faction faction, GridVector position, int ticks, int elixerCost);
        void OnBonusUpdated(int combatantId, BonusType bonusType, float damageModifier);
        /// <summary>
        /// Same data as the listener's ShowGroundEffect, but with spellId second and the faction
        /// after it.
        /// </summary>
        void OnShowGroundEffect(int instanceId, int spellId, Faction ownerFaction, GridVector position, GridVector radius, int effectDuration, int elixirCost);
        void OnUpdatePlayerScores(int player1Score, int player2Score);
        /// <summary>
        /// Carries the same tower details as OnSpawnedTower without health, in a different argument
        /// order.
        /// </summary>
        void OnUpdateDestroyedTowers(int towerId, int dataId, Faction towerFaction, GridVector towerPosition, int plotId, int level, string skin);
        void OnTowerSpawnedTroops(int towerId);
        void OnRejoinGame();
        void OnPlayHeroAnimation(Faction faction, string name);
        void OnSummonSpellCast(int id, Faction faction, int ticks, GridVector position);
        void NotifyTutorialTimerEnabled();
        void NotifyInvalidHeroPowerRequest();
        void OnSyncTicks(int ticks);
        void OnHeroAbilityUsed(HeroAbilityUsed msg);
        void OnTaunt(TauntResponse msg);
        void OnTowerActivated(int towerId);
        void OnCastleActivated(int castleId);
        /// <summary>
        /// The layer uses CollisionResolver's own CollisionLayer type, not the CollisionLayer enum
        /// in Zeus.Messaging.
        /// </summary>
        void OnBlast(Faction faction, GridVector position, GridVector radius, GridVector knockBackRadius, float mass, CollisionResolver.CollisionLayer layer);
        void OnTowerUpgrade(int towerId, int durationMillis);
        void OnShowGroundFollowEffect(int id, Faction faction, GridVector range, int followTargetId, int spellId);
        void OnGameFinished();
        void OnPounceStarted(int troopId, GridVector pounceTargetPosition);
        void OnUpdatePounceTarget(int troopId, GridVector pounceTargetPosition);
        void OnGamePaused();
        void OnGameResumed();
    }
}
