/*
 * Base for queued gameplay commands: each holds the issuing faction and a tick delay, and reports
 * its kind through GetActionType.
 */
using Zeus.Messaging;

namespace Dravetor.Simulation
{
    public abstract class ActionCommand
    {
        public enum Type : int
        {
            SpawnTroop,
            SpawnTower,
            CastTargetedSpell,
            ReturnCardToDeck,
            PauseGameplay,
            ResumeGameplay
        }

        public readonly Faction faction;
        public readonly int delay;

        public int TickScheduled { get; private set; }

        public void NotifyScheduled(int tickNum)
        {
            // TickScheduled stays 0 until this is called. Example: scheduled on tick 100 with
            // delay 3 gives tick 103.
            TickScheduled = tickNum + delay;
        }

        public abstract ActionCommand.Type GetActionType();

        protected ActionCommand(Faction faction, int delay)
        {
            this.faction = faction;
            this.delay = delay;
        }
    }
}
