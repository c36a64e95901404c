/*
 * Periodically damages combatants around a followed unit while that unit's movement speed bonus is
 * positive, optionally adding a blast aimed at enemies. Tick returns true once the followed
 * combatant no longer exists. Each firing moves TargetPosition to the unit, shows the effect,
 * damages matches in range, and restarts the SummonPeriod countdown.
 */
using log4net;
using Dravetor.Simulation;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    internal class GolemPushSpell : ISpell
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(GolemPushSpell));

        private readonly GolemPushSpellData data;
        private readonly SimpleBlastData blastData;
        private readonly ZeusGameState state;
        private readonly int followTargetId;
        private readonly int spellId;

        /// <summary>
        /// Sets only the shared fields, and is reached through the public constructor's chaining.
        /// </summary>
        GolemPushSpell(int id, GolemPushSpellData data, Faction faction, int spellId)
        {
            ID = id;
            this.data = data;
            Faction = faction;
            this.spellId = spellId;
        }

        public GolemPushSpell(int id, GolemPushSpellData data, SimpleBlastData blastData, Faction faction, ZeusGameState state, int followTargetId,
            int spellId) : this(id, data, faction, spellId)
        {
            PeriodicTicksLeft = data.SummonPeriod;
            this.state = state;
            this.followTargetId = followTargetId;
            this.blastData = blastData;
        }

        public Faction Faction { get; private set; }
        public int ID { get; private set; }
        public int PeriodicTicksLeft { get; private set; }
        public GridVector TargetPosition { get; private set; }
        public GridVector EffectArea { get { return data.RangeEllipse; } }

        private bool IsFollowTargetAlive
        {
            get
            {
                if (state == null) return false;
                // An id of 0 or below counts as dead, so such a spell ends on its first Tick.
                return followTargetId > 0 && state.GetCombatant(followTargetId) != null;
            }
        }

        void GenerateVisualEffect(ICombatEventListener listener)
        {
            listener.OnTargetedSpellApplied(ID);
            listener.ShowGroundEffect(ID, Faction, TargetPosition, data.RangeEllipse, data.SummonPeriod, spellId, 0);
        }

        private bool IsSpeedBoosted()
        {
            var combatant = state.GetCombatant(followTargetId);
            // Missing movement or bonus objects count as not boosted.
            return combatant != null && combatant.Movement != null && combatant.Movement.SpeedBonus != null &&
                   combatant.Movement.SpeedBonus.Value > 0;
        }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            if (IsFollowTargetAlive)
            {
                if (!IsSpeedBoosted())
                {
                    // Holding the counter at 0 makes the first boosted tick fire at once, since
                    // the decrement takes it to -1.
                    PeriodicTicksLeft = 0;
                    return false;
                }

                PeriodicTicksLeft--;
                if (PeriodicTicksLeft <= 0)
                {
                    TargetPosition = state.GetCombatant(followTargetId).position;

                    GenerateVisualEffect(listener);
                    // Passes the spell's own faction here, while the blast below receives
                    // Faction.Enemy().
                    var affectedObjects = simulation.GetZeusState().GetObjectsInRange(TargetPosition, Faction, data.RangeEllipse,
                        x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);
                    logger.DebugFormat("damaging {0} units", affectedObjects.Count);
                    foreach (var combatant in affectedObjects)
                    {
                        // Units and structures take the same damage.
                        combatant.Hitpoints.TakeDamage(state, listener, data.Damage);
                    }

                    if (blastData != null)
                        BlastManager.CreateBlast(blastData, Faction.Enemy(), TargetPosition, simulation, state, listener);
                    
                    PeriodicTicksLeft = data.SummonPeriod;
                }
                return false;
            }
            // Returned only when the followed unit is gone.
            return true;
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
