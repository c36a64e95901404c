/*
 * Runs a timed area buff that sets a damage bonus and a speed bonus on matching combatants inside
 * an ellipse. The ellipse sits either on a fixed position or on a followed combatant. Tick first
 * counts down a summon delay. When the delay expires, it notifies the listener once, and from then
 * on TickEffect runs each tick. TickEffect compares who is in range now with the affectedLastTick
 * list, buffs newcomers and resets those who left. When the effect ends, ClearBuff resets everyone
 * still buffed.
 */
using System.Collections.Generic;
using log4net;
using Dravetor.Simulation;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class BuffSpell : ISpell
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(PayloadSpell));

        private readonly BuffSpellData data;
        private readonly int followTargetId;
        private readonly int spellId;
        private readonly int cost;
        private readonly ZeusGameState state;
        /// <summary>
        /// Ids buffed on the previous effect tick. Only ids missing from this list receive the
        /// bonus again, and ids left in it after a tick's scan have their bonus reset to zero.
        /// </summary>
        private List<int> affectedLastTick = new List<int>();

        public BuffSpell(int id, BuffSpellData data, Faction faction,
                         GridVector targetPos, int spellId, int cost)
        {
            ID = id;
            this.spellId = spellId;
            this.cost = cost;
            this.data = data;
            Faction = faction;
            TargetPosition = targetPos;
            // TicksLeft counts the summon delay. EffectTicksLeft counts the effect ticks that
            // follow it.
            TicksLeft = data.SummonLength;
            EffectTicksLeft = data.EffectLength;
        }

        public BuffSpell(int id, BuffSpellData data, Faction faction, ZeusGameState state,
                         int followTargetId, int spellId)
        {
            ID = id;
            this.data = data;
            Faction = faction;
            this.state = state;
            this.followTargetId = followTargetId;
            // Follow mode waits a fixed 15 ticks. EffectTicksLeft, cost and TargetPosition keep
            // their defaults here, and the first TickEffect sets TargetPosition from the followed
            // unit.
            TicksLeft = 15;
            this.spellId = spellId;
        }

        public Faction Faction { get; private set; }
        public int ID { get; private set; }
        public int TotalTicks { get; private set; }
        public int TicksLeft { get; private set; }
        public int EffectTicksLeft { get; private set; }
        public GridVector TargetPosition { get; private set; }
        public GridVector EffectArea { get { return data.RangeEllipse; } }

        /// <summary>
        /// The fixed-position constructor leaves followTargetId at 0, so that spell is never in
        /// follow mode.
        /// </summary>
        private bool IsFollowingTarget { get { return followTargetId > 0; } }

        private bool IsFollowTargetAlive
        {
            get
            {
                // Only the follow constructor sets state, so a fixed-position spell always reads
                // as having no live follow target.
                if (state == null) return false;
                return state.GetCombatant(followTargetId) != null;
            }
        }

        private bool summonFinished;

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            // After reaching zero, TicksLeft keeps falling below zero, so the branch below runs on
            // every later tick.
            TicksLeft--;
            if (TicksLeft <= 0)
            {
                // summonFinished makes the applied and ground-effect notifications fire once, on
                // the first tick the delay has run out.
                if (!summonFinished)
                {
                    summonFinished = true;
                    listener.OnTargetedSpellApplied(ID);
                    if (IsFollowingTarget)
                    {
                        // If the followed unit is already gone, no effect is shown, and TickEffect
                        // returns true on this same tick.
                        if (IsFollowTargetAlive)
                        {
                            listener.ShowGroundFollowEffect(ID, Faction, data.RangeEllipse, followTargetId, spellId);
                            logger.InfoFormat("listener.ShowGroundFollowEffect({0}, {1}, {2}, {3}, {4});", ID, Faction, data.RangeEllipse, followTargetId, spellId);
                        }
                    }
                    else
                        listener.ShowGroundEffect(ID, Faction, TargetPosition, data.RangeEllipse, data.EffectLength, spellId, cost);
                }

                // On the finishing tick, ClearBuff resets the bonuses that TickEffect left
                // applied, so no combatant keeps the buff.
                var finished = TickEffect(simulation, listener);
                if (finished)
                    ClearBuff(simulation, listener);
                return finished;
            }
            return false;
        }

        /// <summary>
        /// Resets the bonus to zero for each id still recorded and skips combatants that no longer
        /// exist. It then empties the list.
        /// </summary>
        private void ClearBuff(ZeusSimulation simulation, ICombatEventListener listener)
        {
            foreach (var id in affectedLastTick)
            {
                var simCombatant = simulation.GetZeusState().getCombatantByID(id);
                if (simCombatant != null)
                    UpdateValue(listener, simCombatant, 0, 0);
            }
            affectedLastTick.Clear();
        }

        private bool TickEffect(ZeusSimulation simulation, ICombatEventListener listener)
        {
            if (IsFollowingTarget)
            {
                // The area moves with the followed unit each tick. If that unit has died, the
                // method returns true without scanning, and Tick's ClearBuff then resets everyone
                // from the previous tick.
                if (IsFollowTargetAlive)
                    TargetPosition = state.GetCombatant(followTargetId).position;
                else return true;
            }
            
            // Passes the spell's own faction, where the damage spells pass Faction.Enemy(). Only
            // combatants whose tags match the lists and that have hitpoints count.
            var affectedObjects = simulation.GetZeusState().GetObjectsInRange(TargetPosition, Faction, data.RangeEllipse,
                x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);

            var affectedNow = new List<int>();
            foreach (var simCombatant in affectedObjects)
            {
                // The followed unit never buffs itself.
                if (IsFollowingTarget && simCombatant.id == followTargetId) continue;
                
                affectedNow.Add(simCombatant.id);
                // Remove returns true for ids already buffed, so those are not buffed twice.
                // Whatever remains in affectedLastTick afterwards has left the area. Example: last
                // tick {1,2}, now {2,3}: 3 is buffed, 2 is untouched, and 1 is reset below.
                var contains = affectedLastTick.Remove(simCombatant.id);
                if (!contains)
                    UpdateValue(listener, simCombatant, data.SpeedBonus, data.DamagePercent);
            }

            foreach (var id in affectedLastTick)
            {
                var simCombatant = simulation.GetZeusState().getCombatantByID(id);
                if (simCombatant != null)
                    UpdateValue(listener, simCombatant, 0, 0);
            }

            affectedLastTick = affectedNow;
            // Follow mode never counts effect ticks and ends only through the dead-target path
            // above.
            if (IsFollowingTarget) return false;

            // Example: EffectLength 3 gives effect ticks at 3, 2 and 1, and the third one returns
            // true.
            EffectTicksLeft--;
            return EffectTicksLeft <= 0;
        }

        /// <summary>
        /// Writes the values into the BoostSpell slot, so passing 0, 0 removes this spell's
        /// contribution. The listener receives the combined Value. A missing Combat or Movement
        /// component is skipped.
        /// </summary>
        private static void UpdateValue(ICombatEventListener listener, SimCombatant combatant, int speed, int damage)
        {
            if (combatant.Combat != null)
            {
                combatant.Combat.DamageBonus.UpdateBonusValue(BonusValue.BonusValueSlot.BoostSpell, damage);
                listener.OnBonusUpdated(combatant.id, BonusType.Damage, combatant.Combat.DamageBonus.Value);
                logger.DebugFormat("Buffing {0} with {1} of type {2}", combatant.id, BonusType.Damage, damage);
            }

            if (combatant.Movement != null)
            {
                combatant.Movement.SpeedBonus.UpdateBonusValue(BonusValue.BonusValueSlot.BoostSpell, speed);
                listener.OnBonusUpdated(combatant.id, BonusType.MoveSpeed, combatant.Movement.SpeedBonus.Value);
                logger.DebugFormat("Buffing {0} with {1} of type {2}", combatant.id, BonusType.MoveSpeed, speed);
            }
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
