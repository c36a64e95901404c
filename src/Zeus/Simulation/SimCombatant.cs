/*
 * Builds a battlefield combatant from components chosen by the type fields of its per-level data.
 * The constructor checks each type field in data[level], creates the matching component, and
 * registers the tickable ones in TickableComponents. Tick then runs them in that registration
 * order on every simulation step. Some data entries do not create a component and instead make an
 * immediate call on the simulation, such as casting a spell aura or a spell on spawn. SimTower and
 * SimTroop build on this class and override Tick, targetability and data access.
 */
using System.Collections.Generic;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation.Components.Collision;

namespace Zeus.Simulation
{
    public class SimCombatant : Collision.ICollisionEntity
    {
        public int id;
        public GridVector position;
        public GridVector positionOffset;
        public Faction faction;
        public int level;

        public SyncCombat SyncCombat;
        public IHitpoints Hitpoints;
        public IDeathAction DeathAction;
        public ITargeting Targeting;
        public IMovement Movement;
        public ICombat Combat;
        public ICounter Counter;
        public IBonus Bonus;
        public FreezeAura FreezeAura;
        public PounceComponent Pounce;
        public CreateCardCurrency CreateCardCurrency;
        /// <summary>
        /// Being readonly, this can be set only in the constructor. It stays null unless the level
        /// data names SpawnTroopComponent.
        /// </summary>
        public readonly SpawnTroopComponent SpawnTroopComponent;
        public BackTowerRules BackTowerRules;
        public TowerUpgradeContainer UpgradeContainer;

        /// <summary>
        /// The tick order follows the order in which components are registered below: SyncCombat,
        /// bonus, hitpoints, targeting, movement, counter, card currency, freeze aura, spawn troop,
        /// combat, upgrade container, then pounce.
        /// </summary>
        private readonly List<ITickable> TickableComponents = new List<ITickable>();

        private CombatantData Data;

        /// <summary>
        /// Starts out true and changes only through SetTargetable. Subclasses may add further
        /// conditions in IsTargetable.
        /// </summary>
        private bool isTargetable = true;
        /// <summary>
        /// The tag set that IsStructure matches against this combatant's data tags.
        /// </summary>
        private readonly TagSet StructuresSet = new TagSet("tower");

        public System.Action DeferredAction
        {
            get;
            set;
        }

