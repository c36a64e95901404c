/*
 * Holds settings for a pounce: a minimum and a maximum range ellipse, damage to units and to
 * structures, a wind-up time and a pounce time, and the ellipse over which damage lands.
 * AoEAttack, default false, switches on an area attack.
 */
namespace Zeus.Simulation
{
    public class PounceComponentData : JsonData
    {
        #region Properties
        
        [ShowUnityProperty("maxPounceRange", "100,100", "Max Elliptical range of the pounce.")]
        public GridVector MaxPounceRange { get; protected set; }
        
        [ShowUnityProperty("minPounceRange", "10,10", "Min Elliptical range of the pounce.")]
        public GridVector MinPounceRange { get; protected set; }

        [ShowUnityProperty("pounceDamage", "10", "How much damage is dealt when the troop pounces.")]
        public int PounceDamage { get; protected set; }
        
        [ShowUnityProperty("pounceDamageToStructures", "5", "How much damage is dealt when the troop pounces at structures.")]
        public int PounceDamageToStructures { get; protected set; }
        
        /// <summary>
        /// Both times are in milliseconds; the defaults are 467 for the wind-up and 700 for the
        /// pounce.
        /// </summary>
        [ShowUnityProperty("pounceWindUpTimeMillis", "467")]
        public int PounceWindUpTimeMillis { get; protected set; }
        
        [ShowUnityProperty("pounceTimeMillis", "700")]
        public int PounceTimeMillis { get; protected set; }
        
        [ShowUnityProperty("damageRange", "10,10")]
        public GridVector DamageRange { get; protected set; }
        
        [ShowUnityProperty("aoEAttack", "false")]
        public bool AoEAttack { get; protected set; }
        
        #endregion
        #region Constructors

        public PounceComponentData()
        {}

        #endregion
    }
}
