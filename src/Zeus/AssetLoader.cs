using Dravetor.AssetManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tutorial;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using CardData = Zeus.Simulation.CardData;

namespace Zeus
{
    public class AssetLoader : MonoSingletonAuto<AssetLoader>
    {
        public enum PreloadType
        {
            OwnDeck,
            AnyDeck,
            Other,
            Material
        }

        public class PreloadReference
        {
            public List<GameObject> instances = new List<GameObject>();

            public PreloadType Type { get; private set; }
            public Material Material { get; private set; }
            public GameObject Prefab { get; private set; }
            public AssetBundleRequest Request { get; private set; }
            public int LastRetainedIn { get; private set; } // the last time when an asset has been used in pregloading

            public PreloadReference(PreloadType type, AssetBundleRequest request)
            {
                Type = type;
                Request = request;
            }

            public PreloadReference(PreloadType type, GameObject prefab)
            {
                Type = type;
                Prefab = prefab;
            }

            public PreloadReference(PreloadType type, Material prefab)
            {
                Type = type;
                Material = prefab;
            }

            public void NotifyRequestFinished()
            {
                Prefab = Request.asset as GameObject;
                Request = null;
            }

            public void NotifyRemoved()
            {
                foreach (var instance in instances)
                    DestroyImmediate(instance);
                Prefab = null;
            }

            public void NotifyInstance(GameObject obj)
            {
                instances.Add(obj);
            }

            public void NotifyRetained(int loadingRunID)
            {
                LastRetainedIn = loadingRunID;
            }
        }

        public const string CASTLE_HERO_PREFAB_PATH = "Assets/Art/Realtime/Heroes/Prefabs/{0}-{1}-Castle.prefab";
        public const string CASTLE_HERO_PREFAB_PATH_BLUE = "Assets/Art/Realtime/Heroes/Prefabs/Blue-{0}-Castle.prefab";
        public const string CASTLE_HERO_PREFAB_PATH_RED = "Assets/Art/Realtime/Heroes/Prefabs/Red-{0}-Castle.prefab";
        protected AssetLoader()
        {

        }

        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(AssetLoader));

        Zeus.Simulation.Data.IDesignDataLite designData = null;

        HashSet<string> queuedPrefabs = new HashSet<string>();
        HashSet<string> queuedPrefabsToInstantiate = new HashSet<string>();
        int loadingRunID = 1;

        Dictionary<string, PreloadReference> loadedPrefabs = new Dictionary<string, PreloadReference>();

        // cache for recently loaded assets only
        HashSet<int> loadedAssets = new HashSet<int>();

        public void UpdateDesignData(IDesignDataLite designData)
        {
            this.designData = designData;
        }

        public GameObject Instantiate(string path)
        {
            PreloadReference preloadedFile;
            if (loadedPrefabs.TryGetValue(path, out preloadedFile))
            {
                GameObject result = UnityEngine.Object.Instantiate(preloadedFile.Prefab);
                preloadedFile.NotifyInstance(result);
                return result;
            }
            else
            {
#if UNITY_EDITOR
                logger.ErrorFormat("missing asset {0}", path);
#endif
                return null;
            }
        }

        public void PreloadOwnDeck(CardReference[] cards, int heroID, int heroLevel, AssetBundleLoadingStatus status)
        {
            loadingRunID++;
            loadedAssets.Clear();

            PreloadArena(heroID, true);
            PreloadHero(heroID, heroLevel, designData, true);
            PreloadDeck(cards, designData, true);

            UnloadOwnDeck();

            PreloadAssets(status, PreloadType.OwnDeck);
        }

        public void Preload(Faction playersFaction, GameLaunchFlowController.GameManagerInfo info, AssetBundleLoadingStatus status)
        {
            loadingRunID++;

            PreloadHero(info.player1HeroId, info.player1HeroLevel, designData, playersFaction == Faction.Player1);
            PreloadHero(info.player2HeroId, info.player2HeroLevel, designData, playersFaction == Faction.Player2);
            PreloadArena(info.player1HeroId, playersFaction == Faction.Player1);
            PreloadArena(info.player2HeroId, playersFaction == Faction.Player2);
            PreloadDeck(info.player1Deck, designData, playersFaction == Faction.Player1);
            PreloadDeck(info.player2Deck, designData, playersFaction == Faction.Player2);

            PreloadTutorialAssets(designData);

            PreloadGenericAudio();

            PreloadAssets(status, PreloadType.AnyDeck);
        }

