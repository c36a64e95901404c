/*
 * Per-level data for a combatant, derived from JsonData, naming which component implementations it
 * uses and the settings for each. Properties are grouped by the first attribute argument. A
 * System.Type property marked ShowComponent stands for the group's implementation, and each
 * ShowComponentData property is tied through its typeof argument to one concrete class. Blast and
 * tower-upgrade entries have data but no type property.
 */
using Zeus.Simulation.Collision;
using Zeus.Gameplay;

namespace Zeus.Simulation
{
    public class CombatantLevelData : JsonData
    {
        public CombatantLevelData() { }

        /// <summary>
        /// Both hitpoints data entries use the key "hitpointsData"; one is tied to
        /// HitpointsDecaying, the other to Hitpoints.
        /// </summary>
        [ShowComponentData("Hitpoints", "hitpointsData", typeof(HitpointsDecaying))]
        public HitpointsDecayingData HitpointsDecayingData { get; protected set; }

        [ShowComponentData("Hitpoints", "hitpointsData", typeof(Hitpoints))]
        public HitpointsData HitpointsData { get; protected set; }
        
        /// <summary>
        /// Combatants with no Hitpoints component are skipped by AOEDeathDamage and are removed by
        /// CombatResolver only through a finished counter.
        /// </summary>
        [ShowComponent(typeof(IHitpoints), "hitpoints", description:"Hitpoints component for this Unit")]
        public System.Type Hitpoints { get; protected set; }

        
        /// <summary>
        /// The Combat group holds one data entry per attack implementation, paired with the Combat
        /// type property below.
        /// </summary>
        [ShowComponentData("Combat", "missileData", typeof(CombatLaunchMissile), "This Unit's ranged attack")]
        public MissileData CombatMissileData { get; protected set; }
        
        [ShowComponentData("Combat", "meleeData", typeof(MeleeCombat), "This Unit's melee attack")]
        public MeleeCombatData MeleeCombatData { get; protected set; }

        /// <summary>
        /// Shares the key "meleeData" with MeleeCombatData but uses a different data type and is
        /// tied to MeleeAoeCombat.
        /// </summary>
        [ShowComponentData("Combat", "meleeData", typeof(MeleeAoeCombat), "This Unit's melee AOE attack")]
        public MeleeAoeCombatData MeleeAoeCombatData { get; protected set; }
        
        [ShowComponentData("Combat", "chargeBeamData", typeof(CombatChargeBeam), "This Unit's charge beam data")]
        public CombatChargeBeamData CombatChargeBeamData { get; protected set; }
        
        [ShowComponentData("Combat", "drainBeamData", typeof(CombatDrainBeam), "This Unit's drain beam data")]
        public CombatDrainBeamData CombatDrainBeamData { get; protected set; }
        
        [ShowComponentData("Combat", "combatLightningBeamData", typeof(CombatLightningBeam), "This Unit's combat lightning data")]
        public CombatLightningBeamData CombatLightningBeamData { get; protected set; }

        [ShowComponent(typeof(ICombat), "combat", description:"The type of attack this unit uses")]
        public System.Type Combat { get; protected set; }

        [ShowComponentData("Aura", "freezeAuraData", typeof(FreezeAura), "This Unity's frosty appearance data")]
        public FreezeAuraData FreezeAuraData { get; protected set; }

        /// <summary>
        /// Unlike most type properties, this one names the concrete FreezeAura class rather than an
        /// interface.
        /// </summary>
        [ShowComponent(typeof(FreezeAura), "aura", description: "This unit's aura attack")]
        public System.Type Aura { get; protected set; }

        /// <summary>
        /// Read by ChargeBonus: TimeUntilCharge is in milliseconds of out-of-combat time;
        /// SpeedBonus and DamageModifierBonus go into the ChargeBonus slots; InterruptionDamage and
        /// Interruptible control cancelling.
        /// </summary>
        [ShowComponentData("Bonus", "chargeBonusData", typeof(ChargeBonus))]
        public ChargeBonusData ChargeBonusData { get; protected set; }

        [ShowComponent(typeof(IBonus), "bonus", description:"Any timed or passive bonuses")]
        public System.Type Bonus { get; protected set; }

        [ShowComponentData("Targeting", "targetingData", typeof(Targeting))]
        public TargetingData TargetingData { get; protected set; }

        [ShowComponent(typeof(ITargeting), "targeting", description:"Basic Targeting component")]
        public System.Type Targeting { get; protected set; }
        
        [ShowComponentData("Movement", "navMapMovementData", typeof(NavMapMovement))]
        public MovementData NavMapMovementData { get; protected set; }
        
        [ShowComponent(typeof(IMovement), "movement", description:"What Kind of Movement this unit should use")]
        public System.Type Movement { get; protected set; }

        /// <summary>
        /// CombatResolver removes a unit whose counter is done, even if it still has hitpoints, and
        /// reports it as a DeathCounter death.
        /// </summary>
        [ShowComponentData("Counter", "deathCounterData", typeof(DeathCounter))]
        public DeathCounterData DeathCounterData { get; protected set; }

