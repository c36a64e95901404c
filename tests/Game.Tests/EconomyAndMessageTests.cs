/*
 * Tests elixir, the game timer, taunts and the match's wire messages on a Match whose design data
 * has its "games" entry 0 edited per test. Tests move time by calling GameTimer.Tick or
 * Simulation.Simulate themselves, one tick per call. ClientEnd passes each serialised message from
 * the simulation handler into the client's ServerConnection decoding, whose
 * ISimulationEventHandler is a recording DispatchProxy. A test can then compare the decoded call
 * arguments with the simulation's own state at the moment the message was sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        /// <summary>
        /// Drop point for every PlayCard call here; the troop tests expect Player1 to be allowed to
        /// play there.
        /// </summary>
        private static readonly SimVector OwnTerritory = new SimVector(150, 120);

        /// <summary>
        /// Only the "games" entry with id 0 is edited, the one Match's constructor selects by
        /// passing game mode 0; edits happen before DesignDataLite reads the JSON.
        /// </summary>
        private static DesignDataLite DesignWith(Action<JSON> game)
        {
            return Game.Tests.Design.Load(json => game(Game.Tests.Design.Entry(json, "games", 0)));
        }

        /// <summary>
        /// The match is returned already started, so a test can tick it at once.
        /// </summary>
        private static Match Started(Action<JSON> game)
        {
            var match = new Match(DesignWith(game));
            match.Start();
            return match;
        }

        /// <summary>
        /// Rounds the milliseconds up to whole ticks, never fewer than one. For example, with a 66
        /// ms tick, 1 s gives ceil(15.15) = 16 ticks, while 0 s gives 0, raised to 1 tick.
        /// </summary>
        private static int TicksFor(int seconds)
        {
            return Math.Max(1, (int)Math.Ceiling(seconds * 1000.0 / ActionCommandQueue.TimeDeltaMillis));
        }

        /// <summary>What the client's end of a match (ServerMessageHandler) tells its ISimulationEventHandler.</summary>
        public class Told : DispatchProxy
        {
            /// <summary>
            /// Method name and arguments of each handler call, in call order; Receive empties it
            /// before each message.
            /// </summary>
            public readonly List<(string name, object[] args)> Calls = new List<(string, object[])>();

            /// <summary>
            /// Every call is recorded and answered with null, whatever the method's return type.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Add((method.Name, args));
                return null;
            }
        }

        /// <summary>The client's connection, handed each message the simulation sends as its socket reader hands them.</summary>
        private sealed class ClientEnd : ServerConnection
        {
            public readonly Told Told;

            public ClientEnd()
            {
                // Create builds a Told that implements ISimulationEventHandler; the cast back
                // reaches its Calls list.
                SimulationEventHandler = DispatchProxy.Create<ISimulationEventHandler, Told>();
                Told = (Told)SimulationEventHandler;
            }

            /// <summary>
            /// Returns the arguments of the first call named call, or null when the message made no
            /// such call, since FirstOrDefault's default tuple has null args; callers filter with
            /// "is object[]".
            /// </summary>
            public object[] Receive(byte code, byte[] message, string call)
            {
                Told.Calls.Clear();
                handleFramedMessage(code, new ByteBuffer(message));
                return Told.Calls.FirstOrDefault(c => c.name == call).args;
            }
        }

        [Fact]
        public void ElixirGrowsEachTickUpToTheMaximum()
        {
            // Worked example: 9 plus 0.4 per tick gives 9.4, then 9.8, then 10.2 held at the cap
            // of 10, and 10 after that.
            var match = Started(game => { game["startingCardCurrency"] = 9; game["cardCurrencyGrowth"] = 0.4; game["maxCardCurrency"] = 10; });
            ZeusGameState state = match.GetGameState();
            FactionData player1 = state.GetFaction(Faction.Player1), player2 = state.GetFaction(Faction.Player2);

            var seen = new List<float>();
            for (int tick = 0; tick < 4; tick++)
            {
                state.GetGameTimer().Tick(state, match.SimulationHandler);
                seen.Add(player1.CardCurrency);
            }

            // Rounded to 4 places because repeated float adds of 0.4 do not land exactly on these
            // values.
            Assert.Equal(new[] { 9.4f, 9.8f, 10f, 10f }, seen.Select(c => (float)Math.Round(c, 4)));
            Assert.Equal(10f, player2.CardCurrency, 4);
        }

        [Fact]
        public void ElixirGrowsAtTheIncreasedRateFromIncreaseElixirAfter()
        {
            var match = Started(game =>
            {
                // Double elixir starts 1 s in: before that each tick adds 0.125, from then on
                // 0.25.
                game["startingCardCurrency"] = 0; game["maxCardCurrency"] = 100; game["increaseElixirAfter"] = 1;
                game["cardCurrencyGrowth"] = 0.125; game["increasedCardCurrencyGrowth"] = 0.25;
            });
            ZeusGameState state = match.GetGameState();
            GameTimer timer = state.GetGameTimer();
            FactionData player1 = state.GetFaction(Faction.Player1);

            // Every wrong tick is collected, with its time and double-elixir flag, so one failure
            // shows the whole pattern.
            var wrong = new List<string>();
            for (int tick = 1; tick <= TicksFor(3); tick++)
            {
                float before = player1.CardCurrency;
                timer.Tick(state, match.SimulationHandler);
                // Ticks count from 1, so tick TicksFor(1) is the first to end at or past 1 s and
                // already grows at the doubled rate.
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
            // With growth 0.25 and a shortfall of 0.5, the card is paid at once and currency drops
            // to -0.5. Two ticks bring it back to 0, so the troop comes on the second Simulate;
            // with no shortfall it comes on the first.
            player1.CardCurrency = card.Cost - shortfall;

            match.PlayCard(Faction.Player1, card.Id, OwnTerritory);

            Assert.Equal(-shortfall, player1.CardCurrency, 4);
            // Ten ticks bound the wait, so a troop that never spawns fails the assertions rather
            // than looping.
            int ticks = 0;
            while (player1.Troops.Count == 0 && ticks < 10)
            {
                match.Simulation.Simulate();
                ticks++;
            }
            // Primary and secondary spawns both land in Troops.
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
            // With inHand false, this picks a troop card outside the hand while 10 currency is
            // held. With inHand true, it picks one in hand but with 0 currency; First throws when
            // the deck has no such card.
            int cardId = Match.Deck.First(id => hand.Contains(id) == inHand
                && match.designData.GetDatabaseEntry<CardData>(id).CardType == CardData.Type.Troop);
            player1.CardCurrency = currency;

            match.PlayCard(Faction.Player1, cardId, OwnTerritory);

            // Exact equality: a refused card must not touch the currency at all.
            Assert.Equal(currency, player1.CardCurrency);
            for (int tick = 0; tick < 5; tick++)
            {
                match.Simulation.Simulate();
            }
            Assert.Empty(player1.Troops);
            // The hand stays unchanged, in the same order.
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
            // In the data table, a side at 0 health ends the game on the first tick (TicksFor(0) =
            // 1). A health lead ends it at 1 s, and equal health of 5 runs to a draw at 3 s.
            // WasTimeOut is expected only for the timed endings.
            var match = Started(game => { game["gameDurationSeconds"] = 1; game["overtimeDurationSeconds"] = 1; });
            ZeusGameState state = match.GetGameState();
            state.GetFaction(Faction.Player1).Health = health1;
            state.GetFaction(Faction.Player2).Health = health2;
            GameOverState? result = null;
            int towers1 = -1, towers2 = -1;
            // The listener gets the timer, the result and each player's towers count.
            match.SimulationHandler.onGameOver += (timer, r, p1, p2) => { result = r; towers1 = p1; towers2 = p2; };
            var client = new ClientEnd();
            var gameOverMessages = new List<GameOver_v2>();
            match.SimulationHandler.onSerialisedData += (code, bytes) =>
            {
                // Only OnGameOver calls are kept; Assert.Single then proves exactly one game-over
                // message was sent.
                if (client.Receive(code, bytes, nameof(ISimulationEventHandler.OnGameOver)) is object[] told) gameOverMessages.Add((GameOver_v2)told[0]);
            };

            int ticks = 0;
            bool over = false;
            // A 100-tick cap stops a timer that never ends the game.
            while (!over && ticks < 100)
            {
                over = state.GetGameTimer().Tick(state, match.SimulationHandler);
                ticks++;
            }

            int start = match.designData.GetDatabaseEntry<GameData>(0).StartingHealth;
            Assert.Equal(expected, result);
            Assert.Equal(TicksFor(endsAtSecond), ticks);
            // Towers are expected as starting health minus current health, for example 5 and 4
            // against a start of 5 give (0, 1).
            Assert.Equal((start - health1, start - health2), (towers1, towers2));

            GameOver_v2 message = Assert.Single(gameOverMessages);
            // The wire result is parsed from the GameOverState name, so this relies on both enums
            // using the same member names.
            Assert.Equal(Enum.Parse<GameOverResult>(expected.ToString()), message.Result);
            Assert.Equal((start - health1, start - health2, ticks), (message.TowersPlayer1, message.TowersPlayer2, message.TicksElapsed));
            Assert.Equal(endsAtSecond > 0, message.WasTimeOut);
        }

        [Fact]
        public void TauntsWaitForTheCooldownAfterTheMatchStartsAndAfterEachTaunt()
        {
            // The match is never started: the first taunt is still throttled, so the 500 ms
            // cooldown already runs from construction. Real sleeps of 600 ms clear it.
            var match = new Match(DesignWith(game => game["tauntCooldown"] = 500));

            Assert.Equal(TauntType.ErrorThrottled, match.TryTaunt((int)TauntType.Angry, Faction.Player1));
            Thread.Sleep(600);
            Assert.Equal(TauntType.Angry, match.TryTaunt((int)TauntType.Angry, Faction.Player1));
            // A different taunt right after a successful one is also throttled.
            Assert.Equal(TauntType.ErrorThrottled, match.TryTaunt((int)TauntType.Laugh, Faction.Player1));
            Thread.Sleep(600);
            Assert.Equal(TauntType.Laugh, match.TryTaunt((int)TauntType.Laugh, Faction.Player1));
        }

        [Fact]
        public void TauntsStopAtTheLimitPerPlayer()
        {
            var match = new Match(DesignWith(game => { game["tauntCooldown"] = 0; game["maxTaunts"] = 2; }));

            Assert.Equal(TauntType.Angry, match.TryTaunt((int)TauntType.Angry, Faction.Player1));
            // The unknown id 99 gives ErrorInternal and does not use up the limit of 2, since Cry
            // still succeeds after it.
            Assert.Equal(TauntType.ErrorInternal, match.TryTaunt(99, Faction.Player1));
            Assert.Equal(TauntType.Cry, match.TryTaunt((int)TauntType.Cry, Faction.Player1));
            Assert.Equal(TauntType.ErrorLimit, match.TryTaunt((int)TauntType.Cry, Faction.Player1));
            // The limit counts per player, so Player2 can still taunt after Player1 is refused.
            Assert.Equal(TauntType.BringIt, match.TryTaunt((int)TauntType.BringIt, Faction.Player2));
        }

        [Fact]
        public void TroopSpawnMessageDecodesToTheSpawnedTroop()
        {
            var match = Started(game => { });
            ZeusGameState state = match.GetGameState();
            var client = new ClientEnd();
            var sent = new List<(object[] told, SimTroop troop, int health, SimVector position)>();
            match.SimulationHandler.onSerialisedData += (code, bytes) =>
            {
                if (client.Receive(code, bytes, nameof(ISimulationEventHandler.OnSpawnedTroop)) is object[] told)
                {
                    // The second argument is the troop's id; health and position are read now,
                    // inside the handler, so later ticks cannot change them.
                    state.AllTroops.TryGetValue((int)told[1], out SimTroop troop);
                    sent.Add((told, troop, troop?.Hitpoints.GetCurrentHealth() ?? -1, troop?.position ?? SimVector.zero));
                }
            };
            // A card with several troops and no secondary spawn, so each spawn message maps to one
            // troop of this card.
            CardData card = state.GetFaction(Faction.Player1).Hand.Select(c => c.data)
                .First(c => c.CardType == CardData.Type.Troop && c.SpawnAmount > 1 && c.SecondarySpawnAmount == 0);

            match.PlayCard(Faction.Player1, card.Id, OwnTerritory);
            match.Simulation.Simulate();

            Assert.Equal(card.SpawnAmount, sent.Count);
            foreach (var (told, troop, health, position) in sent)
            {
                Assert.NotNull(troop);
                // Expected OnSpawnedTroop arguments, in order: faction, troop id, position, level,
                // card id, health, then 0.
                Assert.Equal(new object[] { Faction.Player1, troop.id, position, troop.level, card.CardId, health, 0 }, told);
            }
        }
    }
}
