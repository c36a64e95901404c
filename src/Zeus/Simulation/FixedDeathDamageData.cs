
/*
 * Holds one setting: how much damage the player takes when this troop dies. It defaults to 1 and
 * can be set from outside the class.
 */
namespace Zeus.Simulation
{
    public class FixedDeathDamageData : JsonData
    {
        #region Properties

        [ShowUnityProperty("damageToPlayer", "1", "The damage dealt to the player when this troop dies.")]
        public int DamageToPlayer { get; set; }

        #endregion
        #region Constructors

        public FixedDeathDamageData()
        { }

        #endregion
        #region BaseClass Overrides
        #endregion
        #region Methods
        #endregion
    }
}
