/*
 * Runs a tutorial match and exchanges framed byte messages with a TutorialServerConnection.
 * ConsumeBuffer splits incoming bytes into 4-byte headers (payload length, message ID) and
 * payloads, and keeps partial frames across calls in headerStream and payloadStream.
 * HandleFramedMessage routes each complete frame by ID to handlers that decode FlatBuffers
 * requests or run scripted tutorial actions on the simulation. TrySend frames every outgoing
 * message the same way, including each event the simulation serializes, and tutorial progress is
 * reported through TutorialController.MessageStep.
 */
using FlatBuffers;
using log4net;
using Dravetor.Simulation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Tutorial;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using static Zeus.SpawnRulesData;
using ZeusServer.GameServer.Sockets;
using ZeusServer.ZeusSimulation.Rules;
using Faction = Zeus.Messaging.Faction;
using GridVector = Zeus.Simulation.GridVector;

public class ZeusTutorialGame : AZeusGame
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(ZeusTutorialGame));

	/// <summary>
	/// Receives every framed outgoing message from TrySend.
	/// </summary>
	private readonly TutorialServerConnection connection;

	/// <summary>
	/// Payload of the frame being read, null while a header is awaited; its capacity equals the
	/// announced length, which is how completion is detected.
	/// </summary>
	private MemoryStream payloadStream;

	/// <summary>
	/// Collects the 4 header bytes, possibly over several ConsumeBuffer calls.
	/// </summary>
	private readonly MemoryStream headerStream;

	/// <summary>
	/// ID from the last parsed header, used once its payload completes.
	/// </summary>
	private ushort currentMessageID;

	public event Action OnGameOver;

	/// <summary>
	/// Subscribes to the static SimulationHandler.onSerialisedData so each serialized simulation
	/// event is forwarded to the connection. The time limit is dropped up front when the tutorial
	/// has the NoTimeLimit flag, and HandleTutorialStartTimer can enable it later.
	/// </summary>
	public ZeusTutorialGame(TutorialServerConnection connection, ZeusGameFlow gameFlow, ZeusMatchProperties properties, IDesignDataLite designData, int gameDataID) : base(designData, gameDataID, gameFlow, properties)
	{
		this.connection = connection;
		this.headerStream = new MemoryStream(4);
		if (TutorialController.Instance.CheckFlags(TutorialController.StateFlags.NoTimeLimit))
		{
			this.SetNoTimeLimit();
		}
		SimulationHandler.onSerialisedData += OnSerializedData;
	}

	/// <summary>
	/// After the base handling, the tutorial hears the result's name, then "GameOver", and only
	/// then is OnGameOver raised.
	/// </summary>
	protected override void NotifyGameOver(GameTimer timer, GameOverState result, int player1Towers, int player2Towers)
	{
		base.NotifyGameOver(timer, result, player1Towers, player2Towers);
		TutorialController.Instance.MessageStep(result.ToString());
		TutorialController.Instance.MessageStep("GameOver");
		if (this.OnGameOver != null)
		{
			this.OnGameOver();
		}
	}

	private void OnSerializedData(byte eventCode, byte[] data)
	{
		this.TrySend(eventCode, data);
	}

	/// <summary>
	/// Reads from position 0 to the end and alternates between header and payload reading. A frame
	/// cut off at the end stays pending in headerStream or payloadStream for the next call.
	/// </summary>
	public void ConsumeBuffer(MemoryStream bufferStream)
	{
		bufferStream.Position = 0L;
		while (bufferStream.Position < (long)bufferStream.Capacity)
		{
			// Both checks run in one pass, so a header completed here starts payload reading at
			// once.
			if (this.payloadStream == null)
			{
				this.TryReadHeader(bufferStream);
			}
			if (this.payloadStream != null)
			{
				this.TryReadPayload(bufferStream);
			}
		}
	}

	/// <summary>
	/// Copies bytes until the header holds 4; with fewer available it returns with payloadStream
	/// still null. BinaryReader reads both fields little-endian, so header bytes 0A 00 03 00 give
	/// payload length 10 and message ID 3.
	/// </summary>
	private void TryReadHeader(MemoryStream bufferStream)
	{
		while (bufferStream.Position < (long)bufferStream.Capacity && this.headerStream.Position < (long)this.headerStream.Capacity)
		{
			byte value = (byte)bufferStream.ReadByte();
			this.headerStream.WriteByte(value);
		}
		if (this.headerStream.Position < 4L)
		{
			return;
		}
		this.headerStream.Position = 0L;
		BinaryReader binaryReader = new BinaryReader(this.headerStream);
		ushort payloadLength = binaryReader.ReadUInt16();
		this.payloadStream = new MemoryStream(payloadLength);
		this.currentMessageID = binaryReader.ReadUInt16();
		// Rewinds so the next frame's header overwrites this one.
		this.headerStream.Position = 0L;
	}

	private void TryReadPayload(MemoryStream bufferStream)
	{
		// Copies the smaller of the bytes left in the buffer and the bytes still missing from the
		// payload, so a read never runs into the next frame. Example: with 10 bytes left and a
		// 16-byte payload holding 12, 4 bytes are copied and the other 6 start the next header.
		int byteCount = (int)Math.Min((long)bufferStream.Capacity - bufferStream.Position, (long)this.payloadStream.Capacity - this.payloadStream.Position);
		this.payloadStream.Write(bufferStream.ToArray(), (int)bufferStream.Position, byteCount);
		bufferStream.Position += byteCount;
		// Length reaching the capacity set from the header means the payload is complete; a
		// zero-length payload completes at once with nothing copied. GetBuffer returns the backing
		// array, which here is exactly the payload.
		if (this.payloadStream.Length == (long)this.payloadStream.Capacity)
		{
			this.payloadStream.Position = 0L;
			byte[] data = this.payloadStream.GetBuffer();
			ByteBuffer buffer = new ByteBuffer(data);
			this.HandleFramedMessage(this.currentMessageID, buffer);
			// Clearing this switches ConsumeBuffer back to header reading.
			this.payloadStream = null;
		}
	}

	/// <summary>
	/// Logs the payload in hex and dispatches on the message ID; unknown IDs are logged and
	/// dropped. A handler's exception is logged with the ID's name instead of escaping, so
	/// ConsumeBuffer goes on with the remaining frames.
	/// </summary>
	private void HandleFramedMessage(int messageID, ByteBuffer buffer)
	{
		try
		{
			ZeusTutorialGame.Logger.Debug("<<<< [" + RuntimeHelpers.GetHashCode(this) + "] " + messageID + " (" + buffer.Data.Length + "b)" + BitConverter.ToString(buffer.Data));
			switch (messageID)
			{
			case EventCode.AssignPlayer:
				this.HandleAssignPlayer(buffer);
				break;
			case EventCode.PauseGameplay:
				this.HandlePauseGameplay(buffer);
				break;
			case EventCode.ResumeGameplay:
				this.HandleResumeGameplay(buffer);
				break;
			case EventCode.TutorialSetupGame3DeckOrder:
				this.HandleTutorialSetupGame3DeckOrder();
				break;
			case EventCode.TutorialSetupGame4DeckOrder:
				this.HandleTutorialSetupGame4DeckOrder();
				break;
			case EventCode.TutorialSpawnGoblins:
				this.HandleTutorialSpawnGoblins();
				break;
			case EventCode.TutorialSetupGame5DeckOrder:
				this.HandleTutorialSetupGame5DeckOrder();
				break;
			case EventCode.PlayCard:
				this.HandlePlayCard(buffer);
				break;
			case EventCode.TutorialKillOwnTroops:
				this.HandleTutorialKillOwnUnits();
				break;
			case EventCode.TutorialSpawnGoblins2:
				this.HandleTutorialSpawnGoblins2();
				break;
			case EventCode.RequestHeroPower:
				this.HandleRequestHeroPower(buffer);
				break;
			case EventCode.PreLoadComplete:
				this.HandlePreloadComplete();
				break;
			case EventCode.TutorialFullyChargeHeroPower:
				this.HandleTutorialFullyChargeHeroPower();
				break;
			case EventCode.TutorialStartTimer:
				this.HandleTutorialStartTimer();
				break;
			case EventCode.TutorialBotUsesHeroPower:
				this.HandleTutorialBotUsesHeroPower();
				break;
			case EventCode.TutorialShowTauntGoblins:
				this.HandleTutorialShowTauntGoblins();
				break;
			case EventCode.TutorialElixirMultipler:
				this.HandleTutorialElixirMultiplier(buffer);
				break;
			case EventCode.TutorialKillRemainingTaunters:
				this.HandleKillRemainingTaunters();
				break;
			case EventCode.TutorialShowTauntGoblins2:
				this.HandleTutorialShowTauntGoblins2();
				break;
			default:
				ZeusTutorialGame.Logger.Warn("Omitting unknown message: " + messageID);
				break;
			}
		}
		catch (Exception ex)
		{
			ZeusTutorialGame.Logger.Error("Exception while handling message of type: " + EventCode.GetName(messageID), ex);
		}
	}

	/// <summary>
	/// Turns the time limit on and echoes the event to the client with an empty payload.
	/// </summary>
	private void HandleTutorialStartTimer()
	{
		this.EnableTimeLimit();
		this.TrySend(EventCode.TutorialStartTimer, new byte[0]);
	}

	/// <summary>
	/// Player2 aims its hero power at the position of Player1's front-bottom tower plot.
	/// </summary>
	private void HandleTutorialBotUsesHeroPower()
	{
		List<SimPlot> plots = this.GetGameState().GetFaction(Faction.Player1).Plots;
		SimPlot simPlot = plots.Find((SimPlot plot) => plot.ObstacleDefinition.ObstacleType == ObstacleData.Type.TowerPlotFrontBottom);
		this.RequestHeroPower(Faction.Player2, simPlot.position);
	}

	/// <summary>
	/// Spawns Player2 troops from design entry 37 in four groups along y = 240, with positions and
	/// quantities paired by index: 7 + 5 + 6 + 7 = 25 troops.
	/// </summary>
	private void HandleTutorialShowTauntGoblins()
	{
		UnitData databaseEntry = this.designData.GetDatabaseEntry<UnitData>(37);
		GridVector[] positions = new GridVector[]
		{
			new GridVector(600f, 240f),
			new GridVector(675f, 240f),
			new GridVector(640f, 240f),
			new GridVector(550f, 240f)
		};
		int[] quantities = new int[]
		{
			7,
			5,
			6,
			7
		};
		for (int i = 0; i < positions.Length; i++)
		{
			GridVector atTargetPosition = positions[i];
			this.simulation.SpawnTroops(Faction.Player2, 0, databaseEntry, quantities[i], atTargetPosition, 0, 0, PlacementType.Anywhere);
		}
	}

	/// <summary>
	/// Spawns four single Player2 troops from design entry 0 at the corners of a 40-by-40 square (x
	/// 730–770, y 360–400). ShowSpawnClock is cleared on the entry before each spawn.
	/// </summary>
	private void HandleTutorialSpawnGoblins()
	{
		UnitData databaseEntry = this.designData.GetDatabaseEntry<UnitData>(0);
		GridVector[] positions = new GridVector[]
		{
			new GridVector(730f, 360f),
			new GridVector(730f, 400f),
			new GridVector(770f, 360f),
			new GridVector(770f, 400f)
		};
		for (int i = 0; i < positions.Length; i++)
		{
			GridVector atTargetPosition = positions[i];
			databaseEntry.ShowSpawnClock = false;
			this.simulation.SpawnTroops(Faction.Player2, 0, databaseEntry, 1, atTargetPosition, 0, 0, PlacementType.Anywhere);
		}
	}

	/// <summary>
	/// Same as HandleTutorialSpawnGoblins at the corners of a 50-by-80 rectangle (x 550–600, y
	/// 340–420).
	/// </summary>
	private void HandleTutorialSpawnGoblins2()
	{
		UnitData databaseEntry = this.designData.GetDatabaseEntry<UnitData>(0);
		GridVector[] positions = new GridVector[]
		{
			new GridVector(550f, 340f),
			new GridVector(550f, 420f),
			new GridVector(600f, 340f),
			new GridVector(600f, 420f)
		};
		for (int i = 0; i < positions.Length; i++)
		{
			GridVector atTargetPosition = positions[i];
			databaseEntry.ShowSpawnClock = false;
			this.simulation.SpawnTroops(Faction.Player2, 0, databaseEntry, 1, atTargetPosition, 0, 0, PlacementType.Anywhere);
		}
	}

	/// <summary>
	/// Kills every current Player1 troop through its Hitpoints, passing the Zeus state and the
	/// combat event listener to each Kill.
	/// </summary>
	private void HandleTutorialKillOwnUnits()
	{
		foreach (SimTroop current in this.simulation.GetFaction(Faction.Player1).Troops)
		{
			current.Hitpoints.Kill(this.simulation.GetZeusState(), this.simulation.CombatEventListener);
		}
	}

	/// <summary>
	/// One group of five troops from entry 37 for Player2 at (600, 380).
	/// </summary>
	private void HandleTutorialShowTauntGoblins2()
	{
		UnitData databaseEntry = this.designData.GetDatabaseEntry<UnitData>(37);
		GridVector[] positions = new GridVector[]
		{
			new GridVector(600f, 380f)
		};
		int[] quantities = new int[]
		{
			5
		};
		for (int i = 0; i < positions.Length; i++)
		{
			GridVector atTargetPosition = positions[i];
			this.simulation.SpawnTroops(Faction.Player2, 0, databaseEntry, quantities[i], atTargetPosition, 0, 0, PlacementType.Anywhere);
		}
	}

	/// <summary>
	/// Integer division converts the delay to ticks and drops the remainder: with a 50 ms tick, a
	/// 120 ms delay waits 2 ticks. Payloads without the PauseGameRequest identifier are ignored.
	/// </summary>
	private void HandlePauseGameplay(ByteBuffer payload)
	{
		if (PauseGameRequest.PauseGameRequestBufferHasIdentifier(payload))
		{
			PauseGameRequest rootAsPauseGameRequest = PauseGameRequest.GetRootAsPauseGameRequest(payload);
			int actionTicksToWait = rootAsPauseGameRequest.DelayMs / ActionCommandQueue.TimeDeltaMillis;
			this.simulation.Queue(new PauseSimulationAction(rootAsPauseGameRequest.Faction, actionTicksToWait));
		}
	}

	/// <summary>
	/// Same tick conversion as HandlePauseGameplay, queuing a resume instead.
	/// </summary>
	private void HandleResumeGameplay(ByteBuffer payload)
	{
		if (ResumeGameRequest.ResumeGameRequestBufferHasIdentifier(payload))
		{
			ResumeGameRequest rootAsResumeGameRequest = ResumeGameRequest.GetRootAsResumeGameRequest(payload);
			int actionTicksToWait = rootAsResumeGameRequest.DelayMs / ActionCommandQueue.TimeDeltaMillis;
			this.simulation.Queue(new ResumeSimulationAction(rootAsResumeGameRequest.Faction, actionTicksToWait));
		}
	}

	/// <summary>
	/// Kills every Player2 troop, whatever its unit type.
	/// </summary>
	private void HandleKillRemainingTaunters()
	{
		FactionData faction = this.simulation.GetFaction(Faction.Player2);
		foreach (SimTroop current in faction.Troops)
		{
			current.Hitpoints.Kill(this.simulation.GetZeusState(), this.simulation.CombatEventListener);
		}
	}

	/// <summary>
	/// Fixes Player1's card order and draws HandSize + 1 times from it (5 draws when HandSize is
	/// 4). The resulting hand and next card are then sent to the client.
	/// </summary>
	private void HandleTutorialSetupGame3DeckOrder()
	{
		FactionData faction = this.simulation.GetFaction(Faction.Player1);
		faction.SetCardOrder(new int[]
		{
			81,
			28,
			23,
			15,
			25,
			58,
			14
		});
		int handSize = this.designData.GetDatabaseEntry<GameData>(0).HandSize;
		for (int i = 0; i < handSize + 1; i++)
		{
			faction.DrawFromDeck();
		}
		this.UpdatePlayerDeck(Faction.Player1);
	}

	/// <summary>
	/// Game-4 order with the same draw and update sequence as game 3.
	/// </summary>
	private void HandleTutorialSetupGame4DeckOrder()
	{
		FactionData faction = this.simulation.GetFaction(Faction.Player1);
		faction.SetCardOrder(new int[]
		{
			0,
			23,
			15,
			58,
			25,
			14
		});
		int handSize = this.designData.GetDatabaseEntry<GameData>(0).HandSize;
		for (int i = 0; i < handSize + 1; i++)
		{
			faction.DrawFromDeck();
		}
		this.UpdatePlayerDeck(Faction.Player1);
	}

	/// <summary>
	/// Game-5 order with the same draw and update sequence as game 3.
	/// </summary>
	private void HandleTutorialSetupGame5DeckOrder()
	{
		FactionData faction = this.simulation.GetFaction(Faction.Player1);
		faction.SetCardOrder(new int[]
		{
			14,
			25,
			58,
			15,
			28,
			23,
			0
		});
		int handSize = this.designData.GetDatabaseEntry<GameData>(0).HandSize;
		for (int i = 0; i < handSize + 1; i++)
		{
			faction.DrawFromDeck();
		}
		this.UpdatePlayerDeck(Faction.Player1);
	}

	/// <summary>
	/// Sets each faction's card-currency growth multiplier from the message. Buffers lacking the
	/// identifier change nothing.
	/// </summary>
	private void HandleTutorialElixirMultiplier(ByteBuffer payload)
	{
		if (!TutorialElixirMultiplier.TutorialElixirMultiplierBufferHasIdentifier(payload))
		{
			return;
		}
		TutorialElixirMultiplier rootAsTutorialElixirMultiplier = TutorialElixirMultiplier.GetRootAsTutorialElixirMultiplier(payload);
		FactionData faction = this.simulation.GetFaction(Faction.Player1);
		faction.CardCurrencyGrowthMultiplier = rootAsTutorialElixirMultiplier.Player1Multiplier;
		FactionData faction2 = this.simulation.GetFaction(Faction.Player2);
		faction2.CardCurrencyGrowthMultiplier = rootAsTutorialElixirMultiplier.Player2Multiplier;
	}

	/// <summary>
	/// Fills both factions' spell charge to their maximum.
	/// </summary>
	private void HandleTutorialFullyChargeHeroPower()
	{
		FactionData faction = base.GetGameState().GetFaction(Faction.Player1);
		faction.SpellChargeAccumulated = faction.MaxSpellCharge;
		FactionData faction2 = base.GetGameState().GetFaction(Faction.Player2);
		faction2.SpellChargeAccumulated = faction2.MaxSpellCharge;
	}

	/// <summary>
	/// Reports preload completion for Player1 with a null second argument.
	/// </summary>
	private void HandlePreloadComplete()
	{
		base.NotifyPreLoadComplete(Faction.Player1, null);
	}

	/// <summary>
	/// The parameter is ignored. The base receives true unless the current step is a
	/// GameplayTutorialStep with suspendHeroCards set. The client gets an empty SyncAndStart
	/// message before the tutorial hears "GameStarted".
	/// </summary>
	public override void SyncAndStart(bool unused)
	{
		TutorialStep tutorialStep = TutorialController.Instance.Steps[TutorialController.Instance.CurrentStep];
		GameplayTutorialStep gameplayTutorialStep = tutorialStep as GameplayTutorialStep;
		bool freeRespownHeroAbility = gameplayTutorialStep == null || !gameplayTutorialStep.suspendHeroCards;
		base.SyncAndStart(freeRespownHeroAbility);
		this.TrySend(EventCode.SyncAndStart, new byte[0]);
		TutorialController.Instance.MessageStep("GameStarted");
	}

	/// <summary>
	/// The local player is always Player1. The AssignPlayer response goes out first, then the
	/// request's deck, hero and towers are applied, and only then is the preload payload built and
	/// sent.
	/// </summary>
	private void HandleAssignPlayer(ByteBuffer buffer)
	{
		if (AssignPlayerRequest.AssignPlayerRequestBufferHasIdentifier(buffer))
		{
			AssignPlayerRequest rootAsAssignPlayerRequest = AssignPlayerRequest.GetRootAsAssignPlayerRequest(buffer);
			Faction player = Faction.Player1;
			int deckLength = rootAsAssignPlayerRequest.DeckLength;
			int[] deckIds = new int[deckLength];
			// Ids and levels go into parallel arrays indexed like the request's deck.
			int[] deckLevels = new int[rootAsAssignPlayerRequest.DeckLength];
			for (int i = 0; i < deckIds.Length; i++)
			{
				Zeus.Messaging.CardData deck = rootAsAssignPlayerRequest.GetDeck(i);
				deckIds[i] = deck.Id;
				deckLevels[i] = deck.Level;
			}
			int heroID = rootAsAssignPlayerRequest.HeroID;
			int heroLevel = rootAsAssignPlayerRequest.HeroLevel;
			int frontTowerID = rootAsAssignPlayerRequest.FrontTowerID;
			int frontTowerLevel = rootAsAssignPlayerRequest.FrontTowerLevel;
			int backTowerID = rootAsAssignPlayerRequest.BackTowerID;
			int backTowerLevel = rootAsAssignPlayerRequest.BackTowerLevel;
			this.SendAssignPlayerResponse((int)player);
			this.SetPlayerDeck(player, deckIds, deckLevels, heroID, heroLevel, frontTowerID, frontTowerLevel, backTowerID, backTowerLevel);
			byte[] payload = this.CreatePreloadMessagePayload(false);
			this.TrySend(EventCode.PreloadData, payload);
		}
	}

	/// <summary>
	/// The card is played for Player1 only when the payload is a PlayCard, but "CardPlayed" reaches
	/// the tutorial either way.
	/// </summary>
	private void HandlePlayCard(ByteBuffer buffer)
	{
		if (Zeus.Messaging.PlayCard.PlayCardBufferHasIdentifier(buffer))
		{
			Zeus.Messaging.PlayCard rootAsPlayCard = Zeus.Messaging.PlayCard.GetRootAsPlayCard(buffer);
			base.PlayCard(Faction.Player1, rootAsPlayCard.CardId, MessageConversion.Convert(rootAsPlayCard.Position));
		}
		TutorialController.Instance.MessageStep("CardPlayed");
	}

	/// <summary>
	/// An accepted request advances the tutorial with "HeroPowerPlayed", and a rejected one sends
	/// an empty InvalidHeroPowerRequest to the client. Payloads without the identifier get neither.
	/// </summary>
	private void HandleRequestHeroPower(ByteBuffer buffer)
	{
		if (HeroPowerRequest.HeroPowerRequestBufferHasIdentifier(buffer))
		{
			HeroPowerRequest rootAsHeroPowerRequest = HeroPowerRequest.GetRootAsHeroPowerRequest(buffer);
			Zeus.Messaging.GridVector targetPosition = rootAsHeroPowerRequest.GetTargetPosition(new Zeus.Messaging.GridVector());
			if (this.RequestHeroPower(Faction.Player1, new Zeus.Simulation.GridVector(targetPosition.X, targetPosition.Y)))
			{
				TutorialController.Instance.MessageStep("HeroPowerPlayed");
			}
			else
			{
				this.TrySend(EventCode.InvalidHeroPowerRequest, new byte[0]);
			}
		}
	}

	/// <summary>
	/// Builds an AssignPlayerResponse with the current UTC tick count and the given player number,
	/// then frames it under the AssignPlayer ID.
	/// </summary>
	private void SendAssignPlayerResponse(int zeusID)
	{
		FlatBufferBuilder flatBufferBuilder = new FlatBufferBuilder(1);
		AssignPlayerResponse.StartAssignPlayerResponse(flatBufferBuilder);
		AssignPlayerResponse.AddServerTimeTicks(flatBufferBuilder, DateTime.UtcNow.Ticks);
		AssignPlayerResponse.AddPlayerID(flatBufferBuilder, zeusID);
		Offset<AssignPlayerResponse> offset = AssignPlayerResponse.EndAssignPlayerResponse(flatBufferBuilder);
		AssignPlayerResponse.FinishAssignPlayerResponseBuffer(flatBufferBuilder, offset);
		byte[] payload = flatBufferBuilder.SizedByteArray();
		this.TrySend(EventCode.AssignPlayer, payload);
	}

	/// <summary>
	/// Only Player1's deck is sent; other factions produce no message.
	/// </summary>
	public override void UpdatePlayerDeck(Faction faction)
	{
		if (faction == Faction.Player1)
		{
			FlatBufferBuilder flatBufferBuilder = new FlatBufferBuilder(1);
			Zeus.Simulation.FactionData factionData = base.GetFaction(faction);
			List<CardReference> hand = factionData.Hand;
			Zeus.Messaging.UpdatePlayerDeck.StartHandVector(flatBufferBuilder, hand.Count);
			// FlatBuffers builds vectors back to front, so walking the hand from its last card
			// keeps hand order. For hand [A, B, C], C is written first and the vector decodes as
			// A, B, C.
			for (int i = 0; i < hand.Count; i++)
			{
				CardReference cardReference = hand[hand.Count - (i + 1)];
				int id = cardReference.Id;
				int level = cardReference.Level;
				Zeus.Messaging.CardData.CreateCardData(flatBufferBuilder, id, level);
			}
			VectorOffset vectorOffset = flatBufferBuilder.EndVector();
			Zeus.Messaging.UpdatePlayerDeck.StartUpdatePlayerDeck(flatBufferBuilder);
			Zeus.Messaging.UpdatePlayerDeck.AddHand(flatBufferBuilder, vectorOffset);
			// CardData is written inline as a struct, so the next card is created right before
			// AddNext inside the open table.
			Offset<Zeus.Messaging.CardData> offset = Zeus.Messaging.CardData.CreateCardData(flatBufferBuilder, factionData.NextCard.Id, factionData.NextCard.Level);
			Zeus.Messaging.UpdatePlayerDeck.AddNext(flatBufferBuilder, offset);
			Offset<Zeus.Messaging.UpdatePlayerDeck> offset2 = Zeus.Messaging.UpdatePlayerDeck.EndUpdatePlayerDeck(flatBufferBuilder);
			Zeus.Messaging.UpdatePlayerDeck.FinishUpdatePlayerDeckBuffer(flatBufferBuilder, offset2);
			byte[] payload = flatBufferBuilder.SizedByteArray();
			this.TrySend(EventCode.UpdatePlayerDeck, payload);
		}
	}

	/// <summary>
	/// Frames a message as a 16-bit little-endian payload length, a 16-bit ID, then the payload,
	/// the layout TryReadHeader parses. Lengths must fit in 0–65535, since the cast keeps only the
	/// low 16 bits. A 3-byte payload with ID 7 becomes 03 00 07 00 followed by those 3 bytes.
	/// </summary>
	private void TrySend(int messageID, byte[] payload)
	{
		ZeusTutorialGame.Logger.Debug(string.Concat(new object[]
		{
			">>>> [",
			RuntimeHelpers.GetHashCode(this),
			"] ",
			messageID,
			" (",
			payload.Length,
			"b)",
			BitConverter.ToString(payload)
		}));
		byte[] buffer = new byte[payload.Length + 4];
		MemoryStream output = new MemoryStream(buffer);
		BinaryWriter binaryWriter = new BinaryWriter(output);
		binaryWriter.Write((ushort)payload.Length);
		binaryWriter.Write((ushort)messageID);
		binaryWriter.Write(payload);
		// The stream is handed over with its position at the end of the frame.
		this.connection.Consume(output);
	}
}
