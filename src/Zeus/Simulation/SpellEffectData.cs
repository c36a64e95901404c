/*
 * Holds the settings read from data for each kind of spell effect and for components that cast
 * spells. Most classes pair a range ellipse with timing values in ticks or milliseconds, damage or
 * healing amounts, and a whitelist and blacklist of tags for victims. SpellLevelData in SpellData
 * holds one of these per spell class, and SpellData.GetRangeForLevel reads their ellipses.
 * CastOnSpawnData, SpellAuraData and CombatLightningBeamData name another spell by id and level
 * instead of holding effect values.
 */
using System;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    /// <summary>
    /// Settings for a thrown boomerang: its effect ellipse, summon and catch lengths, flight speed,
    /// damage to troops and to structures, victim tags, and the throw and catch animation names,
    /// defaulting to Ability_Throw and Ability_Catch.
    /// </summary>
    public class BoomerangSpellData : JsonData
    {
        #region Properties
        
        /// <summary>
        /// Defaults to 20 by 20, smaller than the 100 by 100 most spell ellipses here default to;
        /// GetRangeForLevel returns it for BoomerangSpell.
        /// </summary>
        [ShowUnityProperty("rangeEllipse", "20,20", "Effect radius of this spell")]
        public GridVector RangeEllipse { get; set; }
        
        /// <summary>
        /// SummonLength and CatchLength are floats here, while BuffSpellData and HealSpellData keep
        /// SummonLength as whole ticks.
        /// </summary>
        [ShowUnityProperty("summonLength", 0, "SummonMillis")]
        public float SummonLength { get; protected set; }
        
        [ShowUnityProperty("catchLength", 0, "CatchMillis")]
        public float CatchLength { get; protected set; }

        [ShowUnityProperty("missileSpeed", 0, "How fast the boomerang flies")]
        public int MissileSpeed { get; protected set; }
        
        [ShowUnityProperty("damage", 0, "Damage done added to Troops")]
        public int Damage { get; protected set; }
        
        [ShowUnityProperty("damageStructures", 0, "Damage done to structures")]
        public int DamageStructures { get; protected set; }
        
        [ShowUnityProperty("filterTags", "", "Only damage units with at least on of these tags")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "Never damage units with at least on of these tags")]
        public TagSet Blacklist { get; protected set; }
        
        [ShowUnityProperty("throwAnimation", "Ability_Throw", "Play this animation for throwing")]
        public string AnimationThrow { get; protected set; }
        
        [ShowUnityProperty("catchAnimation", "Ability_Catch", "Play this atnimation for catching")]
        public string AnimationCatch { get; protected set; }
        #endregion
        #region Constructors

        public BoomerangSpellData()
        {}
        #endregion
    } 
    
    /// <summary>
    /// Settings for a buff: an ellipse of affected units, a damage percent and a speed bonus,
    /// summon and effect lengths in ticks, a ground visual and victim tags.
    /// </summary>
    public class BuffSpellData : JsonData
    {
        #region Properties

        [ShowUnityProperty("rangeEllipse", "100,100", "How range of the effect")]
        public GridVector RangeEllipse { get; set; }
        
        [ShowUnityProperty("damagePercent", 0)]
        public int DamagePercent { get; protected set; }
        
        [ShowUnityProperty("speedBonus", 0)]
        public int SpeedBonus { get; protected set; }
        
        [ShowUnityProperty("summonLength", 0, "SummonTicks")]
        public int SummonLength { get; protected set; }
        
        [ShowUnityProperty("effectLength", 0, "How many ticks the effect is active")]
        public int EffectLength { get; protected set; }
        
        [ShowUnityProperty("effectVisual", "None", "Which Visual to use for the ground effect")]
        public GroundEffectType EffectVisual { get; protected set; }
        
        [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags will be hit")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags will be hit")]
        public TagSet Blacklist { get; protected set; }
        #endregion
        #region Constructors

        public BuffSpellData()
        {}
        #endregion
    }

    /// <summary>
    /// Names a spell by id and level to cast on spawn; both default to 0. SpellAuraData has the
    /// same two fields.
    /// </summary>
    public class CastOnSpawnData : JsonData
    {
        #region Properties

        [ShowUnityProperty("spellId", "0")]
        public int SpellId { get; protected set; }

        [ShowUnityProperty("spellLevel", "0")]
        public int SpellLevel { get; protected set; }

        #endregion
        #region Constructors

        public CastOnSpawnData()
        {}

        #endregion    
    }
    
    /// <summary>
    /// Settings for lightning that lands on one unit and spreads: landing damage, a bounce ellipse
    /// for how far each hop reaches, a spread period and a beam lifetime in ticks, a cap on hops,
    /// and victim tags.
    /// </summary>
    public class ChainLightningData : JsonData
    {
        #region Properties

        [ShowUnityProperty("landingDamage", "0", "")]
        public int LandingDamage { get; set; }

        /// <summary>
        /// GetRangeForLevel returns this ellipse as the range of a ChainLightningSpell level.
        /// </summary>
        [ShowUnityProperty("bounceEllipse", "100,100", "how far the lightning can bounce")]
        public GridVector BounceEllipse { get; set; }
        
        [ShowUnityProperty("spreadPeriodTicks", 0, "period with which the lightning spreads to nearby units")]
        public int SpreadPeriodTicks { get; protected set; }
        
        [ShowUnityProperty("beamLifetime", 0, "How fast the existing beams die out")]
        public int BeamLifetime { get; protected set; }
        
        /// <summary>
        /// Defaults to 0; the spread period, beam lifetime and hop cap all take numeric defaults
        /// rather than text.
        /// </summary>
        [ShowUnityProperty("maxHops", 0, "To how many maximum targets the spell can spread")]
        public int MaxHops { get; protected set; }
        
        [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags will be hit")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "Only units with at least one of these tags will be hit")]
        public TagSet Blacklist { get; protected set; }

        #endregion
        #region Constructors

        public ChainLightningData()
        {}

        #endregion
    }
    
    /// <summary>
    /// Timing for an attack that casts chain lightning: animation and launch times plus the id and
    /// level of the spell to cast, all defaulting to 0. The spell's own values are kept in its
    /// spell data, not here.
    /// </summary>
    public class CombatLightningBeamData : JsonData
    {
        #region Properties
        
        [ShowUnityProperty("timeTillAnimation", 0, "")]
        public int TimeTillAnimation { get; protected set; }

        [ShowUnityProperty("timeTillLaunch", 0, "")]
        public int TimeTillLaunch { get; protected set; }
        
        [ShowUnityProperty("spellId", 0, "Spell id for the chain lightning")]
        public int SpellId { get; protected set; }
        
        [ShowUnityProperty("spellLvl", 0, "Spell level for the chain lightning")]
        public int SpellLvl { get; protected set; }

        #endregion
        #region Constructors

        public CombatLightningBeamData()
        {}

        #endregion
    }
    
    /// <summary>
    /// Settings for a flame attack: an effect ellipse of 50 by 40 and a wider total damage area of
    /// 400 by 100 by default, a charge duration as a float, flight speed, damage to troops and to
    /// structures, and victim tags.
    /// </summary>
    public class DragonFlameSpellData : JsonData
    {
        #region Properties
        
        [ShowUnityProperty("rangeEllipse", "50,40", "Effect ellipse of this spell")]
        public GridVector RangeEllipse { get; set; }
        
        [ShowUnityProperty("damageArea", "400,100", "Total damage area of this spell")]
        public GridVector DamageArea { get; set; }

        [ShowUnityProperty("chargeDuration", 0, "SummonMillis")]
        public float ChargeDuration { get; protected set; }

        [ShowUnityProperty("projectileSpeed", 0, "How fast the dragon flies")]
        public int MissileSpeed { get; protected set; }
        
        [ShowUnityProperty("damage", 0, "Damage done added to Troops")]
        public int Damage { get; protected set; }
        
        [ShowUnityProperty("damageStructures", 0, "Damage done to structures")]
        public int DamageStructures { get; protected set; }
        
        [ShowUnityProperty("filterTags", "", "Only damage units with at least on of these tags")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "Never damage units with at least on of these tags")]
        public TagSet Blacklist { get; protected set; }
        #endregion
        #region Constructors

        public DragonFlameSpellData()
        {}

        #endregion
    }

    /// <summary>
    /// Settings for arrows that leave a damaging ground effect: projectile speed, range ellipse,
    /// charge length, effect length and frequency in ticks, per-tick damage to troops and
    /// structures, a visual and victim tags.
    /// </summary>
    public class FireArrowsSpellData : JsonData
    {
        #region Properties

        [ShowUnityProperty("projectileSpeed")]
        public float ProjectileSpeed { get; protected set; }

        [ShowUnityProperty("rangeEllipse", "100,100", "Range of the effect")]
        public GridVector RangeEllipse { get; set; }

        /// <summary>
        /// The default 2.1 is a fractional value, so this is a float while the tick counts below
        /// are integers.
        /// </summary>
        [ShowUnityProperty("chargeLength", 2.1, "Time of animation")]
        public float ChargeLength { get; protected set; }

        [ShowUnityProperty("effectLength", 0, "How many ticks the effect is active")]
        public int EffectLength { get; protected set; }
        
        [ShowUnityProperty("effectFrequency", 0, "Do effect every x ticks")]
        public int EffectFrequency { get; protected set; }

        [ShowUnityProperty("effectVisual", "None", "Which Visual to use for the ground effect")]
        public GroundEffectType EffectVisual { get; protected set; }
        
        [ShowUnityProperty("effectDamage", 0, "The amount of Damage that will be dealt per tick")]
        public int EffectDamage { get; protected set; }
        
        [ShowUnityProperty("effectDamageStructures", 0, "The amount of Damage that will be dealt per tick to structures")]
        public int EffectDamageStructures { get; protected set; }
        
        [ShowUnityProperty("filterTags", "", "Only affect units with at least on of these tags")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "Never affect units with at least on of these tags")]
        public TagSet Blacklist { get; protected set; }
        #endregion
        #region Constructors

        public FireArrowsSpellData()
        {}
        #endregion
    }
    
    /// <summary>
    /// Settings for freezing units inside an ellipse for TicksFrozen ticks, with tag lists to pick
    /// who is frozen.
    /// </summary>
    public class FreezeSpellData : JsonData
    {
        #region Properties

        [ShowUnityProperty("rangeEllipse", "100,100", "How range of the effect")]
        public GridVector RangeEllipse { get; set; }
        
        [ShowUnityProperty("ticksFrozen")]
        public int TicksFrozen { get; protected set; }

        [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags will be hit")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "Only units with at least one of these tags will be hit")]
        public TagSet BlackList { get; protected set; }
        #endregion
        #region Constructors

        public FreezeSpellData()
        {}
        #endregion
    }
    
    /// <summary>
    /// Settings for an area push: a range ellipse, the period at which damage is done, the damage
    /// amount and victim tags, with numbers defaulting to 0.
    /// </summary>
    public class GolemPushSpellData : JsonData
    {
        #region Properties

        [ShowUnityProperty("rangeEllipse", "100,100", "How range of the effect")]
        public GridVector RangeEllipse { get; set; }
        
        [ShowUnityProperty("summonPeriod", 0, "period with which the damage is done")]
        public int SummonPeriod { get; protected set; }
        
        [ShowUnityProperty("damage", 0)]
        public int Damage { get; protected set; }
        
        [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags will be hit")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags will be hit")]
        public TagSet Blacklist { get; protected set; }
        #endregion
        #region Constructors

        public GolemPushSpellData()
        {}
        #endregion
    }
    
    /// <summary>
    /// Settings for healing an area over time: range ellipse, summon and effect lengths and
    /// frequency in ticks, a flat hitpoint add and a percent of maximum hitpoints, a ground visual,
    /// and tags for who is healed.
    /// </summary>
    public class HealSpellData : JsonData
    {
        #region Properties

        [ShowUnityProperty("rangeEllipse", "100,100", "Effect radius of this spell")]
        public GridVector RangeEllipse { get; set; }

        [ShowUnityProperty("summonLength", 0, "SummonTicks")]
        public int SummonLength { get; protected set; }
        
        [ShowUnityProperty("effectLength", 0, "How many ticks the effect is active")]
        public int EffectLength { get; protected set; }
        
        [ShowUnityProperty("effectFrequency", 0, "Do effect every x ticks")]
        public int EffectFrequency { get; protected set; }
        
        [ShowUnityProperty("hpAdd", 0, "Hitpoints that will be added to damaged units")]
        public int HitpointsAdditive { get; protected set; }

        /// <summary>
        /// A whole percent with default 100; at 25, a unit with 200 maximum hitpoints would gain 50
        /// from this share.
        /// </summary>
        [ShowUnityProperty("hpMul", 100, "Units will be healed by % of their maximum HP")]
        public int HitpointsPercent { get; protected set; }

        [ShowUnityProperty("effectVisual", "None", "Which Visual to use for the ground effect")]
        public GroundEffectType EffectVisual { get; protected set; }
        
        [ShowUnityProperty("filterTags", "", "Only heal units with at least on of these tags")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "Never heal units with at least on of these tags")]
        public TagSet Blacklist { get; protected set; }
        #endregion
        #region Constructors

        public HealSpellData()
        {}
        #endregion
    }

    /// <summary>
    /// Settings for a projectile that hits an area on impact and carries a troop. It holds the
    /// impact ellipse and the damage to troops and to structures, both 100 by default, plus victim
    /// tags, the payload troop from the design troops table and its level, the charge time, the
    /// indicator size and the projectile view.
    /// </summary>
    public class PayloadSpellData : JsonData
    {
        #region Properties
        
        [ShowUnityProperty("projectileSpeed")]
        public int ProjectileSpeed { get; protected set; }

        [ShowUnityProperty("initialImpactRadius", "100,100")]
        public GridVector InititalImpactRadius { get; protected set; }

        [ShowUnityProperty("initialImpactDamage", 100)]
        public int InitialImpactDamage { get; protected set; }

        [ShowUnityProperty("initialImpactDamageStructures", 100)]
        public int InitialImpactDamageStructures { get; protected set; }
        
        [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags will be hit")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags will be hit")]
        public TagSet Blacklist { get; protected set; }

        [ShowUnityPropertyTableSelection("design", "troops", "troopId", null, "PayloadTroop")]
        public int TroopId { get; set; }

        [ShowUnityProperty("chargeDuration", 0.27, "Animation charge time")]
        public float ChargeDuration { get; set; }
        
        [ShowUnityProperty("troopLevel", 1)]
        public int TroopLevel { get; protected set; }

        /// <summary>
        /// GetRangeForLevel builds the range ellipse from this value, with IndicatorSize as width
        /// and 0.8 of it as height; the default 50 gives 50 by 40.
        /// </summary>
        [ShowUnityProperty("indicatorSize", 50, "Size of the targeting indicator")]
        public int IndicatorSize { get; protected set; }

        [ShowUnityProperty("viewPrefab", "Payload")]
        public SpellProjectileType ViewPrefab { get; protected set; }
        #endregion
        #region Constructors

        public PayloadSpellData()
        {}
        #endregion
    }
    
    /// <summary>
    /// Settings for a poisoned area: range ellipse, summon length, an initial wait before poison
    /// starts, effect length and frequency in ticks, damage to troops and structures, a ground
    /// visual and tags.
    /// </summary>
    public class PoisonAreaSpellData : JsonData
    {
        #region Properties

        [ShowUnityProperty("rangeEllipse", "100,100", "Range of the effect")]
        public GridVector RangeEllipse { get; set; }
        
        [ShowUnityProperty("summonLength", 0, "SummonTicks")]
        public int SummonLength { get; protected set; }
        
        [ShowUnityProperty("initialWait", 0, "Initial wait time after the effect starts before poison damage is applied.")]
        public int InitialWait { get; protected set; }
        
        [ShowUnityProperty("effectLength", 0, "How many ticks the effect is active")]
        public int EffectLength { get; protected set; }
        
        /// <summary>
        /// For example, EffectLength 100 with EffectFrequency 20 runs the effect about every 20
        /// ticks over 100 ticks, some five times, once InitialWait has passed.
        /// </summary>
        [ShowUnityProperty("effectFrequency", 0, "Do effect every x ticks")]
        public int EffectFrequency { get; protected set; }

        [ShowUnityProperty("effectVisual", "None", "Which Visual to use for the ground effect")]
        public GroundEffectType EffectVisual { get; protected set; }
        
        [ShowUnityProperty("effectDamage", 0, "The amount of Damage that will be dealt per tick")]
        public int EffectDamage { get; protected set; }
        
        [ShowUnityProperty("effectDamageStructures", 0, "The amount of Damage that will be dealt per tick to structures")]
        public int EffectDamageStructures { get; protected set; }
        
        [ShowUnityProperty("filterTags", "", "Only affect units with at least on of these tags")]
        public TagSet Whitelist { get; protected set; }
        
        [ShowUnityProperty("filterTagsBlacklist", "", "Never affect units with at least on of these tags")]
        public TagSet Blacklist { get; protected set; }
        #endregion
        #region Constructors

        public PoisonAreaSpellData()
        {} 
        #endregion
    }
    
    /// <summary>
    /// Names a spell by id and level for an aura, both defaulting to 0, in the same shape as
    /// CastOnSpawnData.
    /// </summary>
    public class SpellAuraData : JsonData
    {
        #region Properties

        [ShowUnityProperty("spellId", "0")]
        public int SpellId { get; protected set; }

        [ShowUnityProperty("spellLevel", "0")]
        public int SpellLevel { get; protected set; }

        #endregion
        #region Constructors

        public SpellAuraData()
        { }

        #endregion    
    }
}