        [ShowComponent(typeof(ICounter), "counter", description:"Should this unit have a counter?")]
        public System.Type Counter { get; protected set; }
        
        /// <summary>
        /// The death-action properties have public setters, unlike the rest of this class.
        /// DeathActionSpawnTroop reads TroopId and Amount from this entry.
        /// </summary>
        [ShowComponentData("DeathAction", "deathActionSpawnTroop", typeof(DeathActionSpawnTroop))]
        public DeathActionSpawnTroopData DeathActionSpawnTroop { get; set; }

        /// <summary>
        /// AOEDeathDamage reads RangeEllipse, Whitelist, Blacklist, Damage and DamageStructures
        /// from this entry.
        /// </summary>
        [ShowComponentData("DeathAction", "aoeDeathDamage", typeof(AOEDeathDamage))]
        public AOEDeathDamageData AOEDeathDamage { get; set; }

        /// <summary>
        /// The property name differs from its key "fixedDeathDamage". FixedDeathDamage reads
        /// DamageToPlayer from it.
        /// </summary>
        [ShowComponentData("DeathAction", "fixedDeathDamage", typeof(FixedDeathDamage))]
        public FixedDeathDamageData FixedDeathAction { get; set; }

        [ShowComponent(typeof(IDeathAction), "action", description:"The action performed when this troop dies")]
        public System.Type DeathAction { get; set; }


        [ShowComponentData("CreateCardCurrency", "createCardCurrencyData", typeof(CreateCardCurrency))]
        public CreateCardCurrencyData CreateCardCurrencyData { get; protected set; }
        
        /// <summary>
        /// The type properties for card currency, troop spawning, spell aura, cast on spawn and
        /// pounce all name concrete classes.
        /// </summary>
        [ShowComponent(typeof(CreateCardCurrency), "createCardCurrency", description:"Creates Elixir as long as this unit is alive")]
        public System.Type CreateCardCurrency { get; protected set; } 

        [ShowComponentData("SpawnTroopComponent", "spawnTroopComponentData", typeof(SpawnTroopComponent))]
        public SpawnTroopComponentData SpawnTroopComponentData { get; protected set; }
        
        [ShowComponent(typeof(SpawnTroopComponent), "spawnTroopComponent", description:"Spawns troops at a set period.")]
        public System.Type SpawnTroopComponent { get; protected set; } 

        [ShowComponentData("SpellAuraComponent", "spellAuraComponentData", typeof(SpellAura))]
        public SpellAuraData SpellAuraComponentData { get; protected set; }
        
        /// <summary>
        /// Its description argument is an empty string, as it is for CastOnSpawnComponent.
        /// </summary>
        [ShowComponent(typeof(SpellAura), "spellAuraComponent", description:"")]
        public System.Type SpellAuraComponent { get; protected set; }

        [ShowComponentData("CastOnSpawnComponent", "castOnSpawnComponentData", typeof(CastOnSpawn))]
        public CastOnSpawnData CastOnSpawnComponentData { get; protected set; }
        
        [ShowComponent(typeof(CastOnSpawn), "castOnSpawnComponent", description:"")]
        public System.Type CastOnSpawnComponent { get; protected set; }
        
        
        /// <summary>
        /// All four blast entries use SimpleBlastData tied to SimpleBlast and have no matching type
        /// property.
        /// </summary>
        [ShowComponentData("DeathBlast", "deathBlastData", typeof(SimpleBlast))]
        public SimpleBlastData DeathBlast { get; protected set; }
        
        [ShowComponentData("RangedBlast", "rangedBlastData", typeof(SimpleBlast))]
        public SimpleBlastData RangedBlast { get; protected set; }
        
        [ShowComponentData("MeleeBlast", "meleeBlastData", typeof(SimpleBlast))]
        public SimpleBlastData MeleeBlast { get; protected set; }

        [ShowComponentData("RecoilBlast", "recoilBlastData", typeof(SimpleBlast))]
        public SimpleBlastData RecoilBlast { get; protected set; }
        
        /// <summary>
        /// The upgrade entries use TowerUpgrade both as the property type and as the attribute's
        /// component type.
        /// </summary>
        [ShowComponentData("Upgrade0", "upgrade0", typeof(TowerUpgrade))]
        public TowerUpgrade Upgrade0 { get; protected set; }

        [ShowComponentData("Upgrade1", "upgrade1", typeof(TowerUpgrade))]
        public TowerUpgrade Upgrade1 { get; protected set; }

        [ShowComponentData("PounceComponent", "pounceComponentData", typeof(PounceComponent))]
        public PounceComponentData PounceComponentData { get; protected set; }

        [ShowComponent(typeof(PounceComponent), "pounceComponent", description:"Pounce.")]
        public System.Type PounceComponent { get; protected set; }
    }
}
