using System;
using System.Collections.Generic;
using System.Linq;
using FlatBuffers;
using WyrmTale;
using Xunit;
using Zeus;
using Zeus.Messaging;
using Zeus.Simulation;
using GridVector = Zeus.Simulation.GridVector;

namespace Game.Tests
{
    /// <summary>
    /// The rules a match rests on, driven through the game's own paths: placement (SpawnRules), targeting, collision,
    /// damage and death. Positions are in field units; SpawnRules works on cells of 25 x 20 units, the river is
    /// columns 19 and 20 (x 475..525), Player1 owns columns up to 18, Player2 from 21.
    /// </summary>
    public class RulesTests
    {
        private const int Swordsman = 1, Archer = 2;                 // troop ids
        private const int SwordsmanCard = 1, ArcherCard = 5;         // cards in the opening hand / drawn next

        // ---- 1. Placement -------------------------------------------------------------------------------------

        [Fact]
        public void CardPlayedInOwnTerritoryLandsWhereAimed()
        {
            var match = Started();
            match.PlayCard(Faction.Player1, SwordsmanCard, new GridVector(250, 300));
            match.PlayCard(Faction.Player2, SwordsmanCard, new GridVector(750, 130));
            match.Simulation.Simulate();

            Assert.Equal(new GridVector(250, 300), Troops(match, Faction.Player1).Single().position);
            Assert.Equal(new GridVector(750, 130), Troops(match, Faction.Player2).Single().position);
        }

        [Theory]
        // enemy territory: pushed back to the player's last column (18 for Player1), y kept
        [InlineData(Faction.Player1, 700f, 250f, 450f, 250f)]
        // river gap below the bottom bridge: the gap lifts it onto the bridge row (4), then back to own side
        [InlineData(Faction.Player1, 490f, 70f, 465f, 90f)]
        public void CardAimedAtForbiddenGroundIsMovedBackIntoOwnTerritory(Faction faction, float x, float y, float expectedX, float expectedY)
        {
            var match = Started();
            match.PlayCard(faction, SwordsmanCard, new GridVector(x, y));
            match.Simulation.Simulate();

            Assert.Equal(new GridVector(expectedX, expectedY), Troops(match, faction).Single().position);
        }

        [Theory]
        // Player2's top front tower falls: Player1 may now place in the upper half of Player2's side
        [InlineData(Faction.Player2, ObstacleData.Type.TowerPlotFrontTop, 575f, 300f)]
        // Player1's bottom front tower falls: Player2 may now place in the lower half of Player1's side
        [InlineData(Faction.Player1, ObstacleData.Type.TowerPlotFrontBottom, 425f, 160f)]
        public void DestroyedEnemyFrontTowerOpensItsLaneForPlacement(Faction towerOwner, ObstacleData.Type plot, float x, float y)
        {
            var match = Started();
            Faction player = towerOwner.Enemy();
            var aim = new GridVector(x, y);

            match.PlayCard(player, SwordsmanCard, aim);
            match.Simulation.Simulate();
            Assert.NotEqual(aim, Troops(match, player).Single().position);

            Destroy(match, Tower(match, towerOwner, plot));
            match.PlayCard(player, ArcherCard, aim);
            match.Simulation.Simulate();
            Assert.Equal(aim, Troops(match, player).Single(t => t.unitData.Id == Archer).position);

            // the other lane of the enemy side stays closed: aimed at its mirror, the troop is moved out of it
            var rules = match.Simulation.GetSpawnRules();
            var otherLane = new GridVector(x, 480 - y);
            GridVector placed = rules.GetValidPosition(otherLane, SpawnRulesData.PlacementType.SpawnInTerritory, player);
            Assert.NotEqual(otherLane, placed);
        }

        // ---- 2. Targeting -------------------------------------------------------------------------------------

