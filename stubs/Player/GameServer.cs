// Stand-in for the game's realtime game server (not in the source): a TcpListener on 127.0.0.1 at the GameServerPort
// of data/ServerSettings.json. Each connection is one match, simulated by the game's own AZeusGame on the server's
// thread: the client is Player1, the code's own LooserBot (it stops playing once it has taken two of the player's
// towers) plays Player2 with the client's deck. Both ways a frame is [ushort length][ushort id] + a FlatBuffers
// message, as ServerConnection reads and writes it. At the game over the backend stand-in is told the result (its
// trophies and rewards), then the client gets GameFinished and is let go.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using FlatBuffers;
using WyrmTale;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using ZeusServer.GameServer.Sockets;
using ZeusServer.ZeusSimulation.Bot;
using ZeusServer.ZeusSimulation.Rules;
using ZeusServer.ZeusSimulation.Rules.Taunts;

namespace Player
{
    public sealed class GameServer
    {
        private readonly IDesignDataLite design;
        private readonly Backend backend;
        private readonly TcpListener listener;
        private readonly List<Match> matches = new List<Match>();
        private Thread thread;
        private volatile bool running;

        public GameServer(string dataDir, Backend backend)
        {
            var designData = new DesignDataLite();
            designData.SetDesignData(new JSON { serialized = File.ReadAllText(Path.Combine(dataDir, "design.json")) });
            design = designData;
            this.backend = backend;
            JsonObject settings = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "ServerSettings.json"))).AsObject();
            listener = new TcpListener(IPAddress.Parse((string)settings["GameServerHost"]), (int)settings["GameServerPort"]);
        }

        public void Start()
        {
            listener.Start();
            running = true;
            thread = new Thread(Run) { IsBackground = true, Name = "GameServer" };
            thread.Start();
            Console.WriteLine("game server started on " + listener.LocalEndpoint);
        }

        /// <summary>Stops listening and drops every match's connection.</summary>
        public void Stop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            thread.Join();
            listener.Stop();
            foreach (Match match in matches)
            {
                match.Close();
            }
            matches.Clear();
            Console.WriteLine("game server stopped");
        }

        private void Run()
        {
            while (running)
            {
                while (listener.Pending())
                {
                    matches.Add(new Match(this, listener.AcceptSocket()));
                    Console.WriteLine("[game server] a player joined");
                }
                matches.RemoveAll(match => !match.Step());
                Thread.Sleep(5);
            }
        }

        private sealed class Match : AZeusGame
        {
            private readonly GameServer server;
            private Socket socket;
            private readonly List<byte> received = new List<byte>();
            private string uid;
            private int arena;
            private bool started;
            private GameOverState? result;
            private int cardsPlayed;
            private bool refused;

            public Match(GameServer server, Socket socket) : base(server.design, 0, new ZeusGameFlow(true), new ZeusMatchProperties())
            {
                this.server = server;
                this.socket = socket;
                SimulationHandler.onSerialisedData += (code, data) => Send(code, data);
            }

            /// <summary>Reads and handles the client's frames and runs the simulation; false once the match is over.</summary>
            public bool Step()
            {
                if (socket == null)
                {
                    return false;
                }
                try
                {
                    if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                    {
                        Console.WriteLine("[game server] the player left");
                        Close();
                        return false;
                    }
                    if (socket.Available > 0)
                    {
                        var buffer = new byte[socket.Available];
                        received.AddRange(new ArraySegment<byte>(buffer, 0, socket.Receive(buffer)));
                    }
                    while (received.Count >= 4 && received.Count >= 4 + BitConverter.ToUInt16(received.ToArray(), 0))
                    {
                        byte[] frame = received.ToArray();
                        int length = BitConverter.ToUInt16(frame, 0);
                        received.RemoveRange(0, 4 + length);
                        byte[] payload = new byte[length];
                        Array.Copy(frame, 4, payload, 0, length);
                        Handle(BitConverter.ToUInt16(frame, 2), new ByteBuffer(payload));
                    }
                    if (started && result == null)
                    {
                        RunSimulation(RunBehaviour.Skip);
                    }
                    if (result != null)
                    {
                        Finish();
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("[game server] the match ends: " + e.Message);
                    Close();
                    return false;
                }
                return true;
            }

            private void Handle(int messageID, ByteBuffer payload)
            {
                switch (messageID)
                {
                    case EventCode.AssignPlayer:
                        AssignPlayer(AssignPlayerRequest.GetRootAsAssignPlayerRequest(payload));
                        break;
                    case EventCode.PreLoadComplete:
                        NotifyPreLoadComplete(Faction.Player1, null);
                        break;
                    case EventCode.PlayCard:
                        var card = Zeus.Messaging.PlayCard.GetRootAsPlayCard(payload);
                        // a card PlayCard refuses (not in the hand, no elixir) sends the hand back and is not played
                        refused = false;
                        PlayCard(Faction.Player1, card.CardId, MessageConversion.Convert(card.Position));
                        cardsPlayed += refused ? 0 : 1;
                        break;
                    case EventCode.RequestHeroPower:
                        var target = HeroPowerRequest.GetRootAsHeroPowerRequest(payload).GetTargetPosition(new Zeus.Messaging.GridVector());
                        if (!RequestHeroPower(Faction.Player1, new Zeus.Simulation.GridVector(target.X, target.Y)))
                        {
                            Send(EventCode.InvalidHeroPowerRequest, new byte[0]);
                        }
                        break;
                    case EventCode.TauntRequest:
                        int taunt = TauntRequest.GetRootAsTauntRequest(payload).Id;
                        if (TryTaunt(taunt, Faction.Player1) >= 0)
                        {
                            var builder = new FlatBufferBuilder(1);
                            TauntResponse.FinishTauntResponseBuffer(builder, TauntResponse.CreateTauntResponse(builder, taunt, Faction.Player1));
                            Send(EventCode.TauntResponse, builder.SizedByteArray());
                        }
                        break;
                    case EventCode.ConnectionQualityRequest:
                        var quality = new FlatBufferBuilder(1);
                        ConnectionQualityResponse.FinishConnectionQualityResponseBuffer(quality, ConnectionQualityResponse.CreateConnectionQualityResponse(quality,
                            ConnectionQualityRequest.GetRootAsConnectionQualityRequest(payload).Reference, DateTime.UtcNow.Ticks));
                        Send(EventCode.ConnectionQualityResponse, quality.SizedByteArray());
                        break;
                    case EventCode.ClientAnalyticsData:
                        var analytics = ClientAnalyticsData.GetRootAsClientAnalyticsData(payload);
                        Console.WriteLine("[game server] the client's analytics from " + analytics.DeviceId + ": " + analytics.EventProperties);
                        break;
                }
            }

            // The client's seat and deck; the bot takes the other seat with the same deck, and both decks go back to the client.
            // The auth key names the player and the arena joined ("uid#arena"), whose wager the backend takes as the match starts.
            private void AssignPlayer(AssignPlayerRequest request)
            {
                string[] key = request.Authkey.Split('#');
                uid = key[0];
                arena = key.Length > 1 ? int.Parse(key[1]) : 0;
                int[] deck = new int[request.DeckLength];
                int[] levels = new int[request.DeckLength];
                for (int i = 0; i < deck.Length; i++)
                {
                    deck[i] = request.GetDeck(i).Id;
                    levels[i] = request.GetDeck(i).Level;
                }
                var builder = new FlatBufferBuilder(1);
                AssignPlayerResponse.StartAssignPlayerResponse(builder);
                AssignPlayerResponse.AddServerTimeTicks(builder, DateTime.UtcNow.Ticks);
                AssignPlayerResponse.AddPlayerID(builder, (int)Faction.Player1);
                AssignPlayerResponse.FinishAssignPlayerResponseBuffer(builder, AssignPlayerResponse.EndAssignPlayerResponse(builder));
                Send(EventCode.AssignPlayer, builder.SizedByteArray());

                foreach (Faction faction in new[] { Faction.Player1, Faction.Player2 })
                {
                    SetPlayerDeck(faction, deck, levels, request.HeroID, request.HeroLevel, request.FrontTowerID, request.FrontTowerLevel, request.BackTowerID, request.BackTowerLevel);
                }
                InsertBot(new LooserBot(this, Faction.Player2));
                NotifyPreLoadComplete(Faction.Player2, null);
                Send(EventCode.PreloadData, CreatePreloadMessagePayload(false));
                Console.WriteLine("[game server] " + uid + " against the bot: hero " + request.HeroID + ", towers " + request.FrontTowerID
                    + " and " + request.BackTowerID + ", cards " + string.Join(" ", deck.Select((id, i) => id + "/" + levels[i])));
            }

            public override void SyncAndStart(bool addHeroCard)
            {
                server.backend.MatchStart(uid, arena);
                base.SyncAndStart(addHeroCard);
                Send(EventCode.SyncAndStart, new byte[0]);
                started = true;
            }

            // The client's hand and next card (the bot reads its own from the game state).
            public override void UpdatePlayerDeck(Faction faction)
            {
                refused = true;
                if (faction != Faction.Player1)
                {
                    return;
                }
                FactionData player = GetFaction(faction);
                var builder = new FlatBufferBuilder(1);
                Zeus.Messaging.UpdatePlayerDeck.StartHandVector(builder, player.Hand.Count);
                for (int i = player.Hand.Count - 1; i >= 0; i--)
                {
                    Zeus.Messaging.CardData.CreateCardData(builder, player.Hand[i].Id, player.Hand[i].Level);
                }
                VectorOffset hand = builder.EndVector();
                Zeus.Messaging.UpdatePlayerDeck.StartUpdatePlayerDeck(builder);
                Zeus.Messaging.UpdatePlayerDeck.AddHand(builder, hand);
                Zeus.Messaging.UpdatePlayerDeck.AddNext(builder, Zeus.Messaging.CardData.CreateCardData(builder, player.NextCard.Id, player.NextCard.Level));
                Zeus.Messaging.UpdatePlayerDeck.FinishUpdatePlayerDeckBuffer(builder, Zeus.Messaging.UpdatePlayerDeck.EndUpdatePlayerDeck(builder));
                Send(EventCode.UpdatePlayerDeck, builder.SizedByteArray());
            }

            protected override void NotifyGameOver(GameTimer timer, GameOverState result, int player1Towers, int player2Towers)
            {
                base.NotifyGameOver(timer, result, player1Towers, player2Towers);
                this.result = result;
            }

            // The result to the backend first, so that the client's reward poll after GameFinished finds it.
            private void Finish()
            {
                Console.WriteLine("[game server] game over: " + result);
                server.backend.MatchResult(uid, result == GameOverState.Faction1Wins ? "Win" : result == GameOverState.Faction2Wins ? "Loss" : "Draw",
                    cardsPlayed, GetFaction(Faction.Player2).TowersDestroyed);
                var builder = new FlatBufferBuilder(1);
                GameFinished.FinishGameFinishedBuffer(builder, GameFinished.CreateGameFinished(builder, DisconnectReason.GameFinishedNormal));
                Send(EventCode.GameFinished, builder.SizedByteArray());
                Close();
            }

            private void Send(int messageID, byte[] payload)
            {
                var frame = new byte[payload.Length + 4];
                BitConverter.GetBytes((ushort)payload.Length).CopyTo(frame, 0);
                BitConverter.GetBytes((ushort)messageID).CopyTo(frame, 2);
                payload.CopyTo(frame, 4);
                socket?.Send(frame);
            }

            public void Close()
            {
                if (socket != null)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    socket = null;
                }
            }
        }
    }
}
