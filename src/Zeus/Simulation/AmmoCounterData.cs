/*
 * Holds a JSON-backed total ammo count with a configured default.
 */
namespace Zeus.Simulation
{
    public class AmmoCounterData : JsonData
    {
        [ShowUnityProperty("totalAmmo", "50")]
        public int TotalAmmo { get; protected set; }
    }
}