        [Fact]
        public void TroopTargetsTheNearestEnemyInItsAwarenessRange()
        {
            // awareness range of a swordsman: 150 x 120 (edge to edge); troops act from their first tick
            var match = Started(json => Design.Entry(json, "troops", Swordsman)["initialTimeDelay"] = 0);
            SimTroop attacker = Spawn(match, Faction.Player1, Swordsman, new GridVector(250, 300));
            Spawn(match, Faction.Player1, Swordsman, new GridVector(250, 340));           // a friend, nearest of all
            Spawn(match, Faction.Player2, Swordsman, new GridVector(250, 460));           // enemy 160 above: out of range
            match.Simulation.Simulate();
            Assert.Equal(0, attacker.Targeting.NavigationTargetID);

            Spawn(match, Faction.Player2, Swordsman, new GridVector(370, 300));           // enemy in range
            SimTroop nearest = Spawn(match, Faction.Player2, Swordsman, new GridVector(320, 300));
            match.Simulation.Simulate();
            Assert.Equal(nearest.id, attacker.Targeting.NavigationTargetID);
        }

        [Fact]
        public void ChargingTroopWalksAtItsSpeedPlusAFractionalChargeBonus()
        {
            // a swordsman (speed 3) that charges from its first tick with a speed bonus of 1.5
            var match = Started(json =>
            {
                JSON level = Design.Entry(json, "troops", Swordsman).ToArray<JSON>("levels")[0];
                level["bonus"] = "Zeus.Simulation.ChargeBonus";
                level["chargeBonusData"] = new JSON { serialized = "{\"timeUntilCharge\": 0, \"speedBonus\": 1.5}" };
                Design.Entry(json, "troops", Swordsman)["initialTimeDelay"] = 0;
            });
            SimTroop swordsman = Spawn(match, Faction.Player1, Swordsman, new GridVector(250, 300));
            match.Simulation.Simulate();
            match.Simulation.Simulate();

            GridVector before = swordsman.position;
            match.Simulation.Simulate();
            Assert.Equal(4.5f, swordsman.position.Distance(before), 3);
        }

        // ---- 3. Collision -------------------------------------------------------------------------------------

        [Fact]
        public void OverlappingTroopsArePushedApartByTheCollisionStep()
        {
            var match = Started();
            SimTroop swordsman = Spawn(match, Faction.Player1, Swordsman, new GridVector(300, 240)); // radius 12 x 10, mass 1
            SimTroop archer = Spawn(match, Faction.Player1, Archer, new GridVector(305, 240));       // radius 10 x 8, mass 0.6
            match.Simulation.Simulate();

            // 17 units of overlap along x, shared by mass: the lighter archer yields more
            Assert.Equal(22f, swordsman.position.Distance(archer.position), 3);
            Assert.True(swordsman.position.x < 300 && archer.position.x > 305, "pushed apart along the line between them");
            Assert.True(archer.position.x - 305 > 300 - swordsman.position.x, "the lighter troop moves further");
            Assert.Equal(240f, swordsman.position.y, 3);
            Assert.Equal(240f, archer.position.y, 3);
        }

        [Fact]
        public void ImmovableBodyIsNotMovedByATroopOverlappingIt()
        {
            // towers and castles have no movement at all, so an immovable troop shows the rule: only the other one yields
            var match = Started(json => ((JSON)Design.Entry(json, "troops", Archer)["solidBodyData"])["isImmovable"] = true);
            SimTroop immovable = Spawn(match, Faction.Player1, Archer, new GridVector(300, 240));
            SimTroop swordsman = Spawn(match, Faction.Player1, Swordsman, new GridVector(305, 240));
            match.Simulation.Simulate();

            Assert.Equal(new GridVector(300, 240), immovable.position);
            Assert.True(swordsman.position.x > 305, "the movable troop is pushed away from the immovable one");
        }

        // ---- 4. Damage and death ------------------------------------------------------------------------------

