/*
 * Holds settings for an aura that freezes nearby units. A trigger ellipse sets which units are
 * considered and an effect ellipse sets which get frozen, both defaulting to 100 by 100. Cooldown,
 * cast time and freeze length are counted in ticks, tag lists limit who is hit, and
 * IsOneShotOnSpawn makes the aura act only when the unit spawns.
 */
namespace Zeus.Simulation
{
    public class FreezeAuraData : JsonData
    {
        #region Properties

        [ShowUnityProperty("oneShotOnSpawn", "false", "A one-shot on spawn aura will trigger only when the unit is spawned.")]
        public bool IsOneShotOnSpawn { get; set; }

        [ShowUnityProperty("effectRadiusEllipse", "100,100", "How large is the radius of things to freeze")]
        public GridVector EffectRadiusEllipse { get; set; }
        
        [ShowUnityProperty("triggerRadiusEllipse", "100,100", "How large is the radius of things to consider")]
        public GridVector TriggerRadiusEllipse { get; set; }

        [ShowUnityProperty("cooldown", "2000", "Cooldown for this ability in ticks")]
        public int Cooldown { get; protected set; }

        [ShowUnityProperty("casttime", "5", "Cast time for this ability in ticks")]
        public int CastTime { get; protected set; }

        [ShowUnityProperty("duration", "1000", "How long Units are frozen")]
        public int FreezeDuration { get; protected set; }

        [ShowUnityProperty("whitelist", "", "Only affect these Units")]
        public TagSet Whitelist { get; protected set; }

        [ShowUnityProperty("blacklist", "", "Never affect these units")]
        public TagSet Blacklist { get; protected set; }

        /// <summary>
        /// The default here is the number 0, while the other properties give their defaults as
        /// text.
        /// </summary>
        [ShowUnityProperty("damage", 0, "How much damage Freezing does")]
        public int Damage { get; protected set; }

        #endregion    
        #region Constructors

        public FreezeAuraData()
        {}

        #endregion
    }
}
