/*
 * Counts down a configured timer on a combatant and, when it expires, runs the combatant's death
 * action once. An optional countdown clock is announced to the listener on the first tick, before
 * any timing is done.
 */
using Zeus.Simulation;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
    public class DeathCounter : ICounter, ITickable
    {
        private readonly SimCombatant combatant;
        private readonly DeathCounterData deathCounterData;
        private bool sendStopwatchDone;
        private int currentTime;

        public DeathCounter(SimCombatant combatant, DeathCounterData deathCounterData)
        {
            this.combatant = combatant;
            this.deathCounterData = deathCounterData;
            IsDone = false;
            currentTime = 0;
            // Starting this as true when ShowStopwatch is off means the clock event is never sent.
            sendStopwatchDone = !deathCounterData.ShowStopwatch;
        }

        public bool IsDone { get; set; }

        public void Tick(ZeusGameState state, ICombatEventListener listener)
        {
	        if (!sendStopwatchDone)
	        {
		        listener.OnShowCountdownClock(combatant.faction, combatant.position, deathCounterData.Timer, 0);
		        sendStopwatchDone = true;
	        }

	        if (IsDone)
		        return;
	        
	        currentTime += ActionCommandQueue.TimeDeltaMillis;
	        // Time accumulates in milliseconds: with a Timer of 1000 and 100 ms ticks, IsDone
	        // turns true on the tenth tick.
	        IsDone = currentTime >= deathCounterData.Timer;
	        
	        // Later ticks return at the IsDone check, so the death action runs at most once;
	        // setting IsDone from outside skips it.
	        if (IsDone && combatant.DeathAction != null)
	        {
		        combatant.DeathAction.Perform(listener, state);
	        }
        }
    }
}
