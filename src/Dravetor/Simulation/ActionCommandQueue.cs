/*
 * Runs a fixed-step tick loop. Update adds up wall-clock time and calls Simulate once for each 66
 * ms that has built up. Simulate advances TimeCode, runs every queued command that is due at or
 * before the new tick, drops those commands, and then calls UpdateSimulation. Subclasses supply
 * the command handling and the per-tick work by overriding ExecuteActionCommand and
 * UpdateSimulation. Queue stamps each command with the current TimeCode, and Synchronise puts both
 * the clock and TimeCode back to zero.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dravetor.Simulation
{
    public abstract class ActionCommandQueue
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static readonly int TimeDeltaMillis = 66;

        private DateTime lastUpdated = DateTime.Now;
        private double millisecondsSinceLastUpdate;
        private List<ActionCommand> commandsScheduled = new List<ActionCommand>();
        private bool dirty;

        public int TimeCode { get; private set; }

        protected ActionCommandQueue()
        {

        }
        public void Simulate()
        {
            TimeCode++;
            // queue sorting optimisation
            if(this.dirty)
            {
                // The list is re-sorted only after Queue has added something. OrderBy is a stable
                // sort, so commands scheduled for the same tick keep the order they were queued
                // in.
                this.commandsScheduled = this.commandsScheduled.OrderBy(x => x.TickScheduled).ToList();
                this.dirty = false;
            }
            int qPTrack = 0;
            for (int iac = 0; iac < commandsScheduled.Count; iac++)
            {
                ActionCommand ac = commandsScheduled[iac];

                // Stopping at the first future command only works because the list is sorted by
                // TickScheduled.
                if (ac.TickScheduled > TimeCode)
                {
                    break;
                }

                // The counter goes up before the try block, so a command that throws is still
                // counted and removed below. It is not retried.
                qPTrack++;
                try
                {
                    ExecuteActionCommand(ac);
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to run Action command: ", ex);
                }
            }
            // Removes exactly the prefix of commands that were run this tick.
            commandsScheduled.RemoveRange(0, qPTrack);

            try
            {
                UpdateSimulation();
            }
            catch (Exception ex)
            {
                logger.Error("Failed to Update the Simulation. Tick may have been run partially", ex);
            }
        }

        public void Synchronise()
        {
            this.lastUpdated = DateTime.Now;
            this.millisecondsSinceLastUpdate = 0;

            TimeCode = 0;

        }

        public virtual void Reset()
        {
            this.Synchronise();
        }

        public void Update()
        {
            this.millisecondsSinceLastUpdate += (DateTime.Now - this.lastUpdated).TotalMilliseconds;
            // lastUpdated moves only when time has built up, so each call measures only the time
            // since the previous call.
            if (this.millisecondsSinceLastUpdate > 0)
            {
                this.lastUpdated = DateTime.Now;
            }

            // Each call runs at most one tick. For example, 150 ms built up runs one tick and
            // leaves 84 ms for the next call to catch up.
            if (this.millisecondsSinceLastUpdate >= TimeDeltaMillis)
            {
                this.millisecondsSinceLastUpdate -= TimeDeltaMillis;
                this.Simulate();
            }
        }

        protected virtual void UpdateSimulation()
        {
        }

        protected virtual void ExecuteActionCommand(ActionCommand command)
        {
        }

        public void Queue(ActionCommand command)
        {
            this.dirty = true;
            command.NotifyScheduled(this.TimeCode);
            commandsScheduled.Add(command);
        }
    }
}
