/*
 * Bridges the game's network connection and the client simulation in both directions. Received
 * messages enter through handleFramedMessage and are routed by numeric ID to handlers. Most
 * handlers check the FlatBuffers file identifier, read the table and pass its fields to
 * SimulationEventHandler or to one of the class's events. Outgoing commands go the other way:
 * Request methods encode them into FlatBuffers byte arrays and hand them to the abstract
 * SendMessage, which derived classes implement as the transport. The assign-player request caches
 * its arguments so a rejoin can resend them. The rejoin flag then changes how the following
 * assign-player response and preload message are handled.
 */
using ZALVATIA;
using FlatBuffers;
using log4net;
using System;
using WyrmTale;
using Dravetor.Simulation;
using TowerId = System.Int32;
using DataCardId = System.Int32;
using Zeus;
using Zeus.Simulation;
using Zeus.Messaging;
using ZeusServer.ZeusSimulation.Rules.Taunts;
using GridVector = Zeus.Simulation.GridVector;
using CardData = Zeus.Messaging.CardData;

public abstract partial class ServerMessageHandler {
    private static readonly ILog logger = LogManager.GetLogger(typeof(ServerMessageHandler));

    /// <summary>
    /// Pairs an outgoing message ID with its finished FlatBuffers bytes. Every Request method and
    /// SendAnalyticsData builds one and passes it to SendMessage, which decides how it reaches the
    /// server.
    /// </summary>
    protected struct PendingMessage {
        public int messageID;
        public byte[] buffer;
    }

    /// <summary>
    /// Payload of OnPreloadAssetsStart, filled only by HandlePreloadData from the preload message.
    /// Decks are copied into fresh CardReference arrays, and a deck is a zero-length array when the
    /// message lists no cards for that player.
    /// </summary>
    public struct PreloadAssetsArguments {
        public CardReference[] Player1Deck;
        public CardReference[] Player2Deck;

        public int Player1HeroId;
        public int Player2HeroId;

        /// <summary>
        /// Copied straight from the preload message's IsRejoining field. It is separate from
        /// isRejoiningDuringGameplay, which stops this struct from being built at all.
        /// </summary>
        public bool IsRejoining;

        public int Player1HeroLevel;
        public int Player2HeroLevel;
    }

    /// <summary>
    /// Client UTC time minus the server time reported in the assign-player response, set in
    /// HandleAssignPlayerResponse. It is zero until that response is handled and is not changed by
    /// the response to a rejoin request.
    /// </summary>
    private TimeSpan serverClientDelta;

    /// <summary>
    /// Arguments of the most recent RequestAssignPlayer call, kept so RequestAssignPlayerForRejoin
    /// can resend the same deck, hero, towers and auth key. All of them hold default values until
    /// RequestAssignPlayer has run once.
    /// </summary>
    private CardReference[] cardReference;
    private int heroCardId;
    private int heroLevel;
    private int frontTowerID;
    private int frontTowerLevel;
    private int backTowerID;
    private int backTowerLevel;
    private string authKey;

    /// <summary>
    /// Set by RequestAssignPlayerForRejoin and cleared only in HandlePreloadData. While it is true,
    /// assign-player responses are ignored and the next preload message is answered with
    /// InformPreloadComplete instead of raising OnPreloadAssetsStart.
    /// </summary>
    private bool isRejoiningDuringGameplay;

    /// <summary>
    /// Receiver of nearly all gameplay messages. Some handlers skip their work when it is null,
    /// while others call it directly. Any exception thrown from those calls is caught and logged by
    /// handleFramedMessage with the message ID.
    /// </summary>
    public ISimulationEventHandler SimulationEventHandler { get; set; }

    public TimeSpan ServerClientDelta { get { return serverClientDelta; } }

    /// <summary>
    /// Raised when the assign-player response is handled, with the server's player ID cast to
    /// Faction.
    /// </summary>
    public event Action<Faction> OnFactionAssigned;

    /// <summary>
    /// Raised by the handler for message 25, which ignores that message's payload.
    /// </summary>
    public event Action OnSynchronised;

    public event Action<ActionCommand> OnAddActionCommand;

    /// <summary>
    /// Raised with decks and hero data when a preload message arrives outside a rejoin.
    /// </summary>
    public event Action<PreloadAssetsArguments> OnPreloadAssetsStart;

    /// <summary>
    /// Receives the Reference and Response values of a connection-quality response unchanged, in
    /// that order.
    /// </summary>
    public event Action<long, long> OnConnectionQualityUpdate;

    /// <summary>
    /// Transport hook that delivers the encoded buffer under its message ID. Every outgoing path in
    /// this class ends here.
    /// </summary>
    protected abstract void SendMessage(PendingMessage message);

    /// <summary>
    /// Called by HandlePreloadData when a rejoin skips decoding the preload message.
    /// Implementations can use it to report that preloading is finished without
    /// OnPreloadAssetsStart having been raised.
    /// </summary>
    public abstract void InformPreloadComplete();

    protected ServerMessageHandler() { }