        public SimCombatant(ZeusSimulation simulation, CombatantData data, int level, Faction faction, int id, GridVector initialPosition)
        {
            this.faction = faction;
            this.id = id;
            // SyncCombat and Collision are created even when there is no level data, so SyncCombat
            // is always the first component to tick.
            SyncCombat = new SyncCombat(this);
            TickableComponents.Add(SyncCombat);

            this.level = level;
            this.position = initialPosition;
            this.Collision = new Components.Collision.CollisionComponent(this, data);
            Data = data;

            // Without level data, every other component field stays null. The movement helpers
            // below check for null before using Movement.
            if (data.LevelData != null)
            {
                // For each category, at most one branch can match. A type that is not listed here
                // leaves that component null.
                if (data[level].DeathAction == typeof(FixedDeathDamage))
                {
                    this.DeathAction = new FixedDeathDamage(data[level].FixedDeathAction, this);
                }
                else if (data[level].DeathAction == typeof(AOEDeathDamage))
                {
                    this.DeathAction = new AOEDeathDamage(this, data[level].AOEDeathDamage, data[level].DeathBlast, simulation);
                }
                else if (data[level].DeathAction == typeof(DeathActionSpawnTroop))
                {
                    this.DeathAction = new DeathActionSpawnTroop(simulation, this, data[level].DeathActionSpawnTroop);
                }

                // Only ChargeBonus adds itself to this list. The list reaches a component only
                // through the Hitpoints constructor, which is why the bonus has to be built first.
                // HitpointsDecaying is built without the list.
                List<IDamageListener> listeners = new List<IDamageListener>();
                if (data[level].Bonus == typeof(ChargeBonus))
                {
                    ChargeBonus bonus = new ChargeBonus(this, data[level].ChargeBonusData);
                    listeners.Add(bonus);
                    this.Bonus = bonus;
                    TickableComponents.Add(this.Bonus);
                }

                if (data[level].Hitpoints == typeof(Zeus.Simulation.Hitpoints))
                {
                    this.Hitpoints = new Zeus.Simulation.Hitpoints(this, data[level].HitpointsData, listeners);
                    TickableComponents.Add(this.Hitpoints);
                }
                else if (data[level].Hitpoints == typeof(HitpointsDecaying))
                {
                    this.Hitpoints = new HitpointsDecaying(this, data[level].HitpointsDecayingData);
                    TickableComponents.Add(this.Hitpoints);
                }

                if (data[level].Targeting == typeof(Targeting))
                {
                    this.Targeting = new Targeting(this, data.Radius, data[level].TargetingData);
                    TickableComponents.Add(this.Targeting);
                }

                if (data[level].Movement == typeof(NavMapMovement))
                {
                    this.Movement = new NavMapMovement(this, data[level].NavMapMovementData);
                    TickableComponents.Add(this.Movement);
                }

                if (data[level].Counter == typeof(DeathCounter))
                {
                    this.Counter = new DeathCounter(this, data[level].DeathCounterData);
                    TickableComponents.Add(this.Counter);
                }

                if (data[level].CreateCardCurrency == typeof(CreateCardCurrency))
                {
                    this.CreateCardCurrency = new CreateCardCurrency(this, data[level].CreateCardCurrencyData);
                    TickableComponents.Add(this.CreateCardCurrency);
                }

                if (data[level].Aura == typeof(FreezeAura))
                {
                    this.FreezeAura = new FreezeAura(this, data[level].FreezeAuraData);
                    TickableComponents.Add(this.FreezeAura);
                }

                if (data[level].SpawnTroopComponent == typeof(SpawnTroopComponent))
                {
                    this.SpawnTroopComponent = new SpawnTroopComponent(this, data[level].SpawnTroopComponentData);
                    TickableComponents.Add(this.SpawnTroopComponent);
                }

                if (data[level].SpellAuraComponent == typeof(SpellAura))
                {
                    // No component is stored for this. The aura is cast once through the
                    // simulation, tagged with this combatant's faction and id.
                    simulation.CastSpellAura(faction, data[level].SpellAuraComponentData.SpellId, data[level].SpellAuraComponentData.SpellLevel, id);
                }

                if (data[level].CastOnSpawnComponent == typeof(CastOnSpawn))
                {
                    // The spell is cast once at the spawn position. Nothing is registered for
                    // later ticks.
                    simulation.CastSpell(faction, data[level].CastOnSpawnComponentData.SpellId, data[level].CastOnSpawnComponentData.SpellLevel, position, 0);
                }

                // Runs before Pounce is created, so combat and the upgrade container tick before
                // Pounce does.
                InitCombat(data, level, simulation);

                if (data[level].PounceComponent == typeof(PounceComponent))
                {
                    this.Pounce = new PounceComponent(this, data[level].PounceComponentData, data.Radius);
                    TickableComponents.Add(this.Pounce);
                }
            }
        }

        public Zeus.Simulation.Components.Collision.CollisionComponent Collision
        {
            get;
            private set;
        }

        public virtual bool IsStillBeingSpawned
        {
            get
            {
                return false;
            }
        }

        public float Mass
        {
            get
            {
                // Mass doubles while the combatant is still spawning. For example, a collision
                // mass of 5 becomes 10. The base class always returns false for
                // IsStillBeingSpawned, so only an override such as SimTroop's can cause this.
                return this.Collision.Mass * (this.IsStillBeingSpawned ? 2 : 1);
            }
        }

        public Faction Faction
        {
            get
            {
                return this.faction;
            }
        }

        /// <summary>
        /// Path ids 0 and 1 map to the two upgrade slots of the current level. Any other id returns
        /// null.
        /// </summary>
        public TowerUpgrade GetUpgrade(int pathId)
        {
            switch (pathId)
            {
                case 0:
                    return Data[level].Upgrade0;
                case 1:
                    return Data[level].Upgrade1;
                default:
                    return null;
            }
        }