        [Fact]
        public void DamageReducesHitpointsAndATroopAtZeroDiesAndLeavesTheState()
        {
            var match = Started();
            var deaths = new List<CombatantDeath>();
            match.SimulationHandler.onSerialisedData += (code, buffer) =>
            {
                if (code == EventCode.TroopDeath)
                {
                    deaths.Add(CombatantDeath.GetRootAsCombatantDeath(new ByteBuffer(buffer)));
                }
            };
            ZeusGameState state = match.GetGameState();
            SimTroop troop = Spawn(match, Faction.Player1, Swordsman, new GridVector(250, 300));   // 600 hp

            Assert.Equal(100, troop.Hitpoints.TakeDamage(state, match.SimulationHandler, 100));
            Assert.Equal(500, troop.Hitpoints.GetCurrentHealth());
            Assert.False(troop.Hitpoints.IsDead);

            Assert.Equal(500, troop.Hitpoints.TakeDamage(state, match.SimulationHandler, 800));
            Assert.Equal(0, troop.Hitpoints.GetCurrentHealth());
            Assert.True(troop.Hitpoints.IsDead);

            match.Simulation.Simulate();
            Assert.False(state.AllTroops.ContainsKey(troop.id));
            Assert.DoesNotContain(troop, state.GetFaction(Faction.Player1).Troops);
            Assert.DoesNotContain(troop, state.MovableCollisionCombatants);
            CombatantDeath death = Assert.Single(deaths);
            Assert.Equal(troop.id, death.Id);
            Assert.Equal(DeathContext.Damage, death.Context);
        }

        [Fact]
        public void ChainLightningBeamEndsWhenTheUnitItLastHitDies()
        {
            // spell 1 made a chain lightning whose beams outlive its spread period
            var match = Started(json =>
            {
                JSON level = Design.Entry(json, "spells", 1).ToArray<JSON>("levels")[0];
                level["spellEffect"] = "Zeus.Simulation.ChainLightningSpell";
                level["chainLightningEffect"] = new JSON { serialized = "{\"spreadPeriodTicks\": 2, \"beamLifetime\": 10, \"maxHops\": 3}" };
            });
            var beamEnds = new List<EndLightningBeam>();
            match.SimulationHandler.onSerialisedData += (code, buffer) =>
            {
                if (code == EventCode.EndLightningBeam)
                {
                    beamEnds.Add(EndLightningBeam.GetRootAsEndLightningBeam(new ByteBuffer(buffer)));
                }
            };
            ZeusGameState state = match.GetGameState();
            SimTroop caster = Spawn(match, Faction.Player1, Swordsman, new GridVector(250, 240));
            SimTroop victim = Spawn(match, Faction.Player2, Swordsman, new GridVector(280, 240));
            match.Simulation.CastCombatantSpell(Faction.Player1, 1, 0, caster, victim, 0);
            match.Simulation.Simulate();                                                       // the beam caster -> victim

            victim.Hitpoints.TakeDamage(state, match.SimulationHandler, victim.Hitpoints.GetMaxHealth());
            for (int tick = 0; tick < 20; tick++)
            {
                match.Simulation.Simulate();
            }

            EndLightningBeam end = Assert.Single(beamEnds);
            Assert.Equal(caster.id, end.SrcId);
            Assert.Equal(victim.id, end.TargetId);
            Assert.Empty(state.AllTargetedSpells);
        }

        [Fact]
        public void RangedAttackWithARecoilBlastBlastsOncePerShot()
        {
            // archers whose arrow is an area missile with a recoil blast at the archer
            var match = Started(json =>
            {
                JSON level = Design.Entry(json, "troops", Archer).ToArray<JSON>("levels")[0];
                ((JSON)level["missileData"])["missileType"] = "Zeus.Simulation.MissileAOE";
                level["recoilBlastData"] = new JSON { serialized = "{\"radius\": \"10,10\"}" };
                Design.Entry(json, "troops", Archer)["initialTimeDelay"] = 0;
            });
            int blasts = 0;
            match.SimulationHandler.onSerialisedData += (code, buffer) =>
            {
                if (code == EventCode.Blast)
                {
                    blasts++;
                }
            };
            ZeusGameState state = match.GetGameState();
            SimTroop archer = Spawn(match, Faction.Player1, Archer, new GridVector(250, 240));
            Spawn(match, Faction.Player2, Swordsman, new GridVector(350, 240));

            // until the archer's first arrow has flown and landed
            for (int tick = 0; tick < 300 && !state.AllMissiles.Values.Any(m => m.Firer == archer); tick++)
            {
                match.Simulation.Simulate();
            }
            Assert.Contains(state.AllMissiles.Values, m => m.Firer == archer);
            while (state.AllMissiles.Values.Any(m => m.Firer == archer))
            {
                match.Simulation.Simulate();
            }

            Assert.Equal(1, blasts);
        }

