/*
 * Turns the simulation's combat callbacks into FlatBuffers payloads and hands each one, tagged
 * with an EventCode byte, to subscribers of onSerialisedData. Most callbacks build and send their
 * message at once. Movement and card currency are different: they are buffered in dictionaries and
 * flushed on every fifth call to Tick. Health is not pushed by a callback; Tick polls each
 * combatant's hitpoints component instead. Card use, currency and hero abilities are also recorded
 * on the ZeusMatchProperties given to SetMatchProperties, so that call must come before any
 * callback that touches matchProps.
 */
using System;
using log4net;
using System.Collections.Generic;
using System.Linq;

using FlatBuffers;

using Zeus.Messaging;

using ZeusServer.GameServer.Sockets;

using ZeusServer.ZeusSimulation.Rules;

namespace Zeus.Simulation
{
    public class ZeusSimulationEventHandler : ICombatEventListener
    {
        /// <summary>
        /// Counts Tick calls since the last low-frequency flush. Tick increments it and subtracts
        /// ticksBetweenUpdates once it reaches that value, so it stays between 0 and 4 between
        /// calls.
        /// </summary>
        private int ticks;
        /// <summary>
        /// Last TicksElapsed copied from the game state in Tick. It timestamps the card-usage
        /// records sent to matchProps, so those records carry the tick of the most recent Tick call
        /// rather than a live clock.
        /// </summary>
        private int ticksElapsed;
        /// <summary>
        /// Number of Tick calls per batch of movement and currency messages; health messages are
        /// unaffected and go out on every tick.
        /// </summary>
        private const int ticksBetweenUpdates = 5;
        /// <summary>
        /// Null until SetMatchProperties runs. Methods that record card use, currency or hero
        /// abilities dereference it directly.
        /// </summary>
        private ZeusMatchProperties matchProps;

        /// <summary>
        /// Combatants that moved since the last flush, keyed by id, so repeated moves of the same
        /// combatant inside one window collapse into a single entry. It holds the combatant object
        /// itself, so the flushed position is the combatant's position at flush time.
        /// </summary>
        private Dictionary<int, SimCombatant> combatantMovedMap = new Dictionary<int, SimCombatant>();
        /// <summary>
        /// Latest movement target per combatant id. OnCombatantMoved always writes it together with
        /// combatantMovedMap, so every id in the moved map has a target here when
        /// SerialiseCombatantsMoved looks it up.
        /// </summary>
        private Dictionary<int, GridVector> combatantTargetMap = new Dictionary<int, GridVector>();
        /// <summary>
        /// Most recent currency value per faction. Unlike the movement maps it is never cleared, so
        /// once a faction has a value it is re-sent on every low-frequency flush.
        /// </summary>
        private Dictionary<Faction, float> cardCurrencyMap = new Dictionary<Faction, float>();
        private static readonly ILog logger = LogManager.GetLogger(typeof(ZeusSimulationEventHandler));

        /// <summary>
        /// Carries every outgoing message as an EventCode byte plus the finished FlatBuffers bytes.
        /// Each sender checks for a null subscriber before raising it, so with nobody attached the
        /// work is simply dropped.
        /// </summary>
        public event Action<byte, byte[]> onSerialisedData;
        /// <summary>
        /// Raised from OnGameOver before the GameOver_v2 payload is built and sent.
        /// </summary>
        public event Action<GameTimer, GameOverState, int, int> onGameOver;
        public event Action<Faction> onUpdatePlayerDeck;
        public event Action<Faction> onHeroAbilityUsed;

        /// <summary>
        /// Must run before any callback that uses matchProps: OnCardCurrencyChanged,
        /// OnSpawnedTroop, OnCastTargetedSpell, OnCastSummonSpell or OnHeroAbilityUsed.
        /// </summary>
        public void SetMatchProperties(ZeusMatchProperties matchProps)
        {
            this.matchProps = matchProps;
        }

        /// <summary>
        /// Meant to be called once per simulation step. Health messages go out on every call;
        /// movement and currency go out on every fifth call. For example, starting from zero, calls
        /// one to four only send health, and call five also flushes and brings ticks back to 0.
        /// </summary>
        public void Tick(ZeusGameState state)
        {
            // Store the elapsed-tick count first so any card-usage records made by later callbacks
            // in this step use the current tick.
            ticksElapsed = state.TicksElapsed;
            ticks++;

            CompileComponentMessages(state);

            if (ticks >= ticksBetweenUpdates)
            {
                TickLowFrequencyUpdates();
                // Subtracting rather than assigning zero keeps the counter exact if it were ever
                // above the threshold.
                ticks -= ticksBetweenUpdates;
            }
        }

