/*
 * Bot that stops acting once the enemy has two or fewer towers. Until then, each decision casts
 * the hero power at the nearest enemy tower when allowed. Once currency reaches a random mana
 * goal, it plays every affordable card from a shuffled hand and then picks a new goal.
 */
using System;
using System.Linq;
using Zeus.Messaging;
using Zeus.Simulation;

namespace ZeusServer.ZeusSimulation.Bot
{
    public class LooserBot : ABot
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SimpleBot));

        /// <summary>
        /// Starts at 10, so the first spawn waits for 10 currency.
        /// </summary>
        private int manaGoal = 10;

        public LooserBot(AZeusGame game, Faction faction) : base(game, faction)
        {
        }

        protected override void MakeDecision(ZeusGameState gameState)
        {
            if (this.CountEnemyTowers(gameState) <= 2)
            {
                return;
            }

            if (this.manaGoal <= 0)
            {
                this.SetManaGoal(gameState);
            }

            TryCastSpell(gameState);
            TrySpawnUnit(gameState);
        }

        private void TrySpawnUnit(ZeusGameState gameState)
        {
            var faction = gameState.GetFaction(this.faction);
            if (faction.CardCurrency < this.manaGoal)
            {
                return;
            }

            // Ordering by a fresh random key for each card shuffles the hand.
            var cards = faction.Hand.OrderBy(x => this.rnd.Next());

            // A local copy of currency is decremented for each played card so one pass does not
            // overspend; the faction state is not re-read between plays.
            var mana = (float)faction.CardCurrency; 
            foreach (var card in cards)
            {
                float cost = card.data.Cost;
                
                if (cost > mana) 
                {
                    continue;
                }
                
                var target = this.FindClosestEnemyUnit(gameState);
                // The target keeps the y of the nearest enemy combatant but takes its x from
                // getXSpawn.
                target.x = this.getXSpawn(gameState); 
                mana -= cost;
                
                this.game.PlayCard(this.faction, card.Id, target);
                
                logger.DebugFormat("Spawning {0}:{1} at {2} and mana left {3}", card.data.Name, card.Level, target, mana);
            }
            
            this.SetManaGoal(gameState);
        }

        private void TryCastSpell(ZeusGameState gameState)
        {
            var faction = gameState.GetFaction(this.faction);
            if (faction.CanCastHeroAbility())
            {
                var position = this.FindClosestEnemyTower(gameState);
                this.game.RequestHeroPower(this.faction, position);
                
                logger.DebugFormat("Casting hero power at {0}", position);
            }
        }

        /// <summary>
        /// The goal is the cheapest card cost in hand, capped at 10, plus a random share of the gap
        /// to 10, truncated. Example: cheapest 4 and NextDouble 0.5 give 4 + 3 = 7. An empty hand
        /// gives 10.
        /// </summary>
        private void SetManaGoal(ZeusGameState gameState)
        {
            int minCost = 10;

            FactionData faction = gameState.GetFaction(this.faction);
            foreach (CardReference card in faction.Hand)
            {
                minCost = Math.Min(card.data.Cost, minCost);
            }

            var diff = 10 - minCost;
            this.manaGoal = (int)(minCost + (this.rnd.NextDouble() * diff));
            
            logger.DebugFormat("Bot new mana goal is: {0}", manaGoal);
        }
        public override int[] Deck => null;

        public override int[] Levels => null;
    }
}