        public virtual CombatantData GetCombatantData()
        {
            return this.Data;
        }

        public virtual bool IsTargetable(ZeusGameState state)
        {
            return isTargetable;
        }

        /// <summary>
        /// If no combat type matches, Combat stays null and is not registered. The upgrade
        /// container is always created and registered after combat, using both upgrade slots.
        /// </summary>
        private void InitCombat(CombatantData data, int level, ZeusSimulation simulation)
        {
            if (data[level].Combat == typeof(CombatLaunchMissile))
            {
                this.Combat = new CombatLaunchMissile(data[level].CombatMissileData, this, simulation, data[level].RangedBlast, data[level].RecoilBlast);
            }
            else if (data[level].Combat == typeof(MeleeCombat))
            {
                this.Combat = new MeleeCombat(this, data[level].MeleeCombatData, data);
            }
            else if (data[level].Combat == typeof(MeleeAoeCombat))
            {
                this.Combat = new MeleeAoeCombat(this, data[level].MeleeAoeCombatData, data, data[level].MeleeBlast, simulation);
            }
            else if (data[level].Combat == typeof(CombatChargeBeam))
            {
                this.Combat = new CombatChargeBeam(this, data[level].CombatChargeBeamData);
            }
            else if (data[level].Combat == typeof(CombatDrainBeam))
            {
                this.Combat = new CombatDrainBeam(this, data[level].CombatDrainBeamData);
            }
            else if (data[level].Combat == typeof(CombatLightningBeam))
            {
                this.Combat = new CombatLightningBeam(simulation, this, data[level].CombatLightningBeamData);
            }

            UpgradeContainer = new TowerUpgradeContainer(this, new TowerUpgrade[] { data[level].Upgrade0, data[level].Upgrade1 });

            if (Combat != null)
            {
                TickableComponents.Add(Combat);
            }

            TickableComponents.Add(UpgradeContainer);
        }

        public override string ToString()
        {
            return string.Format("{{id: {0}; position: {1}; playerId: {2}; currentHealth: {3}}}", id, position, faction, Hitpoints.GetCurrentHealth());
        }

        /// <summary>
        /// Subclasses can skip or delay this call to hold back every component at once.
        /// </summary>
        public virtual void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            foreach (ITickable tickable in TickableComponents)
            {
                tickable.Tick(state, listener);
            }
        }

        public void SetTargetable(bool targetable)
        {
            this.isTargetable = targetable;
        }

        /// <summary>
        /// Does nothing when the combatant has no Movement component.
        /// </summary>
        public void MoveFromExternalSource(GridVector displacement)
        {
            if (Movement != null)
            {
                Movement.MoveFromExternalSource(displacement);
            }
        }

        /// <summary>
        /// Also does nothing when there is no Movement component.
        /// </summary>
        public void ResolveFullSpeedAfterImmovableCollision()
        {
            if (Movement != null)
            {
                Movement.ResolveFullSpeedAfterImmovableCollision();
            }
        }

        public GridVector GetSimPosition()
        {
            return position;
        }

        /// <summary>
        /// A combatant without Movement reports a zero direction.
        /// </summary>
        public GridVector GetMovementDirection()
        {
            if (Movement != null)
            {
                return Movement.GetMovementDirection();
            }
            return GridVector.zero;
        }

        /// <summary>
        /// BackTowerRules is assigned by SimTower, so any combatant without it never counts as an
        /// inactive back tower.
        /// </summary>
        public bool IsInactiveBackTower()
        {
            if (this.BackTowerRules == null)
            {
                return false;
            }
            return !this.BackTowerRules.IsActive(true);
        }

        /// <summary>
        /// A combatant counts as a structure when its data tags match the "tower" tag set.
        /// </summary>
        public bool IsStructure()
        {
            return Data.Tags.Match(StructuresSet);
        }

        /// <summary>
        /// UpgradeContainer exists only after InitCombat has run, which happens only when the
        /// combatant has level data.
        /// </summary>
        public int ApplyUpgrade(ICombatEventListener listener, int id)
        {
            return UpgradeContainer.ApplyUpgrade(listener, id);
        }

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