        public void UnloadOwnDeck()
        {
            int unloaded = 0;
            int retained = 0;

            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            Dictionary<string, PreloadReference> loadedPrefabsNow = new Dictionary<string, PreloadReference>();

            foreach (var pair in loadedPrefabs)
            {
                if (pair.Value.LastRetainedIn == loadingRunID)
                {
                    logger.DebugFormat("Retained prefab {0} in loading step {1}", pair.Key, loadingRunID);

                    loadedPrefabsNow[pair.Key] = pair.Value;
                    ++retained;

                    continue;
                }

                pair.Value.NotifyRemoved();
                ++unloaded;
            }

            loadedPrefabs = loadedPrefabsNow;

            stopWatch.Stop();
            logger.InfoFormat("UnloadOwnDeck unloaded: {0}, retained: {1}, took: {2}", unloaded, retained, stopWatch.ElapsedMilliseconds);
        }

        public void UnloadEnemyDeck()
        {
            int unloaded = 0;
            int retained = 0;

            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            Dictionary<string, PreloadReference> loadedPrefabsNow = new Dictionary<string, PreloadReference>();

            foreach (var pair in loadedPrefabs)
            {
                if (pair.Value.Type == PreloadType.OwnDeck || pair.Value.Type == PreloadType.Material)
                {
                    loadedPrefabsNow[pair.Key] = pair.Value;
                    ++retained;
                    
                    continue;
                }

                pair.Value.NotifyRemoved();
                ++unloaded;
            }

            loadedPrefabs = loadedPrefabsNow;

            stopWatch.Stop();
            logger.InfoFormat("EnemyDeck unloaded: {0}, retained: {1}, took: {2}", unloaded, retained, stopWatch.ElapsedMilliseconds);
        }

        void PreloadTutorialAssets(IDesignDataLite designData)
        {
            if (TutorialController.Instance != null && TutorialController.Instance.CheckFlags(TutorialController.StateFlags.SpawnTaunters))
            {
                UnitData data = designData.GetDatabaseEntry<UnitData>(37);
                if (data != null)
                {
                    PreloadTroop(designData, data, 0, false);
                }
                else
                {
                    logger.ErrorFormat("Attempting to preload taunting goblins, but they can't be found in the data. (As ID: {0})", 37);
                }
            }
        }

        void QueuePrefabForLoading(string path, bool instantiate = false)
        {
            PreloadReference preloadedFile;

            // check if the file has just been loaded in a previous step, track the usage
            if (loadedPrefabs.TryGetValue(path, out preloadedFile))
            {
                logger.DebugFormat("Asset already loaded: {0}", path);

                preloadedFile.NotifyRetained(loadingRunID);
            }
            else
            {
                logger.DebugFormat("Asset queued for loading: {0}", path);

                queuedPrefabs.Add(path);
                if (instantiate)
                {
                    queuedPrefabsToInstantiate.Add(path);
                }
            }
        }

        void PreloadHero(int heroID, int heroLevel, IDesignDataLite designData, bool isBlueDeck)
        {
            HeroData heroData = designData.AllHeroes.FirstOrDefault(x => x.Id == heroID);
            if (heroData == null)
            {
                logger.ErrorFormat("Failed to load Hero with id {0} because no hero data was found", heroID);
                return;
            }
            if (string.IsNullOrEmpty(heroData.ViewPrefab))
            {
                logger.ErrorFormat("Failed to load Hero with id {0} because no ViewPrefab was set", heroID);
                return;
            }

            if (isBlueDeck)
            {
                string path = string.Format(CASTLE_HERO_PREFAB_PATH_BLUE, heroData.ViewPrefab);
                QueuePrefabForLoading(path);
            }
            else
            {
                string path = string.Format(CASTLE_HERO_PREFAB_PATH_RED, heroData.ViewPrefab);
                QueuePrefabForLoading(path);
            }

            if (!string.IsNullOrEmpty(heroData.AudioPrefab))
            {
                string path = "Assets/Audio/Prefabs/" + heroData.AudioPrefab + ".prefab";
                QueuePrefabForLoading(path, true);
            }

            CardData spellData = designData.GetDatabaseEntry<CardData>(heroData.EnableSpell);
            if (spellData == null)
            {
                logger.ErrorFormat("Failed to load spell for Hero with ID {0} because spell with ID {1} was not found", heroID, heroData.EnableSpell);
                return;
            }

            SpellData databaseEntry = designData.GetDatabaseEntry<SpellData>(spellData.CardId);
            if (databaseEntry == null)
            {
                logger.ErrorFormat("Failed to load spell for Hero with ID {0} because spell with ID {1} was not found", heroID, spellData.CardId);
                return;
            }
            PreloadSpell(designData, databaseEntry, heroLevel, isBlueDeck);

            // preload the hero unit itself
            CardData card = designData.GetDatabaseEntry<CardData>(heroData.SpawnHeroCardId);
            UnitData unit = designData.GetDatabaseEntry<UnitData>(card.CardId);
            PreloadTroop(designData, unit, heroLevel, isBlueDeck);
        }

