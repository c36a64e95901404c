/*
 * Base class for server-side bots. A derived class supplies MakeDecision, and Tick forwards each
 * game-state update to it. The protected helpers read the board from the bot's own faction,
 * measuring from its own castle toward the enemy castle. They pick a spawn x along that line,
 * build a lane-aware spawn point that the spawn rules check, find the nearest enemy tower or
 * combatant, count towers, and choose the enemy structure an expected amount of damage would
 * destroy with the least damage left over. Between calls the class keeps nothing but the game, the
 * faction and the random generator.
 */
using log4net;
using System;
using ZeusServer.ZeusSimulation.Rules;

namespace Zeus.Simulation
{
    public abstract class ABot
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ABot));
        protected readonly AZeusGame game;
        protected readonly Messaging.Faction faction;

        /// <summary>
        /// One generator per bot instance, created in the constructor; LooserBot draws its card
        /// order and mana goals from it.
        /// </summary>
        protected readonly Random rnd;

        public ABot(AZeusGame game, Messaging.Faction faction)
        {
            this.game = game;
            this.faction = faction;
            rnd = new Random();
        }

        public abstract int[] Deck { get; }
        public abstract int[] Levels { get; }

        protected abstract void MakeDecision(ZeusGameState gameState);

        /// <summary>
        /// Each call gives the derived class exactly one decision; the base does nothing before or
        /// after it.
        /// </summary>
        public void Tick(ZeusGameState gameState)
        {
            MakeDecision(gameState);
        }

        public void NotifyGameOver(GameTimer gameTimer, GameOverState arg1, int arg2, int arg3)
        {
        }

        public void UpdateDeck(Messaging.Faction obj)
        {
        }

        /// <summary>
        /// Returns the x of the 0.30 lerp from the bot's own castle toward the enemy castle. Under
        /// ordinary linear interpolation, castles at x 0 and x 100 give 30. Only x is returned, so
        /// callers choose y themselves.
        /// </summary>
        protected float getXSpawn(ZeusGameState state)
        {
            var castle = state.GetFactionCastle(faction);
            var enemyCastle = state.GetFactionCastle(faction.Enemy());

            var xSpawn = castle.position.Lerp(0.30f, enemyCastle.position).x;

            return xSpawn;
        }

        /// <summary>
        /// Builds a spawn point in the enemy's row (y) and lets the spawn rules turn it into a
        /// legal cell for the card's placement rule. The castles come from the bot's own faction,
        /// while the rule checks use spawningFaction.
        /// </summary>
        protected GridVector GetBestSpawnPosition(ZeusGameState state, Messaging.Faction spawningFaction,
            CardData card,
            GridVector enemyPosition)
        {
            var rules = state.GetSpawnRules();

            var castle = state.GetFactionCastle(faction);
            var enemyCastle = state.GetFactionCastle(faction.Enemy());

            var zone = ZeusSimulation.GetZone(enemyPosition);

            var desiredPosition = castle.position.Lerp(0.30f, enemyCastle.position);
            desiredPosition.y = enemyPosition.y;

            // In every zone the point moves to the 0.60 lerp when the enemy top lane is available
            // for spawningFaction; otherwise it stays at 0.30.
            switch (zone)
            {
                case ZeusSimulation.Zone.LowerBridge:
                case ZeusSimulation.Zone.UpperBridge:
                case ZeusSimulation.Zone.UpperPlayer2:
                    if (rules.IsEnemyTopLaneAvailable(spawningFaction))
                    {
                        desiredPosition = castle.position.Lerp(0.60f, enemyCastle.position);
                        desiredPosition.y = enemyPosition.y;
                    }

                    break;
                
                default:
                    if (rules.IsEnemyTopLaneAvailable(spawningFaction))
                    {
                        desiredPosition = castle.position.Lerp(0.60f, enemyCastle.position);
                        desiredPosition.y = enemyPosition.y;
                    }
                    break;
            }

            // If the enemy lies strictly between the own castle and the chosen point on x, from
            // either side of the map, x is pulled to the 0.98 lerp from the castle toward the
            // enemy. That keeps the spawn on the castle side of the enemy. Example: castle x 0,
            // desired x 30 and enemy x 20 give x 19.6.
            if (enemyPosition.x > castle.position.x && enemyPosition.x < desiredPosition.x ||
                enemyPosition.x < castle.position.x && enemyPosition.x > desiredPosition.x)
            {
                desiredPosition.x = castle.position.Lerp(0.98f, enemyPosition).x;
            }
            
            
            var finalPosition = rules.GetValidPosition(
                desiredPosition,
                card.PlacementRule,
                spawningFaction
            );

            return finalPosition;
        }

        /// <summary>
        /// Scans towers only and keeps the one nearest the own castle whose faction differs from
        /// the bot's. Strict &lt; keeps the first of equal distances. With no such tower it returns
        /// the enemy castle's position.
        /// </summary>
        protected GridVector FindClosestEnemyTower(ZeusGameState state)
        {
            var castle = state.GetFactionCastle(faction);

            float closestDistance = float.MaxValue;
            SimCombatant closestCandidate = null;

            foreach (var candidate in state.AllTowers.Values)
            {
                if (candidate.faction == faction)
                {
                    continue;
                }

                float dist = candidate.position.Distance(castle.position);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestCandidate = candidate;
                }
            }

            if (closestCandidate == null)
            {
                return state.GetFactionCastle(EnumExtensions.Enemy(faction)).position;
            }

            return closestCandidate.position;
        }

        protected int CountEnemyTowers(ZeusGameState state)
        {
            return CountFactionTowers(state, faction.Enemy());
        }

        protected int CountFactionTowers(ZeusGameState state, Messaging.Faction searchFaction)
        {
            int count = 0;
            try
            {
                foreach (var candidate in state.AllTowers.Values)
                {
                    if (candidate.faction != searchFaction)
                    {
                        continue;
                    }

                    count++;
                }
            }
            catch (Exception e)
            {
                // Any exception while enumerating is logged and answered with 5, not a partial
                // count. LooserBot stops acting once the enemy count is 2 or less, so this value
                // keeps it playing.
                logger.Error("Bot failed to count towers", e);
                return 5;
            }

            return count;
        }

        /// <summary>
        /// Finds the troop, tower or castle not of the bot's faction that is nearest the own
        /// castle. All three scans share one running minimum, so the result is the nearest overall.
        /// On equal distance a troop beats a tower and a tower beats a castle, because later scans
        /// need a strictly smaller distance.
        /// </summary>
        protected GridVector FindClosestEnemyUnit(ZeusGameState state)
        {
            var castle = state.GetFactionCastle(faction);

            float closestDistance = float.MaxValue;
            SimCombatant closestCandidate = null;

            foreach (var candidate in state.AllTroops.Values)
            {
                if (candidate.faction == faction)
                {
                    continue;
                }

                float dist = candidate.position.Distance(castle.position);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestCandidate = candidate;
                }
            }

            foreach (var candidate in state.AllTowers.Values)
            {
                if (candidate.faction == faction)
                {
                    continue;
                }

                float dist = candidate.position.Distance(castle.position);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestCandidate = candidate;
                }
            }


            foreach (var candidate in state.AllCastles.Values)
            {
                if (candidate.faction == faction)
                {
                    continue;
                }

                float dist = candidate.position.Distance(castle.position);
                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestCandidate = candidate;
                }
            }

            if (closestCandidate == null)
            {
                // (-1, -1) is the not-found marker.
                return new GridVector(-1, -1);
            }

            return closestCandidate.position;
        }

        /// <summary>
        /// Picks the enemy tower or castle that damageExpected would destroy with the least
        /// leftover damage. Example: with 500 expected damage, towers at 450 and 300 health give
        /// overkill 50 and 200, so the 450 tower is chosen. An exact kill (overkill 0) qualifies,
        /// structures without Hitpoints are skipped, and null means nothing is killable.
        /// </summary>
        protected SimCombatant FindKillableStructure(ZeusGameState state, int damageExpected)
        {
            SimCombatant result = null;
            int overkillShot = int.MaxValue;

            foreach (var candidate in state.AllTowers.Values)
            {
                if (candidate.faction == faction)
                {
                    continue;
                }

                if (candidate.Hitpoints == null)
                {
                    continue;
                }

                int overkill = damageExpected - candidate.Hitpoints.GetCurrentHealth();
                if (overkill < 0)
                {
                    continue; //not a killable structure
                }

                if (overkill < overkillShot)
                {
                    overkillShot = overkill;
                    result = candidate;
                }
            }


            // Castles share the running minimum with towers, so a castle wins only with strictly
            // less overkill.
            foreach (var candidate in state.AllCastles.Values)
            {
                if (candidate.faction == faction)
                {
                    continue;
                }

                if (candidate.Hitpoints == null)
                {
                    continue;
                }

                int overkill = damageExpected - candidate.Hitpoints.GetCurrentHealth();
                if (overkill < 0)
                {
                    continue; //not a killable structure
                }

                if (overkill < overkillShot)
                {
                    overkillShot = overkill;
                    result = candidate;
                }
            }

            return result;
        }
    }
}
