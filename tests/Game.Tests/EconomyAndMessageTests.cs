using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Dravetor.Simulation;
using FlatBuffers;
using WyrmTale;
using Xunit;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using ZeusServer.ZeusSimulation.Rules;
using ZeusServer.ZeusSimulation.Rules.Taunts;
using CardData = Zeus.Simulation.CardData;
using EventCode = Zeus.Simulation.EventCode;
using SimVector = Zeus.Simulation.GridVector;

namespace Game.Tests
{
    /// <summary>
    /// Elixir, the game timer, taunts and the wire messages of a match, through AZeusGame, GameTimer, TauntState and
    /// ZeusSimulationEventHandler.
    /// </summary>
    public class EconomyAndMessageTests
    {
        private static readonly SimVector OwnTerritory = new SimVector(150, 120);

        private static DesignDataLite DesignWith(Action<JSON> game)
        {
            return Game.Tests.Design.Load(json => game(Game.Tests.Design.Entry(json, "games", 0)));
        }

        private static Match Started(Action<JSON> game)
        {
            var match = new Match(DesignWith(game));
            match.Start();
            return match;
        }

        private static int TicksFor(int seconds)
        {
            return Math.Max(1, (int)Math.Ceiling(seconds * 1000.0 / ActionCommandQueue.TimeDeltaMillis));
        }