        void PreloadArena(int heroId, bool isBlueDeck)
        {
            string blueOrRed = isBlueDeck ? "Left" : "Right";
            string path = "Assets/Art/Arenas/Hero-" + heroId + "-" + blueOrRed + ".prefab";
            QueuePrefabForLoading(path);
        }

        void PreloadSpell(IDesignDataLite designData, SpellData spell, int level, bool isBlueDeck)
        {
            int hashCode = SpellHash(spell.Id, level, isBlueDeck);

            // if the asset has already been loaded, we can skip it
            if (loadedAssets.Contains(hashCode))
            {
                return;
            }

            loadedAssets.Add(hashCode);

            try
            {
                if (!string.IsNullOrEmpty(spell.ProjectileAssetName))
                {
                    string path = string.Format("Assets/Prefabs/Spells/{0}.prefab", spell.ProjectileAssetName);
                    QueuePrefabForLoading(path);
                }
                if (!string.IsNullOrEmpty(spell.ActivatedAssetName))
                {
                    string path = string.Format("Assets/Prefabs/Spells/{0}.prefab", spell.ActivatedAssetName);
                    QueuePrefabForLoading(path);
                }
                if (!string.IsNullOrEmpty(spell.AudioPrefabName))
                {
                    string path = string.Format("Assets/Audio/Prefabs/{0}.prefab", spell.AudioPrefabName);
                    QueuePrefabForLoading(path, true);
                }

                UnitData unit = null;

                if (spell[level].PayloadSpellData != null)
                {
                    unit = designData.AllTroops.FirstOrDefault(x => x.Id == spell[level].PayloadSpellData.TroopId);
                    if (unit == null)
                    {
                        logger.ErrorFormat("Failed to find troop with id: {0} in Payload Spell data", spell[level].PayloadSpellData.TroopId);
                    }
                }
                else if (spell[level].SummonSpellData != null)
                {
                    unit = designData.AllTroops.FirstOrDefault(x => x.Id == spell[level].SummonSpellData.TroopId);
                    if (unit == null)
                    {
                        logger.ErrorFormat("Failed to find troop with id: {0} in Summon spell data.", spell[level].SummonSpellData.TroopId);
                    }
                }
                else
                {
                    return;
                }

                if (unit == null)
                    return;

                PreloadTroop(designData, unit, level, isBlueDeck);
            }
            catch (IndexOutOfRangeException e)
            {
                logger.ErrorFormat("Failed to access level {0} for spell {1}", level, spell.Id, e);
            }
        }

        void PreloadTowerTop(TowerData towerData, int level, IDesignDataLite designData, bool isBlueDeck)
        {
            if (towerData.ViewPrefab3D != null)
            {
                QueuePrefabForLoading("Assets/Art/Realtime/Towers/Prefabs/" + towerData.ViewPrefab3D + ".prefab");
            }
            else
            {
                logger.Error("Found tower with no view prefab assigned: " + towerData);
            }

            if (!string.IsNullOrEmpty(towerData.AudioPrefab))
            {
                string path = "Assets/Audio/Prefabs/" + towerData.AudioPrefab + ".prefab";
                QueuePrefabForLoading(path, true);
            }

            SpawnTroopComponentData troopSpawnData = towerData[level].SpawnTroopComponentData;
            if (troopSpawnData != null)
            {
                int troopId = troopSpawnData.TroopId;
                UnitData unit = designData.GetDatabaseEntry<UnitData>(troopId);
                if (unit == null)
                {
                    logger.ErrorFormat("Failed to load troop data for ID {0}", troopId);
                }
                else
                {
                    PreloadTroop(designData, unit, level, isBlueDeck);
                }
            }

            PreloadTowerUpgrades(towerData[level].Upgrade0, designData, level, isBlueDeck);
            PreloadTowerUpgrades(towerData[level].Upgrade1, designData, level, isBlueDeck);
        }

