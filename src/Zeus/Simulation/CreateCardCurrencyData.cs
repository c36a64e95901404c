/*
 * Holds two integer settings read from data, a tick rate and an amount of currency per tick, both
 * defaulting to 0.
 */
namespace Zeus.Simulation
{
    public class CreateCardCurrencyData : JsonData
    {
        #region Properties

        [ShowUnityProperty("tickRate", "0")]
        public int TickRate { get; private set; }
        
        [ShowUnityProperty("currencyPerTick", "0")]
        public int CurrencyPerTick { get; private set; }

        #endregion
        #region Constructors

        public CreateCardCurrencyData()
        {}

        #endregion
    }
}
