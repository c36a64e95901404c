/*
 * Holds one tower upgrade's settings as a JsonData record: the effect kind, a cost, a duration in
 * seconds and a free-form parameter string, each tagged with a ShowUnityProperty key and default.
 * GetTroopsFromParameter maps three effect kinds to fixed troop id arrays, and the nested enum
 * lists the effect kinds that TowerUpgradeContainer switches on.
 */
namespace Zeus.Gameplay
{
    public class TowerUpgrade : Simulation.JsonData
    {
        [Simulation.ShowUnityProperty("upgradeType", "None")]
        public PrototypeUpgradeType PrototypeUpgrade { get; set; }

        [Simulation.ShowUnityProperty("cost", "1")] 
        public int Cost { get; set; }
        
        [Simulation.ShowUnityProperty("duration", "1")] 
        public float Duration { get; set; }
        
        [Simulation.ShowUnityProperty("Parameter", "")] 
        public string Parameter { get; set; }

        /// <summary>
        /// Chooses by effect kind alone; every other kind gets the one shared zero-length array.
        /// </summary>
        public int[] GetTroopsFromParameter()
        {
            switch (PrototypeUpgrade)
            {
                case PrototypeUpgradeType.KuskBombsEverywhere:
                    return new[] {28}; // kusk bomb unit
                    
                case PrototypeUpgradeType.ExplodeIntoGoblins:
                    return new[] {0,7}; // goblins & GK
                
                case PrototypeUpgradeType.DoubleDamage:
                    return new[] {34}; // Super duper sword
                
                default:
                    return empty;
            }
        }

        static int[] empty = new int[0];


        public enum PrototypeUpgradeType
        {
            None,
            DoubleDamage,
            DoubleAttackSpeed,
            BigExplosion,
            ExplodeIntoGoblins,
            MagicHealTowers,
            MagicNoRampup,
            TowerKillShot,
            KuskBombsEverywhere
        }
    }
}
