/*
 * Simulates a lightning chain that hops from unit to unit and deals delayed damage to each victim.
 * Every SpreadPeriodTicks, Tick shows a ground effect at the current node and picks the next
 * victim: either a preset unit or the closest eligible enemy near the previous victim. It then
 * queues damage and moves currentTarget to a node sourced at that victim. Beams between victims
 * live for BeamLifetime ticks in beamSourceToLifetime, and queued damage is released by
 * TickDelayedSpells. Once spreading stops, the spell ends on the first tick that begins with no
 * beams left.
 */
using System.Collections.Generic;
using log4net;
using Dravetor.Simulation;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    internal class ChainLightningSpell : ISpell, ISpellProjectile
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ChainLightningSpell));

        public ChainLightningData spellData;

        /// <summary>
        /// Ids already struck. The closest-enemy search excludes them, so the searched hops never
        /// strike a unit twice.
        /// </summary>
        private HashSet<int> affectedUnits = new HashSet<int>();
        /// <summary>
        /// Initial value for each queued damage action. TickDelayedSpells subtracts
        /// ActionCommandQueue.TimeDeltaMillis from it every tick and runs the action once it is no
        /// longer positive.
        /// </summary>
        private const int DamageDelayTicks = 2;

        /// <summary>
        /// Node whose hop runs next. Null means spreading has stopped and only beam expiry remains.
        /// </summary>
        private LightningNode currentTarget = null;
        private int hopsDone = 0;

        /// <summary>
        /// Live beams keyed by their source unit id, so each source carries at most one beam at a
        /// time.
        /// </summary>
        private Dictionary<int, Counter> beamSourceToLifetime = new Dictionary<int, Counter>();
        private Queue<CombatLightningBeam.DelayedSpell> delayedDamage = new Queue<CombatLightningBeam.DelayedSpell>();

        public ChainLightningSpell(int id,
                                   ChainLightningData chainLightningData,
                                   Faction faction,
                                   GridVector originPosition,
                                   GridVector targetPosition,
                                   int spellId,
                                   int cost)
        {
            ID = id;
            SpellId = spellId;
            Cost = cost;
            Faction = faction;
            spellData = chainLightningData;
            OriginPosition = originPosition;
            TargetPosition = targetPosition;
            EffectArea = chainLightningData.BounceEllipse;
            //this lightning node is unit-less because we don't have a lightning beam
            //this node holds a target position, so when it gets to that node the chain will stop
            LightningNode firstNode = new LightningNode();
            firstNode.target = targetPosition;
            currentTarget = firstNode;
        }

        public ChainLightningSpell(int id,
                                   ChainLightningData chainLightningData,
                                   Faction faction,
                                   SimCombatant srcUnit,
                                   SimCombatant tgtUnit,
                                   int spellId,
                                   int cost)
        {
            ID = id;
            SpellId = spellId;
            Cost = cost;
            Faction = faction;
            spellData = chainLightningData;
            OriginPosition = srcUnit.position;
            TargetPosition = tgtUnit.position;
            EffectArea = chainLightningData.BounceEllipse;
            // A unit-to-unit cast knows both ends, so the first hop goes straight to tgtUnit and
            // draws a beam from srcUnit.
            LightningNode firstNode = new LightningNode();
            firstNode.sourceUnitId = srcUnit.id;
            firstNode.target = tgtUnit.position;
            firstNode.targetUnit = tgtUnit;
            currentTarget = firstNode;
        }

        public Faction Faction { get; private set; }
        public int ID { get; private set; }
        public int TotalTicks { get; private set; }
        /// <summary>
        /// Neither constructor sets TicksLeft, so it starts at 0 and the first Tick hops at once.
        /// After that, hops are SpreadPeriodTicks apart.
        /// </summary>
        public int TicksLeft { get; private set; }
        public GridVector OriginPosition { get; private set; }
        public GridVector TargetPosition { get; private set; }
        public float ChargeDuration { get; private set; }
        public GridVector EffectArea { get; private set; }
        public SpellProjectileType ProjectileType { get { return SpellProjectileType.ChainLightningSpell; } }

        public int SpellId
        {
            get; private set;    
        }

        public int Cost
        {
            get; private set;
        }
        
        /// <summary>
        /// Remaining ticks of one beam, plus the unit it ends at, which StopLightningBeamEffect
        /// needs.
        /// </summary>
        private class Counter
        {
            public int lifetime;
            public int targetId;

            public Counter(int lt, int ti)
            {
                lifetime = lt;
                targetId = ti;
            }
        }

        /// <summary>
        /// One pending hop. sourceUnitId -1 marks the position-only first node, and a null
        /// targetUnit means the next victim must be searched for.
        /// </summary>
        private class LightningNode
        {
            public int sourceUnitId = -1;
            public GridVector target;
            public SimCombatant targetUnit;

            public LightningNode()
            {
            }

            public bool SourceUnitIdKnown()
            {
                return sourceUnitId != -1;
            }

            public bool NextTargetKnown()
            {
                return targetUnit != null;
            }
        }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            // Beams and delayed damage advance every tick, even between hops. retVal is false only
            // when no beams existed at the start of this tick.
            bool retVal = TickExistingBeams(listener);
            TickDelayedSpells();
            TicksLeft--;

            if (TicksLeft <= 0)
            {
                if (currentTarget != null)
                {
                    GenerateVisualEffect(listener, currentTarget.target);
                    SimCombatant newTarget = null;

                    GridVector startPosition = currentTarget.target;
                    GridVector curSize = GridVector.one;

                    // With a source unit, the search centres on its current position and radius.
                    // If that unit has died, the chain stops here, and later ticks only wait for
                    // beams.
                    if (currentTarget.SourceUnitIdKnown())
                    {
                        SimCombatant oldTargetComb = simulation.GetZeusState().GetCombatant(currentTarget.sourceUnitId);
                        if (oldTargetComb == null)
                        {
                            logger.InfoFormat(
                                "The target combatant died, stop spreading the lightning.");
                            currentTarget = null;
                            return false; // lightning stops spreading if the target dies
                        }
                        startPosition = oldTargetComb.position;
                        curSize = oldTargetComb.GetCombatantData().Radius;
                    }

                    if (currentTarget.NextTargetKnown())
                    {
                        newTarget = currentTarget.targetUnit;
                    }
                    else
                    {
                        // Finds the enemy closest to startPosition inside BounceEllipse whose tags
                        // match, that has hitpoints, and that has not been hit yet.
                        newTarget = simulation.GetZeusState().GetClosestObject(simulation.GetZeusState(),
                            Faction.Enemy(), startPosition, curSize,
                            spellData.BounceEllipse,
                            (x, s) =>
                            x.GetCombatantData().Tags.Match(spellData.Whitelist, (spellData.Blacklist)) &&
                            x.Hitpoints != null && !affectedUnits.Contains(x.id));
                    }

                    // MaxHops caps the victims. With MaxHops 3, the fourth attempt ends the chain
                    // even if a target exists.
                    if (newTarget != null && hopsDone < spellData.MaxHops)
                    {
                        logger.InfoFormat("damaging unit {0}", newTarget.id);
                        DealDelayedDamage(simulation, listener, newTarget.id);
                        affectedUnits.Add(newTarget.id);

                        if (currentTarget.SourceUnitIdKnown()) // on the first hop source is special, it is the origin
                        {
                            listener.ShowLightningBeamEffect(currentTarget.sourceUnitId, newTarget.id);
                            // The beam expires after BeamLifetime ticks, counted by
                            // TickExistingBeams.
                            beamSourceToLifetime.Add(currentTarget.sourceUnitId, new Counter(spellData.BeamLifetime, newTarget.id));
                        }
                        // The next node starts at this victim with no preset target, so the
                        // following hop searches around it.
                        currentTarget = new LightningNode();

                        currentTarget.sourceUnitId = newTarget.id;
                        currentTarget.target = newTarget.position;

                        hopsDone++;
                    }
                    else
                    {
                        currentTarget = null;
                        logger.InfoFormat("No more targets found or max hops reached, stop spreading the lightning.");
                    }
                }
                else
                {
                    // True only when the tick began with no beams. Beams removed this tick
                    // therefore end the spell one tick later.
                    bool retValResult = !retVal;
                    if (retValResult)
                    {
                        logger.InfoFormat(
                            "All the chain lightning beams died out, destroying the spell");
                    }
                    return retValResult; // when all the lighting beams die, the spell is over
                }

                // The period restarts only after a hop attempt that did not return early.
                TicksLeft = spellData.SpreadPeriodTicks;
            }

            return false;
        }

        /// <summary>
        /// Decrements every beam and stops those that reach zero. It returns false only if the map
        /// was empty on entry, even when this call removes every beam. Example: a beam with
        /// lifetime 1 is stopped on the next tick, and the call after that returns false.
        /// </summary>
        private bool TickExistingBeams(ICombatEventListener listener)
        {
            if (beamSourceToLifetime.Count == 0)
                return false;

            // Expired ids are collected first because the dictionary cannot be changed while its
            // keys are enumerated.
            List<int> ids = new List<int>();
            foreach (var sourceId in beamSourceToLifetime.Keys)
            {
                Counter c = beamSourceToLifetime[sourceId];

                if (--c.lifetime <= 0)
                {
                    ids.Add(sourceId);
                }
            }

            if (ids.Count > 0)
            {
                logger.InfoFormat("Stopping {0} beams", ids.Count);
            }
            
            foreach (int sourceId in ids)
            {
                listener.StopLightningBeamEffect(sourceId, beamSourceToLifetime[sourceId].targetId);
                beamSourceToLifetime.Remove(sourceId);
            }

            return true;
        }

        private void GenerateVisualEffect(ICombatEventListener listener, GridVector position)
        {
            listener.OnTargetedSpellApplied(ID);
            listener.ShowGroundEffect(ID, Faction, position, spellData.BounceEllipse, spellData.SpreadPeriodTicks, SpellId, 0);
        }

        public override string ToString()
        {
            return GetType().Name;
        }

        private void DealDelayedDamage(ZeusSimulation simulation, ICombatEventListener listener, int victimId)
        {
            // The victim is looked up when the action runs, so a unit that died meanwhile takes no
            // damage.
            System.Action f = () =>
            {
                SimCombatant cmb = simulation.GetZeusState().GetCombatant(victimId);
                if (cmb != null)
                    cmb.Hitpoints.TakeDamage(simulation.GetZeusState(), listener, spellData.LandingDamage);
            };

            delayedDamage.Enqueue(new CombatLightningBeam.DelayedSpell(DamageDelayTicks, f));
        }

        private void TickDelayedSpells()
        {
            // Pending actions are moved back into a fresh queue in their original order. Actions
            // that fired are dropped.
            List<CombatLightningBeam.DelayedSpell> remainingSpells = new List<CombatLightningBeam.DelayedSpell>();
            while (delayedDamage.Count > 0)
            {
                var ds = delayedDamage.Dequeue();
                ds.timeTillLaunchMs -= ActionCommandQueue.TimeDeltaMillis;

                if (ds.timeTillLaunchMs > 0)
                {
                    remainingSpells.Add(ds);
                    continue;
                }

                ds.castSpellAction();
            }
            
            delayedDamage = new Queue<CombatLightningBeam.DelayedSpell>(remainingSpells);
        }
    }
}
