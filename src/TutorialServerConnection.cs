/*
 * Acts as a server connection by running a local tutorial game in the same process. TryConnect
 * reports a successful join and inserts a bot as the second player. After that, each Update
 * advances the simulation, reads incoming data and hands queued outgoing messages to the game as
 * framed buffers instead of writing to a socket. The game's OnGameOver event and the base class's
 * OnSynchronised event set the two flags that gate Update. Once the game ends, a locally built
 * GameFinished message is fed back through the normal message handler.
 */
using System;
using System.IO;
using FlatBuffers;
using log4net;
using Zeus;
using Zeus.Messaging;
using Zeus.Simulation;
using ZeusServer.GameServer.Sockets;
using Tutorial;
using UnityEngine;
using Zeus.Simulation.Data;

public class TutorialServerConnection : ServerConnection
{
    private const int MessageHeaderSizeInBytes = 4;

    private static readonly ILog Logger = LogManager.GetLogger(typeof(TutorialServerConnection));
    private readonly ZeusTutorialGame game;
    private readonly ZeusMatchProperties properties;
    private bool isGameOver = false;
    private bool isGameStarted = false;

    public TutorialServerConnection(IDesignDataLite designData)
    {
        var gameFlow = new ZeusGameFlow(true);
        // Whether the deck is shuffled comes from the tutorial's ShuffleDeck flag.
        properties = new ZeusMatchProperties
                     {
                         shuffleDeck = TutorialController.Instance.CheckFlags(TutorialController.StateFlags.ShuffleDeck)
                     };
        game = new ZeusTutorialGame(this, gameFlow, properties, designData, 0);
        game.OnGameOver += () => isGameOver = true;
        OnSynchronised += () => isGameStarted = true;
    }

    public override void TryConnect(string hostname, int port)
    {
        // Hostname and port are ignored. The join succeeds immediately and the bot is added
        // straight after.
        JoinGameSuccess();
        InjectBot();
    }

    protected override void handleFramedMessage(int messageID, ByteBuffer payload)
    {
        base.handleFramedMessage(messageID, payload);
        // The base class handles every message first. A TowerDestroyed message also advances the
        // tutorial through its matching step message.
        if (messageID == (int)ServerMessageHandler.ServerMessageType.TowerDestroyed)
        {
            TutorialController.Instance.MessageStep("TowerDestroyed");
        }
    }

    private void InjectBot()
    {
        // The current tutorial step must be a GameplayTutorialStep with a bot description.
        // Otherwise an error is logged and no second player is added.
        var tutorialStep = TutorialController.Instance.Steps[TutorialController.Instance.CurrentStep];
        if (!(tutorialStep is GameplayTutorialStep tutorialGameplayStep))
        {
            Logger.Error("Attempting to create a tutorial bot but the current tutorial step isn't related to gameplay.");
            return;
        }

        if (tutorialGameplayStep.botDescripion == null)
        {
            Logger.ErrorFormat("Attempting to create a tutorial bot but the current tutorial step ({0}) doesn't have a bot description assigned.", TutorialController.Instance.CurrentStepName);
            return;
        }

        var player2 = new GenericTutorialBot(game, tutorialGameplayStep.botDescripion);
        if (player2 == null)
        {
            throw new Exception(string.Format("Attempting to inject a tutorial bot, but none found in tutorial step {0}.", TutorialController.Instance.CurrentStepName));
        }

        game.InsertBot(player2);
        // The bot's deck, levels, hero and towers are set up for Player2, and then Player2 is
        // reported as having finished preloading.
        game.SetPlayerDeck(Faction.Player2, player2.Deck, player2.Levels, player2.HeroCardId, player2.HeroLevel, player2.FrontTowerId, player2.FrontTowerLevel, player2.BackTowerId, player2.BackTowerLevel);
        game.NotifyPreLoadComplete(Faction.Player2, null);
    }