    /// <summary>
    /// Routes one received message to its handler by numeric ID, first logging the name EventCode
    /// gives for that ID. The try/catch wraps every handler, so a malformed payload or a failing
    /// listener is logged with its ID and does not reach the caller. Unknown IDs are logged as
    /// warnings and dropped. Because the method is virtual, a derived class can handle some IDs
    /// itself and pass the rest to this switch.
    /// </summary>
    protected virtual void handleFramedMessage(int messageID, ByteBuffer payload) {
        logger.Debug("Handling message: " + EventCode.GetName(messageID));

        try {
            switch (messageID) {
                case 1:
                    HandleAssignPlayerResponse(payload);
                    break;

                case 3:
                    HandlePreloadData(payload);
                    break;

                case 25:
                    HandleSyncAndStart(payload);
                    break;

                case 31:
                    HandleSpawnHeroPower(payload);
                    break;

                case 26:
                    HandleSpawnPlot(payload);
                    break;

                case 27:
                    HandleSpawnBaseItem(payload);
                    break;

                case 5:
                    HandleSpawnTower(payload);
                    break;

                case 75:
                    HandleUpdateHeroPowerCharge(payload);
                    break;

                case 17:
                    CardCurrencyChangedEvent(payload);
                    break;

                case 2:
                    HandleSpawnTroop(payload);
                    break;

                case 19:
                    HandleDrawCard(payload);
                    break;

                case 8:
                    HandleCombatantsMoved(payload);
                    break;

                case 10:
                    HandleTroopDeath(payload);
                    break;

                case 9:
                    HandleHealthChanged(payload);
                    break;

                case 11:
                    HandleUpdatePlayerHealth(payload);
                    break;

                case 76:
                    HandleMissileLaunched(payload);
                    break;

                case 15:
                    HandleTargetedSpellApplied(payload);
                    break;

                case 16:
                    TroopAttackStartedEvent(payload);
                    break;

                case 85:
                    PounceStartedEvent(payload);
                    break;

                case 21:
                    HandleTowerDeath(payload);
                    break;

                case 79:
                    HandleTargetedSpellCast(payload);
                    break;

                case 29:
                    HandleObstacleDestroyed(payload);
                    break;

                case 32:
                    HandleTroopAttackEnded(payload);
                    break;

                case 33:
                    HandleFreezeSpellMessage(payload);
                    break;
                case 35:
                    HandleBeginChargeBeam(payload);
                    break;
                case 36:
                    HandleEndChargeBeam(payload);
                    break;
                case 37:
                    HandleMissilePrelaunch(payload);
                    break;
                case 38:
                    HandleUpdateTargetCombatant(payload);
                    break;
                case 39:
                    HandleHealSpellMessage(payload);
                    break;
                case 40:
                    HandleUpdatePlayerDeck(payload);
                    break;
                case 41:
                    HandleUpdateCombatantAttack(payload);
                    break;
                case 48:
                    HandleFreezeSpellCast(payload);
                    break;
                case 49:
                    HandleShowCountdownClock(payload);
                    break;
                case 50:
                    HandleBeginDrainBeam(payload);
                    break;
                case 51:
                    HandleEndDrainBeam(payload);
                    break;
                case 87:
                    HandleBeginLightningBeam(payload);
                    break;
                case 88:
                    HandleEndLightningBeam(payload);
                    break;
                case 52:
                    HandleBonusUpdated(payload);
                    break;
                case 78:
                    HandleShowGroundEffect(payload);
                    break;
                case 24:
                    HandleShowGroundFollowEffect(payload);
                    break;
                case 53:
                    HandleUpdatePlayerScores(payload);
                    break;
                case 54:
                    HandleUpdateDestroyedTowers(payload);
                    break;
                case 56:
                    HandleConnectionQualityResponse(payload);
                    break;
                case 57:
                    HandleTowerSpawnedTroops(payload);
                    break;

                // IDs 58, 63, 64, 89 and 90 have handlers that take no payload; each one only
                // notifies SimulationEventHandler.
                case 58:
                    HandleRejoiningGame();
                    break;
                case 59:
                    HandleShowHeroAnimation(payload);
                    break;
                case 60:
                    HandleSummonSpellCast(payload);
                    break;
                case 63:
                    HandleTutorialTimerEnabled();
                    break;
                case 64:
                    HandleInvalidHeroPowerRequest();
                    break;
                case 14:
                    HandleUpdateTicksPassed(payload);
                    break;
                case 66:
                    HandleHeroAbilityUsed(payload);
                    break;
                case 69:
                    HandleTaunts(payload);
                    break;
                case 70:
                    HandleActivateTower(payload);
                    break;
                case 71:
                    HandleActivateCastle(payload);
                    break;
                case 72:
                    HandleBlast(payload);
                    break;
                case 80:
                    HandleGameFinished(payload);
                    break;
                case 81:
                    HandleGameOver(payload);
                    break;
                // Reads the same PounceStarted layout as ID 85; only the listener method that
                // receives it differs.
                case 86:
                    HandleUpdatePounceTarget(payload);
                    break;
                case 89:
                    HandleGamePaused();
                    break;
                case 90:
                    HandleGameResumed();
                    break;
                default:
                    logger.Warn("Omitting unknown Message: " + messageID);
                    break;
            }
        } catch (Exception ex)
        {
            logger.Error(
                string.Format("Error handling framed message {0}", messageID),
                ex
            );
        }
    }

    /// <summary>
    /// Encodes a play-card command for cardId at a grid position and sends it as message 45. The
    /// position struct is added between StartPlayCard and EndPlayCard because FlatBuffers stores
    /// structs inline in their table. AssociatedId is always 0 on this path.
    /// </summary>
    public void RequestPlayCard(int cardId, GridVector position) {
        // The builder starts with a capacity of one byte and grows as fields are written, so the
        // value is only a starting size.
        var builder = new FlatBufferBuilder(1);
        PlayCard.StartPlayCard(builder);
        PlayCard.AddCardId(builder, cardId);
        PlayCard.AddPosition(builder, MessageConversion.Convert(builder, position));
        PlayCard.AddAssociatedId(builder, 0);
        var end = PlayCard.EndPlayCard(builder);
        PlayCard.FinishPlayCardBuffer(builder, end);

        // SizedByteArray copies out just the bytes written, dropping the builder's unused space,
        // because FlatBuffers fills its buffer from the back.
        var buf = builder.SizedByteArray();
        this.SendMessage(new PendingMessage() {
            messageID = 45,
            buffer = buf,
        });
    }

    /// <summary>
    /// Serialises the user, event and misc properties as JSON strings, adds the device ID, and
    /// sends them as a ClientAnalyticsData table under message 77. Any exception raised while
    /// gathering, encoding or sending is logged and swallowed, so a failure here never propagates
    /// to the caller.
    /// </summary>
    public virtual void SendAnalyticsData(MatchAccountData analyticsData)
    {
        try
        {
            var userProps = GatherUserPropertiesAnalyticsData();
            var eventProps = GatherEventPropertiesAnalyticsData(analyticsData);
            var miscProps = GatherMiscAnalyticsData();

            string deviceId = Analytics.Instance.GetDeviceId();

            FlatBufferBuilder builder = new FlatBufferBuilder(1);
            // All four strings are created before CreateClientAnalyticsData opens the table,
            // because FlatBuffers cannot build a nested object while a table is open.
            StringOffset miscPropertiesOffset = builder.CreateString(miscProps);
            StringOffset userPropertiesOffset = builder.CreateString(userProps);
            StringOffset eventPropertiesOffset = builder.CreateString(eventProps);
            // A null device ID is sent as the text unknown, so the string field is always present.
            StringOffset deviceIdOffset = builder.CreateString(deviceId == null ? "unknown" : deviceId);

            Offset<ClientAnalyticsData> analyticsDataOffset = ClientAnalyticsData.CreateClientAnalyticsData(builder, deviceIdOffset, -1, userPropertiesOffset, eventPropertiesOffset, miscPropertiesOffset);
            ClientAnalyticsData.FinishClientAnalyticsDataBuffer(builder, analyticsDataOffset);

            SendMessage(new PendingMessage()
            {
                messageID = 77,
                buffer = builder.SizedByteArray(),
            });
        }
        catch (Exception ex)
        {
            logger.Error("Failed to gather and push analytics data", ex);
        }
    }

    /// <summary>
    /// Copies every key and value from the standard game-server analytics record's UserProperties
    /// into a JSON object and returns its serialised text. If there are no properties, the object
    /// has no keys.
    /// </summary>
    private string GatherUserPropertiesAnalyticsData()
    {
        JSON userProps_json = new JSON();

        AnalyticsEvents.Standard standardData = AnalyticsEvents.Standard.GameServer();

        foreach (var item in standardData.UserProperties)
        {
            userProps_json[item.Key] = item.Value;
        }

        return userProps_json.serialized;
    }

    /// <summary>
    /// Returns JSON with a single app_version key holding the version string from EPSBuildSettings,
    /// requested with bytesOnly set to false.
    /// </summary>
    private string GatherMiscAnalyticsData()
    {
        JSON misc_json = new JSON();

        misc_json["app_version"] = EPSBuildSettings.getVersionString(bytesOnly: false);

        return misc_json.serialized;
    }