        /// <summary>
        /// Polls every troop, tower and castle and emits one HealthChanged message for each
        /// combatant whose hitpoints component reports a pending message. Combatants without a
        /// hitpoints component, or with no pending message, are skipped.
        /// </summary>
        private void CompileComponentMessages(ZeusGameState state)
        {
            // The troop selector casts to SimCombatant so that the tower and castle sequences can
            // be concatenated into one sequence of the base type. The query is lazy and is
            // enumerated only by the loop below.
            var combatants =
                state.AllTroops.Select(x => (SimCombatant)x.Value)
                .Concat(state.AllTowers.Select(x => x.Value))
                .Concat(state.AllCastles.Select(x => x.Value));

            foreach (var combatant in combatants)
            {
                IHitpoints healthComponent = combatant.Hitpoints;
                if (healthComponent != null)
                {
                    var healthMessage = healthComponent.GetMessage();
                    // GetMessage returns a nullable value; only a present value produces a
                    // message.
                    if (healthMessage.HasValue)
                    {
                        // Each message gets its own builder. Initial capacity 1 is just a starting
                        // size, since FlatBufferBuilder grows its buffer as data is added.
                        var bufferBuilder = new FlatBufferBuilder(1);
                        var message = HealthChanged.CreateHealthChanged(
                            bufferBuilder,
                            combatant.id,
                            healthMessage.Value.currentHealth,
                            healthMessage.Value.effectFlags);
                        HealthChanged.FinishHealthChangedBuffer(bufferBuilder, message);
                        // SizedByteArray copies only the used part of the builder's buffer, so the
                        // payload has exactly the message length.
                        var buffer = bufferBuilder.SizedByteArray();
                        if (onSerialisedData != null)
                            onSerialisedData((byte)EventCode.HealthChanged, buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Flushes the buffered state. Both maps are cleared only after movement has been
        /// serialised, because SerialiseCombatantsMoved reads combatantTargetMap for each moved
        /// combatant. cardCurrencyMap is deliberately left as it is.
        /// </summary>
        private void TickLowFrequencyUpdates()
        {
            SerialiseCombatantsMoved();
            // Player1 is always sent before Player2. A faction with no recorded currency yet sends
            // nothing.
            SerialiseCardCurrencyUpdate(Faction.Player1);
            SerialiseCardCurrencyUpdate(Faction.Player2);

            combatantMovedMap.Clear();
            combatantTargetMap.Clear();
        }

        /// <summary>
        /// Sends the last known currency for one faction, or nothing when OnCardCurrencyChanged has
        /// never been called for it.
        /// </summary>
        private void SerialiseCardCurrencyUpdate(Faction faction)
        {
            if (cardCurrencyMap.ContainsKey(faction))
            {
                var bufferBuilder = new FlatBufferBuilder(1);
                var message = CardCurrencyChanged.CreateCardCurrencyChanged(bufferBuilder, faction, cardCurrencyMap[faction]);
                CardCurrencyChanged.FinishCardCurrencyChangedBuffer(bufferBuilder, message);
                var buffer = bufferBuilder.SizedByteArray();
                if (onSerialisedData != null)
                    onSerialisedData((byte)EventCode.CardCurrencyChanged, buffer);
            }
        }

        public void OnCombatantHealthChanged(int id, bool isDamage, int health)
        {
        }

        /// <summary>
        /// Only buffers the move; nothing is sent until the next low-frequency flush. A later move
        /// of the same combatant in the same window overwrites both its entry and its target.
        /// </summary>
        public void OnCombatantMoved(SimCombatant combatant, GridVector target)
        {
            combatantMovedMap[combatant.id] = combatant;
            combatantTargetMap[combatant.id] = target;
        }

        /// <summary>
        /// Table-style message: Start, then the Add calls, then End, then Finish. Scalars can be
        /// added in any order between Start and End.
        /// </summary>
        public void OnCombatantAttack(SimCombatant combatant, bool isAttacking)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            CombatantAttack.StartCombatantAttack(bufferBuilder);
            CombatantAttack.AddId(bufferBuilder, combatant.id);
            CombatantAttack.AddIsAttacking(bufferBuilder, isAttacking);
            var message = CombatantAttack.EndCombatantAttack(bufferBuilder);
            CombatantAttack.FinishCombatantAttackBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.UpdateCombatantAttack, buffer);
        }

        /// <summary>
        /// The position is a struct, so MessageConversion.Convert writes it into the builder
        /// inline, immediately before AddPosition, while the table is still open.
        /// </summary>
        public void OnCombatantUpdateTarget(int id, GridVector currentPosition, int victimId)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            UpdateTargetCombatant.StartUpdateTargetCombatant(bufferBuilder);
            UpdateTargetCombatant.AddId(bufferBuilder, id);
            UpdateTargetCombatant.AddPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, currentPosition));
            UpdateTargetCombatant.AddTargetId(bufferBuilder, victimId);
            var message = UpdateTargetCombatant.EndUpdateTargetCombatant(bufferBuilder);
            UpdateTargetCombatant.FinishUpdateTargetCombatantBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.UpdateTargetCombatant, buffer);
        }

