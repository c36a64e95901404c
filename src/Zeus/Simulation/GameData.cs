
/*
 * Holds per-game balance settings as plain settable properties on a class derived from
 * JsonDataConfiguration, registered through the class attribute with the strings "design" and
 * "games". Each property's attribute gives a camelCase name first and a description last. Only
 * StartingHealth passes a non-null second argument. The class has no logic of its own and only
 * stores the values, and the units differ between properties.
 */
namespace Zeus.Simulation
{
    [RegisterUnityTableAttribute(typeof(GameData), "design", "games")]
    public class GameData : JsonDataConfiguration
    {

        [ShowUnityProperty("startingHealth", "0", "The amount of health that each player starts with.")]
        public int StartingHealth { get; set; }

        [ShowUnityPropertyAttribute("handSize", null, "How many cards each player can hold at any one time.")]
        public int HandSize { get; set; }

        [ShowUnityPropertyAttribute("gameDurationSeconds", null, "How long a game session will last until overtime kicks in.")]
        public int GameDurationSeconds { get; set; }

        [ShowUnityPropertyAttribute("increaseElixirAfter", null, "When double elixir kicks in")]
        public int IncreaseElixirAfter { get; set; }

        /// <summary>
        /// GameDurationSeconds and OvertimeDurationSeconds are separate whole-second values, and
        /// nothing here relates them to each other or checks their ranges.
        /// </summary>
        [ShowUnityPropertyAttribute("overtimeDurationSeconds", null, "How low overtime will be at most")]
        public int OvertimeDurationSeconds { get; set; }

        [ShowUnityPropertyAttribute("startingCardCurrency", null, "How many points a player starts with for playing cards.")]
        public float StartingCardCurrency { get; set; }

        [ShowUnityPropertyAttribute("maxCardCurrency", null, "Maximum capacity of how many points a player can store for playing cards.")]
        public float MaxCardCurrency { get; set; }

        [ShowUnityPropertyAttribute("cardCurrencyGrowth", null, "How quickly the card points will grow. (Currently in percent per tick.)")]
        public float CardCurrencyGrowth { get; set; }

        [ShowUnityPropertyAttribute("increasedCardCurrencyGrowth", null, "How quickly the card points will grow during Overtime. (Currently in percent per tick.)")]
        public float IncreasedCardCurrencyGrowth { get; set; }

        /// <summary>
        /// Both grace periods are floats in milliseconds, unlike the int second-based durations
        /// above, so comparing them needs a unit conversion.
        /// </summary>
        [ShowUnityPropertyAttribute("cardCurrencyGracePeriod", null, "How many Milliseconds before the card becomes affordabe the server will accept it.")]
        public float CardCurrencyGracePeriod { get; set; }

        [ShowUnityPropertyAttribute("heroAbilityGracePeriod", null, "How many Milliseconds before the hero ability becomes affordabe the server will accept it.")]
        public float HeroAbilityGracePeriod { get; set; }

        [ShowUnityPropertyAttribute("tauntCooldown", null, "Minimum Time between taunts")]
        public int TauntCooldown { get; set; }

        [ShowUnityPropertyAttribute("maxTaunts", null, "Number of total Taunts to use")]
        public int MaxTaunts { get; set; }

        [ShowUnityPropertyAttribute("heroAbilityChargeWhilstDeployed", null, "Whether the Hero Ability should charge whilst deployed")]
        public bool heroAbilityChargeWhilstDeployed { get; set; }




    }



}