        /// <summary>The message class the client's ServerMessageHandler switch decodes for a message id.</summary>
        private static string ClientMessageFor(byte code)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "ServerMessageHandler.cs")))
            {
                dir = dir.Parent;
            }
            string source = File.ReadAllText(Path.Combine(dir.FullName, "src", "ServerMessageHandler.cs"));
            var handler = Regex.Match(source, @"case\s+" + code + @"\s*:\s*(\w+)\(payload\)");
            Assert.True(handler.Success, "the client handles message id " + code);
            var body = Regex.Match(source, @"void\s+" + handler.Groups[1].Value + @"\s*\(ByteBuffer\s+\w+\)(.*?)(?:private|protected|public)\s",
                RegexOptions.Singleline);
            return Regex.Match(body.Groups[1].Value, @"(\w+)\.GetRootAs\w+\(").Groups[1].Value;
        }

        [Fact]
        public void ElixirGrowsEachTickUpToTheMaximum()
        {
            var match = Started(game => { game["startingCardCurrency"] = 9; game["cardCurrencyGrowth"] = 0.4; game["maxCardCurrency"] = 10; });
            ZeusGameState state = match.GetGameState();
            FactionData player1 = state.GetFaction(Faction.Player1), player2 = state.GetFaction(Faction.Player2);

            var seen = new List<float>();
            for (int tick = 0; tick < 4; tick++)
            {
                state.GetGameTimer().Tick(state, match.SimulationHandler);
                seen.Add(player1.CardCurrency);
            }

            Assert.Equal(new[] { 9.4f, 9.8f, 10f, 10f }, seen.Select(c => (float)Math.Round(c, 4)));
            Assert.Equal(10f, player2.CardCurrency, 4);
        }

        [Fact]
        public void ElixirGrowsAtTheIncreasedRateFromIncreaseElixirAfter()
        {
            var match = Started(game =>
            {
                game["startingCardCurrency"] = 0; game["maxCardCurrency"] = 100; game["increaseElixirAfter"] = 1;
                game["cardCurrencyGrowth"] = 0.125; game["increasedCardCurrencyGrowth"] = 0.25;
            });
            ZeusGameState state = match.GetGameState();
            GameTimer timer = state.GetGameTimer();
            FactionData player1 = state.GetFaction(Faction.Player1);

            var wrong = new List<string>();
            for (int tick = 1; tick <= TicksFor(3); tick++)
            {
                float before = player1.CardCurrency;
                timer.Tick(state, match.SimulationHandler);
                float expected = tick >= TicksFor(1) ? 0.25f : 0.125f;
                if (Math.Abs(player1.CardCurrency - before - expected) > 1e-4)
                {
                    wrong.Add($"tick {tick} ({tick * ActionCommandQueue.TimeDeltaMillis} ms, double elixir {timer.IsInDoubleElixir()}): +{player1.CardCurrency - before}");
                }
            }
            Assert.Empty(wrong);
        }

        /// <summary>A troop card paid at once, or within the grace period (paid now, its troop comes when the elixir would have).</summary>
        [Theory]
        [InlineData(0f, 1)]
        [InlineData(0.5f, 2)]
        public void PlayCardSpendsTheCostAndSpawnsTheTroop(float shortfall, int spawnTick)
        {
            var match = Started(game => game["cardCurrencyGrowth"] = 0.25);
            FactionData player1 = match.GetGameState().GetFaction(Faction.Player1);
            CardData card = player1.Hand.Select(c => c.data).First(c => c.CardType == CardData.Type.Troop);
            player1.CardCurrency = card.Cost - shortfall;

            match.PlayCard(Faction.Player1, card.Id, OwnTerritory);

            Assert.Equal(-shortfall, player1.CardCurrency, 4);
            int ticks = 0;
            while (player1.Troops.Count == 0 && ticks < 10)
            {
                match.Simulation.Simulate();
                ticks++;
            }
            Assert.Equal(card.SpawnAmount + card.SecondarySpawnAmount, player1.Troops.Count);
            Assert.Equal(spawnTick, ticks);
        }

        [Theory]
        [InlineData(false, 10f)]
        [InlineData(true, 0f)]
        public void PlayCardRefusesACardNotInHandOrNotAffordable(bool inHand, float currency)
        {
            var match = Started(game => game["cardCurrencyGrowth"] = 0.25);
            FactionData player1 = match.GetGameState().GetFaction(Faction.Player1);
            var hand = player1.Hand.Select(c => c.Id).ToList();
            int cardId = Match.Deck.First(id => hand.Contains(id) == inHand
                && match.designData.GetDatabaseEntry<CardData>(id).CardType == CardData.Type.Troop);
            player1.CardCurrency = currency;

            match.PlayCard(Faction.Player1, cardId, OwnTerritory);

            Assert.Equal(currency, player1.CardCurrency);
            for (int tick = 0; tick < 5; tick++)
            {
                match.Simulation.Simulate();
            }
            Assert.Empty(player1.Troops);
            Assert.Equal(hand, player1.Hand.Select(c => c.Id));
        }

        /// <summary>
        /// A 1 s game with 1 s overtime: who wins, when, what the listener is told and what the client is sent.
        /// </summary>
        [Theory]
        [InlineData(5, 0, GameOverState.Faction1Wins, 0)]
        [InlineData(0, 5, GameOverState.Faction2Wins, 0)]
        [InlineData(0, 0, GameOverState.Draw, 0)]
        [InlineData(5, 4, GameOverState.Faction1Wins, 1)]
        [InlineData(4, 5, GameOverState.Faction2Wins, 1)]
        [InlineData(5, 5, GameOverState.Draw, 3)]
        public void GameTimerEndsTheGame(int health1, int health2, GameOverState expected, int endsAtSecond)
        {
            var match = Started(game => { game["gameDurationSeconds"] = 1; game["overtimeDurationSeconds"] = 1; });
            ZeusGameState state = match.GetGameState();
            state.GetFaction(Faction.Player1).Health = health1;
            state.GetFaction(Faction.Player2).Health = health2;
            GameOverState? result = null;
            int towers1 = -1, towers2 = -1;
            match.SimulationHandler.onGameOver += (timer, r, p1, p2) => { result = r; towers1 = p1; towers2 = p2; };
            var gameOverMessages = new List<byte[]>();
            match.SimulationHandler.onSerialisedData += (code, bytes) => { if (code == EventCode.GameOver_v2) gameOverMessages.Add(bytes); };

            int ticks = 0;
            bool over = false;
            while (!over && ticks < 100)
            {
                over = state.GetGameTimer().Tick(state, match.SimulationHandler);
                ticks++;
            }

            int start = match.designData.GetDatabaseEntry<GameData>(0).StartingHealth;
            Assert.Equal(expected, result);
            Assert.Equal(TicksFor(endsAtSecond), ticks);
            Assert.Equal((start - health1, start - health2), (towers1, towers2));

            var buffer = new ByteBuffer(Assert.Single(gameOverMessages));
            Assert.True(GameOver_v2.GameOver_v2BufferHasIdentifier(buffer));
            GameOver_v2 message = GameOver_v2.GetRootAsGameOver_v2(buffer);
            Assert.Equal(Enum.Parse<GameOverResult>(expected.ToString()), message.Result);
            Assert.Equal((start - health1, start - health2, ticks), (message.TowersPlayer1, message.TowersPlayer2, message.TicksElapsed));
            Assert.Equal(endsAtSecond > 0, message.WasTimeOut);
            Assert.Equal(nameof(GameOver_v2), ClientMessageFor(EventCode.GameOver_v2));
        }

        [Fact]
        public void TauntsWaitForTheCooldownAfterTheMatchStartsAndAfterEachTaunt()
        {
            var match = new Match(DesignWith(game => game["tauntCooldown"] = 500));

            Assert.Equal(TauntType.ErrorThrottled, match.TryTaunt((int)TauntType.Angry, Faction.Player1));
            Thread.Sleep(600);
            Assert.Equal(TauntType.Angry, match.TryTaunt((int)TauntType.Angry, Faction.Player1));
            Assert.Equal(TauntType.ErrorThrottled, match.TryTaunt((int)TauntType.Laugh, Faction.Player1));
            Thread.Sleep(600);
            Assert.Equal(TauntType.Laugh, match.TryTaunt((int)TauntType.Laugh, Faction.Player1));
        }

        [Fact]
        public void TauntsStopAtTheLimitPerPlayer()
        {
            var match = new Match(DesignWith(game => { game["tauntCooldown"] = 0; game["maxTaunts"] = 2; }));

            Assert.Equal(TauntType.Angry, match.TryTaunt((int)TauntType.Angry, Faction.Player1));
            Assert.Equal(TauntType.ErrorInternal, match.TryTaunt(99, Faction.Player1));
            Assert.Equal(TauntType.Cry, match.TryTaunt((int)TauntType.Cry, Faction.Player1));
            Assert.Equal(TauntType.ErrorLimit, match.TryTaunt((int)TauntType.Cry, Faction.Player1));
            Assert.Equal(TauntType.BringIt, match.TryTaunt((int)TauntType.BringIt, Faction.Player2));
        }

        [Fact]
        public void TroopSpawnMessageDecodesToTheSpawnedTroop()
        {
            var match = Started(game => { });
            ZeusGameState state = match.GetGameState();
            var sent = new List<(TroopSpawned message, SimTroop troop, int health, SimVector position)>();
            match.SimulationHandler.onSerialisedData += (code, bytes) =>
            {
                var buffer = new ByteBuffer(bytes);
                if (code == EventCode.SpawnTroop && TroopSpawned.TroopSpawnedBufferHasIdentifier(buffer))
                {
                    TroopSpawned message = TroopSpawned.GetRootAsTroopSpawned(buffer);
                    state.AllTroops.TryGetValue(message.Id, out SimTroop troop);
                    sent.Add((message, troop, troop?.Hitpoints.GetCurrentHealth() ?? -1, troop?.position ?? SimVector.zero));
                }
            };
            CardData card = state.GetFaction(Faction.Player1).Hand.Select(c => c.data)
                .First(c => c.CardType == CardData.Type.Troop && c.SpawnAmount > 1 && c.SecondarySpawnAmount == 0);

            match.PlayCard(Faction.Player1, card.Id, OwnTerritory);
            match.Simulation.Simulate();

            Assert.Equal(card.SpawnAmount, sent.Count);
            foreach (var (message, troop, health, position) in sent)
            {
                Assert.NotNull(troop);
                Assert.Equal((Faction.Player1, card.CardId, troop.level, health, 0), (message.Faction, message.DataId, message.Level, message.Health, message.SourceId));
                Assert.Equal((position.x, position.y), (message.Position.X, message.Position.Y));
            }
            Assert.Equal(nameof(TroopSpawned), ClientMessageFor(EventCode.SpawnTroop));
        }
    }
}