    /// <summary>
    /// Maps eight fields of analyticsData onto fixed JSON keys, one key per field. A null
    /// analyticsData throws here, and the exception is caught by SendAnalyticsData.
    /// </summary>
    private string GatherEventPropertiesAnalyticsData(MatchAccountData analyticsData)
    {
        JSON eventProps_json = new JSON();
        eventProps_json["current_arena"] = analyticsData.currentArena;
        eventProps_json["matchmaking_retries"] = analyticsData.matchmakingRetries;
        eventProps_json["matchmaking_wait"] = analyticsData.matchmakingWait;
        eventProps_json["preload_own"] = analyticsData.preloadOwn;
        eventProps_json["preload_other"] = analyticsData.preloadOther;
        eventProps_json["opponent_rank"] = analyticsData.opponentRank;
        eventProps_json["chips_spent"] = analyticsData.chipsSpent;
        eventProps_json["chips_earned"] = analyticsData.chipsEarned;
        return eventProps_json.serialized;
    }

    /// <summary>
    /// Sends message 55 with the current UTC tick count as Reference.
    /// HandleConnectionQualityResponse later passes a response's Reference and Response to
    /// OnConnectionQualityUpdate. Ticks are 100-nanosecond units, so a difference of 1,500,000
    /// between two tick values is 150 ms.
    /// </summary>
    public void RequestConnectionQuality() {
        var builder = new FlatBufferBuilder(1);
        ConnectionQualityRequest.StartConnectionQualityRequest(builder);
        ConnectionQualityRequest.AddReference(builder, DateTime.UtcNow.Ticks);
        var end = ConnectionQualityRequest.EndConnectionQualityRequest(builder);
        ConnectionQualityRequest.FinishConnectionQualityRequestBuffer(builder, end);

        this.SendMessage(new PendingMessage() {
            messageID = 55,
            buffer = builder.SizedByteArray(),
        });
    }

    /// <summary>
    /// Sends the taunt enum's integer value as the ID under message 68. Message 69 is the taunt
    /// response, which HandleTaunts passes whole to OnTaunt.
    /// </summary>
    public void RequestTaunt(TauntType tauntType)
    {
        var builder = new FlatBufferBuilder(1);
        TauntRequest.StartTauntRequest(builder);
        TauntRequest.AddId(builder, (int)tauntType);
        var end = TauntRequest.EndTauntRequest(builder);
        TauntRequest.FinishTauntRequestBuffer(builder, end);

        this.SendMessage(new PendingMessage()
        {
            messageID = 68,
            buffer = builder.SizedByteArray(),
        });
    }

    public void RequestTowerUpgrade(TowerId towerId, int pathId) {
    }

    /// <summary>
    /// Resends the assignment cached by the last RequestAssignPlayer call. The rejoin flag is set
    /// before sending, so even an immediate response sees it. This must follow at least one
    /// RequestAssignPlayer call; before that the cached deck is null and reading its Length throws.
    /// This exception is not caught here.
    /// </summary>
    public void RequestAssignPlayerForRejoin() {
        isRejoiningDuringGameplay = true;

        RequestAssignPlayer(cardReference, heroCardId, heroLevel, frontTowerID, frontTowerLevel, backTowerID, backTowerLevel, authKey);
    }

    /// <summary>
    /// Caches every argument for later rejoins, then encodes the deck, hero, tower data and auth
    /// key into an AssignPlayerRequest and sends it as message 1. A response with ID 1 is handled
    /// by HandleAssignPlayerResponse. A null deck throws at Length after the cache has already been
    /// overwritten.
    /// </summary>
    public void RequestAssignPlayer(
            CardReference[] cardReference,
            DataCardId heroCardID,
            int heroLevel,
            int frontTowerID,
            int frontTowerLevel,
            int backTowerID,
            int backTowerLevel,
            string authKey
    ) {
        this.cardReference = cardReference;
        this.heroCardId = heroCardID;
        this.heroLevel = heroLevel;
        this.authKey = authKey;
        this.frontTowerID = frontTowerID;
        this.frontTowerLevel = frontTowerLevel;
        this.backTowerID = backTowerID;
        this.backTowerLevel = backTowerLevel;

        var builder = new FlatBufferBuilder(1);

        // The deck vector is built before the table starts, because FlatBuffers requires vectors
        // to be finished before the table that references them is opened.
        AssignPlayerRequest.StartDeckVector(builder, cardReference.Length);

        // The FlatBuffers builder writes back to front, so the loop walks the deck from last to
        // first to keep the caller's order. With three cards it writes index 2, then 1, then 0,
        // and the decoded vector reads 0, 1, 2. Each CreateCardData writes its struct inline into
        // the open vector.
        for (int i = 0;  i < cardReference.Length; i++) {
            var card = cardReference[cardReference.Length - (i + 1)];
            DataCardId cardId = card.Id;
            int cardLevel = card.Level;
            Offset<CardData> deckOffset = CardData.CreateCardData(builder, cardId, cardLevel);
        }

        VectorOffset deckVectorOffset = builder.EndVector();

        // A null auth key is sent as an empty string, so the table always has an auth key string.
        var authkeyOffset = builder.CreateString(authKey == null ? string.Empty : authKey);

        AssignPlayerRequest.StartAssignPlayerRequest(builder);
        AssignPlayerRequest.AddHeroID(builder, heroCardID);
        AssignPlayerRequest.AddDeck(builder, deckVectorOffset);
        AssignPlayerRequest.AddAuthkey(builder, authkeyOffset);
        AssignPlayerRequest.AddHeroLevel(builder, heroLevel);
        AssignPlayerRequest.AddFrontTowerID(builder, frontTowerID);
        AssignPlayerRequest.AddFrontTowerLevel(builder, frontTowerLevel);
        AssignPlayerRequest.AddBackTowerID(builder, backTowerID);
        AssignPlayerRequest.AddBackTowerLevel(builder, backTowerLevel);

        var roff = AssignPlayerRequest.EndAssignPlayerRequest(builder);
        AssignPlayerRequest.FinishAssignPlayerRequestBuffer(builder, roff);
        byte[] buf = builder.SizedByteArray();
        this.SendMessage(new PendingMessage() {
            messageID = 1,
            buffer = buf,
        });
    }

    /// <summary>
    /// Sends message 43 to use the hero power identified by cardId at a target grid position. The
    /// server's reply to an invalid request arrives as message 64 and reaches
    /// NotifyInvalidHeroPowerRequest.
    /// </summary>
    public void RequestHeroAbility(DataCardId cardId, GridVector position) {
        var builder = new FlatBufferBuilder(1);
        HeroPowerRequest.StartHeroPowerRequest(builder);
        HeroPowerRequest.AddCardId(builder, cardId);
        HeroPowerRequest.AddTargetPosition(builder, MessageConversion.Convert(builder, position));
        var roff = HeroPowerRequest.EndHeroPowerRequest(builder);
        HeroPowerRequest.FinishHeroPowerRequestBuffer(builder, roff);
        byte[] buf = builder.SizedByteArray();
        this.SendMessage(new PendingMessage() {
            messageID = 43,
            buffer = buf,
        });
    }