        void PreloadTowerUpgrades(TowerUpgrade upgrade, IDesignDataLite designData, int level, bool isBlueDeck)
        {
            int[] troopIds = upgrade.GetTroopsFromParameter();
            foreach (int troopId in troopIds)
            {
                UnitData unit = designData.GetDatabaseEntry<UnitData>(troopId);
                if (unit == null)
                {
                    logger.ErrorFormat("Failed to load troop data for ID {0}", troopId);
                    continue;
                }

                PreloadTroop(designData, unit, level, isBlueDeck);
            }
        }

        void PreloadDeck(CardReference[] cardsToLoad, IDesignDataLite designData, bool isBlueDeck)
        {
            foreach (CardReference cardToLoad in cardsToLoad)
            {
                CardData cardData = designData.GetDatabaseEntry<CardData>(cardToLoad.Id);

                if (cardData == null)
                {
                    logger.Error("Failed to preload card cause no definition was found: " + cardToLoad.Id);
                    continue;
                }

                if (cardData.CardType == CardData.Type.Troop)
                {
                    UnitData unit = designData.GetDatabaseEntry<UnitData>(cardData.CardId);
                    PreloadTroop(designData, unit, cardToLoad.Level, isBlueDeck);
                    if (cardData.SecondarySpawnAmount > 0)
                    {
                        unit = designData.GetDatabaseEntry<UnitData>(cardData.SecondaryCardId);
                        PreloadTroop(designData, unit, cardToLoad.Level, isBlueDeck);
                    }
                }
                else if (cardData.CardType == CardData.Type.Tower)
                {
                    TowerData towerData = designData.GetDatabaseEntry<TowerData>(cardData.CardId);
                    PreloadTowerTop(towerData, cardToLoad.Level, designData, isBlueDeck);
                }
                else if (cardData.CardType == CardData.Type.TargetedSpell)
                {
                    SpellData spellData = designData.GetDatabaseEntry<SpellData>(cardData.CardId);
                    PreloadSpell(designData, spellData, cardToLoad.Level, isBlueDeck);
                }
            }
        }

        int TroopHash(int id, int level, bool isBlueDeck)
        {
            return ("troop" + id + ":" + level + ":" + (isBlueDeck ? 1 : 0)).GetHashCode();
        }

        int SpellHash(int id, int level, bool isBlueDeck)
        {
            return ("spell" + id + ":" + level + ":" + (isBlueDeck ? 1 : 0)).GetHashCode();
        }

