/*
 * Advances a match clock once per simulation step, gives both factions their card currency each
 * step, and decides when and how the match ends. Tick drives this: it counts ticks while the game
 * is timed and not over, adds currency at a rate that switches after a set number of seconds, then
 * applies the health and time end rules and reports the result to the listener. All elapsed
 * seconds come from the tick count, so resetting ticks restarts every time threshold.
 */
using Dravetor.Simulation;
using Zeus.Messaging;
using Zeus.Simulation;

namespace ZeusServer.ZeusSimulation.Rules
{
    public class GameTimer
    {
        private readonly GameData gameData;

        /// <summary>
        /// Set once an end condition is met; it stops the tick counter, but currency growth and the
        /// end checks still run on later ticks.
        /// </summary>
        private bool isGameOver;

        private int ticksElapsed;

        /// <summary>
        /// The listener gets the tick count on every 15th counted tick (15, 30, 45, …).
        /// </summary>
        private const int SyncLengthTicks = 15;

        private bool isTimedGame;

        public GameTimer(GameData gameData)
        {
            this.gameData = gameData;
            this.IsTimedGame = true;
        }

        /// <summary>
        /// Enabling resets the counter to 0 even if the game was already timed; disabling freezes
        /// the count, because Tick only counts while timed, and makes CheckEndConditions skip every
        /// time-based rule.
        /// </summary>
        public bool IsTimedGame
        {
            get
            {
                return this.isTimedGame;
            }

            set
            {
                if(value)
                {
                    this.ticksElapsed = 0;
                }

                this.isTimedGame = value;
            }
        }

        public int TicksElapsed { get { return ticksElapsed; } }

        public void NotifyGameStarted()
        {
            this.ticksElapsed = 0;
        }

        public bool Tick(
            ZeusGameState    state,
            ICombatEventListener                         listener)
        {
            if (this.IsTimedGame && !this.isGameOver)
            {
                ++this.ticksElapsed;

                if (this.ticksElapsed % GameTimer.SyncLengthTicks == 0)
                {
                    listener.UpdateTicksPassed(ticksElapsed);
                }
            }

            var faction1 = state.GetFaction(Faction.Player1);
            var faction2 = state.GetFaction(Faction.Player2);

            // The growth rate is looked up on each tick, so both factions switch to the increased
            // rate on the same tick.
            this.IncreaseFactionCardCurrency(faction1, this.GetCurrentCardCurrencyGrowth(), listener);
            this.IncreaseFactionCardCurrency(faction2, this.GetCurrentCardCurrencyGrowth(), listener);

            var gameOverStatus = this.CheckEndConditions(faction1, faction2);
            if (gameOverStatus != GameOverState.StillRunning)
            {
                this.isGameOver = true;

                // The last two arguments are the health each faction has lost: StartingHealth
                // minus current Health.
                listener.OnGameOver(this, gameOverStatus, this.gameData.StartingHealth - faction1.Health, this.gameData.StartingHealth - faction2.Health);

                return true;
            }

            return false;
        }

        public bool IsInOvertime()
        {
            if (gameData.GameDurationSeconds <= 0)
            {
                return false;
            }

            return this.GetSecondsRunning() >= this.gameData.GameDurationSeconds;
        }

        public bool IsInDoubleElixir()
        {
            if (gameData.IncreaseElixirAfter <= 0)
            {
                return false;
            }

            return this.GetSecondsRunning() >= this.gameData.IncreaseElixirAfter;
        }

        public bool IsOvertimeElapsed()
        {
            if (gameData.OvertimeDurationSeconds <= 0)
            {
                return false;
            }

            // Uses a strict > where IsInOvertime uses >=: with a 180 s game and 60 s of overtime,
            // overtime starts at 180 s and the draw comes once the whole-second count reaches 241.
            return this.GetSecondsRunning() > this.gameData.GameDurationSeconds + this.gameData.OvertimeDurationSeconds;
        }

        private GameOverState CheckEndConditions(FactionData faction1, FactionData faction2)
        {
            var endByHealth = this.CheckEndByHealth(faction1, faction2);
            if (endByHealth != GameOverState.StillRunning)
            {
                return endByHealth;
            }

            // Health is checked first, so a faction at 0 health ends even an untimed game; only
            // timed games go on to the overtime rules.
            if (!this.isTimedGame)
            {
                return GameOverState.StillRunning;
            }

            if (!this.IsInOvertime())
            {
                return GameOverState.StillRunning;
            }

            // In overtime any health difference decides the match at once; equal health keeps it
            // running until overtime elapses, and if OvertimeDurationSeconds <= 0, overtime never
            // elapses.
            endByHealth = this.CheckEndByOvertimeHealth(faction1, faction2);
            if (endByHealth != GameOverState.StillRunning)
            {
                return endByHealth;
            }

            if (this.IsOvertimeElapsed())
            {
                return GameOverState.Draw;
            }

            return GameOverState.StillRunning;
        }

        private GameOverState CheckEndByHealth(FactionData faction1, FactionData faction2)
        {
            // Only health of exactly 0 counts as dead; if both factions are at 0, the result is a
            // draw.
            var faction1Dead = faction1.Health == 0;
            var faction2Dead = faction2.Health == 0;

            if (faction1Dead)
            {
                if (!faction2Dead)
                {
                    return GameOverState.Faction2Wins;
                }

                return GameOverState.Draw;
            }

            if (faction2Dead)
            {
                return GameOverState.Faction1Wins;
            }

            return GameOverState.StillRunning;
        }

        private GameOverState CheckEndByOvertimeHealth(FactionData faction1, FactionData faction2)
        {
            if (faction1.Health == faction2.Health)
            {
                return GameOverState.StillRunning;
            }

            if (faction1.Health > faction2.Health)
            {
                return GameOverState.Faction1Wins;
            }

            return GameOverState.Faction2Wins;
        }

        private void IncreaseFactionCardCurrency(FactionData factionData, float cardCurrencyGrowth, ICombatEventListener listener)
        {
            var currencyIncreased = factionData.TryInreaseCardCurrency(cardCurrencyGrowth, this.gameData.MaxCardCurrency);

            // The listener is only told when the faction reports that its currency actually went
            // up.
            if (currencyIncreased && listener != null)
            {
                listener.OnCardCurrencyChanged(factionData.Faction, factionData.CardCurrency);
            }
        }

        public float GetCurrentCardCurrencyGrowth()
        {
            // IncreaseElixirAfter <= 0 turns the increased rate off; otherwise the threshold is
            // the same one IsInDoubleElixir uses.
            if (this.gameData.IncreaseElixirAfter <= 0)
            {
                return this.gameData.CardCurrencyGrowth;
            }

            if (this.GetSecondsRunning() >= this.gameData.IncreaseElixirAfter)
            {
                return this.gameData.IncreasedCardCurrencyGrowth;
            }

            return this.gameData.CardCurrencyGrowth;
        }

        private int GetSecondsRunning()
        {
            // Truncates to whole seconds, so a seconds threshold is only reached once that full
            // second has passed.
            return (int)(this.ticksElapsed * ActionCommandQueue.TimeDeltaMillis / 1000f);
        }
    }
}