    /// <summary>
    /// Makes one OnUpdateDestroyedTowers call for each entry in the message, in vector order, so an
    /// empty list makes no calls. Every field is passed on, including the position converted to
    /// GridVector and the skin string.
    /// </summary>
    private void HandleUpdateDestroyedTowers(ByteBuffer buffer)
    {
        // A buffer without this message's FlatBuffers identifier is dropped here without a log
        // entry, before its root is read. Most handlers below follow the same pattern.
        if (!UpdateDestroyedTowers.UpdateDestroyedTowersBufferHasIdentifier(buffer))
        {
            return;
        }

        UpdateDestroyedTowers message = UpdateDestroyedTowers.GetRootAsUpdateDestroyedTowers(buffer);
        for (int i = 0; i < message.TowersLength; i++)
        {
            TowerDestroyed tower = message.GetTowers(i);
            int id = tower.Id;
            int dataId = tower.DataId;
            Faction faction = tower.Faction;
            GridVector position = MessageConversion.Convert(tower.Position);
            int plotId = tower.PlotId;
            int level = tower.Level;
            string skin = tower.Skin;

            SimulationEventHandler.OnUpdateDestroyedTowers(id, dataId, faction, position, plotId, level, skin);
        }
    }

    private void HandleUpdatePlayerScores(ByteBuffer buffer)
    {
        if (!UpdatePlayerScores.UpdatePlayerScoresBufferHasIdentifier(buffer))
        {
            return;
        }

        // Both scores are passed in one call, player 1 first.
        UpdatePlayerScores message = UpdatePlayerScores.GetRootAsUpdatePlayerScores(buffer);
        SimulationEventHandler.OnUpdatePlayerScores(message.Player1Score, message.Player2Score);
    }

    private void HandleUpdateCombatantAttack(ByteBuffer buffer) {
        if (!CombatantAttack.CombatantAttackBufferHasIdentifier(buffer)) {
            return;
        }

        CombatantAttack message = CombatantAttack.GetRootAsCombatantAttack(buffer);
        SimulationEventHandler.OnCombatantAttackChanged(message.Id, message.IsAttacking);
    }

    /// <summary>
    /// Passes the entity ID, the bonus type and the new value exactly as read.
    /// </summary>
    private void HandleBonusUpdated(ByteBuffer buffer)
    {
        if (!BonusUpdate.BonusUpdateBufferHasIdentifier(buffer)) {
            return;
        }
        var message = BonusUpdate.GetRootAsBonusUpdate(buffer);
        SimulationEventHandler.OnBonusUpdated(message.Id, message.BonusType, message.Value);
    }

    /// <summary>
    /// Rebuilds the player's hand as new CardReference objects and also reads the next card, then
    /// passes both to OnPlayerHandUpdated. The message is decoded only when a handler is attached.
    /// The array is sized from HandLength, so an empty hand gives a zero-length array while next is
    /// still read.
    /// </summary>
    private void HandleUpdatePlayerDeck(ByteBuffer buffer) {
        if (!UpdatePlayerDeck.UpdatePlayerDeckBufferHasIdentifier(buffer)) {
            return;
        }

        UpdatePlayerDeck message = UpdatePlayerDeck.GetRootAsUpdatePlayerDeck(buffer);

        if (SimulationEventHandler != null) {
            int cardReferenceSize = message.HandLength;
            var hand = new CardReference[cardReferenceSize];

            for (int i = 0; i < hand.Length; i++) {
                CardData card = message.GetHand(i);
                hand[i] = new CardReference();
                hand[i].Id = card.Id;
                hand[i].Level = card.Level;
            }

            var next = new CardReference();
            next.Id = message.Next.Id;
            next.Level = message.Next.Level;
            SimulationEventHandler.OnPlayerHandUpdated(hand, next);
        }
    }

    private void HandleHealSpellMessage(ByteBuffer buffer) {
    }

    /// <summary>
    /// Passes the combatant ID, its position converted to GridVector, and the ID of its new target.
    /// </summary>
    private void HandleUpdateTargetCombatant(ByteBuffer buffer) {
        if (!UpdateTargetCombatant.UpdateTargetCombatantBufferHasIdentifier(buffer)) {
            return;
        }

        UpdateTargetCombatant message = UpdateTargetCombatant.GetRootAsUpdateTargetCombatant(buffer);
        SimulationEventHandler.OnUpdateTargetCombatant(message.Id, MessageConversion.Convert(message.Position), message.TargetId);
    }

    /// <summary>
    /// Passes the combatant ID, the initial and target positions converted to GridVector, and the
    /// target ID.
    /// </summary>
    private void HandleMissilePrelaunch(ByteBuffer buffer) {
        if (!MissilePrelaunch.MissilePrelaunchBufferHasIdentifier(buffer)) {
            return;
        }

        MissilePrelaunch message = MissilePrelaunch.GetRootAsMissilePrelaunch(buffer);
        SimulationEventHandler.OnMissilePrelaunch(
            message.CombatantId,
            MessageConversion.Convert(message.InitialPosition),
            MessageConversion.Convert(message.TargetPosition),
            message.TargetId);
    }

    /// <summary>
    /// Charge, drain and lightning beams share one pattern: the begin message passes the source ID
    /// and victim ID to a Show method, and the end message stops the effect. Each beam handler does
    /// nothing when no handler is attached.
    /// </summary>
    private void HandleEndChargeBeam(ByteBuffer buffer) {
        if (!EndChargeBeam.EndChargeBeamBufferHasIdentifier(buffer)) {
            return;
        }

        var message = EndChargeBeam.GetRootAsEndChargeBeam(buffer);
        if (SimulationEventHandler != null) {
            SimulationEventHandler.StopChargeBeamEffect(message.Id);
        }
    }

    private void HandleBeginChargeBeam(ByteBuffer buffer) {
        if (!BeginChargeBeam.BeginChargeBeamBufferHasIdentifier(buffer)) {
            return;
        }

        var message = BeginChargeBeam.GetRootAsBeginChargeBeam(buffer);
        if (SimulationEventHandler != null) {
            SimulationEventHandler.ShowChargeBeamEffect(message.Id, message.VictimID);
        }
    }

    private void HandleEndDrainBeam(ByteBuffer buffer) {
        if (!EndDrainBeam.EndDrainBeamBufferHasIdentifier(buffer)) {
            return;
        }

        var message = EndDrainBeam.GetRootAsEndDrainBeam(buffer);
        if (SimulationEventHandler != null) {
            SimulationEventHandler.StopDrainBeamEffect(message.Id);
        }
    }

    private void HandleBeginDrainBeam(ByteBuffer buffer) {
        if (!BeginDrainBeam.BeginDrainBeamBufferHasIdentifier(buffer)) {
            return;
        }

        var message = BeginDrainBeam.GetRootAsBeginDrainBeam(buffer);
        if (SimulationEventHandler != null) {
            SimulationEventHandler.ShowDrainBeamEffect(message.Id, message.VictimID);
        }
    }