        /// <summary>
        /// The wall's new health and the damage dealt are sent together in one UpdatePlayerHealth
        /// message for the given faction.
        /// </summary>
        public void OnFactionWallHealthChanged(int damage, Faction faction, int health)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            var message = UpdatePlayerHealth.CreateUpdatePlayerHealth(bufferBuilder, faction, health, damage);
            UpdatePlayerHealth.FinishUpdatePlayerHealthBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.UpdatePlayerHealth, buffer);
        }

        /// <summary>
        /// Serialisation is handed to ZeusMessageSerializer. The method only decides whether anyone
        /// is listening, so the payload is never built when there is no subscriber.
        /// </summary>
        public void OnInteractiveCardChargeUpdate(int spellChargeAccumlated, int maxSpellCharge, Faction faction, HeroPowerState heroPowerState)
        {
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.UpdateHeroPowerCharge_v2, ZeusMessageSerializer.GetUpdateHeroPowerChargeMessage_v2(spellChargeAccumlated, maxSpellCharge, faction, heroPowerState));
        }

        /// <summary>
        /// Unlike the charge update, this builds the payload before checking for a subscriber, so
        /// it is built even when it is about to be dropped.
        /// </summary>
        public void OnInteractiveCardSpawned(Faction combatantFaction, int targetedSpellCardDataId, int level)
        {
            var buffer = ZeusMessageSerializer.GetSpawnHeroPowerMessage(combatantFaction, targetedSpellCardDataId, level);
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.SpawnHeroPower, buffer);
        }

        /// <summary>
        /// Both positions are written as inline structs inside the open table, like the other
        /// Convert calls on the builder.
        /// </summary>
        public void OnMissilePrelaunch(int combatantId, GridVector initialPosition, GridVector targetPosition, int targetId)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            Zeus.Messaging.MissilePrelaunch.StartMissilePrelaunch(bufferBuilder);
            Zeus.Messaging.MissilePrelaunch.AddCombatantId(bufferBuilder, combatantId);
            Zeus.Messaging.MissilePrelaunch.AddInitialPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, initialPosition));
            Zeus.Messaging.MissilePrelaunch.AddTargetPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, targetPosition));
            Zeus.Messaging.MissilePrelaunch.AddTargetId(bufferBuilder, targetId);
            var message = Zeus.Messaging.MissilePrelaunch.EndMissilePrelaunch(bufferBuilder);
            Zeus.Messaging.MissilePrelaunch.FinishMissilePrelaunchBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.MissilePrelaunch, buffer);
        }

        /// <summary>
        /// Delegates serialisation to ZeusMessageSerializer and sends it under MissileLaunched_v2
        /// only when there is a subscriber.
        /// </summary>
        public void OnMissileLaunched(AMissile missile, SimCombatant combatant)
        {
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.MissileLaunched_v2, ZeusMessageSerializer.GetMissileLaunchedMessage_v2(missile, combatant));
        }

        public void OnObstacleDestroyed(int obstacleId)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            var message = ObstacleDestroyed.CreateObstacleDestroyed(bufferBuilder, obstacleId);
            Zeus.Messaging.ObstacleDestroyed.FinishObstacleDestroyedBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.ObstacleDestroyed, buffer);
        }

        /// <summary>
        /// Sends both the tower id and the id of the plot it occupied, taken from the passed
        /// objects.
        /// </summary>
        public void OnTowerDeath(SimTower tower, SimPlot plot)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            var message = TowerDeath.CreateTowerDeath(bufferBuilder, tower.id, plot.id);
            Zeus.Messaging.TowerDeath.FinishTowerDeathBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.TowerDeath, buffer);
        }

        public void OnTroopAttackEnded(int troopId)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            var message = TroopAttackEnded.CreateTroopAttackEnded(bufferBuilder, troopId);
            Zeus.Messaging.TroopAttackEnded.FinishTroopAttackEndedBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.TroopAttackEnded, buffer);
        }

        public void OnTroopAttackStarted(int troopId, int victimID)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            var message = TroopAttackStarted.CreateTroopAttackStarted(bufferBuilder, troopId, victimID);
            Zeus.Messaging.TroopAttackStarted.FinishTroopAttackStartedBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.TroopAttackStarted, buffer);
        }

        /// <summary>
        /// Sends the troop id and the pounce target position as an inline struct.
        /// </summary>
        public void OnPounceStarted(int troopId, GridVector pounceTargetPosition)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            Zeus.Messaging.PounceStarted.StartPounceStarted(bufferBuilder);
            Zeus.Messaging.PounceStarted.AddTroopId(bufferBuilder, troopId);
            Zeus.Messaging.PounceStarted.AddPounceTargetPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, pounceTargetPosition));
            var message = Zeus.Messaging.PounceStarted.EndPounceStarted(bufferBuilder);
            Zeus.Messaging.PounceStarted.FinishPounceStartedBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.PounceStarted, buffer);
        }

        /// <summary>
        /// Builds exactly the same PounceStarted table as OnPounceStarted but tags it
        /// UpdatePounceTarget, so the receiver can tell a start from a retarget by the event code
        /// while reusing one decoder.
        /// </summary>
        public void UpdatePounceTargetPosition(int troopId, GridVector pounceTargetPosition)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            Zeus.Messaging.PounceStarted.StartPounceStarted(bufferBuilder);
            Zeus.Messaging.PounceStarted.AddTroopId(bufferBuilder, troopId);
            Zeus.Messaging.PounceStarted.AddPounceTargetPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, pounceTargetPosition));
            var message = Zeus.Messaging.PounceStarted.EndPounceStarted(bufferBuilder);
            Zeus.Messaging.PounceStarted.FinishPounceStartedBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.UpdatePounceTarget, buffer);
        }

        /// <summary>
        /// One message per bonus change, carrying the combatant id, the bonus type and its float
        /// value.
        /// </summary>
        public void OnBonusUpdated(int combatantId, Zeus.Messaging.BonusType bonusType, float value)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            Zeus.Messaging.BonusUpdate.StartBonusUpdate(bufferBuilder);
            Zeus.Messaging.BonusUpdate.AddId(bufferBuilder, combatantId);
            Zeus.Messaging.BonusUpdate.AddBonusType(bufferBuilder, bonusType);
            Zeus.Messaging.BonusUpdate.AddValue(bufferBuilder, value);
            var message = Zeus.Messaging.BonusUpdate.EndBonusUpdate(bufferBuilder);
            Zeus.Messaging.BonusUpdate.FinishBonusUpdateBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.BonusUpdate, buffer);
        }

        public void OnTroopDeath(int troopId, DeathContext ctx)
        {
            // Troop deaths go through the shared death helper, which writes the TroopDeath code
            // onto a CombatantDeath payload.
            OnCombatantDeath((byte)EventCode.TroopDeath, troopId, ctx);
        }

        /// <summary>
        /// Builds a CombatantDeath table for any caller. The event code is passed in rather than
        /// fixed, so the payload layout is shared while the tag can differ.
        /// </summary>
        private void OnCombatantDeath(byte eventCode, int id, DeathContext ctx)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            CombatantDeath.StartCombatantDeath(bufferBuilder);
            CombatantDeath.AddId(bufferBuilder, id);
            CombatantDeath.AddContext(bufferBuilder, ctx);
            var message = CombatantDeath.EndCombatantDeath(bufferBuilder);
            CombatantDeath.FinishCombatantDeathBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData(eventCode, buffer);
        }

        /// <summary>
        /// The impact point and the range are both sent as position structs under the
        /// ShowGroundEffect_v2 code. Note that range is written into the Radius field.
        /// </summary>
        public void ShowGroundEffect(int id, Faction faction, GridVector impactPosition, GridVector range, int effectLength, int spellId, int cost)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            ShowGroundEffect_v2.StartShowGroundEffect_v2(bufferBuilder);
            ShowGroundEffect_v2.AddId(bufferBuilder, id);
            ShowGroundEffect_v2.AddSpellId(bufferBuilder, spellId);
            ShowGroundEffect_v2.AddFaction(bufferBuilder, faction);
            ShowGroundEffect_v2.AddPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, impactPosition));
            ShowGroundEffect_v2.AddRadius(bufferBuilder, MessageConversion.Convert(bufferBuilder, range));
            ShowGroundEffect_v2.AddEffectDuration(bufferBuilder, effectLength);
            ShowGroundEffect_v2.AddCost(bufferBuilder, cost);
            var message = ShowGroundEffect_v2.EndShowGroundEffect_v2(bufferBuilder);
            ShowGroundEffect_v2.FinishShowGroundEffect_v2Buffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.ShowGroundEffect_v2, buffer);
        }

        /// <summary>
        /// The effect follows the combatant named by followTargetId instead of sitting at a fixed
        /// position, so no position is sent.
        /// </summary>
        public void ShowGroundFollowEffect(int id, Faction faction, GridVector range, int followTargetId, int spellId)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            Zeus.Messaging.ShowGroundFollowEffect.StartShowGroundFollowEffect(bufferBuilder);
            Zeus.Messaging.ShowGroundFollowEffect.AddId(bufferBuilder, id);
            Zeus.Messaging.ShowGroundFollowEffect.AddFaction(bufferBuilder, faction);
            Zeus.Messaging.ShowGroundFollowEffect.AddRange(bufferBuilder, MessageConversion.Convert(bufferBuilder, range));
            Zeus.Messaging.ShowGroundFollowEffect.AddFollowTargetId(bufferBuilder, followTargetId);
            Zeus.Messaging.ShowGroundFollowEffect.AddSpellId(bufferBuilder, spellId);
            var message = Zeus.Messaging.ShowGroundFollowEffect.EndShowGroundFollowEffect(bufferBuilder);
            Zeus.Messaging.ShowGroundFollowEffect.FinishShowGroundFollowEffectBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.ShowGroundFollowEffect, buffer);
        }

        public void OnTargetedSpellApplied(int spellId)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            var message = TargetedSpellApplied.CreateTargetedSpellApplied(bufferBuilder, spellId);
            Zeus.Messaging.TargetedSpellApplied.FinishTargetedSpellAppliedBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.TargetedSpellApplied, buffer);
        }

        /// <summary>
        /// Nothing is sent from here. The value is cached for the next low-frequency flush and is
        /// also passed straight to matchProps, which must already be set.
        /// </summary>
        public void OnCardCurrencyChanged(Faction faction, float currentCurrency)
        {
            cardCurrencyMap[faction] = currentCurrency;
            matchProps.ElixirVal(faction, currentCurrency);
        }

        /// <summary>
        /// In FlatBuffers a vector must be fully built before its parent table is started, so
        /// CreateVictimIdsVector comes before StartFreezeSpellMessage. Moving it inside the
        /// Start/End block would fail at build time. Only radius.x is sent, as a plain scalar.
        /// </summary>
        public void ShowFreezeSpell(int[] victimIds, GridVector origin, GridVector destination, int ticksFrozen, GridVector radius)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            var victimIdVector = FreezeSpellMessage.CreateVictimIdsVector(bufferBuilder, victimIds);
            FreezeSpellMessage.StartFreezeSpellMessage(bufferBuilder);
            FreezeSpellMessage.AddVictimIds(bufferBuilder, victimIdVector);
            FreezeSpellMessage.AddOrigin(bufferBuilder, MessageConversion.Convert(bufferBuilder, origin));
            FreezeSpellMessage.AddDestination(bufferBuilder, MessageConversion.Convert(bufferBuilder, destination));
            FreezeSpellMessage.AddTicksFrozen(bufferBuilder, ticksFrozen);
            FreezeSpellMessage.AddRadius(bufferBuilder, radius.x);
            var message = FreezeSpellMessage.EndFreezeSpellMessage(bufferBuilder);
            FreezeSpellMessage.FinishFreezeSpellMessageBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.FreezeSpellMessage, buffer);
        }

        /// <summary>
        /// Follows the same vector-before-table order as ShowFreezeSpell, and likewise sends only
        /// the x component of radius.
        /// </summary>
        public void ShowHealSpell(int[] victimIds, GridVector origin, GridVector radius)
        {
            var bufferBuilder = new FlatBufferBuilder(1);

            var victimIdVector = HealSpellMessage.CreateVictimIdsVector(bufferBuilder, victimIds);
            HealSpellMessage.StartHealSpellMessage(bufferBuilder);
            HealSpellMessage.AddVictimIds(bufferBuilder, victimIdVector);
            HealSpellMessage.AddOrigin(bufferBuilder, MessageConversion.Convert(bufferBuilder, origin));
            HealSpellMessage.AddRadius(bufferBuilder, radius.x);
            var message = HealSpellMessage.EndHealSpellMessage(bufferBuilder);
            HealSpellMessage.FinishHealSpellMessageBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.HealSpellMessage, buffer);
        }

        /// <summary>
        /// Both the card-usage record and the spawn message happen only while a subscriber is
        /// attached. The card key is "T" followed by the unit data id; for example, unit id 12
        /// gives "T12". It is stamped with the last tick stored by Tick.
        /// </summary>
        public void OnSpawnedTroop(SimTroop troop, int sourceId)
        {
            if (onSerialisedData != null)
            {
                matchProps.UsedCard(troop.Faction, "T" + troop.unitData.Id, ticksElapsed);
                onSerialisedData((byte)EventCode.SpawnTroop, ZeusMessageSerializer.GetSpawnTroopMessage(troop, sourceId));
            }
        }

        /// <summary>
        /// Game-over subscribers are notified first, and the GameOver_v2 payload is sent
        /// afterwards.
        /// </summary>
        public void OnGameOver(GameTimer gameTimer, GameOverState result, int player1TowersDestroyed, int player2TowersDestroyed)
        {
            if (onGameOver != null)
                onGameOver(gameTimer, result, player1TowersDestroyed, player2TowersDestroyed);

            var bufferBuilder = new FlatBufferBuilder(1);
            GameOver_v2.StartGameOver_v2(bufferBuilder);
            GameOver_v2.AddResult(bufferBuilder, MessageConversion.Convert(result));
            // Computed from the two tower counts: it is true only when both are below 5. For
            // example, 2 and 4 gives true, while 5 and 0 gives false.
            GameOver_v2.AddWasTimeOut(
                bufferBuilder,
                player1TowersDestroyed < 5 && player2TowersDestroyed < 5);
            GameOver_v2.AddTowersPlayer1(bufferBuilder, player1TowersDestroyed);
            GameOver_v2.AddTowersPlayer2(bufferBuilder, player2TowersDestroyed);
            GameOver_v2.AddTicksElapsed(bufferBuilder, gameTimer.TicksElapsed);
            var message = GameOver_v2.EndGameOver_v2(bufferBuilder);
            Zeus.Messaging.GameOver_v2.FinishGameOver_v2Buffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.GameOver_v2, buffer);
        }

        /// <summary>
        /// Only the card's Id is taken from nextCard; it is sent with the level and faction.
        /// </summary>
        public void OnDrawnCard(CardData nextCard, Faction faction, int cardLevel)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            var message = DrawCard.CreateDrawCard(bufferBuilder, nextCard.Id, cardLevel, faction);
            Zeus.Messaging.DrawCard.FinishDrawCardBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.DrawCard, buffer);
        }

        /// <summary>
        /// Like OnSpawnedTroop, the usage record depends on a subscriber being present. Spell cards
        /// use the key "S" followed by the spell id; for example, spell 7 gives "S7".
        /// </summary>
        public void OnCastTargetedSpell(ISpellProjectile spell)
        {
            if (onSerialisedData != null)
            {
                matchProps.UsedCard(spell.Faction, "S" + spell.SpellId, ticksElapsed);
                onSerialisedData((byte)EventCode.TargetedSpellCast_v2, ZeusMessageSerializer.GetTargetedSpellCastMessage(spell));
            }
        }

        /// <summary>
        /// Returns the payload instead of raising onSerialisedData, so the caller decides where it
        /// goes.
        /// </summary>
        public byte[] InitGameMessage(GameData gameSetup, int timeCode)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            // The remaining seconds are the configured duration minus timeCode steps of
            // TimeDeltaMillis each. With a duration of 180 s, a delta of, say, 100 ms and timeCode
            // 300, this gives 180 − 30 = 150. The int cast truncates toward zero, so 149.95
            // becomes 149, and a timeCode past the full duration gives a negative value.
            int remainingTime = (int)(gameSetup.GameDurationSeconds - timeCode *(Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis / 1000.0));
            var message = InitGame.CreateInitGame(bufferBuilder, remainingTime);
            InitGame.FinishInitGameBuffer(bufferBuilder, message);
            return bufferBuilder.SizedByteArray();
        }

        /// <summary>
        /// Sends every buffered move as one CombatantsMoved message, or nothing when no combatant
        /// moved since the last flush.
        /// </summary>
        private void SerialiseCombatantsMoved()
        {
            Dictionary<int, SimCombatant>.ValueCollection combatants = combatantMovedMap.Values;
            var count = combatantMovedMap.Values.Count;
            if (count > 0)
            {
                var bufferBuilder = new FlatBufferBuilder(1);
                // The array is sized from the count taken above, and the dictionary is not
                // modified during the loop, so the index cannot overrun.
                var kvps = new Offset<MovedCombatant>[count];
                int index = 0;
                foreach (var combatant in combatants)
                {
                    // Each MovedCombatant table is built and ended before the next is started,
                    // because FlatBuffers does not allow nested open tables. Only their offsets
                    // are kept for the vector.
                    kvps[index] = CreateMovedCombatant(bufferBuilder, combatant, combatantTargetMap[combatant.id]);
                    index++;
                }
                // The vector of table offsets is created after all element tables and before the
                // root table that references it.
                VectorOffset vectorOffset = CombatantsMoved.CreateCombatantsVector(bufferBuilder, kvps);
                var message = CombatantsMoved.CreateCombatantsMoved(bufferBuilder, vectorOffset);
                CombatantsMoved.FinishCombatantsMovedBuffer(bufferBuilder, message);
                var buffer = bufferBuilder.SizedByteArray();
                if (onSerialisedData != null)
                    onSerialisedData((byte)EventCode.CombatantsMoved, buffer);
            }
        }

        /// <summary>
        /// Returns the offset of a finished MovedCombatant table. The caller must not have another
        /// table open on the same builder when calling it.
        /// </summary>
        private Offset<MovedCombatant> CreateMovedCombatant(FlatBufferBuilder bufferBuilder, SimCombatant combatant, GridVector targetPosition)
        {
            MovedCombatant.StartMovedCombatant(bufferBuilder);
            MovedCombatant.AddId(bufferBuilder, combatant.id);
            // The position is read from the combatant at flush time, not at the time of the move
            // callback.
            MovedCombatant.AddPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, combatant.position));
            MovedCombatant.AddTargetPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, targetPosition));
            return MovedCombatant.EndMovedCombatant(bufferBuilder);
        }

        /// <summary>
        /// The charge, drain and lightning beam pairs all carry an origin id and a victim id. Each
        /// pair is tagged with its own Begin or End event code.
        /// </summary>
        public void ShowChargeBeamEffect(int originID, int destinationID)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            BeginChargeBeam.StartBeginChargeBeam(bufferBuilder);
            BeginChargeBeam.AddId(bufferBuilder, originID);
            BeginChargeBeam.AddVictimID(bufferBuilder, destinationID);
            var message = BeginChargeBeam.EndBeginChargeBeam(bufferBuilder);
            BeginChargeBeam.FinishBeginChargeBeamBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.BeginChargeBeam, buffer);
        }

        public void ShowDrainBeamEffect(int originID, int destinationID)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            BeginDrainBeam.StartBeginDrainBeam(bufferBuilder);
            BeginDrainBeam.AddId(bufferBuilder, originID);
            BeginDrainBeam.AddVictimID(bufferBuilder, destinationID);
            var message = BeginDrainBeam.EndBeginDrainBeam(bufferBuilder);
            BeginDrainBeam.FinishBeginDrainBeamBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.BeginDrainBeam, buffer);
        }

        public void ShowLightningBeamEffect(int originID, int destinationID)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            BeginLightningBeam.StartBeginLightningBeam(bufferBuilder);
            BeginLightningBeam.AddId(bufferBuilder, originID);
            BeginLightningBeam.AddVictimID(bufferBuilder, destinationID);
            var message = BeginLightningBeam.EndBeginLightningBeam(bufferBuilder);
            BeginLightningBeam.FinishBeginLightningBeamBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.BeginLightningBeam, buffer);
        }

        /// <summary>
        /// Sends the caster id and the cast duration in ticks.
        /// </summary>
        public void ShowFreezeCast(int combatantID, int castTime)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            FreezeSpellCast.StartFreezeSpellCast(bufferBuilder);
            FreezeSpellCast.AddCaster(bufferBuilder, combatantID);
            FreezeSpellCast.AddTicks(bufferBuilder, castTime);
            var message = FreezeSpellCast.EndFreezeSpellCast(bufferBuilder);
            FreezeSpellCast.FinishFreezeSpellCastBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.FreezeSpellCast, buffer);
        }

        public void StopChargeBeamEffect(int originID)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            EndChargeBeam.StartEndChargeBeam(bufferBuilder);
            EndChargeBeam.AddId(bufferBuilder, originID);
            var message = EndChargeBeam.EndEndChargeBeam(bufferBuilder);
            EndChargeBeam.FinishEndChargeBeamBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.EndChargeBeam, buffer);
        }

        public void StopDrainBeamEffect(int originID)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            EndDrainBeam.StartEndDrainBeam(bufferBuilder);
            EndDrainBeam.AddId(bufferBuilder, originID);
            var message = EndDrainBeam.EndEndDrainBeam(bufferBuilder);
            EndDrainBeam.FinishEndDrainBeamBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.EndDrainBeam, buffer);
        }

        /// <summary>
        /// The end message for the lightning beam also carries the target id, unlike the charge and
        /// drain end messages, which send only the origin.
        /// </summary>
        public void StopLightningBeamEffect(int originID, int targetID)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            EndLightningBeam.StartEndLightningBeam(bufferBuilder);
            EndLightningBeam.AddSrcId(bufferBuilder, originID);
            EndLightningBeam.AddTargetId(bufferBuilder, targetID);
            var message = EndLightningBeam.EndEndLightningBeam(bufferBuilder);
            EndLightningBeam.FinishEndLightningBeamBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.EndLightningBeam, buffer);
        }

        /// <summary>
        /// Serialisation is delegated to ZeusMessageSerializer and happens only when there is a
        /// subscriber.
        /// </summary>
        public void OnSpawnedTower(SimTower spawnedTower)
        {
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.SpawnTower, ZeusMessageSerializer.GetSpawnTowerMessage(spawnedTower));
        }

        /// <summary>
        /// Sends the countdown length in ticks, its position, its cost and its faction in one
        /// ShowCountdownClock table.
        /// </summary>
        public void OnShowCountdownClock(Faction faction, GridVector position, int ticks, int elixerCost)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            ShowCountdownClock.StartShowCountdownClock(bufferBuilder);
            ShowCountdownClock.AddTicks(bufferBuilder, ticks);
            ShowCountdownClock.AddPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, position));
            ShowCountdownClock.AddElixerCost(bufferBuilder, elixerCost);
            ShowCountdownClock.AddFaction(bufferBuilder, faction);
            var message = ShowCountdownClock.EndShowCountdownClock(bufferBuilder);
            ShowCountdownClock.FinishShowCountdownClockBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.ShowCountdownClock, buffer);
        }

        public void NotifyAmmoAmountChanged(SimCombatant combatant, int current, int max)
        {
        }

        public void OnSpawnedPlot(SimPlot plot)
        {
            // The plot is logged through its ToString at Info level before the subscriber check,
            // so the log entry is written even when no message is sent.
            logger.Info("Spawning plot: " + plot);
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.SpawnPlot, ZeusMessageSerializer.GetSpawnPlotMessage(plot));
        }


        public void OnSpawnBaseItem(SimObstacle baseItem)
        {
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.SpawnBaseItem, ZeusMessageSerializer.GetSpawnBaseItemMessage(baseItem));
        }

        /// <summary>
        /// Invokes onUpdatePlayerDeck directly, without the null check used for the other events.
        /// </summary>
        public void UpdatePlayerDeck(Faction faction)
        {
            onUpdatePlayerDeck(faction);
        }

        public void OnTowerSpawnedTroops(int towerId)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            TowerSpawnedTroops.StartTowerSpawnedTroops(bufferBuilder);
            TowerSpawnedTroops.AddId(bufferBuilder, towerId);
            var message = TowerSpawnedTroops.EndTowerSpawnedTroops(bufferBuilder);
            TowerSpawnedTroops.FinishTowerSpawnedTroopsBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.TowerSpawnedTroops, buffer);
        }

        /// <summary>
        /// The string must be created before StartPlayHeroAnimation, for the same reason the
        /// victim-id vectors are: FlatBuffers only accepts offsets to already-finished objects
        /// while a table is open.
        /// </summary>
        public void OnShowHeroAnimation(Faction faction, string name)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            var nameStringOffset = bufferBuilder.CreateString(name);
            PlayHeroAnimation.StartPlayHeroAnimation(bufferBuilder);
            PlayHeroAnimation.AddName(bufferBuilder, nameStringOffset);
            PlayHeroAnimation.AddFaction(bufferBuilder, faction);
            var message = PlayHeroAnimation.EndPlayHeroAnimation(bufferBuilder);
            PlayHeroAnimation.FinishPlayHeroAnimationBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.ShowHeroAnimation, buffer);
        }

        /// <summary>
        /// The payload is always built, but the card-usage record (key "S" followed by id) and the
        /// send happen only with a subscriber. Here the key uses the id argument rather than a
        /// spell id.
        /// </summary>
        public void OnCastSummonSpell(int id, Faction faction, int ticks, GridVector position)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            SummonSpellCast.StartSummonSpellCast(bufferBuilder);
            SummonSpellCast.AddId(bufferBuilder, id);
            SummonSpellCast.AddFaction(bufferBuilder, faction);
            SummonSpellCast.AddTicks(bufferBuilder, ticks);
            SummonSpellCast.AddPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, position));

            var message = SummonSpellCast.EndSummonSpellCast(bufferBuilder);
            SummonSpellCast.FinishSummonSpellCastBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
            {
                matchProps.UsedCard(faction, "S" + id, ticksElapsed);
                onSerialisedData((byte)EventCode.SummonSpellCast, buffer);
            }
        }

        /// <summary>
        /// The parameter shadows the ticksElapsed field; only the argument is sent, and the field
        /// is left unchanged.
        /// </summary>
        public void UpdateTicksPassed(int ticksElapsed)
        {
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.UpdateTicksPassed, ZeusMessageSerializer.GetUpdateTicksPassedMessage(ticksElapsed));
        }

        /// <summary>
        /// The message is sent, the use is recorded on matchProps, and only then are
        /// onHeroAbilityUsed handlers raised, so handlers see the recorded use. The card id and
        /// faction are serialised.
        /// </summary>
        public void OnHeroAbilityUsed(int cardId, Faction source, int level)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            HeroAbilityUsed.StartHeroAbilityUsed(bufferBuilder);
            HeroAbilityUsed.AddCardId(bufferBuilder, cardId);
            HeroAbilityUsed.AddFaction(bufferBuilder, source);
            var message = HeroAbilityUsed.EndHeroAbilityUsed(bufferBuilder);
            HeroAbilityUsed.FinishHeroAbilityUsedBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.HeroAbilityUsed, buffer);
            matchProps.UsedHeroAbility(source);
            if (onHeroAbilityUsed != null)
                onHeroAbilityUsed(source);
        }

        /// <summary>
        /// OnActivateTower and OnActivateCastle each wrap a single id using ZeusMessageSerializer.
        /// </summary>
        public void OnActivateTower(int towerId)
        {
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.ActivateTower, ZeusMessageSerializer.GetActivateTowerMessage(towerId));
        }

        public void OnActivateCastle(int castleId)
        {
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.ActivateCastle, ZeusMessageSerializer.GetActivateCastleMessage(castleId));
        }

        /// <summary>
        /// The radius and knockback radius from the blast data are written as inline structs, and
        /// its layer is converted to the messaging enum. All of these Add calls happen inside the
        /// open Blast table.
        /// </summary>
        public void Blast(Faction faction, GridVector position, BlastData modelData)
        {
            var bufferBuilder = new FlatBufferBuilder(1);
            Zeus.Messaging.Blast.StartBlast(bufferBuilder);
            Zeus.Messaging.Blast.AddFaction(bufferBuilder, faction);
            Zeus.Messaging.Blast.AddPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, position));
            Zeus.Messaging.Blast.AddRadius(bufferBuilder, MessageConversion.Convert(bufferBuilder, modelData.Radius));
            Zeus.Messaging.Blast.AddKnockBackRadius(bufferBuilder, MessageConversion.Convert(bufferBuilder, modelData.KnockBackRadius));
            Zeus.Messaging.Blast.AddMass(bufferBuilder, modelData.Mass);
            Zeus.Messaging.Blast.AddLayer(bufferBuilder, MessageConversion.Convert(modelData.Layer));
            var message = Zeus.Messaging.Blast.EndBlast(bufferBuilder);

            Zeus.Messaging.Blast.FinishBlastBuffer(bufferBuilder, message);
            var buffer = bufferBuilder.SizedByteArray();
            if (onSerialisedData != null)
                onSerialisedData((byte)EventCode.Blast, buffer);
        }

        /// <summary>
        /// The empty GamePaused table is built only when a subscriber exists; the payload carries
        /// no fields, just the event code.
        /// </summary>
        public void OnGamePaused()
        {
            if (onSerialisedData != null)
            {
                var bufferBuilder = new FlatBufferBuilder(1);
                GamePaused.StartGamePaused(bufferBuilder);
                var message = GamePaused.EndGamePaused(bufferBuilder);
                GamePaused.FinishGamePausedBuffer(bufferBuilder, message);
                var buffer = bufferBuilder.SizedByteArray();
                onSerialisedData((byte)EventCode.GamePaused, buffer);
            }
        }

        /// <summary>
        /// Mirrors OnGamePaused and sends an empty GameResumed table under its own code.
        /// </summary>
        public void OnGameResumed()
        {
            if (onSerialisedData != null)
            {
                var bufferBuilder = new FlatBufferBuilder(1);
                GameResumed.StartGameResumed(bufferBuilder);
                var message = GameResumed.EndGameResumed(bufferBuilder);
                GameResumed.FinishGameResumedBuffer(bufferBuilder, message);
                var buffer = bufferBuilder.SizedByteArray();
                onSerialisedData((byte)EventCode.GameResumed, buffer);
            }
        }

        public void TowerUpgraded(int towerId, int upgradeDurationMillis)
        {
        }
    }
}
