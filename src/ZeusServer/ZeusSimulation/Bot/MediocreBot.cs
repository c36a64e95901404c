using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Zeus.Messaging;
using Zeus.Simulation;
using CardData = Zeus.Simulation.CardData;
using GridVector = Zeus.Simulation.GridVector;
using Zeus.Simulation.Data;
using ZeusServer.GameServer.Bot;

namespace ZeusServer.ZeusSimulation.Bot
{

    /// <summary>
    /// Bot whose play depends on a difficulty value compared against the DIFFICULTY_ bands.
    /// </summary>
    public class MediocreBot : ABot
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(MediocreBot));
        private readonly BotSpatialIndex spatialIndex;
        private readonly IDesignDataLite designData;
        private readonly float difficultyLevel;
        private readonly Random random;
        /// <summary>
        /// Comparisons against these bands are strict, so a difficulty equal to a threshold belongs
        /// to the band above it.
        /// </summary>
        private const float DIFFICULTY_NOOB = 0.1f;
        private const float DIFFICULTY_EARLY = 0.25f;
        private const float DIFFICULTY_MID = 0.5f;
        private const float DIFFICULTY_LATE = 0.75f;
        private const float DIFFICULTY_END = 0.9f;

        public MediocreBot(AZeusGame game, Faction faction, float difficulty) : base(game, faction)
        {
            difficultyLevel = difficulty;
            designData = game.designData;
            spatialIndex = new BotSpatialIndex(game, faction);
            // The seed is seconds times 1000 plus milliseconds (0 to 59999). Bots built in the
            // same millisecond draw identical sequences.
            random = new Random(System.DateTime.Now.Millisecond + System.DateTime.Now.Second * 1000);
        }

        /// <summary>
        /// 0 means no card played yet. The hold-back check in TryPlayCard is skipped until the
        /// first play.
        /// </summary>
        private int lastSpawn = 0;
        private float manaDeficit;

        /// <summary>
        /// The index is updated before and reset after both attempts. Each attempt has its own try,
        /// so a failed hero cast does not stop card play.
        /// </summary>
        protected override void MakeDecision(ZeusGameState gameState)
        {
            spatialIndex.Update();

            // try to spawn troops, cast spells and hero powers
            try
            {
                TryCastHeroAbility(gameState);
            }
            catch (Exception e) { logger.ErrorFormat("Failed to cast hero ability", e); }

            try
            {
                TryPlayCard(gameState);
            }
            catch (Exception e) { logger.ErrorFormat("Failed to play card", e); }

            spatialIndex.Reset();
        }

        private void TryPlayCard(ZeusGameState gameState)
        {
            FactionData myData = gameState.GetFaction(faction);
            FactionData enemyData = gameState.GetFaction(faction.Enemy());
            List<BotIdea> ideas = GatherIdeas(gameState, myData.Hand, myData.CardCurrency);

            // Ordering sort: best ideas first.
            ideas.Sort((x, y) => {
                // Subtracting weights sorts in descending order. List.Sort is unstable, so ideas
                // of equal weight come in no fixed order.
                return y.ideaWeight - x.ideaWeight;
            });

            float currentMana = myData.CardCurrency;
            // This runs after GatherIdeas, so the troop ideas in this call read the value left by
            // the previous call (0 on the first).
            manaDeficit = myData.CardCurrency - enemyData.CardCurrency;
            if (difficultyLevel < DIFFICULTY_NOOB)
            {
                manaDeficit = 0; // ignore the deficit, the first difficulty level cannot handle this
            }
            else if (difficultyLevel < DIFFICULTY_EARLY)
            {
                // fuzzy the deficit, bots early and beginner does not have good enough memory to know, uses a curve
                float fuzzyFactor = (difficultyLevel - DIFFICULTY_NOOB) / (0.25f - DIFFICULTY_NOOB);
                // fuzzyFactor runs from 0 at DIFFICULTY_NOOB to 1 at 0.25. The error falls in [-2,
                // 2 - 4*fuzzyFactor), e.g. difficulty 0.175 gives factor 0.5 and an error in [-2,
                // 0).
                double deltaError = random.NextDouble() * 4 * (1-fuzzyFactor) - 2;
                manaDeficit += (float)deltaError;
            }

            int tickTimer = gameState.TicksElapsed;

            // For example, 9000 health on the field gives a gap of 75 ticks.
            float minSpawnTime = spatialIndex.healthOnField / 4500 * 25 + 25;
            if(lastSpawn > 0 && gameState.TicksElapsed - lastSpawn < minSpawnTime && difficultyLevel < DIFFICULTY_NOOB)
            {
                return; // bot holds back spawning, to the first difficult.
            }

            // The first affordable idea that passes the filters is played and the loop stops, so
            // at most one card is played per decision.
            foreach (BotIdea idea in ideas)
            {
                CardData cardData = designData.GetDatabaseEntry<CardData>(idea.ideaCardID.Id);
                if(cardData == null || cardData.Cost > currentMana)
                {
                    continue; // Skip this, cannot play it now.
                }

                // Early in the game, or without much mana and mana lead, skip bad ideas.
                if (currentMana < 9.6 && manaDeficit < 2 || tickTimer < 90)
                {
                    // && binds tighter than ||, so before tick 90 this filter applies whatever the
                    // mana.
                    if (idea.ideaWeight <= BotIdeaWeight.Bad) continue;
                }

                // Stop spamming cheap cards in the beginning of the game.
                if (currentMana < 3 && manaDeficit < 3 || tickTimer < 90)
                {
                    // Same precedence as above, so before tick 90 both filters apply.
                    if (idea.ideaWeight < BotIdeaWeight.Decent) continue;
                }

                game.PlayCard(faction, idea.ideaCardID.Id, idea.ideaPosition);
                lastSpawn = gameState.TicksElapsed;
                break;
            }
        }

        /// <summary>
        /// Only cards with Cost up to countMana are considered. Tower and Hero cards fall to the
        /// default branch and produce no idea.
        /// </summary>
        private List<BotIdea> GatherIdeas(ZeusGameState gameState, List<CardReference> units, float countMana)
        {
            List<BotIdea> ideas = new List<BotIdea>();

            foreach (CardReference card in units)
            {
                int cost = card.data.Cost;
                if (cost > countMana)
                {
                    continue; // Not enough mana
                }

                BotIdea singleIdea = null;
                switch (card.data.CardType)
                {
                    case CardData.Type.TargetedSpell:
                        singleIdea = TryPlaySpellCard(gameState, card);
                        break;
                    case CardData.Type.Troop:
                        singleIdea = TryPlayTroopVsTroop(gameState, card, countMana);
                        break;
                    default:
                        logger.Error("Bot has unknown card type in hand. Ignoring: " + card);
                        break;
                }

                if (singleIdea != null)
                {
                    ideas.Add(singleIdea);
                }
            }

            return ideas;
        }

        /// <summary>
        /// Try spawning a unit against another unit on the field, if no
        /// unit is on the field, try some other things.
        /// </summary>
        private BotIdea TryPlayTroopVsTroop(ZeusGameState gameState, CardReference card, float countMana)
        {
            bool hasNoMemory = difficultyLevel < DIFFICULTY_NOOB;

            // Save the Staff Master until the game has progressed a little
            CardData cardData = designData.GetDatabaseEntry<CardData>(card.Id);
            // Only the lowest band skips card ids 38 to 41, and it does so at every point in the
            // game.
            if (hasNoMemory && cardData.CardId >= 38 && cardData.CardId <= 41)
            {
                return null;
            }

            // A null result means no clusters are on the field.
            BotSpatialCluster cluster = GetMostThreateningCluster(gameState);

            if (cluster == null)
            {
                // There are no threats on the field. Strike home: had some decent mana, or wait.
                if (countMana > 8 || manaDeficit > 5)
                {
                    // Tower play needs more than 8 mana or a lead of more than 5.
                    return TryPlayTroopVsTower(gameState, card, countMana);
                }

                return null;
            }

            if (IsClusterInHomeZone(cluster) && countMana < 6)
            {
                return null; // early bot are waiting for troops to come out
            }

            BotIdeaWeight weight = BotIdeaWeight.Decent;
            float matchCounterTags = 0;
            logger.Debug("counter Tags for card " + cardData.Name + " is " + cardData.CounterTagSet + " on cluster " + cluster);
            switch (cardData.CardType)
            {
                case CardData.Type.Troop:
                    // The lowest band matches the unit's own AiTags. Higher bands use the card's
                    // CounterTagSet. Any type not listed keeps 0 and is rejected below.
                    matchCounterTags = hasNoMemory
                        ? cluster.MatchCounterTagFactor(designData.GetDatabaseEntry<UnitData>(cardData.CardId).AiTags)
                        : cluster.MatchTagFactor(cardData.CounterTagSet);
                    break;
                case CardData.Type.TargetedSpell:
                    matchCounterTags = hasNoMemory
                        ? cluster.MatchCounterTagFactor(new TagSet("area"))
                        : cluster.MatchTagFactor(cardData.CounterTagSet);
                    break;
                case CardData.Type.Hero:
                    matchCounterTags = hasNoMemory
                        ? 0f
                        : cluster.MatchTagFactor(cardData.CounterTagSet);
                    break;
            }
            

            // Below 0.2 the idea is rejected. Above 0.6 it is Good. Anything up to and including
            // 0.6 stays Decent and waits while fewer than 120 ticks have passed since the last
            // spawn.
            if (matchCounterTags < 0.2f)
            {
                return null;
            }

            if (matchCounterTags > 0.6f)
            {
                weight = BotIdeaWeight.Good;
            }

            if(matchCounterTags < 0.6f && gameState.TicksElapsed - lastSpawn < 120)
            {
                return null; // Bot decide not to spawn and wait.
            }

            GridVector position = cluster.GetCentroid();
            position = GetBestSpawnPosition(gameState, faction, card.data, position);

            return new BotIdea(weight, position, card);
        }

        /// <summary>
        /// Play a counter card for the lowest tower hp.
        /// </summary>
        private BotIdea TryPlayTroopVsTower(ZeusGameState gameState, CardReference card, float countMana)
        {
            FactionData myData = gameState.GetFaction(faction);
            SimCombatant mostToLoseTower = null;
            // Starting at MaxValue lets the first matching tower win.
            int lowestHP = Int32.MaxValue;
            // Scans this bot's own faction towers, and only those whose AiTags match the card's
            // counter tags.
            foreach (SimTower tower in myData.Towers)
            {
                // Using break, not continue, skips every tower after the first dead or inactive
                // back tower.
                if(tower.Hitpoints.IsDead || tower.IsInactiveBackTower())
                {
                    break; // php lists are sorted; when back towers appear they won't have alot of hit points
                }
                if (tower.GetCombatantData().AiTags.Match(card.data.CounterTagSet))
                {
                    if (tower.Hitpoints.GetCurrentHealth() < lowestHP)
                    {
                        lowestHP = tower.Hitpoints.GetCurrentHealth();
                        mostToLoseTower = tower;
                    }
                }
            }

            if (mostToLoseTower == null)
            {
                return null;
            }

            BotIdeaWeight weight = BotIdeaWeight.Decent;
            if (mostToLoseTower.GetCombatantData().AiTags.Match(card.data.CounterTagSet))
            {
                // if the difficulty is higher, doing towers should be less strick and tactical (i.e. decent weight even when match is there)
                if (difficultyLevel < DIFFICULTY_NOOB)
                {
                    weight = BotIdeaWeight.Bad;
                }
            }
            else
            {
                // memory and GOOD thinking are straight forward
                if (difficultyLevel > DIFFICULTY_MID)
                {
                    weight = BotIdeaWeight.Bad;
                }
            }

            if (difficultyLevel < DIFFICULTY_NOOB)
            {
                TagSet cardCounterTags = designData.GetDatabaseEntry<UnitData>(card.data.CardId).AiTags;

                // Map low tower towards matching card counters
                switch (mostToLoseTower.GetCombatantData().Name)
                {
                    // Names must equal the combatant data Name exactly. Unlisted towers keep the
                    // weight set above.
                    case "Bow Tower":
                        if (cardCounterTags.Match(new TagSet("melee"), new TagSet("swarm tank")))
                        {
                            weight = BotIdeaWeight.Good;
                        }
                        break;
                    case "Artillery Tower":
                        if (cardCounterTags.Match(new TagSet("swarm"), new TagSet("tank counter")))
                        {
                            weight = BotIdeaWeight.Good;
                        }
                        break;
                    case "Infantry Tower":
                        if (cardCounterTags.Match(new TagSet("melee ground"), new TagSet("swarm flyer")))
                        {
                            weight = BotIdeaWeight.Good;
                        }
                        break;
                    case "Magic Tower":
                        if (cardCounterTags.Match(new TagSet("tank"), new TagSet("swarm")))
                        {
                            weight = BotIdeaWeight.Good;
                        }
                        break;
                }

                // Only runs in the lowest band. Ideas that are not Good are dropped within 90
                // ticks of the last spawn.
                if (weight != BotIdeaWeight.Good && gameState.TicksElapsed - lastSpawn < 90)
                {
                    return null; // if its not good, hold back a while
                }
            }

            GridVector position = mostToLoseTower.GetSimPosition();
            position = GetBestSpawnPosition(gameState, faction, card.data, position);

            return new BotIdea(weight, position, card);
        }

        /// <summary>
        /// Check if targeted spells should be played, and in what order and where
        /// to place them for best use. Also hero does spells.
        /// </summary>
        private BotIdea TryPlaySpellCard(ZeusGameState gameState, CardReference card)
        {
            SpellData spell = designData.GetDatabaseEntry<SpellData>(card.data.CardId);
            if (spell == null)
            {
                logger.ErrorFormat("Bot could not find spell");
                return null;
            }

            // Spell data is picked by the card's level.
            SpellData.SpellLevelData spellLevelData = spell[card.Level];
            if (spellLevelData.Type == typeof(TargetedProjectileSpell))
            {
                // Try killing something by using Fireball: prioritize Castle, then Towers, then Obstacles
                return TryCastTargetedSpell(gameState, card, spellLevelData);
            }

            return null;
        }

        private BotIdea TryCastTargetedSpell(ZeusGameState gameState, CardReference cardRef, SpellData.SpellLevelData data)
        {
            // What can we kill or at least hit?
            SimCombatant enemyTower = FindKillableStructure(gameState, data.CometSpellData.Damage);

            // Obstacles are weighted Good. Other killable structures are Decent.
            if (enemyTower != null)
            {
                BotIdeaWeight priority = enemyTower.GetType() == typeof(SimObstacle) ? BotIdeaWeight.Good : BotIdeaWeight.Decent;
                return new BotIdea(priority, enemyTower.position, cardRef);
            }

            // anything on field? Pick the biggest cluster
            BotSpatialCluster cluster = spatialIndex.clusters.FirstOrDefault();
            // Uses the first cluster in the index. Fewer than 4 active troops is not worth a cast.
            if (cluster == null || cluster.CountActiveTroops() < 4)
            {
                return null; // nothing worth casting on
            }

            // Travel time is the distance from the faction castle over the adjusted speed, e.g.
            // distance 20 at speed 10 aims 2 time units ahead.
            float distanceToCastle = gameState.GetFactionCastle(faction).position.Distance(cluster.GetCentroid());
            float projTravelTime = distanceToCastle / VarySpeedPrediction(data.CometSpellData.ProjectileSpeed);
            GridVector position = cluster.PredictFuturePosition(projTravelTime);

            return new BotIdea(BotIdeaWeight.Good, position, cardRef);
        }
    
        /// <summary>
        /// Speeds below 1 return unchanged. The lowest band returns 1000, which makes travel time
        /// near zero, so the bot aims at the current position. Above the early band the speed is
        /// exact.
        /// </summary>
        private float VarySpeedPrediction(float speed)
        {
            if (speed < 1)
            {
                return speed; // this might be an arrow, but don't predict arrow
            }

            if(difficultyLevel < DIFFICULTY_NOOB)
            {
                return 1000; // insanely fast speed. This will make prediction easier for player to avoid and stand out.
            }
            else if(difficultyLevel < DIFFICULTY_EARLY)
            {
                // This will make prediction better over time until medium bot
                float fuzzyFactor = (difficultyLevel - DIFFICULTY_NOOB) / (0.25f - DIFFICULTY_NOOB);
                // The speed shifts by exactly 1 either way. The product shrinks as difficulty
                // nears 0.25, so -1 grows likelier; e.g. speed 60 at factor 0.5 caps the product
                // at 15.
                int sign = random.NextDouble() * (1-fuzzyFactor) * (speed / 2) * random.NextDouble() > 0.5 ? 1 : -1;
                return speed + sign;
            }

            return speed; // normal bot
        }

        private BotIdea TryCastFireArrowsSpell(ZeusGameState gameState, SpellData.SpellLevelData data)
        {
            // A range spell, requires prediction and area of effect

            if(difficultyLevel > 0.25f)
            {
                // At 0.25 itself the factor below is 1, so the toss always picks the largest group
                // as well. In the lowest band the factor is negative, so this always falls to the
                // lowest tower.
                return FetchLargestGroup(gameState, VarySpeedPrediction(data.FireArrowsSpellData.ProjectileSpeed));
            }

            double toss = random.NextDouble();
            float factor = (difficultyLevel - DIFFICULTY_NOOB) / (0.25f - DIFFICULTY_NOOB);
            if (toss < factor)
            {
                return FetchLargestGroup(gameState, VarySpeedPrediction(data.FireArrowsSpellData.ProjectileSpeed));
            }

            return FetchLowestTower(gameState);
        }

        private BotIdea TryCastCryptMinions(ZeusGameState gameState, SpellData.SpellLevelData data)
        {
            if (difficultyLevel > 0.25f)
            {
                // The reverse of fire arrows: higher difficulty favours the tower and lower
                // favours the group.
                return FetchLowestTower(gameState);
            }

            double toss = random.NextDouble();
            float factor = (difficultyLevel - DIFFICULTY_NOOB) / (0.25f - DIFFICULTY_NOOB);
            if (toss < factor)
            {
                return FetchLowestTower(gameState);
            }

            return FetchLargestGroup(gameState, VarySpeedPrediction(60)); // Arrow speeds
        }

        /// <summary>
        /// Picks the enemy tower with the smallest x. With none eligible it falls back to the
        /// faction castle.
        /// </summary>
        private BotIdea FetchLowestTower(ZeusGameState gameState)
        {
            FactionData enemyData = gameState.GetFaction(faction.Enemy());

            SimCombatant marqueTower = gameState.GetFactionCastle(faction);
            float furthestBack = float.MaxValue;
            foreach (SimTower enemyTower in enemyData.Towers)
            {
                // Towers without BackTowerRules always count.
                if (enemyTower.BackTowerRules != null && enemyTower.BackTowerRules.IsActive(true) == false)
                {
                    continue; // Dont bother with back towers, wait till they activate.
                }

                if (furthestBack > enemyTower.position.x)
                {
                    furthestBack = enemyTower.position.x;
                    marqueTower = enemyTower;
                }
            }

            // The card is null because only the position and weight are read by
            // TryCastHeroAbility.
            return new BotIdea(BotIdeaWeight.Good, marqueTower.position, null);
        }

        private BotIdea FetchLargestGroup(ZeusGameState gameState, float aimSpeed)
        {
            BotSpatialCluster cluster = spatialIndex.clusters.FirstOrDefault();
            if (cluster == null || cluster.CountActiveTroops() < 4)
            {
                return null; // nothing worth casting on
            }

            float distanceToCastle = gameState.GetFactionCastle(faction).position.Distance(cluster.GetCentroid());
            float projTravelTime = distanceToCastle / aimSpeed;
            GridVector position = cluster.PredictFuturePosition(projTravelTime);

            return new BotIdea(BotIdeaWeight.Good, position, null);
        }

        /// <summary>
        /// Checks permission, then affordability, then dispatches on spell type. Other spell types
        /// cast nothing, and only ideas weighted above Bad are cast.
        /// </summary>
        private void TryCastHeroAbility(ZeusGameState gameState)
        {
            FactionData myData = gameState.GetFaction(faction);

            if (!myData.CanCastHeroAbility())
            {
                return; // not allowed to cast, data says no
            }

            // Our data allows this, but maybe we don't have the mana
            if (!myData.CanAffordHeroAbility())
            {
                return;
            }

            // HeroSpellId is a CardData id, and its CardId keys the SpellData entry.
            var cardData = designData.GetDatabaseEntry<CardData>(myData.HeroSpellId);
            var spell = designData.GetDatabaseEntry<SpellData>(cardData.CardId);
            var spellLevelData = spell[myData.HeroLevel];
            BotIdea ideaAction = null;

            if (spellLevelData.Type == typeof(FireArrowSpell))
            {
                ideaAction = TryCastFireArrowsSpell(gameState, spellLevelData);
            }
            else if (spellLevelData.Type == typeof(SummonSpell))
            {
                ideaAction = TryCastCryptMinions(gameState, spellLevelData);
            }

            if(ideaAction != null && ideaAction.ideaWeight > BotIdeaWeight.Bad)
            {
                game.RequestHeroPower(faction, ideaAction.ideaPosition);
            }
        }

        /// <summary>
        /// Return the cluster that is closes to the enemy castle, which is considered
        /// the most close to winning the cluster.
        /// </summary>
        private BotSpatialCluster GetMostThreateningCluster(ZeusGameState gameState)
        {
            // Squared distances keep the ordering without a square root. Returns null when there
            // are no clusters.
            float furthestBack = 100000000;
            BotSpatialCluster result = null;

            GridVector position = gameState.GetFactionCastle(faction).position;
            foreach(BotSpatialCluster cluster in spatialIndex.clusters)
            {
                float sqrDistToCastle = cluster.GetCentroid().SquareDistance(position);
                if(sqrDistToCastle < furthestBack)
                {
                    furthestBack = sqrDistToCastle;
                    result = cluster;
                }
            }

            return result;
        }

        /// <summary>
        /// If cluster is in the  bots home zone. home zone is considered the own backcastle and 
        /// backtwers + some.
        /// </summary>
        private bool IsClusterInHomeZone(BotSpatialCluster cluster)
        {
            Zeus.Simulation.ZeusSimulation.Zone zone = cluster.GetZone();
            switch (faction)
            {
                case Faction.Player1: return zone == Zeus.Simulation.ZeusSimulation.Zone.LowerPlayer2 || zone == Zeus.Simulation.ZeusSimulation.Zone.UpperPlayer2;
                case Faction.Player2: return zone == Zeus.Simulation.ZeusSimulation.Zone.LowerPlayer1 || zone == Zeus.Simulation.ZeusSimulation.Zone.UpperPlayer1;
                // Any other faction counts as in the home zone.
                default: return true;
            }

     
        }


        public override int[] Deck
        {
            get
            {
                return null;
            }
        }
        public override int[] Levels
        {
            get
            {
                return null;
            }
        }
    }
}