    private void HandleBeginLightningBeam(ByteBuffer buffer) {
        if (!BeginLightningBeam.BeginLightningBeamBufferHasIdentifier(buffer)) {
            return;
        }

        var message = BeginLightningBeam.GetRootAsBeginLightningBeam(buffer);
        if (SimulationEventHandler != null) {
            SimulationEventHandler.ShowLightningBeamEffect(message.Id, message.VictimID);
        }
    }

    /// <summary>
    /// This stop call identifies the beam by both source and target IDs, while the charge and drain
    /// stops pass a single ID.
    /// </summary>
    private void HandleEndLightningBeam(ByteBuffer buffer) {
        if (!EndLightningBeam.EndLightningBeamBufferHasIdentifier(buffer)) {
            return;
        }

        var message = EndLightningBeam.GetRootAsEndLightningBeam(buffer);
        if (SimulationEventHandler != null) {
            SimulationEventHandler.StopLightningBeamEffect(message.SrcId, message.TargetId);
        }
    }

    /// <summary>
    /// Copies the victim ID vector into a plain int array before the call. With no victims the
    /// array is empty and the spell is still shown. Origin and destination are converted to
    /// GridVector, while the frozen tick count and radius are passed as read.
    /// </summary>
    private void HandleFreezeSpellMessage(ByteBuffer buffer) {
        if (!FreezeSpellMessage.FreezeSpellMessageBufferHasIdentifier(buffer)) {
            return;
        }

        var message = FreezeSpellMessage.GetRootAsFreezeSpellMessage(buffer);
        if (SimulationEventHandler != null) {
            int numVictims = message.VictimIdsLength;
            var victims = new int[numVictims];
            for (int i = 0; i < numVictims; i++) {
                victims[i] = message.GetVictimIds(i);
            }
            GridVector origin = MessageConversion.Convert(message.Origin);
            GridVector destination = MessageConversion.Convert(message.Destination);
            int ticksFrozen = message.TicksFrozen;
            float radius = message.Radius;

            SimulationEventHandler.ShowFreezeSpell(victims, origin, destination, ticksFrozen, radius);
        }
    }

    /// <summary>
    /// Passes the caster and a tick count to ShowFreezeSpellCast when a handler is attached.
    /// </summary>
    private void HandleFreezeSpellCast(ByteBuffer buffer) {
        if (!FreezeSpellCast.FreezeSpellCastBufferHasIdentifier(buffer)) {
            return;
        }

        var message = FreezeSpellCast.GetRootAsFreezeSpellCast(buffer);
        if (SimulationEventHandler != null) {
            SimulationEventHandler.ShowFreezeSpellCast(message.Caster, message.Ticks);
        }
    }

    private void HandleTroopAttackEnded(ByteBuffer buffer) {
        if (!TroopAttackEnded.TroopAttackEndedBufferHasIdentifier(buffer)) {
            return;
        }

        TroopAttackEnded message = TroopAttackEnded.GetRootAsTroopAttackEnded(buffer);

        if (SimulationEventHandler != null) {
            int troopID = message.TroopId;
            SimulationEventHandler.OnTroopAttackEnded(troopID);
        }
    }

    /// <summary>
    /// The ObstacleId from the message is passed as the plot ID, and only when a handler is
    /// attached.
    /// </summary>
    private void HandleObstacleDestroyed(ByteBuffer buffer) {
        if (!ObstacleDestroyed.ObstacleDestroyedBufferHasIdentifier(buffer)) {
            return;
        }

        ObstacleDestroyed message = ObstacleDestroyed.GetRootAsObstacleDestroyed(buffer);

        if (SimulationEventHandler != null) {
            int plotID = message.ObstacleId;
            SimulationEventHandler.OnObstacleDestroyed(plotID);
        }
    }

    /// <summary>
    /// Passes all ten fields of the cast message. Both positions and the effect radius are
    /// converted through MessageConversion, and faction, projectile type, timing, spell ID and cost
    /// are passed as read.
    /// </summary>
    private void HandleTargetedSpellCast(ByteBuffer buffer) {
        if (!TargetedSpellCast_v2.TargetedSpellCast_v2BufferHasIdentifier(buffer)) {
            return;
        }

        var message = TargetedSpellCast_v2.GetRootAsTargetedSpellCast_v2(buffer);
        SimulationEventHandler.OnTargetedSpellCast(
            message.Id,
            MessageConversion.Convert(message.OriginPosition),
            MessageConversion.Convert(message.TargetPosition),
            message.Faction,
            MessageConversion.Convert(message.EffectRadius),
            message.ProjectileType,
            message.TimeToImpact,
            message.ChargeDuration,
            message.SpellId,
            message.Cost
        );
    }

    /// <summary>
    /// Passes the dead tower's ID together with the plot it stood on.
    /// </summary>
    private void HandleTowerDeath(ByteBuffer buffer) {
        if (!TowerDeath.TowerDeathBufferHasIdentifier(buffer)) {
            return;
        }

        var message = TowerDeath.GetRootAsTowerDeath(buffer);
        SimulationEventHandler.OnTowerDeath(message.TowerId, message.PlotId);
    }

    /// <summary>
    /// Unlike most handlers, a buffer without the matching identifier is logged as an error here. A
    /// valid message is handed whole to OnGameOver rather than unpacked.
    /// </summary>
    private void HandleGameOver(ByteBuffer buffer) {
        if (!GameOver_v2.GameOver_v2BufferHasIdentifier(buffer)) {
            logger.Error("Invalid Game Over message");
            return;
        }

        var message = GameOver_v2.GetRootAsGameOver_v2(buffer);
	    SimulationEventHandler.OnGameOver(message);
    }

    /// <summary>
    /// Passes the attacking troop's ID and its victim's ID.
    /// </summary>
    private void TroopAttackStartedEvent(ByteBuffer buffer) {
        if (!TroopAttackStarted.TroopAttackStartedBufferHasIdentifier(buffer)) {
            return;
        }

        TroopAttackStarted message = TroopAttackStarted.GetRootAsTroopAttackStarted(buffer);
        SimulationEventHandler.OnTroopAttackStarted(message.TroopId, message.VictimId);
    }

    /// <summary>
    /// Passes the troop ID and the pounce target position converted to GridVector.
    /// </summary>
    private void PounceStartedEvent(ByteBuffer buffer) {
        if (!PounceStarted.PounceStartedBufferHasIdentifier(buffer)) {
            return;
        }

        PounceStarted message = PounceStarted.GetRootAsPounceStarted(buffer);
        SimulationEventHandler.OnPounceStarted(message.TroopId, MessageConversion.Convert(message.PounceTargetPosition));
    }

    /// <summary>
    /// Reads the same PounceStarted layout and identifier as PounceStartedEvent, but reports
    /// through OnUpdatePounceTarget.
    /// </summary>
    private void HandleUpdatePounceTarget(ByteBuffer buffer) {
        if (!PounceStarted.PounceStartedBufferHasIdentifier(buffer)) {
            return;
        }

        PounceStarted message = PounceStarted.GetRootAsPounceStarted(buffer);
        SimulationEventHandler.OnUpdatePounceTarget(message.TroopId, MessageConversion.Convert(message.PounceTargetPosition));
    }

