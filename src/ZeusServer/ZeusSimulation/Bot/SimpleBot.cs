/*
 * Drives a simple bot on each decision. It first casts the hero power at the closest enemy tower
 * when allowed. Then, once its mana reaches a goal, it plays every card it can afford, in
 * rnd-keyed order. The goal starts at 10 and is reset from the cheapest card in hand after each
 * spending round.
 */
using log4net;
using System;
using System.Linq;
using Zeus.Messaging;
using Zeus.Simulation;

namespace ZeusServer.ZeusSimulation.Bot
{
    public class SimpleBot : ABot
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SimpleBot));

        public SimpleBot(AZeusGame game, Faction faction) : base(game, faction) { }

        int manaGoal = 10;
        protected override void MakeDecision(ZeusGameState gameState)
        {
            // The goal is recomputed here only when it is zero or below. SetManaGoal produces such
            // a value only when the cheapest card costs zero or less.
            if(manaGoal<=0)
                SetManaGoal(gameState);
            TryCastSpell(gameState);
            TrySpawnUnit(gameState);
        }

        private void TrySpawnUnit(ZeusGameState gameState)
        {
            FactionData fData = gameState.GetFaction(faction);
            if(fData.CardCurrency< manaGoal)
                return;
            var orderdByRandom = from x in fData.Hand
                                 orderby rnd.Next()
                                 select x;

            var currentMana = fData.CardCurrency;
            // currentMana is a local copy, so several cards can be played in one decision, each
            // one reducing it by its cost.
            foreach(var card in orderdByRandom)
            {
                var cost = card.data.Cost;
                if (cost <= currentMana)
                {
                    var spawnPoint = FindClosestEnemyUnit(gameState);
                    // The target keeps its y from the closest enemy unit, while x comes from
                    // getXSpawn.
                    spawnPoint.x = getXSpawn(gameState);
                    currentMana -= cost;
                    game.PlayCard(faction, card.Id, spawnPoint);
                    logger.DebugFormat("Spawning {0}:{1} at {2} and mana left {3}",card.data.Name,card.Level, spawnPoint, currentMana);
                }
            }
            SetManaGoal(gameState);
        }

        private void TryCastSpell(ZeusGameState gameState)
        {
            FactionData fData = gameState.GetFaction(faction);
            if (fData.CanCastHeroAbility())
            {
                var spawnPoint = FindClosestEnemyTower(gameState);
                game.RequestHeroPower(faction, spawnPoint);
                logger.DebugFormat("Casting hero power at {0}", spawnPoint);
            }
        }

        private void SetManaGoal(ZeusGameState gameState)
        {
            int minMana = 10;
            FactionData fData = gameState.GetFaction(faction);
            foreach (var card in fData.Hand)
            {
                minMana = Math.Min(card.data.Cost, minMana);
            }

            // The goal lies between the cheapest cost and just under 10, then is truncated: a
            // cheapest cost of 3 and NextDouble 0.5 give 3 + 3.5 = 6.5, so the goal is 6.
            var extraMana = 10 - minMana;
            manaGoal = (int)(minMana + rnd.NextDouble() * extraMana);
            logger.DebugFormat("Bot new mana goal is: {0}", manaGoal);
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
