/*
 * Holds the design-time description of one playable card, registered as a table under "design" and
 * "cards" so entries can be fetched by id, as the bots do with GetDatabaseEntry<CardData>. Each
 * property is tagged with a lowercase key, a default written as text or a number, and sometimes a
 * note. Details for each level live in the CardLevelData entries of Levels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zeus.Simulation
{
    /// <summary>
    /// Static information about any unit that can be put on the board.
    /// </summary>
    [RegisterUnityTable(typeof(CardData), "design", "cards")]
    public class CardData : JsonDataConfiguration
    {
        public enum PreviewAoeMarkerType
        {
            Reticule,
            DragonFlamePreview,
            None
        }

        /// <summary>
        /// The bots branch on this value: MediocreBot builds ideas only for Troop and TargetedSpell
        /// cards and logs any other type as unknown, while Hero is used only in counter-tag
        /// matching.
        /// </summary>
        public enum Type
        {
            Troop,
            Tower,
            TargetedSpell,
            Hero
        }

        [ShowUnityProperty("placementRule", "None")]
        public SpawnRulesData.PlacementType PlacementRule { get; set; }

        [ShowUnityProperty("cardType", "Troop")]
        public Type CardType { get; set; }

        /// <summary>
        /// Serves as the key into other design tables: the bots look up UnitData for troops and
        /// SpellData for spells by this id.
        /// </summary>
        [ShowUnityProperty("cardId", 0)]
        public int CardId { get; set; }

        [ShowUnityProperty("spawnAmount", 0)]
        public int SpawnAmount { get; set; }

        [ShowUnityProperty("secondaryCardId", 0)]
        public int SecondaryCardId { get; set; }

        [ShowUnityProperty("secondarySpawnAmount", 0)]
        public int SecondarySpawnAmount { get; set; }

        [ShowUnityProperty("range1", "0,0", "Primary range visual size.")]
        public GridVector Range1 { get; set; }

        [ShowUnityProperty("range2", "0,0", "Secondary range visual size.")]
        public GridVector Range2 { get; set; }

        [ShowUnityProperty("levels", ShowUnityPropertyAttribute.SpecialFlags.emptyArray, "How this unit is upgraded to different levels, increases do not stack")]
        public CardLevelData[] Levels { get; set; }

        /// <summary>
        /// Compared against the faction's CardCurrency before a card is played; SimpleBot also
        /// subtracts it from its local mana count for each card it plays in one decision.
        /// </summary>
        [ShowUnityProperty("cost", "0")]
        public int Cost { get; set; }

        /// <summary>
        /// MediocreBot matches these tags against enemy clusters and tower AiTags to decide whether
        /// and where to play the card.
        /// </summary>
        [ShowUnityProperty("counterTags", "", "Indicate that this unit counters")]
        public TagSet CounterTagSet { get; set; }

        [ShowUnityProperty("extendsFromCastle", "false")]
        public bool ExtendsFromCastle { get; set; }

        [ShowUnityProperty("deploysHero", "false")]
        public bool DeploysHero { get; set; }

        [ShowUnityProperty("previewAoeMarker", "Reticule")]
        public PreviewAoeMarkerType PreviewAoeMarker { get; set; }
    }


    public class CardLevelData : JsonData
    {
        [ShowUnityProperty("cardNeeded", "1", "The number of cards needed to attain this level")]
        public int cardsNeeded { get; set; }

        [ShowUnityProperty("statVisuals", null, "Visual stats for frontend card info")]
        public Dictionary<string, string> StatVisuals { get; set; }

        [ShowUnityProperty("simpleStatVisuals", null, "simple visual stats for frontend card info")]
        public Dictionary<string, string> SimpleStatVisuals { get; set; }

        [ShowUnityProperty("statVisualsPrimary", null, "Primary important Stat")]
        public string StatVisualsPrimary { get; set; }

        [ShowUnityProperty("statVisualsSecondary", null, "Secondary important Stat")]
        public string StatVisualsSecondary { get; set; }

        [ShowUnityProperty("statVisualsTertiary", null, "Tertary important Stat")]
        public string StatVisualsTertiary { get; set; }

        [ShowUnityProperty("spawnLevel", 0)]
        public int SpawnLevel { get; set; }

        [ShowUnityProperty("secondarySpawnLevel", 0)]
        public int SecondarySpawnLevel { get; set; }
    }
}
