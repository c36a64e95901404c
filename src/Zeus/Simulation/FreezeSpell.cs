/*
 * Freezes enemies in an area within a single tick. Tick gathers matching enemies around
 * TargetPosition, halts each targetable one's components for TicksFrozen ticks, and notifies the
 * listener. It always returns true, so the spell ends after one tick. TotalTicks, TicksLeft and
 * ChargeDuration are never assigned.
 */
using Dravetor.Simulation;
using System.Linq;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class FreezeSpell : ISpell, ISpellProjectile
    {
        public FreezeSpellData spellData;
        public FreezeSpell(int id, FreezeSpellData freezeSpellData, Faction faction, GridVector originPosition, GridVector targetPosition, int spellId, int cost)
        {
            ID = id;
            SpellId = spellId;
            Cost = cost;
            Faction = faction;
            spellData = freezeSpellData;
            OriginPosition = originPosition;
            TargetPosition = targetPosition;
            EffectArea = freezeSpellData.RangeEllipse;
        }

        public int ID { get; private set; }
        public Faction Faction { get; private set; }
        public GridVector OriginPosition { get; private set; }
        public GridVector TargetPosition { get; private set; }
        public GridVector EffectArea { get; private set; }
        public float ChargeDuration { get; private set; }
        public int TotalTicks { get; private set; }
        public int TicksLeft { get; private set; }
        public int SpellId { get; private set; }
        public int Cost { get; private set; }

        public SpellProjectileType ProjectileType
        {
            get
            {
                return SpellProjectileType.FreezeSpell;
            }
        }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            var state = simulation.GetZeusState();
            var targets = state.GetObjectsInRange(TargetPosition, Faction.Enemy(), spellData.RangeEllipse,
                                                  x => ((x.GetCombatantData().Tags.Match(spellData.Whitelist,
                                                                                         spellData.BlackList) &&
                                                      x.Hitpoints != null)));
            foreach (var target in targets)
            {
                // Untargetable units are not frozen but stay in targets, so their ids still reach
                // ShowFreezeSpell.
                if (!target.IsTargetable(state)) continue;
                
                // Each component is optional, and only the ones present are halted for the same
                // duration.
                if (target.Combat != null)
                    target.Combat.StopForTicks(spellData.TicksFrozen);
                
                if (target.Movement != null)
                    target.Movement.StopForTicks(spellData.TicksFrozen);
                
                if (target.FreezeAura != null)
                    target.FreezeAura.StopForTicks(spellData.TicksFrozen);
                
                if (target.Bonus != null)
                    target.Bonus.StopForTicks(spellData.TicksFrozen);
                
                if (target.SpawnTroopComponent != null)
                    target.SpawnTroopComponent.StopForTicks(spellData.TicksFrozen);
            }

            // With no listener, the freeze still applies and only the notifications are skipped.
            if (listener != null)
            {
                listener.ShowGroundEffect(ID, Faction, TargetPosition, spellData.RangeEllipse, spellData.TicksFrozen, SpellId, Cost);
                var idArr = targets.Select(x => x.id).ToArray();
                listener.ShowFreezeSpell(idArr, OriginPosition, TargetPosition, spellData.TicksFrozen, spellData.RangeEllipse);
                listener.OnTargetedSpellApplied(ID);
            }
            return true;
        }
    }
}