    /// <summary>
    /// Pause and resume carry no payload; each only notifies the handler.
    /// </summary>
    private void HandleGamePaused()
    {
        SimulationEventHandler.OnGamePaused();
    }

    private void HandleGameResumed()
    {
        SimulationEventHandler.OnGameResumed();
    }

    /// <summary>
    /// Only the spell ID is passed on.
    /// </summary>
    private void HandleTargetedSpellApplied(ByteBuffer buffer) {
        if (!TargetedSpellApplied.TargetedSpellAppliedBufferHasIdentifier(buffer)) {
            return;
        }

        var message = TargetedSpellApplied.GetRootAsTargetedSpellApplied(buffer);
        SimulationEventHandler.OnTargetedSpellApplied(message.SpellId);
    }

    /// <summary>
    /// Passes the view prefab, shooter ID, target ID, launch and impact times, and the target
    /// position converted to GridVector.
    /// </summary>
    private void HandleMissileLaunched(ByteBuffer buffer) {
        if (!MissileLaunched_v2.MissileLaunched_v2BufferHasIdentifier(buffer)) {
            return;
        }

        var message = MissileLaunched_v2.GetRootAsMissileLaunched_v2(buffer);
        SimulationEventHandler.OnMissileLaunched(
            message.ViewPrefab,
            message.CombatantId,
            message.TargetId,
            message.LaunchMillis,
            message.ImpactMillis,
            MessageConversion.Convert(message.TargetPosition));
    }

    /// <summary>
    /// Passes the new health, the affected faction and the damage amount, in that order.
    /// </summary>
    private void HandleUpdatePlayerHealth(ByteBuffer buffer) {
        if (!UpdatePlayerHealth.UpdatePlayerHealthBufferHasIdentifier(buffer)) {
            return;
        }

        var message = UpdatePlayerHealth.GetRootAsUpdatePlayerHealth(buffer);
        SimulationEventHandler.OnPlayerHealthChanged(message.Health, message.Faction, message.Damage);
    }

    /// <summary>
    /// Calls OnCombatantMoved once for each entry, in order. The vector length is read once into i,
    /// and j indexes the entries. Each entry's current and target positions are converted to
    /// GridVector. Nothing is decoded when no handler is attached.
    /// </summary>
    private void HandleCombatantsMoved(ByteBuffer buffer) {
        if (!CombatantsMoved.CombatantsMovedBufferHasIdentifier(buffer)) {
            return;
        }

        var message = CombatantsMoved.GetRootAsCombatantsMoved(buffer);
        if (SimulationEventHandler != null) {
            for (int i = message.CombatantsLength, j = 0; j < i; j++) {
                var movedCombatant = message.GetCombatants(j);
                SimulationEventHandler.OnCombatantMoved(movedCombatant.Id, MessageConversion.Convert(movedCombatant.Position), MessageConversion.Convert(movedCombatant.TargetPosition));
            }
        }
    }


    /// <summary>
    /// Passes the next card's ID, its faction and its level.
    /// </summary>
    private void HandleDrawCard(ByteBuffer buffer) {
        if (!DrawCard.DrawCardBufferHasIdentifier(buffer)) {
            return;
        }

        var message = DrawCard.GetRootAsDrawCard(buffer);
        SimulationEventHandler.OnDrawCard(message.NextCardId, message.Faction, message.CardLevel);
    }

    /// <summary>
    /// Passes the combatant ID, its current health and the modifier flags from the message.
    /// </summary>
    private void HandleHealthChanged(ByteBuffer buffer) {
        if (!HealthChanged.HealthChangedBufferHasIdentifier(buffer)) {
            return;
        }
        HealthChanged message = HealthChanged.GetRootAsHealthChanged(buffer);
        SimulationEventHandler.OnHealthChanged(message.Id, message.CurrentHealth, message.ModifierFlags);
    }

    /// <summary>
    /// Passes the ID and the death context to OnTroopDeath.
    /// </summary>
    private void HandleTroopDeath(ByteBuffer buffer) {
        if (!CombatantDeath.CombatantDeathBufferHasIdentifier(buffer)) {
            return;
        }

        var message = CombatantDeath.GetRootAsCombatantDeath(buffer);
        SimulationEventHandler.OnTroopDeath(message.Id, message.Context);
    }

    /// <summary>
    /// Passes faction, ID, converted position, level, data ID, health and the source ID of whatever
    /// produced the troop.
    /// </summary>
    private void HandleSpawnTroop(ByteBuffer buffer) {
        if (!TroopSpawned.TroopSpawnedBufferHasIdentifier(buffer)) {
            return;
        }
        var data = TroopSpawned.GetRootAsTroopSpawned(buffer);
        if (SimulationEventHandler != null) {
            SimulationEventHandler.OnSpawnedTroop(data.Faction, data.Id, MessageConversion.Convert(data.Position), data.Level, data.DataId, data.Health, data.SourceId);
        }
    }

    /// <summary>
    /// Passes the faction, converted position, tick count and elixir cost of the countdown.
    /// </summary>
    private void HandleShowCountdownClock(ByteBuffer buffer) {
        if (!ShowCountdownClock.ShowCountdownClockBufferHasIdentifier(buffer)) {
            return;
        }
        var data = ShowCountdownClock.GetRootAsShowCountdownClock(buffer);
        if (SimulationEventHandler != null) {
            SimulationEventHandler.OnShowCountdownClock(
                    data.Faction,
                    MessageConversion.Convert(data.Position),
                    data.Ticks,
                    data.ElixerCost);
        }
    }

    /// <summary>
    /// The handler check comes before the identifier check, so with no handler attached the buffer
    /// is not examined at all. The amount is passed as a float.
    /// </summary>
    private void CardCurrencyChangedEvent(ByteBuffer buffer) {
        if (SimulationEventHandler == null || !CardCurrencyChanged.CardCurrencyChangedBufferHasIdentifier(buffer)) {
            return;
        }

        var message = CardCurrencyChanged.GetRootAsCardCurrencyChanged(buffer);
        Faction faction = message.Faction;
        float currentAmmount = message.CurrentAmount;
        SimulationEventHandler.OnCardCurrencyChanged(faction, currentAmmount);
    }

    /// <summary>
    /// Casts the raw State field to HeroPowerState and passes it with the accumulated and maximum
    /// charge. A C# enum cast does not validate, so an unlisted number passes through as-is.
    /// </summary>
    private void HandleUpdateHeroPowerCharge(ByteBuffer buffer) {
        if (!HeroPowerChargeUpdate_v2.HeroPowerChargeUpdate_v2BufferHasIdentifier(buffer)) {
            return;
        }
        var data = HeroPowerChargeUpdate_v2.GetRootAsHeroPowerChargeUpdate_v2(buffer);
        if (SimulationEventHandler != null) {
            Faction faction = data.Faction;
            int accCharge = data.AccumulatedCharge;
            int maxCharge = data.MaxCharge;
			HeroPowerState state = (HeroPowerState) data.State;
			SimulationEventHandler.OnInteractiveCardChargeUpdate(accCharge, maxCharge, faction, state);
        }
    }

