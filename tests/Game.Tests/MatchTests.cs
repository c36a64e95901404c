/*
 * Runs the server bots on a Match built from edited design data: a SimpleBot for Player1 and a
 * LooserBot for Player2, inserted before Start. Each test then calls RunSimulation a bounded
 * number of times. The first test only checks that each bot spent mana. The second tracks troops,
 * message codes and the game-over callback, and checks the result against the factions' final
 * health.
 */
using System.Collections.Generic;
using System.Linq;
using WyrmTale;
using Xunit;
using Zeus.Messaging;
using Zeus.Simulation;
using ZeusServer.ZeusSimulation.Bot;

namespace Game.Tests
{
    public class MatchTests
    {
        /// <summary>
        /// Each card costs the whole of the maximum mana, which both bots hold from the start: each plays one.
        /// </summary>
        [Fact]
        public void BotsPlayACardThatCostsAllTheirMana()
        {
            var design = Design.Load(json =>
            {
                JSON game = Design.Entry(json, "games", 0);
                game["startingCardCurrency"] = 10;
                // Zero growth keeps mana at 10, and every card costs 10, so currency below 10 can
                // only come from a card being played.
                game["cardCurrencyGrowth"] = 0;
                foreach (JSON card in json.ToArray<JSON>("cards"))
                {
                    card["cost"] = 10;
                }
            });
            var match = new Match(design);
            match.InsertBot(new SimpleBot(match, Faction.Player1));
            match.InsertBot(new LooserBot(match, Faction.Player2));
            match.Start();

            ZeusGameState world = match.GetGameState();
            // Thirty runs bound how long the bots get to act.
            for (int tick = 0; tick < 30; tick++)
            {
                match.RunSimulation(AZeusGame.RunBehaviour.Sleep);
            }

            Assert.True(world.GetFaction(Faction.Player1).CardCurrency < 10, "the simple bot played a card");
            Assert.True(world.GetFaction(Faction.Player2).CardCurrency < 10, "the looser bot played a card");
        }

        /// <summary>
        /// Two server bots play the shipped decks on AZeusGame, at the game's own pace, until game over; the test's
        /// design data only makes the match short (a 10 s game with 20 s of overtime, where the first tower that
        /// falls decides it).
        /// </summary>
        [Fact]
        public void TwoBotsPlayAMatchToGameOver()
        {
            var design = Design.Load(json =>
            {
                JSON game = Design.Entry(json, "games", 0);
                game["gameDurationSeconds"] = 10;
                game["overtimeDurationSeconds"] = 20;
                // Slow growth makes the bots wait longer between plays.
                game["cardCurrencyGrowth"] = 0.03;
            });
            var match = new Match(design);
            match.InsertBot(new SimpleBot(match, Faction.Player1));
            match.InsertBot(new LooserBot(match, Faction.Player2));

            var spawned = new HashSet<int>();
            var dead = new HashSet<int>();
            var messages = new List<byte>();
            GameOverState? result = null;
            int towers1 = -1, towers2 = -1;
            match.SimulationHandler.onGameOver += (timer, state, p1, p2) => { result = state; towers1 = p1; towers2 = p2; };
            match.SimulationHandler.onSerialisedData += (code, buffer) => messages.Add(code);
            match.Start();

            ZeusGameState world = match.GetGameState();
            var towersAtStart = world.AllTowers.Values.GroupBy(t => t.faction).ToDictionary(g => g.Key, g => g.Count());
            // 35 * 1000 / 66 = 530 runs: about 35 s at 66 ms a run, past the 10 s game plus 20 s
            // overtime.
            for (int tick = 0; result == null && tick < 35 * 1000 / 66; tick++)
            {
                match.RunSimulation(AZeusGame.RunBehaviour.Sleep);
                // Dead is computed before spawned grows, so a troop that appears and vanishes
                // within one run is never counted.
                dead.UnionWith(spawned.Where(id => !world.AllTroops.ContainsKey(id)));
                spawned.UnionWith(world.AllTroops.Keys);
            }

            Assert.NotNull(result);
            Assert.True(spawned.Count > 4, "the bots played troops");
            Assert.NotEmpty(dead);
            FactionData player1 = world.GetFaction(Faction.Player1), player2 = world.GetFaction(Faction.Player2);
            // Towers are expected as 5 minus the health left, so the design's starting health is
            // taken to be 5.
            Assert.Equal(5 - player1.Health, towers1);
            Assert.Equal(5 - player2.Health, towers2);
            foreach (var faction in new[] { Faction.Player1, Faction.Player2 })
            {
                int lost = towersAtStart[faction] - world.AllTowers.Values.Count(t => t.faction == faction);
                // A faction cannot lose more towers than it lost health points.
                Assert.True(lost <= 5 - world.GetFaction(faction).Health, faction + " lost a health point for each tower");
            }
            Assert.Equal(player1.Health > player2.Health ? GameOverState.Faction1Wins
                : player1.Health < player2.Health ? GameOverState.Faction2Wins : GameOverState.Draw, result);
            Assert.Contains(EventCode.GameOver_v2, messages);
            Assert.Contains(EventCode.SpawnTroop, messages);
        }
    }
}
