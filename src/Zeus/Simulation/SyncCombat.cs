/*
 * Tracks whether its combatant is attacking and tells the listener only when that changes.
 * NotifyAttacking and NotifyStoppedAttacking set a flag at once; Tick copies it into a second flag
 * and fires OnCombatantAttack on a mismatch. A change made during one tick is therefore reported
 * when the next base Tick runs, and a flip and back between ticks is never reported.
 */
using log4net;
using log4net.Core;

namespace Zeus.Simulation
{
    public class SyncCombat : ITickable
    {
        private bool serverState;
        private bool clientState;
        protected readonly SimCombatant owner;

        public SyncCombat(SimCombatant combatant)
        {
            this.owner = combatant;
        }

        public virtual void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            if (serverState != clientState)
            {
                clientState = serverState;
                listener.OnCombatantAttack(owner, clientState);
            }
        }
        
        public void NotifyAttacking()
        {
            this.serverState = true;
        }

        public void NotifyStoppedAttacking()
        {
            this.serverState = false;
        }
        
        /// <summary>
        /// This reads the immediate flag, so it can be true before the listener has been told.
        /// </summary>
        public bool IsInCombat 
        {
            get { return this.serverState; }
        }
    }
}