    /// <summary>
    /// Passes faction, converted position, tower ID, plot ID, data card ID, level, skin and health.
    /// TowerId and DataCardId are aliases of int.
    /// </summary>
    private void HandleSpawnTower(ByteBuffer buffer) {
        if (!TowerSpawned.TowerSpawnedBufferHasIdentifier(buffer)) {
            return;
        }

        var data = TowerSpawned.GetRootAsTowerSpawned(buffer);
        if (SimulationEventHandler != null) {
            Faction faction = data.Faction;
            GridVector spawnPos = MessageConversion.Convert(data.Position);
            TowerId towerId = data.Id;
            int plotId = data.PlotId;
            DataCardId towerCardId = data.DataId;
            int level = data.Level;
            string skin = data.Skin;
            int health = data.Health;
            SimulationEventHandler.OnSpawnedTower(faction, spawnPos, towerId, plotId, towerCardId, level, skin, health);
        }
    }

    /// <summary>
    /// Passes item ID, data ID, level, converted position and health, in an order that differs from
    /// the read order.
    /// </summary>
    private void HandleSpawnBaseItem(ByteBuffer buffer) {
        if (!BaseItemSpawned.BaseItemSpawnedBufferHasIdentifier(buffer)) {
            return;
        }

        var data = BaseItemSpawned.GetRootAsBaseItemSpawned(buffer);
        if (SimulationEventHandler != null) {
            GridVector spawnPos = MessageConversion.Convert(data.Position);
            int itemId = data.Id;
            DataCardId dataId = data.DataId;
            int health = data.Health;
            int level = data.Level;
            SimulationEventHandler.OnSpawnedBaseItem(itemId, dataId, level, spawnPos, health);
        }
    }

    /// <summary>
    /// Passes plot index, converted position, whether the plot is an enemy objective, and its
    /// obstacle data ID.
    /// </summary>
    private void HandleSpawnPlot(ByteBuffer buffer)
    {
        if (!PlotSpawned.PlotSpawnedBufferHasIdentifier(buffer)) {
            return;
        }

        var data = PlotSpawned.GetRootAsPlotSpawned(buffer);

        if (SimulationEventHandler != null) {
	        GridVector spawnPos = MessageConversion.Convert(data.Position);
	        int plotIndex = data.PlotId;
            SimulationEventHandler.OnSpawnedPlot(plotIndex, spawnPos, data.IsEnemyObjective, data.ObstacleDataId);
        }
    }

    /// <summary>
    /// Passes faction, the targeted spell's card data ID and level to OnInteractiveCardSpawned.
    /// </summary>
    private void HandleSpawnHeroPower(ByteBuffer buffer) {
        if (!HeroPowerSpawned.HeroPowerSpawnedBufferHasIdentifier(buffer)) {
            return;
        }

        var data = HeroPowerSpawned.GetRootAsHeroPowerSpawned(buffer);
        if (SimulationEventHandler != null) {
            Faction faction = data.Faction;
			DataCardId cardId = data.TargetedSpellCardDataId;
			int level = data.Level;
			SimulationEventHandler.OnInteractiveCardSpawned(faction, cardId, level);
        }
    }

    /// <summary>
    /// The response is ignored during a rejoin, so the faction and clock offset from the first
    /// assignment stay in force. Otherwise the server tick count becomes a DateTime, and client UTC
    /// now minus that time is stored. For example, server ticks 2,500,000 below the client's give a
    /// delta of +250 ms, which includes any transit time.
    /// </summary>
    private void HandleAssignPlayerResponse(ByteBuffer buffer) {
        if (isRejoiningDuringGameplay)
            return;

        if (!AssignPlayerResponse.AssignPlayerResponseBufferHasIdentifier(buffer))
        {
            return;
        }
        AssignPlayerResponse response = AssignPlayerResponse.GetRootAsAssignPlayerResponse(buffer);
        long serverTime = response.ServerTimeTicks;
        serverClientDelta = DateTime.UtcNow.Subtract(new DateTime(serverTime));
        // With no subscriber the faction is not delivered anywhere, so the player ID is written to
        // the error log instead.
        if (OnFactionAssigned != null) {
            OnFactionAssigned((Faction)response.PlayerID);
        } else {
            logger.Error("Failed to assign faction: " + response.PlayerID);
        }
    }

    /// <summary>
    /// Converts position and radius through MessageConversion and passes them with the effect ID,
    /// spell ID, faction, duration and cost.
    /// </summary>
    private void HandleShowGroundEffect(ByteBuffer buffer) {
        if (!ShowGroundEffect_v2.ShowGroundEffect_v2BufferHasIdentifier(buffer)) {
            return;
        }

        ShowGroundEffect_v2 msg = ShowGroundEffect_v2.GetRootAsShowGroundEffect_v2(buffer);

        var position = MessageConversion.Convert(msg.Position);
        var radius = MessageConversion.Convert(msg.Radius);
        var faction = msg.Faction;

        SimulationEventHandler.OnShowGroundEffect(msg.Id, msg.SpellId, faction, position, radius, msg.EffectDuration, msg.Cost);
    }

    /// <summary>
    /// Passes effect ID, faction, converted range, the ID of the entity the effect follows, and the
    /// spell ID.
    /// </summary>
    private void HandleShowGroundFollowEffect(ByteBuffer buffer) {
        if (!ShowGroundFollowEffect.ShowGroundFollowEffectBufferHasIdentifier(buffer)) {
            return;
        }

        ShowGroundFollowEffect msg = ShowGroundFollowEffect.GetRootAsShowGroundFollowEffect(buffer);

        SimulationEventHandler.OnShowGroundFollowEffect(msg.Id, msg.Faction, MessageConversion.Convert(msg.Range),
            msg.FollowTargetId, msg.SpellId);
    }

