/*
 * Declares the callbacks the simulation raises as combat unfolds: health changes and deaths,
 * movement and attacks, missiles, card currency and charge, spell and ability effects, spawns, and
 * game flow such as pause, resume and game over. Many calls pass simulation objects such as
 * SimCombatant, SimTower, SimPlot or AMissile rather than only ids. IDamageListener, IDeathAction,
 * ITickable and ISpell all take this listener as a parameter, which is how those parts report what
 * happens to it.
 */
using Zeus.Messaging;
using Zeus.Simulation;
using ZeusServer.ZeusSimulation.Rules;

namespace Zeus.Simulation
{
    public interface ICombatEventListener
    {
        #region Health/Death
        /// <summary>
        /// NOTE: Mutually exclusive with OnCombatantHealthChanged
        /// </summary>
        /// <param name="damage"></param>
        /// <param name="faction"></param>
        /// <param name="health"></param>
        void OnFactionWallHealthChanged(int damage, Faction faction, int health);

        /// <summary>
        /// NOTE: Mutually exclusive with OnFactionWallHealthChanged
        /// </summary>
        /// <param name="combatantId"></param>
        /// <param name="isDamage"></param>
        /// <param name="health"></param>
        void OnCombatantHealthChanged(int combatantId, bool isDamage, int health);

        /// <summary>
        /// Troops are reported by id with a DeathContext telling whether damage or a death counter
        /// ended them, while towers arrive as objects together with their plot.
        /// </summary>
        void OnTroopDeath(int troopId, DeathContext ctx);
        void OnTowerDeath(SimTower tower, SimPlot plot);
        void OnObstacleDestroyed(int obstacleId);
        #endregion Health/Death

        #region Movement/Combat
        void OnTargetedSpellApplied(int spellId);
        /// <summary>
        /// Prelaunch carries only the launcher id, the two positions and the target id;
        /// OnMissileLaunched carries the missile and the launching combatant as objects.
        /// </summary>
        void OnMissilePrelaunch(int combatantId, GridVector initialPosition, GridVector targetPosition, int targetId);
        void OnMissileLaunched(AMissile missile, SimCombatant combatant);

        void OnCombatantMoved(SimCombatant combatant, GridVector target);
        /// <summary>
        /// One method covers both starting and stopping, with isAttacking giving the new state.
        /// </summary>
        void OnCombatantAttack(SimCombatant combatant, bool isAttacking);
        void OnTroopAttackEnded(int troopId);
        void OnTroopAttackStarted(int troopId, int victimId);
        #endregion Movement/Combat

        #region CardPowers
        /// <summary>
        /// Notifies the main UI that an interactive card has spawned
        /// </summary>
        void OnInteractiveCardSpawned(Faction combatantFaction, int targetedSpellCardDataId, int level);

        /// <summary>
        /// Notification for tuning HUD meter
        /// </summary>
        void OnInteractiveCardChargeUpdate(int spellChargeAccumulated, int maxSpellCharge, Faction faction, HeroPowerState heroPowerState);

        /// <summary>
        /// Notify when a player's currency changes
        /// </summary>
        /// <param name="faction"></param>
        /// <param name="currentCurrency"></param>
        void OnCardCurrencyChanged(Faction faction, float currentCurrency);

        void NotifyAmmoAmountChanged(SimCombatant combatant, int current, int max);
        #endregion CardPowers

        #region CardPowers - Combat/SpecialEffect/Spells
        /// <summary>
        /// Takes the same values as ISimulationEventHandler.OnShowGroundEffect but in a different
        /// order, so a forwarding implementation has to reorder spellId, faction and position.
        /// </summary>
        void ShowGroundEffect(int id, Faction faction, GridVector impactPosition, GridVector range, int effectLength, int spellId, int cost );
        void ShowGroundFollowEffect(int id, Faction faction, GridVector rangeEllipse, int followTargetId, int spellId);
        /// <summary>
        /// The radius here is a GridVector, while ISimulationEventHandler.ShowFreezeSpell takes a
        /// float radius.
        /// </summary>
        void ShowFreezeSpell(int[] victimIds, GridVector orgin, GridVector destination, int ticksFrozen, GridVector radius);
        void ShowHealSpell(int[] victimIds, GridVector orgin, GridVector radius);
        #endregion CardPowers - Combat/SpecialEffect/Spells

        #region GameMode Events
        void OnSpawnedTroop(SimTroop troop, int sourceId);
        /// <summary>
        /// Passes the game timer and each player's destroyed-tower count with the result;
        /// GameOverState also has ForcedByServer and StillRunning besides the three outcomes.
        /// </summary>
        void OnGameOver(GameTimer timer, GameOverState result, int player1TowersDestroyed, int player2TowersDestroyed);
        void OnGamePaused();
        void OnGameResumed();
        void OnDrawnCard(CardData nextCard, Faction faction, int cardLevel);
        #endregion GameMode Events

        #region Spell and Troop special ability events
        void OnCastTargetedSpell(ISpellProjectile spell);
        /// <summary>
        /// Beam effects come in show and stop pairs keyed by the origin id; of the stops, only
        /// StopLightningBeamEffect also takes the target id.
        /// </summary>
        void ShowChargeBeamEffect(int originID, int destinationID);
        void OnPounceStarted(int id, GridVector pounceTargetPosition);
        void ShowDrainBeamEffect(int originID, int destinationID);
        void ShowLightningBeamEffect(int originID, int destinationID);
        void ShowFreezeCast(int id, int castTime);
        void StopChargeBeamEffect(int originID);
        void StopDrainBeamEffect(int originID);
        void StopLightningBeamEffect(int originID, int targetID);
        #endregion Spell and Troop special ability events

        void OnSpawnedTower(SimTower spawnedTower);
        void OnSpawnedPlot(SimPlot plot);

        void OnSpawnBaseItem(SimObstacle baseItem);

        void OnCombatantUpdateTarget(int combatantId, GridVector currentPosition, int targetId);

        void UpdatePlayerDeck(Faction faction);

        void OnShowCountdownClock(Faction faction, GridVector position, int ticks, int elixerCost);

        void OnBonusUpdated(int combatantId, BonusType bonusType, float amount);

        void OnTowerSpawnedTroops(int towerId);

        void OnShowHeroAnimation(Faction faction, string name);

        void OnCastSummonSpell(int id, Faction faction, int ticks, GridVector position);

        void UpdateTicksPassed(int ticksElapsed);

        void OnHeroAbilityUsed(int cardId, Faction source, int level);

        void OnActivateTower(int towerId);

        void OnActivateCastle(int castleId);

        /// <summary>
        /// The blast is described by a BlastData, whereas ISimulationEventHandler.OnBlast receives
        /// radius, knockback radius, mass and layer as separate values.
        /// </summary>
        void Blast(Faction faction, GridVector position, BlastData modelData);

        /// <summary>
        /// The duration is in milliseconds, unlike the tick counts used by other calls here such as
        /// ShowFreezeSpell and OnShowCountdownClock.
        /// </summary>
        void TowerUpgraded(int towerId, int upgradeDurationMillis);
        void UpdatePounceTargetPosition(int troopId, GridVector pounceTargetPosition);
    }
}
