/*
 * Runs one two-player match on top of a ZeusSimulation. It builds the preload message from the
 * match properties and starts the game once both factions report that preload is finished. It then
 * steps the simulation on a fixed millisecond schedule under a lock. Card plays and hero powers
 * are checked here and turned into action commands, queued into the simulation with the delay the
 * currency check returns; pause and resume are queued the same way. Each step ticks the bots, runs
 * the simulation and hands the new state to SimulationHandler, whose game-over and deck-update
 * events the game and its bots subscribe to. Game-over is forwarded once to ZeusGameFlow, which
 * holds the started and finished flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FlatBuffers;
using log4net;
using Dravetor.Simulation;
using Zeus.Messaging;
using ZeusServer.GameServer.Sockets;
using ZeusServer.ZeusSimulation.Game;
using ZeusServer.ZeusSimulation.Rules;
using ZeusServer.ZeusSimulation.Rules.Taunts;
using Zeus.Simulation.Data;

namespace Zeus.Simulation
{
    public abstract class AZeusGame
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AZeusGame));
        /// <summary>
        /// Held while the game is started and while each simulation step runs, so a preload or
        /// rejoin notice arriving on another thread cannot interleave with a tick.
        /// </summary>
        private readonly object simulationLock = new object();
        public readonly ZeusSimulationEventHandler SimulationHandler = new ZeusSimulationEventHandler();
        protected readonly ZeusSimulation simulation;
        private readonly ZeusGameFlow gameFlow;

        private readonly TauntState tauntState;
        private readonly int gameDataID;
        /// <summary>
        /// Environment.TickCount time in milliseconds that RunSimulation measures its fixed-step
        /// schedule against; set when the game starts and moved forward after each step.
        /// </summary>
        private int lastTick;
        /// <summary>
        /// Ticked before every simulation step while the simulation is not paused; filled through
        /// InsertBot.
        /// </summary>
        private List<ABot> bots = new List<ABot>(2);
        public readonly IDesignDataLite designData;
        protected readonly ZeusMatchProperties matchProperties;

        protected AZeusGame(IDesignDataLite designData, int gameDataID, ZeusGameFlow gameFlow, ZeusMatchProperties properties)
        {
            this.designData = designData;
            this.gameDataID = gameDataID;
            this.gameFlow = gameFlow;
            matchProperties = properties;
            tauntState = new TauntState(designData, gameDataID, properties);
            // The handler gets the match properties before the simulation is built around it.
            // NotifyGameOver is subscribed before Reset, so any game-over raised from then on
            // reaches the game flow.
            SimulationHandler.SetMatchProperties(properties);
            simulation = new ZeusSimulation(designData, gameDataID, SimulationHandler);
            SimulationHandler.onGameOver += NotifyGameOver;
            simulation.Reset();
        }

        public ZeusGameState GetGameState()
        {
            return simulation.GetZeusState();
        }

        public void InsertBot(ABot bot)
        {
            // Each inserted bot is also subscribed to the handler's game-over and deck-update
            // events, so inserting the same bot twice would subscribe it twice.
            bots.Add(bot);
            SimulationHandler.onGameOver += bot.NotifyGameOver;
            SimulationHandler.onUpdatePlayerDeck += bot.UpdateDeck;
        }

        public void NotifyPreLoadComplete(Faction faction, IRejoinCallback peer)
        {
            // Before the start, this records the faction's preload and starts the match once both
            // factions are in. After the start, the caller is a rejoining peer, which is told it
            // rejoined and then that preload is complete. The lock keeps the start from
            // overlapping a tick.
            lock (simulationLock)
            {
                if (!gameFlow.IsGameStarted)
                {
                    if (peer != null)
                    {
                        peer.NotifyPreloadComplete();
                    }

                    // True only once both Player1 and Player2 have reported, so the second report
                    // is the one that starts the game.
                    bool canStart = gameFlow.NotifyPreloadComplete(faction);
                    //start
                    if (canStart)
                    {
                        SyncAndStart(true);
                    }
                }
                else
                {
                    if (peer != null)
                    {
                        peer.NotifyRejoin();
                        peer.NotifyPreloadComplete();
                    }
                }
            }
        }

        /// <summary>
        /// FlatBuffers builds the buffer back to front. Each card vector must therefore be finished
        /// before StartPreloadData opens the table, and the vector offsets are then stored in it.
        /// </summary>
        public byte[] CreatePreloadMessagePayload(bool isRejoining)
        {
            logger.Debug("Starting to send Preload Message");
            
            
            var args = new FlatBufferBuilder(1);
            
            logger.Debug("Created buffer builder: " + args);

            #region Player 1 Cards

            int[] player1Deck = GetPlayerDeck(Faction.Player1);
            int[] player1DeckLevels = GetPlayerDeckLevels(Faction.Player1);
            
            logger.Debug("Player1 deck: " + player1Deck);

            // The vector length must match the number of entries written below: one per deck card
            // plus the front and back tower.
            var cardCount = player1Deck.Length + 2; //tower cards
            
            logger.Debug("Player1 Total cards: " + cardCount);
            
            PreloadData.StartPlayer1CardsVector(args, cardCount);
            
            logger.Debug("Creating card data player1");
            
            // Entries in a FlatBuffers vector are prepended, so walking the deck backwards leaves
            // it in its original order. The two towers written after the loop end up ahead of the
            // deck, back tower first.
            for (int i = player1Deck.Length - 1; i >= 0; i--)
            {
                // Only the low 8 bits of each id and level are kept, so an id of 300 would be
                // written as 44.
                int cardID = player1Deck [i] & 0xFF;
                int cardlevel = player1DeckLevels [i] & 0xFF;
                
                Zeus.Messaging.CardData.CreateCardData(args, cardID, cardlevel);
            }
            
            logger.Debug("Finished Creating card Data player1");

            //add towers
            Zeus.Messaging.CardData.CreateCardData(args, matchProperties.getFrontTowerID(Faction.Player1), matchProperties.getFrontTowerLevel(Faction.Player1));
            Zeus.Messaging.CardData.CreateCardData(args, matchProperties.getBackTowerID(Faction.Player1), matchProperties.getBackTowerLevel(Faction.Player1));
            var player1Cards = args.EndVector();
            logger.Debug("Finished creating Tower Data player1");


            #endregion

            #region Player 2 Cards

            // The same locals are reused for Player2's deck and levels.
            player1Deck = GetPlayerDeck(Faction.Player2);
            player1DeckLevels = GetPlayerDeckLevels(Faction.Player2);
            
            logger.Debug("Player2 deck: " + player1Deck);
            
            cardCount = player1Deck.Length + 2; //tower cards
            
            logger.Debug("Player2 Total cards: " + cardCount);
            
            PreloadData.StartPlayer2CardsVector(args, cardCount);
            
            logger.Debug("Creating card data player2");
            
            for (int i = player1Deck.Length - 1; i >= 0; i--)
            {
                int cardID = player1Deck [i] & 0xFF;
                int cardlevel = player1DeckLevels [i] & 0xFF;
                
                Zeus.Messaging.CardData.CreateCardData(args, cardID, cardlevel);
            }
            
            logger.Debug("Finished Creating card Data player2");
            
            //add towers
            Zeus.Messaging.CardData.CreateCardData(args, matchProperties.getFrontTowerID(Faction.Player2), matchProperties.getFrontTowerLevel(Faction.Player2));
            Zeus.Messaging.CardData.CreateCardData(args, matchProperties.getBackTowerID(Faction.Player2), matchProperties.getBackTowerLevel(Faction.Player2));
            var player2Cards = args.EndVector();
            logger.Debug("Finished creating Tower Data player2");
            

            #endregion
            
            
            PreloadData.StartPreloadData(args);
            
            PreloadData.AddPlayer1HeroId(args, GetHeroId(Faction.Player1));
            PreloadData.AddPlayer2HeroId(args, GetHeroId(Faction.Player2));
            
            logger.Debug("Added Hero Data");
            
            PreloadData.AddPlayer1Cards(args, player1Cards);
            PreloadData.AddPlayer2Cards(args, player2Cards);
            
            logger.Debug("Added Card Data vectors");
            
            PreloadData.AddIsRejoining(args, isRejoining);
            PreloadData.AddPlayer1HeroLevel(args, GetHeroLevel(Faction.Player1));
            PreloadData.AddPlayer2HeroLevel(args, GetHeroLevel(Faction.Player2));

            logger.Debug("Added Player HEro level");

            Offset<PreloadData> preloadData = PreloadData.EndPreloadData(args);

            PreloadData.FinishPreloadDataBuffer(args, preloadData);

            logger.Debug("Finished Message");
            // Copies out only the used part of the builder's buffer, which fills from its end.
            return args.SizedByteArray();
        }

        /// <summary>
        /// The hero power is found through three lookups: the match's hero card id gives a
        /// CardData, whose CardId keys the HeroData, whose EnableSpell is the id of the spell card
        /// to cast. Returns false without casting if the spell or faction data is missing, or if
        /// TryCastHeroAbility reports no success.
        /// </summary>
        public bool RequestHeroPower(Faction faction, GridVector position)
        {
            int heroCardID = matchProperties.GetHeroCardID(faction);
            CardData heroCard = simulation.GetDatabaseEntry<CardData>(heroCardID);
            HeroData heroData = simulation.GetDatabaseEntry<HeroData>(heroCard.CardId);
            int heroPowerID = heroData.EnableSpell;
            CardData heroPower = simulation.GetDatabaseEntry<CardData>(heroPowerID);
            if (heroPower == null)
            {
                logger.ErrorFormat("Player {0} is playing card {1} but there is no data for it.", faction.ToString(), heroPowerID);
                return false;
            }

            FactionData factionData = simulation.GetFaction(faction);
            if (factionData == null)
            {
                logger.ErrorFormat("Player {0} is playing card {1} but there is no data for the faction.", faction.ToString(), heroPowerID);
                return false;
            }
            
            
            ElixirSpent elixirSpentResult = simulation.TryCastHeroAbility(faction);
            if (!elixirSpentResult.Success)
            {
                logger.ErrorFormat("Player {0} tried to cast his hero ability, but its not available yet", faction);
                return  false;
            }

            // Queued with drawCard false, so casting the hero power does not draw a card. It uses
            // the hero's level rather than a card level.
            PlayTargetedSpellCard(faction, heroPower, position, false, GetHeroLevel(faction), elixirSpentResult.DelayTicks);
            return true;
        }


        protected void SetNoTimeLimit()
        {
            simulation.SetNoTimeLimit();
        }

        protected void EnableTimeLimit()
        {
            simulation.EnableTimeLimit();
        }

        private void SyncPlayer(int heroId, Faction player)
        {
            HeroData entry = designData.GetDatabaseEntry<HeroData>(heroId);
            // Converts the cooldown from seconds to simulation steps with integer division. For
            // example, 10 seconds with a 100 ms step gives 10000 / 100 = 100 ticks, and any
            // remainder is dropped.
            int cooldownInTicks = (entry.PowerCooldownSeconds * 1000) / ActionCommandQueue.TimeDeltaMillis;
            simulation.GetFaction(player).NotifyGameStarted(SimulationHandler, cooldownInTicks, entry.StartingPowerPercent);
        }

        /// <summary>
        /// Builds the starting match in order: decks and heroes, then the level, initial spawns and
        /// hero powers, then each faction's cooldown and starting power, and finally Synchronise
        /// and the first deck updates. addHeroCard is passed through to SetPlayerDecks;
        /// NotifyPreLoadComplete passes true.
        /// </summary>
        public virtual void SyncAndStart(bool addHeroCard)
        {
            CardReference[] player1 = matchProperties.GetPlayerCardReferences(Faction.Player1);
            CardReference[] player2 = matchProperties.GetPlayerCardReferences(Faction.Player2);
            GameData gameData = designData.GetDatabaseEntry<GameData>(gameDataID);
            int hero1Id = GetHeroId(Faction.Player1);
            int hero2Id = GetHeroId(Faction.Player2);
            int hero1Level = matchProperties.GetHeroLevel(Faction.Player1);
            int hero2Level = matchProperties.GetHeroLevel(Faction.Player2);

            simulation.SetPlayerDecks(player1, player2, gameData.HandSize, matchProperties.shuffleDeck, hero1Id, hero2Id, hero1Level, hero2Level, addHeroCard);
            simulation.SetPlayerHeroes(hero1Id, hero2Id, hero1Level, hero2Level);
            simulation.CreateLevel(matchProperties);
            simulation.SpawnInitial(matchProperties);
            simulation.SpawnHeroPowers(hero1Id, hero2Id, hero1Level, hero2Level);

            SyncPlayer(hero1Id, Faction.Player1);
            SyncPlayer(hero2Id, Faction.Player2);

            simulation.Synchronise();
            UpdatePlayerDeck(Faction.Player1);
            UpdatePlayerDeck(Faction.Player2);
            // Restarts the step schedule from now, so time spent preloading is not counted as
            // steps the simulation is behind.
            lastTick = Environment.TickCount;

            // Marked started only after setup; from then on, NotifyPreLoadComplete takes the
            // rejoin path.
            gameFlow.NotifyGameStarted();
        }

        public TauntType TryTaunt(int tauntID, Faction faction)
        {
            return tauntState.TryTaunt(tauntID, faction);
        }

        protected int[] GetPlayerDeck(Faction faction)
        {
            return matchProperties.GetDeck(faction);
        }
        
        protected int[] GetPlayerDeckLevels(Faction faction)
        {
            return matchProperties.GetDeckLevels(faction);
        }
        
        protected int GetHeroId(Faction faction)
        {
            int heroCardID = matchProperties.GetHeroCardID(faction);
            CardData heroCard = simulation.GetDatabaseEntry<CardData>(heroCardID);
            // The hero id is the CardId of the hero card, not the hero card id itself;
            // RequestHeroPower resolves it the same way.
            return heroCard.CardId;
        }
        
        protected int GetHeroLevel(Faction faction)
        {
            return matchProperties.GetHeroLevel(faction);
        }

        /// <summary>
        /// Each rejected play logs and calls UpdatePlayerDeck for that faction. The checks run
        /// before SpendCardCurrencyForType, so a card that is unknown or not in hand is never
        /// charged.
        /// </summary>
        public void PlayCard(Faction faction, int cardId, GridVector position)
        {
            CardData cardData = simulation.GetDatabaseEntry<CardData>(cardId);
            if (cardData == null)
            {
                logger.ErrorFormat("Player {0} is playing card {1} but there is no data for it.", faction.ToString(), cardId.ToString());
                UpdatePlayerDeck(faction);
                return;
            }

            FactionData factionData = simulation.GetFaction(faction);
            if (factionData == null)
            {
                logger.ErrorFormat("Player {0} is playing card {1} but there is no data for the faction.", faction.ToString(), cardId.ToString());
                UpdatePlayerDeck(faction);
                return;
            }

            if (!factionData.HandContainsCard(cardId))
            {
                logger.ErrorFormat("Player {0} is playing card {1} but it isn't in their hand.", faction.ToString(), cardId.ToString());
                UpdatePlayerDeck(faction);
                return;
            }

            ElixirSpent elixirSpentResult = simulation.SpendCardCurrencyForType(faction, cardId);
            if (!elixirSpentResult.Success)
            {
                logger.ErrorFormat("Player {0} is playing card {1} but cant afford it", faction.ToString(), cardId.ToString());
                UpdatePlayerDeck(faction);
                return;
            }

            // The requested position is replaced by one the spawn rules accept for the card's
            // placement rule and faction.
            position = simulation.GetSpawnRules().GetValidPosition(position, cardData.PlacementRule, faction);

            // The level comes from the first hand entry with this id; HandContainsCard above has
            // already confirmed such an entry exists.
            int level = simulation.GetFaction(faction).Hand.Find(delegate(CardReference cardRef) { return cardRef.Id == cardId; }).Level;
            
            // Only troops and targeted spells create a play action. Other card types fall through,
            // but the currency is already spent and the card is still returned to the deck.
            switch (cardData.CardType)
            {
                case CardData.Type.Troop:
                    PlayTroopCard(faction, cardData, position, level, elixirSpentResult.DelayTicks);
                    break;
                case CardData.Type.TargetedSpell:
                    PlayTargetedSpellCard(faction, cardData, position, true, level, elixirSpentResult.DelayTicks);
                    break;
                default:
                    break;
            }
            // Queued with the same delay ticks as the play action.
            ReturnCardToDeck(cardId, faction, elixirSpentResult.DelayTicks);
        }

        public void SetPlayerDeck(Faction faction, int[] cardIds, int[] deckLevels, int heroCardId, int heroLevel, int frontTowerID, int frontTowerLevel, int backTowerID, int backTowerLevel)
        {
            logger.InfoFormat("Trying to set deck by client for {0} to [{1}]", faction, string.Join(",", cardIds.Select(x => x.ToString()).ToArray()));
            // Only updates the match properties, which SyncAndStart reads when the game starts.
            matchProperties.InitFromClient(faction, cardIds, deckLevels, heroCardId, heroLevel, frontTowerID, frontTowerLevel, backTowerID, backTowerLevel);
        }

        /// <summary>
        /// Called after each rejected play and for both factions at start; it is empty here, so
        /// subclasses decide what it does.
        /// </summary>
        public virtual void UpdatePlayerDeck(Faction faction)
        {
        }

        public enum RunBehaviour
        {
            Sleep,
            Skip
        }

        /// <summary>
        /// Sleep keeps a fixed-rate schedule. It waits out the rest of the step when more than 15
        /// ms remain, ticks, and moves lastTick forward by exactly one step, so late steps run
        /// without sleeping until the schedule catches up. For example, were the step 100 ms with
        /// 40 ms elapsed, difference would be 60 and it would sleep 60 ms.
        /// </summary>
        public void RunSimulation(RunBehaviour behaviour)
        {
            int tickResult = Environment.TickCount;
            if (behaviour == RunBehaviour.Sleep)
            {
                int difference = ActionCommandQueue.TimeDeltaMillis - (tickResult - lastTick);
                if (difference > 15)
                {
                    Thread.Sleep(difference);
                }

                lock (simulationLock)
                {
                    TickSimulation();
                }
                lastTick += ActionCommandQueue.TimeDeltaMillis;
            }
            else if (behaviour == RunBehaviour.Skip)
            {
                // Skip never waits: it ticks only once a full step has passed, and otherwise
                // returns at once so the caller can poll again.
                int difference = ActionCommandQueue.TimeDeltaMillis - (tickResult - lastTick);
                if (difference <= 0)
                {
                    lock (simulationLock)
                    {
                        TickSimulation();
                    }
                    // Keeps the lateness as phase but caps it at one step. With a 100 ms step, 130
                    // ms elapsed gives -30, so the next step falls due 70 ms later. 350 ms elapsed
                    // gives -250, clamped to -100, so one more step runs at once and the rest of
                    // the backlog is dropped.
                    lastTick = tickResult + Math.Max(difference,-ActionCommandQueue.TimeDeltaMillis);
                }
            }

        }

        /// <summary>
        /// Bots act before Simulate so anything they queue is seen by this step, and messages are
        /// built from the state after it.
        /// </summary>
        private void TickSimulation()
        {
            TickBots();
            simulation.Simulate();
            SendUpdateMessages();
        }

        private void TickBots()
        {
            // An exception from one bot ends the loop, so later bots miss this step, but the
            // simulation still runs.
            try
            {
                if (!simulation.IsSimulationPaused())
                {
                    foreach (ABot bot in bots)
                    {
                        bot.Tick(simulation.GetZeusState());
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Failed to tick Bot", e);
            }
        }

        private void SendUpdateMessages()
        {
            // A failure while building outgoing messages is logged and does not stop the step.
            try
            {
                SimulationHandler.Tick(simulation.GetZeusState());
            }
            catch (Exception e)
            {
                logger.Error("Failed to generate outgoing messages", e);
            }
        }

        private void PlayTargetedSpellCard(Faction faction, CardData cardData, GridVector position, bool drawCard, int level, int delayTicks)
        {
            PlaySpellCardAction playSpellCardAction = new PlaySpellCardAction(faction, delayTicks, cardData, position, drawCard, level);
            AddActionCommand(playSpellCardAction);
        }

        private void PlayTroopCard(Faction faction, CardData cardData, GridVector position, int level, int delayTicks)
        {
            PlayTroopCardAction action = new PlayTroopCardAction(faction, delayTicks, cardData, position, true, level);
            AddActionCommand(action);
        }

        private void ReturnCardToDeck(int cardId, Faction faction, int delayTicks)
        {
            ReturnCardToDeckAction returnCardToDeckAction = new ReturnCardToDeckAction(faction, delayTicks, cardId);
            AddActionCommand(returnCardToDeckAction);
        }
        
        /// <summary>
        /// Pause and resume go through the action queue with a delay, so they apply in simulation
        /// order rather than at once.
        /// </summary>
        public void PauseGameplay(Faction f, int delayTicks)
        {
            PauseSimulationAction pauseAction = new PauseSimulationAction(f, delayTicks);
            AddActionCommand(pauseAction);
        }
        
        public void ResumeGameplay(Faction f, int delayTicks)
        {
            ResumeSimulationAction resumeAction = new ResumeSimulationAction(f, delayTicks);
            AddActionCommand(resumeAction);
        }

        private void AddActionCommand(ActionCommand command)
        {
            simulation.Queue(command);
        }

        protected FactionData GetFaction(Faction faction)
        {
            return simulation.GetFaction(faction);
        }

        /// <summary>
        /// Subscribed to the handler's game-over event in the constructor. Only the first report
        /// reaches the game flow, because its NotifyGameOver marks the game finished.
        /// </summary>
        protected virtual void NotifyGameOver(GameTimer timer, GameOverState result, int player1Towers, int player2Towers)
        {
            if (!gameFlow.IsGameFinished)
            {
                gameFlow.NotifyGameOver(player1Towers, player2Towers);
            }
            else
            {
                logger.Info("Already ended the game. Not reporting your stuff");
            }
        }
    }
}
