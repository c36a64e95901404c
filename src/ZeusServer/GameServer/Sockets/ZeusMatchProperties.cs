/*
 * Holds the per-match setup and statistics for two players: identity, rating, deck, hero and tower
 * data, plus counters gathered during play. Setup data arrives either as string key/value
 * properties parsed by AddGameliftProperty or as typed arrays through InitFromClient, and the
 * per-player initialized flags decide which source wins. Once both players are initialized,
 * GetPlayerCardAndLevelArray, GetPlayerCardReferences and the average getters read the stored
 * deck, hero and tower values. GetPlayerCardAndLevelArray also stores each player's average
 * elixir, so it must run before GetPlayerAAverageElixir or GetPlayerBAverageElixir. Faction
 * lookups map Player1 to the "A" fields and Player2 to the "B" fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zeus.Messaging;
using Zeus.Simulation;
using CardData = Zeus.Simulation.CardData;
using GridVector = Zeus.Simulation.GridVector;
using Zeus.Simulation.Data;
using log4net;



namespace ZeusServer.GameServer.Sockets
{
    public class ZeusMatchProperties
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ZeusMatchProperties));
        /// <summary>
        /// Each entry pairs a played card id with the tick passed to UsedCard, appended in call
        /// order; the B list mirrors this for Player2.
        /// </summary>
        public List<KeyValuePair<string,int>> playerACardsPlayed = new List<KeyValuePair<string, int>>();
        public List<KeyValuePair<string,int>> playerBCardsPlayed = new List<KeyValuePair<string, int>>();
            
        /// <summary>
        /// Eleven buckets per player give ElixirVal one slot for each whole elixir value from 0 to
        /// 10.
        /// </summary>
        public ZeusMatchProperties()
        {
            playerAElixirBoundTimes = new int[11];
            playerBElixirBoundTimes = new int[11];
        }

        /// <summary>
        /// Matched against incoming keys by GetFactionByAuth and GetFactionByAuthLocal; InsertBot
        /// fills it with a fixed bot string.
        /// </summary>
        public string playerAAuth { get; private set; }
        public string playerBAuth { get; private set; }

        /// <summary>
        /// Set only when the "playerA"/"playerB" property has at least four '#'-separated fields,
        /// taken from the second field; otherwise it stays null.
        /// </summary>
        public string playerAAnalID { get; private set; }
        public string playerBAnalID { get; private set; }
        
        public float playerADeckScore { get; private set; }
        public float playerBDeckScore { get; private set; }

        /// <summary>
        /// Parsed as float from the property string and then widened to double, so it keeps float
        /// precision.
        /// </summary>
        public double playerAMMRScore { get; private set; }
        public double playerBMMRScore { get; private set; }
        public double playerAMMRVariance { get; private set; }
        public double playerBMMRVariance { get; private set; }

        private int playerAHeroID { get; set; }
        private int playerBHeroID { get; set; }

        private int playerAHeroLevel { get; set; }
        private int playerBHeroLevel { get; set; }

        /// <summary>
        /// Parallel to the deck level arrays: index i of the IDs is paired with index i of the
        /// levels in GetPlayerCardAndLevelArray and GetPlayerCardReferences.
        /// </summary>
        private int[] playerADeckIDs { get; set; }
        private int[] playerBDeckIDs { get; set; }

        public int playerATauntsUsed { get; set; }
        public int playerBTauntsUsed { get; set; }

        public int playerAHeroAbilityUsed { get; set; }
        public int playerBHeroAbilityUsed { get; set; }

        /// <summary>
        /// Histogram indexed by truncated elixir value; each ElixirVal call adds one to a single
        /// bucket.
        /// </summary>
        public int[] playerAElixirBoundTimes { get; set; }
        public int[] playerBElixirBoundTimes { get; set; }

        private int[] playerADeckLevel { get; set; }
        private int[] playerBDeckLevel { get; set; }

        /// <summary>
        /// Written by both the "isBotGame" and "gameFlags" properties, so whichever key is parsed
        /// last decides the value.
        /// </summary>
        public bool isBotGame { get; private set; }
        public int botType { get; private set; }
        public bool allowPlayerIsBot { get; private set; }
        public bool shuffleDeck { get; set; }


        private int playerAFrontTowerID { get; set; }
        private int playerAFrontTowerLevel { get; set; }
        private int playerBFrontTowerID { get; set; }
        private int playerBFrontTowerLevel { get; set; }
        private int playerARearTowerID { get; set; }
        private int playerBRearTowerID { get; set; }
        private int playerARearTowerLevel { get; set; }
        private int playerBRearTowerLevel { get; set; }
        /// <summary>
        /// Once true, InitFromClient ignores further data for that player; NotifyGameliftFinished
        /// sets both.
        /// </summary>
        private bool playerAInitialized { get; set; }
        private bool playerBInitialized { get; set; }
        
        /// <summary>
        /// Zero means "not yet computed"; the average getters throw while it is zero.
        /// </summary>
        private float playerAAverageElixir { get; set; }
        private float playerBAverageElixir { get; set; }

        /// <summary>
        /// Any faction other than Player1 or Player2 yields -1, as do the other tower getters
        /// below.
        /// </summary>
        public int getFrontTowerID(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return playerAFrontTowerID;
                case Faction.Player2:
                    return playerBFrontTowerID;
                default:
                    return -1;
            }
        }

        public int getFrontTowerLevel(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return playerAFrontTowerLevel;
                case Faction.Player2:
                    return playerBFrontTowerLevel;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Factions other than the two players are silently ignored, here and in UsedHeroAbility
        /// and UsedCard.
        /// </summary>
        public void UsedTaunt(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    playerATauntsUsed++;
                    break;
                case Faction.Player2:
                    playerBTauntsUsed++;
                    break;
            }
        }

        public void UsedHeroAbility(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    playerAHeroAbilityUsed++;
                    break;
                case Faction.Player2:
                    playerBHeroAbilityUsed++;
                    break;
            }
        }
        
        public void UsedCard(Faction faction, string cardId, int tick)
        {
            switch (faction)
            {
                case Faction.Player1:
                    playerACardsPlayed.Add(new KeyValuePair<string, int>(cardId, tick));
                    break;
                case Faction.Player2:
                    playerBCardsPlayed.Add(new KeyValuePair<string, int>(cardId, tick));
                    break;
            }
        }

        /// <summary>
        /// Records one sample of a player's current elixir into the histogram bucket for its
        /// whole-number part.
        /// </summary>
        public void ElixirVal(Faction faction, float elixirVal)
        {
            // Truncation drops the fraction toward zero: 4.7 becomes 4, and -0.3 becomes 0. Values
            // past the last bucket are clamped, so 12.9 becomes 12 and then 10, and -1.5 becomes
            // -1 and then 0.
            int flooredVal = (int)Math.Truncate(elixirVal);
            int clampedVal = Clamp(flooredVal, 0, playerAElixirBoundTimes.Length - 1);
            switch (faction)
            {
                case Faction.Player1:
                    ++playerAElixirBoundTimes[clampedVal];
                    break;
                case Faction.Player2:
                    ++playerBElixirBoundTimes[clampedVal];
                    break;
            }
        }

        /// <summary>
        /// Bounds are inclusive: a value equal to min or max is returned unchanged.
        /// </summary>
        int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        public int getBackTowerID(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return playerARearTowerID;
                case Faction.Player2:
                    return playerBRearTowerID;
                default:
                    return -1;
            }
        }
        
        public int getBackTowerLevel(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return playerARearTowerLevel;
                case Faction.Player2:
                    return playerBRearTowerLevel;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Unknown factions log an error and return 0 instead of throwing; GetHeroLevel behaves the
        /// same way.
        /// </summary>
        public int GetHeroCardID(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return playerAHeroID;
                case Faction.Player2:
                    return playerBHeroID;
                default:
                    logger.ErrorFormat("Tried to get HeroID for unknown faction {0}", Enum.GetName(typeof(Faction), faction));
                    return 0;
            }
        }

        public int GetHeroLevel(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return playerAHeroLevel;
                case Faction.Player2:
                    return playerBHeroLevel;
                default:
                    logger.ErrorFormat("Tried to get HeroID for unknown faction {0}", Enum.GetName(typeof(Faction), faction));
                    return 0;
            }
        }

        /// <summary>
        /// Marks both players initialized so that later InitFromClient calls cannot overwrite data
        /// already supplied through properties.
        /// </summary>
        public void NotifyGameliftFinished()
        {
            playerAInitialized = true;
            playerBInitialized = true;
        }

        /// <summary>
        /// Parses one setup property by key. Numeric fields parsed with int.Parse or bool.Parse
        /// throw on malformed text, and a missing comma-separated part throws
        /// IndexOutOfRangeException. Unknown keys are only logged.
        /// </summary>
        public void AddGameliftProperty(string key, string value)
        {
            logger.DebugFormat("Gamelift property {0} set to {1}", key, value);
            switch (key)
            {
                case "playerA":
                    // Layout is auth#id#deckScore#rating[#deviation]; for "abc#x1#3.5#1500", auth
                    // is "abc", the deck score is 3.5 and the rating is 1500.
                    string[] pa = value.Split('#');
                    playerAAuth = pa[0];
                    // With three or fewer fields, only the auth is taken and the other values keep
                    // their previous state.
                    if (pa.Length > 3)
                    {
                        playerAAnalID = pa[1];

                        float adeckscore;
                        // A failed TryParse writes 0 into the out variable, so unparsable text
                        // stores 0 rather than throwing.
                        float.TryParse(pa[2], out adeckscore);
                        playerADeckScore = adeckscore;
                        
					    float arating;
				        float.TryParse(pa[3], out arating);
					    playerAMMRScore = arating;
					
					    float adeviation;
					    // The deviation is optional; without a fifth field the variance keeps its
					    // previous value.
					    if (pa.Length > 4)
					    {
					        float.TryParse(pa[4], out adeviation);
					        playerAMMRVariance = adeviation;
					    }
                    }
                    break;
                case "playerB":
                    string[] pb = value.Split('#');
                    playerBAuth = pb[0];
                    if (pb.Length > 3)
                    {
                        playerBAnalID = pb[1];

                        float bdeckscore;
					    float.TryParse(pb[2], out bdeckscore);
					    playerBDeckScore = bdeckscore;

					    float brating;
					    float.TryParse(pb[3], out brating);
					    playerBMMRScore = brating;
					
					    float bdeviation;
					    if (pb.Length > 4)
					    {
					        float.TryParse(pb[4], out bdeviation);
					        playerBMMRVariance = bdeviation;
					    }
                    }
                    break;
                case "playerAHeroID":
                    // Expects "id,level", for example "26000000, 5", trimmed before parsing into
                    // the hero ID and level.
                    string[] pahi = value.Split(',');
                    playerAHeroID = int.Parse(pahi[0].Trim());
                    playerAHeroLevel = int.Parse(pahi[1].Trim());
                    break;
                case "playerBHeroID":
                    string[] pbhi = value.Split(',');
                    playerBHeroID = int.Parse(pbhi[0].Trim());
                    playerBHeroLevel = int.Parse(pbhi[1].Trim());
                    break;
                case "playerADeckID":
                    // Comma-separated IDs are parsed with no trimming, so the entries must be
                    // plain integers.
                    playerADeckIDs = value.Split(',').Select(int.Parse).ToArray();
                    break;
                case "playerBDeckID":
                    playerBDeckIDs = value.Split(',').Select(int.Parse).ToArray();
                    break;
                case "playerADeckLevel":
                    playerADeckLevel = value.Split(',').Select(int.Parse).ToArray();
                    break;
                case "playerBDeckLevel":
                    playerBDeckLevel = value.Split(',').Select(int.Parse).ToArray();
                    break;
                // Only the first comma-separated part is read, and it must be "true" or "false"
                // (case-insensitive) for bool.Parse.
                case "isBotGame":
                    string[] pbg = value.Split(',');
                    isBotGame = bool.Parse(pbg[0]);
                    break;
                // Expects three comma-separated parts: bot flag, bot type and allow-player-is-bot.
                // Only the exact text "1" after trimming counts as true, so "true" yields false.
                case "gameFlags":
                    string[] bflags = value.Split(',').ToArray();
                    isBotGame = bflags[0].Trim().Equals("1");
                    botType = int.Parse(bflags[1]);
                    allowPlayerIsBot = bflags[2].Trim().Equals("1");
                    break;
                // Front and rear tower keys all use the same "id,level" layout as the hero
                // properties.
                case "playerAFrontTowerID":
                    string[] pfti = value.Split(',');
                    playerAFrontTowerID = int.Parse(pfti[0].Trim());
                    playerAFrontTowerLevel = int.Parse(pfti[1].Trim());
                    break;
                case "playerBFrontTowerID":
                    string[] pfti2 = value.Split(',');
                    playerBFrontTowerID = int.Parse(pfti2[0].Trim());
                    playerBFrontTowerLevel = int.Parse(pfti2[1].Trim());
                    break;
                case "playerARearTowerID":
                    string[] pbti = value.Split(',');
                    playerARearTowerID = int.Parse(pbti[0].Trim());
                    playerARearTowerLevel = int.Parse(pbti[1].Trim());
                    break;
                case "playerBRearTowerID":
                    string[] pbti2 = value.Split(',');
                    playerBRearTowerID = int.Parse(pbti2[0].Trim());
                    playerBRearTowerLevel = int.Parse(pbti2[1].Trim());
                    break;
                // Unrecognized keys do not throw; they are logged at error level and dropped.
                default:
                    logger.ErrorFormat("Unused gamelift property: {0} : {1}", key, value);
                    break;
            }
        }

        /// <summary>
        /// Returns the stored array itself, which is null until properties or InitFromClient supply
        /// it, and also null for unknown factions.
        /// </summary>
        public int[] GetDeck(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return playerADeckIDs;
                case Faction.Player2:
                    return playerBDeckIDs;
                default:
                    logger.Error("Tried to get deck for unknown faction: " + faction);
                    return null;
            }
        }

        public int[] GetDeckLevels(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return playerADeckLevel;
                case Faction.Player2:
                    return playerBDeckLevel;
                default:
                    logger.Error("Tried to get deck levels for unknown faction: " + faction);
                    return null;
            }
        }

        /// <summary>
        /// Stores client-supplied setup for one player. Only the first call per player takes
        /// effect, and only if NotifyGameliftFinished has not already run.
        /// </summary>
        public void InitFromClient(Faction faction, int[] cardIds, int[] deckLevels, int heroCardId, int heroLevel, int frontTowerID, int frontTowerLevel, int backTowerID, int backTowerLevel)
        {
            switch (faction)
            {
                case Faction.Player1:
                    // The early return keeps data from properties or an earlier client call in
                    // place.
                    if (playerAInitialized)
                    {
                        logger.DebugFormat("Faction {0} already initialized.", faction);
                        return;
                    }
                    playerADeckIDs = cardIds;
                    playerAHeroID = heroCardId;
                    playerADeckLevel = deckLevels;
                    playerAHeroLevel = heroLevel;
                    playerAInitialized = true;
                    playerAFrontTowerID = frontTowerID;
                    playerAFrontTowerLevel = frontTowerLevel;
                    playerARearTowerID = backTowerID;
                    playerARearTowerLevel = backTowerLevel;
                    break;
                case Faction.Player2:
                    if (playerBInitialized)
                    {
                        logger.DebugFormat("Faction {0} already initialized.", faction);
                        return;
                    }
                    playerBDeckIDs = cardIds;
                    playerBHeroID = heroCardId;
                    playerBDeckLevel = deckLevels;
                    playerBHeroLevel = heroLevel;
                    playerBInitialized = true;
                    playerBFrontTowerID = frontTowerID;
                    playerBFrontTowerLevel = frontTowerLevel;
                    playerBRearTowerID = backTowerID;
                    playerBRearTowerLevel = backTowerLevel;
                    break;
            }
        }
        
        /// <summary>
        /// Only valid after GetPlayerCardAndLevelArray has run for Player1. A computed average of
        /// exactly 0, for example when every card costs 0, also throws.
        /// </summary>
        public float GetPlayerAAverageElixir()
        {
            if (playerAAverageElixir == 0)
            {
                throw new Exception("Method Invoked too soon, Average Elixir is calculated during GetPlayerCardAndLevelArray");
            }
            else
            {
                return playerAAverageElixir;
            }
        }

        public float GetPlayerBAverageElixir()
        {
            if (playerBAverageElixir == 0)
            {
                throw new Exception(
                    "Method Invoked too soon, Average Elixir is calculated during GetPlayerCardAndLevelArray");
            }
            else
            {
                return playerBAverageElixir;
            }
        }

        /// <summary>
        /// Builds "Name_level" strings for the deck cards, then the hero, then the front and rear
        /// towers, in that order. Both the deck IDs and the deck levels must be set, since AddRange
        /// on a null array throws. As a side effect it stores the player's average elixir.
        /// </summary>
        public string[] GetPlayerCardAndLevelArray(Faction faction, IDesignDataLite designData)
        {
            List<int> playerCardIds = new List<int>(11);
            playerCardIds.AddRange(GetDeck(faction));
            playerCardIds.Add(GetHeroCardID(faction));
            // The count taken before the towers are added marks where the towers start: with 8
            // deck cards plus the hero it is 9, and indices 9 and 10 are the towers.
            int cardCount = playerCardIds.Count;
            playerCardIds.Add(getFrontTowerID(faction));
            playerCardIds.Add(getBackTowerID(faction));
            List<int> playerCardLevels = new List<int>(11);
            playerCardLevels.AddRange(GetDeckLevels(faction));
            playerCardLevels.Add(GetHeroLevel(faction));
            playerCardLevels.Add(getFrontTowerLevel(faction));
            playerCardLevels.Add(getBackTowerLevel(faction));

            int totalCost = 0;
            string[] cardLevelIdArrary = new string[playerCardIds.Count];
            Exception playerException = null;
            for (int i = 0; i < playerCardIds.Count; i++)
            {
                if (i < cardCount)
                {
                    // Every entry, towers included, is looked up in the design data to get its
                    // name; only entries before cardCount add to the cost.
                    CardData card = designData.GetDatabaseEntry<CardData>(playerCardIds[i]);
                    totalCost += card.Cost;
                    // Levels are matched by position, so the deck level array must be at least as
                    // long as the deck ID array.
                    cardLevelIdArrary[i] = card.Name + "_" + playerCardLevels[i];
                }
                else
                {
                    //Towers: notice we don't include the cost.
                    CardData card = designData.GetDatabaseEntry<CardData>(playerCardIds[i]);
                    cardLevelIdArrary[i] = card.Name + "_" + playerCardLevels[i];
                }
            }

            if (playerException != null) throw playerException;

            if (faction == Faction.Player1)
            {
                // The divisor is the list count minus the two towers, that is, the deck cards plus
                // the hero. With 11 entries and a total cost of 36, the average is 36 / 9 = 4.0.
                // Any faction other than Player1 writes the Player2 value.
                playerAAverageElixir = ((float)totalCost / (float)(playerCardIds.Count - 2));
            }
            else
            {
                playerBAverageElixir = (((float)totalCost / (float)(playerCardIds.Count - 2)));
            }
            return cardLevelIdArrary;
        }

        /// <summary>
        /// Creates one reference per deck card with quantity 1, taking levels by matching index;
        /// hero and towers are not included. Other factions get null.
        /// </summary>
        public CardReference[] GetPlayerCardReferences(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    int count = playerADeckIDs.Length;
                    CardReference[] referencesToReturn1 = new CardReference[count];
                    for (int i = 0; i < count; i++)
                    {
                        CardReference cardReference = new CardReference()
                        {
                            Id = playerADeckIDs[i],
                            Level = playerADeckLevel[i],
                            Qty = 1
                        };
                        referencesToReturn1[i] = cardReference;
                    }
                    return referencesToReturn1;
                case Faction.Player2:
                    int count2 = playerBDeckIDs.Length;
                    CardReference[] referencesToReturn2 = new CardReference[count2];
                    for (int i = 0; i < count2; i++)
                    {
                        CardReference cardReference = new CardReference()
                        {
                            Id = playerBDeckIDs[i],
                            Level = playerBDeckLevel[i],
                            Qty = 1
                        };
                        referencesToReturn2[i] = cardReference;
                    }
                    return referencesToReturn2;
                default:
                    return null;
            }
        }

        /// <summary>
        /// True only when both players are initialized, by client data, by properties plus
        /// NotifyGameliftFinished, or a mix.
        /// </summary>
        public bool ReadyForPrealoading()
        {
            return playerAInitialized && playerBInitialized;
        }

        /// <summary>
        /// Distinguishes the state where only Player1 has sent setup data.
        /// </summary>
        public bool IsOnlyPlayerAInitialized()
        {
            return playerAInitialized && !playerBInitialized;
        }

        /// <summary>
        /// Read-only lookup: it never assigns slots, and a key matching neither stored auth returns
        /// Unassigned.
        /// </summary>
        public Faction GetFactionByAuth(string messageAuthkey)
        {
            if (messageAuthkey == playerAAuth)
            {
                return Faction.Player1;
            }
            else if (messageAuthkey == playerBAuth)
            {
                return Faction.Player2;
            }
            else
            {
                return Faction.Unassigned;
            }
        }
        /// <summary>
        /// Assigns slots on first sight: the first new key claims Player1 and the next new key
        /// claims Player2. After that, keys other than the two stored ones get Unassigned. Repeated
        /// calls with a known key return the same faction.
        /// </summary>
        public Faction GetFactionByAuthLocal(string messageAuthKey)
        {
            if (string.IsNullOrEmpty(playerAAuth))
            {
                playerAAuth = messageAuthKey;
                return Faction.Player1;
            }
            else if (playerAAuth.Equals(messageAuthKey))
            {
                return Faction.Player1;
            }
            else if (string.IsNullOrEmpty(playerBAuth))
            {
                playerBAuth = messageAuthKey;
                return Faction.Player2;
            }
            else if (playerBAuth.Equals(messageAuthKey))
            {
                return Faction.Player2;
            }
            return Faction.Unassigned;
        }

        /// <summary>
        /// Filling the auth with a fixed string makes GetFactionByAuthLocal treat the slot as
        /// taken, so no client key can claim it.
        /// </summary>
        public void InsertBot(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    playerAAuth = "Bot slot1";
                    break;
                case Faction.Player2:
                    playerBAuth = "Bot slot2";
                    break;
            }
        }

        public string GetAnalID(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return playerAAnalID;
                case Faction.Player2:
                    return playerBAnalID;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Mean of the deck levels only, leaving out the hero and towers: levels {9, 10, 11, 10}
        /// give 40 / 4 = 10.0. An empty level array gives NaN through float division.
        /// </summary>
        public float GetAverageCardLevel(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return (float)playerADeckLevel.Sum(t => t) / (float)playerADeckLevel.Length;
                case Faction.Player2:
                    return (float)playerBDeckLevel.Sum(t => t) / (float)playerBDeckLevel.Length;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Simple mean of the two tower levels in float, so front 9 and rear 10 give 9.5 rather
        /// than a truncated 9.
        /// </summary>
        public float GetAverageTowerLevel(Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return ((playerAFrontTowerLevel + playerARearTowerLevel) / 2.0f);
                case Faction.Player2:
                    return ((playerBFrontTowerLevel + playerBRearTowerLevel) / 2.0f);
                default:
                    return -1;
            }
        }
    }
}
