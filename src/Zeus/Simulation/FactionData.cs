/*
 * Holds one side's per-match state: unit, tower, plot, base and spell lists, the card pipeline,
 * card currency, wall health, score, hero ability charge, and separate ground and flight
 * navigation maps. Cards move from Deck through NextCard into Hand via DrawFromDeck.
 * ReturnCardToDeck sends them back to Deck, except hero-deploying cards, which wait in a single
 * reserve slot until ReturnDeployedHero. NotifyGameStarted sets the charge total that Tick,
 * CanAffordHeroAbility and MaxSpellCharge read. Until it runs, that total is zero, so Tick adds
 * nothing and CanAffordHeroAbility returns true. Listener callbacks report charge and wall health
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zeus.Messaging;
using Zeus.Gameplay;
using Zeus.Simulation.Navigation;

namespace Zeus.Simulation
{
    /// <summary>
    /// Representation of a battleground faction
    /// </summary>
    public class FactionData
    {
		private readonly static log4net.ILog logger = log4net.LogManager.GetLogger(typeof(FactionData));

		public FactionData(Faction faction, int navMapWidth, int navMapHeight, bool heroAbilityChargeWhilstDeployed)
		{
			this.Troops = new List<SimTroop>();
			this.Towers = new List<SimTower>();
			this.Plots = new List<SimPlot>();
			this.Bases = new List<SimObstacle>();
			this.ActiveTargetedSpells = new List<ISpell>();
			this.Hand = new List<CardReference>();
			this.Deck = new List<CardReference>();
			this.Faction = faction;
			this.RandomIndex = 0;
			// Ground and flight maps share the same grid size and playing field bounds, and both
			// start cleared as Empty.
			this.NavMap = new NavigationMap(navMapWidth, navMapHeight, ZeusSimulation.playingFieldSize, ZeusSimulation.playingFieldHeight, NavigationMap.ClearType.Empty);
			this.FlightNavMap = new NavigationMap(navMapWidth, navMapHeight,  ZeusSimulation.playingFieldSize, ZeusSimulation.playingFieldHeight, NavigationMap.ClearType.Empty);
			this.Score = 0;
			this.chargeWhilstDeployed = heroAbilityChargeWhilstDeployed;
			// A multiplier of 1 applies currency growth unscaled in TryInreaseCardCurrency.
			this.CardCurrencyGrowthMultiplier = 1.0f;
		}

		public List<SimTroop> Troops { get; private set; }
        public List<SimTower> Towers { get; private set; }
        public List<SimPlot> Plots { get; private set; }
		public List<SimObstacle> Bases { get; private set; }
        public List<ISpell> ActiveTargetedSpells { get; private set; }
        public int Health { get; set; }
        public int TowersDestroyed { get; set; }
        public float CardCurrency { get; set; }
        public List<CardReference> Deck { get; set; }
        public List<CardReference> Hand { get; private set; }
        public Faction Faction { get; private set; }
        public CardReference NextCard { get; private set; }
		public int RandomIndex { get; set; }
		public int BaseLineX { get; internal set; }
		public float CardCurrencyGrowthMultiplier { get; set; }
		public int SpellChargeAccumulated { get; set; }
		public NavigationMap NavMap { get; private set; }
		public NavigationMap FlightNavMap { get; private set; }
		public int MaxSpellCharge => spellCooldownTotal;

        public int Score { get; set; }

		public int HeroSpellId { get; set; }

        public int HeroLevel { get; set; }

		/// <summary>
		/// Hero card slot in the user deck reserved when the hero is on the field.
		/// Null when the hero is not on the field.
		/// </summary>
		private CardReference reserveHeroCard;
		/// <summary>
		/// Charge needed for the hero ability. It stays zero until NotifyGameStarted.
		/// </summary>
		private int spellCooldownTotal;
		/// <summary>
		/// When false, Tick stops adding charge while the hero reserve slot is occupied.
		/// </summary>
		public readonly bool chargeWhilstDeployed;

		public bool IsHeroDeployed => reserveHeroCard != null;

		public void ClearHand() => Hand.Clear();

		public void AddPlot(SimPlot plot) => Plots.Add(plot);

        public void RemoveTroop(SimTroop troop)
        {
            // Matches by id, not by reference, and removes only the first match. The break is
            // required because removing from Troops while the Select enumeration is still running
            // would make the next iteration throw. An unknown id leaves the list unchanged.
            foreach (var tuple in Troops.Select((troopComponent, index) => new { Value = troopComponent, Index = index }))
            {
                if (troop.id == tuple.Value.id)
                {
                    Troops.RemoveAt(tuple.Index);
                    break;
                }
            }
        }
     
        public void ClearPlots() => Plots.Clear();
		
        /// <summary>
        /// Cards pass through a one-card buffer: Deck[0] becomes NextCard, and the old NextCard
        /// moves to Hand and is returned. Example: with Deck [A,B,C] and NextCard null, the first
        /// call only primes NextCard = A and returns null. The second call adds A to Hand, sets
        /// NextCard = B and returns A. An empty Deck returns null and leaves NextCard in place.
        /// </summary>
        public CardReference DrawFromDeck()
        {
            if (Deck.Count > 0)
            {
                CardReference nextCard = Deck[0];
                Deck.RemoveAt(0);
                if (NextCard != null)
                {
                    var cardToDraw = NextCard;
                    Hand.Add(cardToDraw);
                    NextCard = nextCard;
                    return cardToDraw;
                }
                NextCard = nextCard;
                return null;
            }
            return null;
        }

        /// <summary>
        /// An id not in the hand is ignored. Hero-deploying cards go to the reserve slot instead of
        /// the deck, and a refusal there is only logged.
        /// </summary>
        public void ReturnCardToDeck(ICombatEventListener eventListener, int cardId)
        {
            var card = FindCardInHand(cardId);
            if (card != null)
            {
                Hand.Remove(card);
                if (card.data.DeploysHero)
                {
                    var response = DeployHero(eventListener, card);
                    if(response != DeployHeroResponse.Okay)
                        logger.ErrorFormat("The hero card reserve slot is currently occupied by card: {0}", reserveHeroCard.data.Name);
                }
                else
                {
                    Deck.Add(card);
                }
            }
        }
		
        /// <summary>
        /// Growth is scaled by CardCurrencyGrowthMultiplier and capped. Example: currency 9.5,
        /// growth 1, multiplier 1, max 10 gives 10.5, clamped to 10, and returns true. The next
        /// call sees 10, which is not below 10, and returns false.
        /// </summary>
        public bool TryInreaseCardCurrency(float cardCurrencyGrowth, float maxCardCurrency)
        {
            if (CardCurrency < maxCardCurrency)
            {
                CardCurrency += cardCurrencyGrowth * CardCurrencyGrowthMultiplier;

                if (CardCurrency > maxCardCurrency)
                    CardCurrency = maxCardCurrency;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only one hero can be held in reserve. The listener is told the hero power is now
        /// unavailable, along with the current charge.
        /// </summary>
        private DeployHeroResponse DeployHero(ICombatEventListener listener, CardReference heroDeployCard)
        {
            if (reserveHeroCard != null)
                return DeployHeroResponse.ReserveCardOccupied;

            reserveHeroCard = heroDeployCard;
			listener.OnInteractiveCardChargeUpdate(SpellChargeAccumulated, spellCooldownTotal, Faction, HeroPowerState.ChangeToUnavailable);
            return DeployHeroResponse.Okay;
        }

        public enum ReturnHeroResponse
        {
            Okay,
            NoHeroCardInReserve,
        }
        public ReturnHeroResponse ReturnDeployedHero(ICombatEventListener listener)
        {
            if (reserveHeroCard == null)
                return ReturnHeroResponse.NoHeroCardInReserve;

            // The card goes to the end of the deck. Clearing the slot re-enables
            // CanCastHeroAbility and, when chargeWhilstDeployed is false, charging.
            Deck.Add(reserveHeroCard);
            reserveHeroCard = null;
			listener.OnInteractiveCardChargeUpdate(SpellChargeAccumulated, spellCooldownTotal, Faction, HeroPowerState.ChangeToAvailable);
            return ReturnHeroResponse.Okay;
        }
		
		private enum DeployHeroResponse
        {
            Okay,
            ReserveCardOccupied,
        }
		
		public void DamagePlayer(int damage, ICombatEventListener listener)
			{
				// Counted on every call, whatever the damage.
				TowersDestroyed++;
				int oldHealth = Health;
				// Health floors at 0. The listener gets the requested damage, not the actual drop:
				// Health 30 and damage 50 give Health 0, and the event reports 50. A hit at 0
				// health changes nothing and raises no event.
				Health = Math.Max(0, Health - damage);

				if (listener != null && oldHealth != Health) {
					listener.OnFactionWallHealthChanged(damage, Faction, Health);
				}
			}
			
		public void Tick(ICombatEventListener listener) 
		{
			// Adds one charge per call up to spellCooldownTotal.
			if (SpellChargeAccumulated < spellCooldownTotal && (!IsHeroDeployed || chargeWhilstDeployed))
				SpellChargeAccumulated++;
		}
		
		public bool CanAffordHeroAbility() => SpellChargeAccumulated >= spellCooldownTotal;

		/// <summary>
		/// Checks only that no hero is deployed. Charge is checked separately by
		/// CanAffordHeroAbility.
		/// </summary>
		public bool CanCastHeroAbility() => IsHeroDeployed == false;
		
		public void NotifyGameStarted(ICombatEventListener listener, int spellCooldown, int startingPowerPercentage)
		{
			// Multiplying before dividing keeps integer precision, and the result is truncated.
			// Example: cooldown 300 at 50 percent gives 150. Cooldown 7 at 33 percent gives 231 /
			// 100 = 2.
			this.SpellChargeAccumulated = spellCooldown * startingPowerPercentage / 100;
            this.spellCooldownTotal = spellCooldown;
			if (listener != null) {
				listener.OnInteractiveCardChargeUpdate(SpellChargeAccumulated, spellCooldownTotal, Faction, GetHeroPowerState());
			}
		}

		public HeroPowerState GetHeroPowerState() => IsHeroDeployed ? HeroPowerState.ChangeToUnavailable : HeroPowerState.ChangeToAvailable;
		
		/// <summary>
		/// Clones each element of a list of cloneable objects
		/// </summary>
		private List<T> CloneListArray<T>(List<T> listArray) where T : ICloneable
		{
			List<T> clonedList = new List<T>();
			for (int i = 0; i < listArray.Count; i++) {
				T element = listArray[i];
				// The Clone result is cast back to T, so each element's Clone must return a T or
				// the cast throws.
				clonedList.Add((T)element.Clone());
			}
			return clonedList;
		}
		/// <summary>
		/// Returns the first card with the id, or null.
		/// </summary>
		private CardReference FindCardInHand(int cardId)
		{
			for (int i = 0; i< Hand.Count; i++)
				if (Hand[i].Id == cardId) {
					return Hand[i];
				}
			return null;
		}
		
		/// <summary>
		/// A helper function to determine whether a card is in the player's handa
		/// </summary>
		public bool HandContainsCard(int cardId)
		{
			foreach (CardReference reference in Hand) {
				if (reference.Id == cardId) {
					return true;
				}
			}
			return false;
		}
			
		public void SetCardOrder(IEnumerable<int> cardOrderIds)
		{
			// Pools the deck, the hand and NextCard, then rebuilds Deck in the given id order.
			// Hand ends empty and NextCard null, so the next DrawFromDeck only primes NextCard.
			// Cards whose ids are not listed are dropped. An id with no matching card adds null,
			// since List.Find returns default. The reserved hero card is not part of the pool.
			var cards = new List<CardReference>();
			cards.AddRange(Deck);
			cards.AddRange(Hand);

			this.Deck.Clear();
			this.Hand.Clear();

			//  Make sure the new card order includes the next card in the deck
			//  or we'll lose it in the shuffle.  (If it's there.)
			if (this.NextCard != null)
			{
				cards.Add(this.NextCard);
				this.NextCard = null;
			}

			foreach (var cardId in cardOrderIds)
				Deck.Add(cards.Find(c => c.Id == cardId));
		}
    }
}