    /// <summary>
    /// During a rejoin the payload is not decoded: the flag is cleared, InformPreloadComplete is
    /// called, and no OnPreloadAssetsStart is raised. The flag is cleared first, so only one
    /// preload message per rejoin takes this path. Later assign-player responses are handled
    /// normally again.
    /// </summary>
    private void HandlePreloadData(ByteBuffer buffer) {
        if (isRejoiningDuringGameplay) {
            isRejoiningDuringGameplay = false;
            InformPreloadComplete();
            return;
        }

        if (!PreloadData.PreloadDataBufferHasIdentifier(buffer)) {
            return;
        }
        PreloadData preloadData = PreloadData.GetRootAsPreloadData(buffer);

        int player1HeroID = preloadData.Player1HeroId;
        int player2HeroID = preloadData.Player2HeroId;

        // Each deck is copied card by card into a fresh CardReference array sized from the
        // message's length for that player.
        CardReference[] player1CardReference = new CardReference[preloadData.Player1CardsLength];
        for (int i = 0; i < preloadData.Player1CardsLength; i++) {
            CardData cardData = preloadData.GetPlayer1Cards(i);
            player1CardReference[i] = new CardReference();
            player1CardReference[i].Id = cardData.Id;
            player1CardReference[i].Level = cardData.Level;
        }

        CardReference[] player2CardReference = new CardReference[preloadData.Player2CardsLength];
        for (int i = 0; i < preloadData.Player2CardsLength; i++) {
            CardData cardData = preloadData.GetPlayer2Cards(i);
            player2CardReference[i] = new CardReference();
            player2CardReference[i].Id = cardData.Id;
            player2CardReference[i].Level = cardData.Level;
        }

        bool isRejoining = preloadData.IsRejoining;

        var preloadAssetsArgs = new PreloadAssetsArguments() {
            IsRejoining = isRejoining,
            Player1Deck = player1CardReference,
            Player1HeroId = player1HeroID,
            Player2Deck = player2CardReference,
            Player2HeroId = player2HeroID,
            Player1HeroLevel = preloadData.Player1HeroLevel,
            Player2HeroLevel = preloadData.Player2HeroLevel
        };

        // With no subscriber, the built arguments are discarded and nothing else happens.
        if (OnPreloadAssetsStart != null) {
            OnPreloadAssetsStart(preloadAssetsArgs);
        }
    }

    /// <summary>
    /// Passes the response's Reference and Response values to OnConnectionQualityUpdate when it has
    /// subscribers.
    /// </summary>
    private void HandleConnectionQualityResponse(ByteBuffer buffer) {
        if (!ConnectionQualityResponse.ConnectionQualityResponseBufferHasIdentifier(buffer)) {
            return;
        }

        var message = ConnectionQualityResponse.GetRootAsConnectionQualityResponse(buffer);
        if (OnConnectionQualityUpdate != null) {
            OnConnectionQualityUpdate(message.Reference, message.Response);
        }
    }

    /// <summary>
    /// Ignores the payload and raises OnSynchronised.
    /// </summary>
    private void HandleSyncAndStart(ByteBuffer buffer) {
        OnSynchronised();
    }

    /// <summary>
    /// Passes only the ID from the message to OnTowerSpawnedTroops.
    /// </summary>
    private void HandleTowerSpawnedTroops(ByteBuffer buffer) {
        if (!TowerSpawnedTroops.TowerSpawnedTroopsBufferHasIdentifier(buffer))
        {
            return;
        }

        var message = TowerSpawnedTroops.GetRootAsTowerSpawnedTroops(buffer);
        SimulationEventHandler.OnTowerSpawnedTroops(message.Id);
    }

    /// <summary>
    /// Passes the faction and the animation name string.
    /// </summary>
    private void HandleShowHeroAnimation(ByteBuffer buffer) {
        if (!PlayHeroAnimation.PlayHeroAnimationBufferHasIdentifier(buffer)) {
            return;
        }

        var message = PlayHeroAnimation.GetRootAsPlayHeroAnimation(buffer);
        SimulationEventHandler.OnPlayHeroAnimation(message.Faction, message.Name);
    }

    /// <summary>
    /// Passes ID, faction, tick count and the converted position of the summon.
    /// </summary>
    private void HandleSummonSpellCast(ByteBuffer buffer) {
        if (!SummonSpellCast.SummonSpellCastBufferHasIdentifier(buffer)) {
            return;
        }

        var message = SummonSpellCast.GetRootAsSummonSpellCast(buffer);

        SimulationEventHandler.OnSummonSpellCast(message.Id, message.Faction, message.Ticks, MessageConversion.Convert(message.Position));
    }

    private void HandleRejoiningGame() {
	    SimulationEventHandler.OnRejoinGame();
    }

    private void HandleTutorialTimerEnabled() {
        SimulationEventHandler.NotifyTutorialTimerEnabled();
    }

    private void HandleInvalidHeroPowerRequest() {
        SimulationEventHandler.NotifyInvalidHeroPowerRequest();
    }

    /// <summary>
    /// Passes the server's tick count to OnSyncTicks.
    /// </summary>
    private void HandleUpdateTicksPassed(ByteBuffer payload) {
        if (!UpdateTicksPassed.UpdateTicksPassedBufferHasIdentifier(payload)) {
            return;
        }

        var message = UpdateTicksPassed.GetRootAsUpdateTicksPassed(payload);
        SimulationEventHandler.OnSyncTicks(message.Ticks);
    }

    /// <summary>
    /// The message is passed whole, leaving its fields for the listener to read.
    /// </summary>
    private void HandleHeroAbilityUsed(ByteBuffer payload) {
        if (!HeroAbilityUsed.HeroAbilityUsedBufferHasIdentifier(payload)) {
            return;
        }

        var message = HeroAbilityUsed.GetRootAsHeroAbilityUsed(payload);
        SimulationEventHandler.OnHeroAbilityUsed(message);
    }

    /// <summary>
    /// The taunt response is passed whole to OnTaunt.
    /// </summary>
    private void HandleTaunts(ByteBuffer payload)
    {
        if (!TauntResponse.TauntResponseBufferHasIdentifier(payload))
        {
            return;
        }

        var message = TauntResponse.GetRootAsTauntResponse(payload);
        SimulationEventHandler.OnTaunt(message);
    }

    private void HandleActivateTower(ByteBuffer payload) {
        if (!ActivateTower.ActivateTowerBufferHasIdentifier(payload)) {
            return;
        }

        var message = ActivateTower.GetRootAsActivateTower(payload);
        SimulationEventHandler.OnTowerActivated(message.TowerId);
    }

    private void HandleActivateCastle(ByteBuffer payload) {
        if (!ActivateCastle.ActivateCastleBufferHasIdentifier(payload)) {
            return;
        }

        var message = ActivateCastle.GetRootAsActivateCastle(payload);
        SimulationEventHandler.OnCastleActivated(message.CastleId);
    }

    /// <summary>
    /// Converts position, radius, knockback radius and layer through MessageConversion; mass is
    /// passed as read.
    /// </summary>
    private void HandleBlast(ByteBuffer payload) {
        if (!Blast.BlastBufferHasIdentifier(payload)) {
            return;
        }

        var message = Blast.GetRootAsBlast(payload);
        var faction = message.Faction;
        var position = MessageConversion.Convert(message.Position);
        var radius = MessageConversion.Convert(message.Radius);
        var knockbackRadius = MessageConversion.Convert(message.KnockBackRadius);
        var mass = message.Mass;
        var layer = MessageConversion.Convert(message.Layer);
        SimulationEventHandler.OnBlast(faction, position, radius, knockbackRadius, mass, layer);
    }

    /// <summary>
    /// Logs the message and the current handler, then calls OnGameFinished only when
    /// DisconnectReason is NONE. Any other reason ends after the first log line.
    /// </summary>
    private void HandleGameFinished(ByteBuffer payload) {
        var message = GameFinished.GetRootAsGameFinished(payload);
		logger.Info("Game Finished msg is: " + message);
        if (message.DisconnectReason == PlayerDisconnectReason.NONE) {
            logger.Info("Game Finished event handler is" + SimulationEventHandler);
            SimulationEventHandler.OnGameFinished();
        }
    }
}