    protected override void TrySend(int messageID, byte[] flatBufferMessage)
    {
        try
        {
            var length = flatBufferMessage.Length;
            // The frame is a 4-byte header followed by the payload. The header holds a 16-bit
            // length, then a 16-bit message id, both written little-endian by BinaryWriter. A
            // 100-byte message becomes a 104-byte buffer.
            var bytes = new byte[length + MessageHeaderSizeInBytes];
            var bufferStream = new MemoryStream(bytes);
            var writer = new BinaryWriter(bufferStream);
            writer.Write((ushort)length);
            writer.Write((ushort)messageID);
            writer.Write(flatBufferMessage);

            Logger.DebugFormat("<<<<" + messageID + "(" + flatBufferMessage.Length + "b)" + BitConverter.ToString(flatBufferMessage));

            game.ConsumeBuffer(bufferStream);
        }
        catch (Exception ex)
        {
            Logger.ErrorFormat("Failed to send message with id {0} to peer", messageID, ex);
        }
    }

    public override void Update()
    {
        // Once the game is over Update does nothing, so the disconnect below is sent only in the
        // update during which the game ended.
        if (isGameOver)
        {
            return;
        }

        if (isGameStarted)
        {
            game.RunSimulation(AZeusGame.RunBehaviour.Skip);
        }

        TryRead();

        // Every message queued since the last update is delivered, and then the queue is cleared
        // so none is sent twice.
        foreach (var message in pendingMessages)
        {
            TrySend(message.messageID, message.buffer);
        }

        pendingMessages.Clear();

        if(isGameOver)
        {
            SendDisconnect();
        }
    }

    public void Consume(MemoryStream bufferStream)
    {
        // payloadStream is shared with the header reader. While it is null a header is expected;
        // otherwise a payload is still being filled, so a message split across calls continues
        // where it stopped.
        bufferStream.Position = 0;
        while (bufferStream.Position < bufferStream.Capacity)
        {
            if (payloadStream == null)
            {
                TryReadHeader(bufferStream);
            }

            if (payloadStream != null)
            {
                TryReadPayload(bufferStream);
            }
        }
    }

    protected override void TryReadPayload(MemoryStream bufferStream)
    {
        // Copies only as many bytes as remain in the input and still fit in the payload. For
        // example, with 10 input bytes left and 6 payload bytes missing, 6 are copied and the
        // other 4 are left for the next header.
        var bytesToCopy = (int)Math.Min(bufferStream.Capacity - bufferStream.Position, payloadStream.Capacity - payloadStream.Position);
        payloadStream.Write(bufferStream.ToArray(), (int)bufferStream.Position, bytesToCopy);
        bufferStream.Position += bytesToCopy;

        // A full payload is dispatched, and payloadStream is reset to null so the following bytes
        // are read as a header.
        if (payloadStream.Length == payloadStream.Capacity)
        {
            payloadStream.Position = 0;

            var messageBuffer = payloadStream.GetBuffer();

            Logger.DebugFormat(">>>> {0} ({1}bytes): {2}", currentMessageID, messageBuffer.Length, BitConverter.ToString(messageBuffer));

            handleFramedMessage(currentMessageID, new ByteBuffer(messageBuffer));

            payloadStream = null;
        }
    }

    protected void SendDisconnect()
    {
        // The GameFinished message is built here and passed to the handler as though it had
        // arrived from the server.
        var bufferBuilder = new FlatBufferBuilder(1);
        var quitMessage = GameFinished.CreateGameFinished
        (
            builder: bufferBuilder,
            disconnectReason: DisconnectReason.GameFinishedNormal
        );

        GameFinished.FinishGameFinishedBuffer(bufferBuilder, quitMessage);

        handleFramedMessage((int)ServerMessageHandler.ServerMessageType.GameFinished, new ByteBuffer(bufferBuilder.SizedByteArray()));
    }

    public override void SendAnalyticsData(MatchAccountData data)
    {
        // Do nothing
    }
}