        void PreloadTroop(IDesignDataLite designData, UnitData unitData, int level, bool isBlueDeck)
        {
            int hashCode = TroopHash(unitData.Id, level, isBlueDeck);

            // if the asset has already been loaded, we can skip it
            if (loadedAssets.Contains(hashCode))
            {
                return;
            }

            loadedAssets.Add(hashCode);
            if (!string.IsNullOrEmpty(unitData.AudioPrefab))
            {
                string path = "Assets/Audio/Prefabs/" + unitData.AudioPrefab + ".prefab";
                QueuePrefabForLoading(path, true);
            }
            string folder = "HD";
            if (!string.IsNullOrEmpty(unitData.ViewPrefab))
            {
                if (isBlueDeck)
                {
                    string path = "Assets/Art/Units/" + folder + "/Prefabs/Blue-" + unitData.ViewPrefab + ".prefab";
                    QueuePrefabForLoading(path);
                }
                else
                {
                    string path = "Assets/Art/Units/" + folder + "/Prefabs/Red-" + unitData.ViewPrefab + ".prefab";
                    QueuePrefabForLoading(path);
                }
            }

            if (unitData[level].SpellAuraComponent == typeof(SpellAura))
            {
                int spellId = unitData[level].SpellAuraComponentData.SpellId;
                int spellLevel = unitData[level].SpellAuraComponentData.SpellLevel;

                SpellData databaseEntry = designData.GetDatabaseEntry<SpellData>(spellId);
                PreloadSpell(designData, databaseEntry, spellLevel, isBlueDeck);
            }

            if (unitData[level].Combat == typeof(CombatLaunchMissile))
            {
                if (unitData[level].CombatMissileData == null)
                {
                    logger.ErrorFormat("Failed to load troop data for ID because no death Action data is set");
                    return;
                }
                int troopId = unitData[level].CombatMissileData.SpawnTroopID;
                UnitData unit = designData.GetDatabaseEntry<UnitData>(troopId);
                if (unit == null)
                {
                    logger.ErrorFormat("Failed to load troop data for ID {0}", troopId);
                }
                else
                {
                    PreloadTroop(designData, unit, level, isBlueDeck);
                }
            }

            if (unitData[level].DeathAction == typeof(DeathActionSpawnTroop))
            {
                if (unitData[level].DeathActionSpawnTroop == null)
                {
                    logger.ErrorFormat("Failed to load troop data for ID because no death Action data is set");
                    return;
                }
                int troopId = unitData[level].DeathActionSpawnTroop.TroopId;
                UnitData unit = designData.GetDatabaseEntry<UnitData>(troopId);
                if (unit == null)
                {
                    logger.ErrorFormat("Failed to load death action troop data for ID {0}", troopId);
                }
                else
                {
                    PreloadTroop(designData, unit, level, isBlueDeck);
                }
            }

            // preload spawn troop spell if available on the current unit
            if (unitData[level].SpawnTroopComponent == typeof(SpawnTroopComponent))
            {
                SpawnTroopComponentData componentData = unitData[level].SpawnTroopComponentData;
                int troopId = componentData.TroopId;
                UnitData unit = designData.GetDatabaseEntry<UnitData>(troopId);
                if (unit == null)
                {
                    logger.ErrorFormat("Failed to load troop data for ID {0}", troopId);
                }
                else
                {
                    PreloadTroop(designData, unit, level, isBlueDeck);
                }
            }

            // preload spell associated with cast on spawn
            if (unitData[level].CastOnSpawnComponent == typeof(CastOnSpawn))
            {
                CastOnSpawnData componentData = unitData[level].CastOnSpawnComponentData;
                int spellId = componentData.SpellId;
                SpellData spellData = designData.GetDatabaseEntry<SpellData>(spellId);
                if (spellData == null)
                {
                    logger.ErrorFormat("Failed to load spell data for ID {0}", spellId);
                }
                else
                {
                    PreloadSpell(designData, spellData, level, isBlueDeck);
                }
            }
        }

        void PreloadGenericAudio()
        {
            string path = "Assets/Audio/Prefabs/GenericGameplayAudio.prefab";
            QueuePrefabForLoading(path, true);
        }

        void PreloadAssets(AssetBundleLoadingStatus status, PreloadType preloadType)
        {
            string[] prefabsToLoad = queuedPrefabs.ToArray();
            status.RegisterOnSuccess((Dictionary<string, PreloadReference> prefabs) =>
            {
                // move requests to a permanent cache
                foreach (var pair in prefabs)
                {
                    pair.Value.NotifyRetained(loadingRunID);

                    if (loadedPrefabs.ContainsKey(pair.Key))
                    {
                        logger.ErrorFormat("loaded bundle twice: " + pair.Key);
                        continue;
                    }
                    loadedPrefabs.Add(pair.Key, pair.Value);
                }
                // instantiate objects with instantiate flag
                foreach (string prefab in queuedPrefabsToInstantiate)
                {
                    PreloadReference reference = null;
                    if (prefabs.TryGetValue(prefab, out reference))
                    {
                        if (reference.Prefab != null)
                        {
                            GameObject instance = UnityEngine.Object.Instantiate(reference.Prefab);
                            instance.transform.SetParent(transform);
                            reference.NotifyInstance(instance);
                        }
                    }
                }

                queuedPrefabs.Clear();
                queuedPrefabsToInstantiate.Clear();
            });

            AssetBundleManager.Instance.LoadAssets(prefabsToLoad, preloadType, status);
        }
    }
}