        [Fact]
        public void AreaMissileSpawnsTheTroopCountItIsGiven()
        {
            // archers whose arrow is an area missile leaving two swordsmen where it lands
            var match = Started(json =>
            {
                var missile = (JSON)Design.Entry(json, "troops", Archer).ToArray<JSON>("levels")[0]["missileData"];
                missile["missileType"] = "Zeus.Simulation.MissileAOE";
                missile["spawnTroopID"] = Swordsman;
                missile["troopCount"] = 2;
                Design.Entry(json, "troops", Archer)["initialTimeDelay"] = 0;
            });
            ZeusGameState state = match.GetGameState();
            SimTroop archer = Spawn(match, Faction.Player1, Archer, new GridVector(250, 240));
            Spawn(match, Faction.Player2, Swordsman, new GridVector(350, 240));

            for (int tick = 0; tick < 300 && Troops(match, Faction.Player1).Count == 1; tick++)
            {
                match.Simulation.Simulate();
            }

            Assert.Equal(2, Troops(match, Faction.Player1).Count(t => t != archer));
        }

        [Fact]
        public void DestroyedTowerTakesAHealthPointOffItsOwner()
        {
            var match = Started();
            ZeusGameState state = match.GetGameState();
            int startingHealth = state.GetFaction(Faction.Player2).Health;
            SimTower tower = Tower(match, Faction.Player2, ObstacleData.Type.TowerPlotFrontBottom);

            Destroy(match, tower);

            Assert.False(state.AllTowers.ContainsKey(tower.id));
            Assert.Contains(tower, state.AllDestroyedTowers);
            Assert.Equal(startingHealth - 1, state.GetFaction(Faction.Player2).Health);
            Assert.Equal(startingHealth, state.GetFaction(Faction.Player1).Health);
        }

        // ---- helpers ------------------------------------------------------------------------------------------

        private static Match Started(Action<JSON> edit = null)
        {
            var match = new Match(Design.Load(edit));
            match.Start();
            return match;
        }

        private static List<SimTroop> Troops(Match match, Faction faction)
        {
            return match.GetGameState().GetFaction(faction).Troops;
        }

        /// <summary>A troop put on the field as summons and death spawns are, without the territory rule.</summary>
        private static SimTroop Spawn(Match match, Faction faction, int troopId, GridVector position)
        {
            var before = new HashSet<int>(match.GetGameState().AllTroops.Keys);
            UnitData data = match.Simulation.GetDatabaseEntry<UnitData>(troopId);
            match.Simulation.SpawnTroops(faction, 0, data, 1, position, 0, 0, SpawnRulesData.PlacementType.Anywhere);
            return match.GetGameState().AllTroops.Values.Single(t => !before.Contains(t.id));
        }

        private static SimTower Tower(Match match, Faction faction, ObstacleData.Type plot)
        {
            ZeusGameState state = match.GetGameState();
            return state.AllTowers.Values.Single(t => t.faction == faction && state.AllPlots[t.IdOfPlot].ObstacleDefinition.ObstacleType == plot);
        }

        /// <summary>Deals a tower its full health and runs the tick in which the simulation clears and reports it.</summary>
        private static void Destroy(Match match, SimTower tower)
        {
            tower.Hitpoints.TakeDamage(match.GetGameState(), match.SimulationHandler, tower.Hitpoints.GetMaxHealth());
            match.Simulation.Simulate();
        }
    }
}
