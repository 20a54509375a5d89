/*
 * Sets up a BepInEx plugin that lets game objects catch fire and burn. On load it binds the
 * configuration, applies every Harmony patch in the assembly and creates the fire controller. Once
 * vanilla prefabs exist, it builds a trimmed fire-particle template and clones fire weapons, a
 * water bomb and a lightning prefab; icons for those items are rendered after pieces register. The
 * public static Add* methods attach a disabled copy of the fire template and measured bounds to
 * burnable or fire-source objects, and a FireWearNTear to burnable WearNTear objects, recording
 * results in FireController's shared tables. Update drives FireController every frame and keeps a
 * frame-rate sample in static fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace FireSpreads
{
    /// <summary>
    /// BepInDependency makes the loader start this plugin after Jotunn. NetworkCompatibility has
    /// Jotunn require the mod on every peer, with major and minor versions matching.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)] 
    public class FireSpreads : BaseUnityPlugin
    {
        public const string PluginGUID = "org.bepinex.plugins.bid.FireSpreads";
        public const string PluginName = "FireSpreads";
        public const string PluginVersion = "2.0.3";
        /// <summary>
        /// Harmony instance keyed by the plugin GUID; OnDestroy removes only the patches registered
        /// under this id.
        /// </summary>
        private readonly Harmony harmony = new Harmony(PluginGUID);
        /// <summary>
        /// Length in seconds of each frame-rate sampling window used by Update.
        /// </summary>
        public float m_refreshTime = 0.5f;
        
        /// <summary>
        /// Given to the sword, arrow, fire bomb explosion and lightning clones; the water bomb
        /// explosion gets the negated value instead.
        /// </summary>
        public static int FireToolTier = 666; // prevents tool effectiveness reductions
        
        /// <summary>
        /// Static so they can be read without a plugin reference. Each one stays null until
        /// CreateConfigValues binds it during Awake.
        /// </summary>
        public static ConfigEntry<float> FireDamageConfig;
        public static ConfigEntry<float> FireSpreadDamageConfig;
        public static ConfigEntry<float> MaxFireHealthConfig;
        public static ConfigEntry<int> TargetFPSConfig;
        public static ConfigEntry<float> ReducedWetFactorConfig;
        public static ConfigEntry<float> IncreasedWindFactorConfig;
        public static ConfigEntry<bool> BurningDropsCoalConfig;
        public static ConfigEntry<float> StopBurningConfig;
        public static ConfigEntry<float> ConnectedNonBurnableDamageConfig;

        public static ConfigEntry<bool> SpreadFromFireplaceConfig;
        public static ConfigEntry<float> UpwardSpreadMultiplierConfig;

        public static ConfigEntry<bool> FireSpreadsConfig;
        public static ConfigEntry<bool> FireDamageCausesBurningConfig;

        public static ConfigEntry<bool> LightningDamageCausesBurningConfig;
        public static ConfigEntry<int> MaxBurningPiecesConfig;
        public static ConfigEntry<int> CalculationBatchSizeConfig;
        public static ConfigEntry<float> FireSpreadDistanceConfig;
        public static ConfigEntry<float> RainExtinguishesProbabilityConfig;
        
        public static ConfigEntry<float> RainExtinguishesCoveredProbabilityConfig;
        public static ConfigEntry<bool> VisualDebugConfig;
        public static ConfigEntry<bool> CraftableWeaponsConfig;
        public static ConfigEntry<bool> CraftableWaterBombConfig;
        public static ConfigEntry<string> NonBurnablesConfig;

        public static ConfigEntry<bool> WntBurningConfig;
        public static ConfigEntry<bool> VegBurningConfig;
        
        public static ConfigEntry<float> TreeBurnRadiusFactorConfig;
        
        public static ConfigEntry<string> EventImmediateFireConfig;
        
        /// <summary>
        /// Biome settings are flag enums, so one entry can hold several biomes combined with
        /// bitwise OR, as the defaults below do.
        /// </summary>
        public static ConfigEntry<Heightmap.Biome> EventThunderstruckBiomeConfig;
        public static ConfigEntry<float> EventThunderstruckDurationConfig;
        public static ConfigEntry<string> EventThunderstruckReqGlobKeyConfig;
        public static ConfigEntry<string> EventThunderstruckNotReqGlobKeyConfig;
        public static ConfigEntry<float> EventThunderstruckSpawnIntervalConfig;
        public static ConfigEntry<float> EventThunderstruckMinSpawnRadiusConfig;
        public static ConfigEntry<float> EventThunderstruckMaxSpawnRadiusConfig;

        public static ConfigEntry<Heightmap.Biome> EventThundersnowBiomeConfig;
        public static ConfigEntry<float> EventThundersnowDurationConfig;
        public static ConfigEntry<string> EventThundersnowReqGlobKeyConfig;
        public static ConfigEntry<string> EventThundersnowNotReqGlobKeyConfig;
        public static ConfigEntry<float> EventThundersnowSpawnIntervalConfig;
        public static ConfigEntry<float> EventThundersnowMinSpawnRadiusConfig;
        public static ConfigEntry<float> EventThundersnowMaxSpawnRadiusConfig;

        public static ConfigEntry<Heightmap.Biome> EventThunderstormdryBiomeConfig;
        public static ConfigEntry<float> EventThunderstormdryDurationConfig;
        public static ConfigEntry<string> EventThunderstormdryReqGlobKeyConfig;
        public static ConfigEntry<string> EventThunderstormdryNotReqGlobKeyConfig;
        public static ConfigEntry<float> EventThunderstormdrySpawnIntervalConfig;
        public static ConfigEntry<float> EventThunderstormdryMinSpawnRadiusConfig;
        public static ConfigEntry<float> EventThunderstormdryMaxSpawnRadiusConfig;


        /// <summary>
        /// Frames and seconds counted in the current sampling window; Update resets both when the
        /// window closes.
        /// </summary>
        public static int m_frameCounter = 0;
        public static float m_timeCounter = 0f;

        /// <summary>
        /// Frames per second measured over the last completed window; it stays 0 until the first
        /// window of m_refreshTime seconds finishes.
        /// </summary>
        public static float m_lastFramerate = 0f;
        /// <summary>
        /// Opaque blue used for the water particle gradient and for the light of the water bomb
        /// explosion.
        /// </summary>
        private static readonly Color s_waterColor = new Color(0.2f, 0.6f, 0.85f, 1f);
        /// <summary>
        /// Coal item drop, looked up in PrepareFireMaster; it is null until vanilla prefabs have
        /// been processed.
        /// </summary>
        public static ItemDrop m_coal_itemdrop;
        /// <summary>
        /// Items cloned in AddClonedItems that still need icons; RenderSprites renders each of them
        /// and then empties the list.
        /// </summary>
        private static List<CustomItem> item_sprites = new List<CustomItem>();
        /// <summary>
        /// Fire particle template cut down in PrepareFireMaster; AddFireComponents instantiates a
        /// copy of it under every prefab that can burn.
        /// </summary>
        public static Transform particlesChild;

        /// <summary>
        /// Entry point run by the loader. Configuration is bound first because the handlers
        /// registered here read config values such as CraftableWeaponsConfig when they fire.
        /// </summary>
        private void Awake()
        {
            Jotunn.Logger.LogInfo($"FireSpreads has landed");
            CreateConfigValues();
            // Item cloning has to wait until the game's prefabs exist; AddClonedItems unsubscribes
            // itself after its first run.
            PrefabManager.OnVanillaPrefabsAvailable += AddClonedItems;
            // Icons are rendered only after pieces are registered, by which time item_sprites has
            // been filled.
            PieceManager.OnPiecesRegistered += MakeIcons;
            harmony.PatchAll();
            
            // The new instance is not stored here, yet Update reaches the controller through
            // FireController.Instance, so that must be set before the first Update.
            new FireController();
        }

        /// <summary>
        /// Binds every setting into the plugin's config file, grouped into numbered sections.
        /// Entries carrying IsAdminOnly are synchronized from the server by Jotunn; the two client
        /// settings at the end are not.
        /// </summary>
        private void CreateConfigValues()
        {
            // Writes the config file every time a value is set, so changes made at runtime
            // persist.
            Config.SaveOnConfigSet = true;

            MaxBurningPiecesConfig = Config.Bind("1 - General", "MaxBurningPieces", 99999, new ConfigDescription("limit number of burning pieces per scene (performance)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            FireDamageConfig = Config.Bind("1 - General", "FireDamage", 0.45f, new ConfigDescription("amount of fire damage per second", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            FireSpreadDamageConfig = Config.Bind("1 - General", "FireSpreadDamage", 1f, new ConfigDescription("amount of fire spread damage per second", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            ConnectedNonBurnableDamageConfig = Config.Bind("1 - General", "ConnectedNonBurnableDamage", 0.25f, new ConfigDescription("burning pieces apply this amount of damage per second to connected non burning pieces", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            ReducedWetFactorConfig = Config.Bind("1 - General", "ReducedWetFactor", 0.33f, new ConfigDescription("percentage fire damage is ruduced to when wet (rain or snow)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            IncreasedWindFactorConfig = Config.Bind("1 - General", "IncreasedWindFactor", 1.5f, new ConfigDescription("percentage fire damage is increased when windy", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            BurningDropsCoalConfig = Config.Bind("1 - General", "BurningDropsCoal", false, new ConfigDescription("burning pieces only drop coal when destroyed (vegetation always only drops coal)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            StopBurningConfig = Config.Bind("1 - General", "StopBurningHealthPercentage", 0f, new ConfigDescription("stop burning if health is below this percentage (0..1)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
           
            FireDamageCausesBurningConfig = Config.Bind("1 - General", "FireDamageCausesBurning", true, new ConfigDescription("all fire damage may cause burning (only special items otherwise)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            UpwardSpreadMultiplierConfig = Config.Bind("1 - General", "UpwardSpreadMultiplier", 1.5f, new ConfigDescription("increased fire spread upwards", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            // The key is PluginName, so this switch appears in the file as "FireSpreads".
            FireSpreadsConfig = Config.Bind("1 - General", PluginName, true, new ConfigDescription("fire spreads from one piece to connected ones", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            LightningDamageCausesBurningConfig = Config.Bind("1 - General", "LightningDamageCausesBurning", true, new ConfigDescription("all lightning damage may cause burning (only special items otherwise)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            
            MaxBurningPiecesConfig = Config.Bind("1 - General", "MaxBurningPieces", 99999, new ConfigDescription("limit number of burning pieces per scene (performance)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            CalculationBatchSizeConfig = Config.Bind("1 - General", "CalculationBatchSize", 2, new ConfigDescription("number of pieces to process per frame", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            FireSpreadDistanceConfig = Config.Bind("1 - General", "FireSpreadDistance", 0.3f, new ConfigDescription("distance to other pieces the fire spreads to", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            RainExtinguishesProbabilityConfig = Config.Bind("1 - General", "RainExtinguishesProbability", 0.3f, new ConfigDescription("probability rain extinguishes fire", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            
            // Read once here and again after each server synchronization; entries take effect
            // through FireController.AddNonBurnable.
            NonBurnablesConfig = Config.Bind("1 - General", "NonBurnablePrefabs", "", new ConfigDescription("comma separated list of non burnable prefab names (restart needed)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            MaxFireHealthConfig = Config.Bind("1 - General", "MaxFireHealth", 50f, new ConfigDescription("amount of fire damage restistence", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));

            // Marked as needing a restart because prefab fire components are added only once, when
            // the Add* methods run.
            WntBurningConfig = Config.Bind("2 - Pieces", "WntBurnable", true, new ConfigDescription("pieces may burn (needs restart)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            SpreadFromFireplaceConfig = Config.Bind("2 - Pieces", "SpreadFromFireplaces", true, new ConfigDescription("fire may spread from fireplaces", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            RainExtinguishesCoveredProbabilityConfig = Config.Bind("2 - Pieces", "RainExtinguishesCovered", 0.1f, new ConfigDescription("probability rain extinguishes fire on pieces under cover", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));


            VegBurningConfig = Config.Bind("3 - Vegetation", "VegetationBurnable", true, new ConfigDescription("vegetation may burn (needs restart)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            TreeBurnRadiusFactorConfig = Config.Bind("3 - Vegetation", "TreeBurnRadius", 0.5f, new ConfigDescription("factor for the distance player starts to burn near trees (needs restart)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));


            CraftableWeaponsConfig = Config.Bind("4 - Weapons", "EternalFlameWeaponsCraftable", true, new ConfigDescription("should the eternal flame weapons be craftable?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            CraftableWaterBombConfig = Config.Bind("4 - Weapons", "WaterBombCraftable", true, new ConfigDescription("should the waterbomb be craftable?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            
            EventImmediateFireConfig = Config.Bind("5 - Events", "EventImmediateFire", "surtlings,army_goblin,hildirboss1", new ConfigDescription("fire/ligthning hit damage immediately ignites fire during these events", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            
            EventThunderstruckBiomeConfig = Config.Bind("5 - Event ThunderStruck", "EventThunderstruckBiome", Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest, new ConfigDescription("Event ThunderStruck biomes", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstruckDurationConfig = Config.Bind("5 - Event ThunderStruck", "EventThunderstruckDuration", 60f, new ConfigDescription("Event ThunderStruck duration in sec", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            // Glob key settings hold comma-separated lists, in the format Parse2List splits.
            EventThunderstruckReqGlobKeyConfig = Config.Bind("5 - Event ThunderStruck", "EventThunderstruckReqGlobKey", "", new ConfigDescription("Event ThunderStruck required GlobKeys (, separated)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstruckNotReqGlobKeyConfig = Config.Bind("5 - Event ThunderStruck", "EventThunderstruckNotReqGlobKey", "defeated_bonemass", new ConfigDescription("Event ThunderStruck not required GlobKeys (, separated)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstruckSpawnIntervalConfig = Config.Bind("5 - Event ThunderStruck", "EventThunderstruckSpawnInterval", 5f, new ConfigDescription("Event ThunderStruck lightning interval in sec", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstruckMinSpawnRadiusConfig = Config.Bind("5 - Event ThunderStruck", "EventThunderstruckMinSpawnRadius", 0.25f, new ConfigDescription("Event ThunderStruck lightning min spawn radius", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstruckMaxSpawnRadiusConfig = Config.Bind("5 - Event ThunderStruck", "EventThunderstruckMaxSpawnRadius", 50f, new ConfigDescription("Event ThunderStruck lightning max spawn radius", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            
            EventThundersnowBiomeConfig = Config.Bind("5 - Event ThunderSnow", "EventThundersnowBiome", Heightmap.Biome.Meadows | Heightmap.Biome.Swamp | Heightmap.Biome.Mountain | Heightmap.Biome.BlackForest, new ConfigDescription("Event ThunderSnow biomes", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThundersnowDurationConfig = Config.Bind("5 - Event ThunderSnow", "EventThundersnowDuration", 60f, new ConfigDescription("Event ThunderSnow duration in sec", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThundersnowReqGlobKeyConfig = Config.Bind("5 - Event ThunderSnow", "EventThundersnowReqGlobKey", "defeated_bonemass", new ConfigDescription("Event ThunderSnow required GlobKeys (, separated)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThundersnowNotReqGlobKeyConfig = Config.Bind("5 - Event ThunderSnow", "EventThundersnowNotReqGlobKey", "defeated_dragon", new ConfigDescription("Event ThunderSnow not required GlobKeys (, separated)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThundersnowSpawnIntervalConfig = Config.Bind("5 - Event ThunderSnow", "EventThundersnowSpawnInterval", 5f, new ConfigDescription("Event ThunderSnow lightning interval in sec", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThundersnowMinSpawnRadiusConfig = Config.Bind("5 - Event ThunderSnow", "EventThundersnowMinSpawnRadius", 0.25f, new ConfigDescription("Event ThunderSnow lightning min spawn radius", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThundersnowMaxSpawnRadiusConfig = Config.Bind("5 - Event ThunderSnow", "EventThundersnowMaxSpawnRadius", 50f, new ConfigDescription("Event ThunderSnow lightning max spawn radius", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
          
            EventThunderstormdryBiomeConfig = Config.Bind("5 - Event ThunderStormDry", "EventThunderstormdryBiome", Heightmap.Biome.Meadows | Heightmap.Biome.Swamp | Heightmap.Biome.Mountain | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains | Heightmap.Biome.Mistlands, new ConfigDescription("Event ThunderStormDry biomes", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstormdryDurationConfig = Config.Bind("5 - Event ThunderStormDry", "EventThunderstormdryDuration", 60f, new ConfigDescription("Event ThunderStormDry duration in sec", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstormdryReqGlobKeyConfig = Config.Bind("5 - Event ThunderStormDry", "EventThunderstormdryReqGlobKey", "defeated_dragon", new ConfigDescription("Event ThunderStormDry required GlobKeys (, separated)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstormdryNotReqGlobKeyConfig = Config.Bind("5 - Event ThunderStormDry", "EventThunderstormdryNotReqGlobKey", "", new ConfigDescription("Event ThunderStormDry not required GlobKeys (, separated)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstormdrySpawnIntervalConfig = Config.Bind("5 - Event ThunderStormDry", "EventThunderstormdrySpawnInterval", 5f, new ConfigDescription("Event ThunderStormDry lightning interval in sec", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstormdryMinSpawnRadiusConfig = Config.Bind("5 - Event ThunderStormDry", "EventThundersnowMinSpawnRadius", 0.25f, new ConfigDescription("Event ThunderSnow lightning min spawn radius", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            EventThunderstormdryMaxSpawnRadiusConfig = Config.Bind("5 - Event ThunderStormDry", "EventThundersnowMaxSpawnRadius", 50f, new ConfigDescription("Event ThunderSnow lightning max spawn radius", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            
            
            // These two use a plain description string with no admin attribute, so each client
            // keeps its own values.
            TargetFPSConfig = Config.Bind("6 - Client config", "TargetFPS", 30, "fire quality will be reducued to reach at least target FPS (+-5)");
            VisualDebugConfig = Config.Bind("6 - Client config", "VisualDebug", false, "turns on visual debugging");
            // Parses the locally loaded list once at startup, before any server values arrive.
            ParseNonBurnableConfig();
            
            
            // Synchronization replaces the local values with the server's, so the list is parsed
            // again to pick up the server's non-burnables.
            SynchronizationManager.OnConfigurationSynchronized += (obj, attr) =>
            {
                ParseNonBurnableConfig();
            };
        }
        
        /// <summary>
        /// Splits the setting on commas and trims each part, so "a, b" yields AddNonBurnable("a")
        /// then AddNonBurnable("b"). Entries are only added here, never removed.
        /// </summary>
        private static void ParseNonBurnableConfig()
        {
            foreach (string s in NonBurnablesConfig.Value.Split(','))
            {
                FireController.AddNonBurnable(s.Trim());
            }
        }

        /// <summary>
        /// Clones a vanilla sword into the fire sword, replaces its attack, stats and hit and block
        /// effects, registers it as a custom item, and adds a forge recipe when weapon crafting is
        /// enabled.
        /// </summary>
        private static void AddSwordEternalFlame()
        {
            // The clone is named "sword_eternal_flame" at first; the rename further down changes
            // the prefab's name again.
            GameObject sword_skel = PrefabManager.Instance.CreateClonedPrefab("sword_eternal_flame", "skeleton_sword_hildir");
            ItemDrop sword_skel_drop = sword_skel.GetComponent<ItemDrop>();
            // Makes dropped copies of the sword get picked up automatically when walked over.
            sword_skel_drop.m_autoPickup = true;

            sword_skel_drop.m_itemData.m_shared.m_name = "$item_sword_eternal";
            sword_skel_drop.m_itemData.m_shared.m_description = "$item_sword_eternal_description";

            // Fire damage from this sword carries FireToolTier, the value the field comment says
            // avoids tool effectiveness reductions.
            sword_skel_drop.m_itemData.m_shared.m_toolTier = FireToolTier;

            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackType = Attack.AttackType.Horizontal;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackAnimation =
                "swing_longsword"; //swing_longsword | battleaxe_attack | atgeir_attack | spear_poke  | knife_stab | knife_secondary | atgeir_secondary | battleaxe_attack | battleaxe_secondary | axe_secondary 
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackRandomAnimations = 0;
            // A three-hit chain whose last hit uses m_lastChainDamageMultiplier, set to 2 below.
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackChainLevels = 3;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_loopingAttack = false;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_consumeItem = false;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_hitTerrain = true;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_isHomeItem = false;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackStamina = 18f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackEitr = 0f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackHealth = 0f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackHealthPercentage = 0f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_speedFactor = 0.3f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_speedFactorRotation = 0.3f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackStartNoise = 10f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackHitNoise = 40f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_damageMultiplier = 1f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_forceMultiplier = 1f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_staggerMultiplier = 1f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_recoilPushback = 0f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_selfDamage = 0;
            // No origin joint is named for the attack.
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackOriginJoint = null;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackRange = 2.4f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackHeight = 1f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackOffset = 0f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_reloadTime = 2f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackAngle = 90f;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_attackRayWidth = 0.5f;
            // Each hit is placed at the closest point found on the target.
            sword_skel_drop.m_itemData.m_shared.m_attack.m_hitPointtype = Attack.HitPointType.Closest;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_multiHit = true;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_lastChainDamageMultiplier = 2;
            sword_skel_drop.m_itemData.m_shared.m_attack.m_raiseSkillAmount = 1f;
            sword_skel_drop.m_itemData.m_shared.m_damages.m_slash = 75f;
            sword_skel_drop.m_itemData.m_shared.m_damages.m_fire = 40f;
            sword_skel_drop.m_itemData.m_shared.m_blockPower = 52f;
            // Durability 250, worn down during use because m_useDurability is set on the next
            // line.
            sword_skel_drop.m_itemData.m_shared.m_maxDurability = 250f;
            sword_skel_drop.m_itemData.m_shared.m_useDurability = true;

            sword_skel_drop.m_itemData.m_shared.m_backstabBonus = 3f;
            sword_skel_drop.m_itemData.m_shared.m_deflectionForce = 24f;
            sword_skel_drop.m_itemData.m_shared.m_deflectionForcePerLevel = 5f;
            sword_skel_drop.m_itemData.m_shared.m_timedBlockBonus = 2f;
            sword_skel_drop.m_itemData.m_shared.m_armor = 20f;
            sword_skel_drop.m_itemData.m_shared.m_armorPerLevel = 1f;
            sword_skel_drop.m_itemData.m_shared.m_damagesPerLevel.m_fire = 8f;
            sword_skel_drop.m_itemData.m_shared.m_attackForce = 42f;
            sword_skel_drop.m_itemData.m_shared.m_dodgeable = true;
            sword_skel_drop.m_itemData.m_shared.m_blockable = true;
            sword_skel_drop.m_itemData.m_shared.m_maxQuality = 4;
            sword_skel_drop.m_itemData.m_shared.m_weight = 0.9f;
            sword_skel_drop.m_itemData.m_shared.m_teleportable = true;
            sword_skel_drop.m_itemData.m_shared.m_equipDuration = 0.2f;
            sword_skel_drop.m_itemData.m_shared.m_movementModifier = -0.05f;

            // Skill hits on this attack are checked against characters.
            sword_skel_drop.m_itemData.m_shared.m_attack.m_skillHitType = DestructibleType.Character;

            // Builds the hit effects: a hit sound, the torch hit visual and a camera shake, one
            // vanilla prefab per slot.
            EffectList effectList = new EffectList();

            // Each of the three slots gets variant -1 and is enabled.
            effectList.m_effectPrefabs = new EffectList.EffectData[3];

            effectList.m_effectPrefabs[0] = new EffectList.EffectData();
            effectList.m_effectPrefabs[0].m_variant = -1;
            effectList.m_effectPrefabs[0].m_enabled = true;
            effectList.m_effectPrefabs[0].m_prefab = PrefabManager.Instance.GetPrefab("sfx_sword_hit");
            
            effectList.m_effectPrefabs[1] = new EffectList.EffectData();
            effectList.m_effectPrefabs[1].m_variant = -1;
            effectList.m_effectPrefabs[1].m_enabled = true;
            effectList.m_effectPrefabs[1].m_prefab = PrefabManager.Instance.GetPrefab("vfx_torch_hit");
            
            effectList.m_effectPrefabs[2] = new EffectList.EffectData();
            effectList.m_effectPrefabs[2].m_variant = -1;
            effectList.m_effectPrefabs[2].m_enabled = true;
            effectList.m_effectPrefabs[2].m_prefab = PrefabManager.Instance.GetPrefab("fx_hit_camshake");

            // The array replaces the sword's hit effects as a whole.
            sword_skel_drop.m_itemData.m_shared.m_hitEffect = effectList;
            
            // A fresh EffectList is built so the block effects do not share an object with the hit
            // effects just assigned.
            effectList = new EffectList();

            effectList.m_effectPrefabs = new EffectList.EffectData[3];

            effectList.m_effectPrefabs[0] = new EffectList.EffectData();
            effectList.m_effectPrefabs[0].m_variant = -1;
            effectList.m_effectPrefabs[0].m_enabled = true;
            effectList.m_effectPrefabs[0].m_prefab = PrefabManager.Instance.GetPrefab("sfx_metal_blocked");
            
            effectList.m_effectPrefabs[1] = new EffectList.EffectData();
            effectList.m_effectPrefabs[1].m_variant = -1;
            effectList.m_effectPrefabs[1].m_enabled = true;
            effectList.m_effectPrefabs[1].m_prefab = PrefabManager.Instance.GetPrefab("vfx_blocked");
            
            effectList.m_effectPrefabs[2] = new EffectList.EffectData();
            effectList.m_effectPrefabs[2].m_variant = -1;
            effectList.m_effectPrefabs[2].m_enabled = true;
            effectList.m_effectPrefabs[2].m_prefab = PrefabManager.Instance.GetPrefab("fx_blocked_camshake");
            
            sword_skel_drop.m_itemData.m_shared.m_blockEffect = effectList;
            
            // The sword plays no start effect.
            sword_skel_drop.m_itemData.m_shared.m_startEffect = null;
     
            // Passing true lets Jotunn resolve mock references in the prefab when the item is
            // added.
            CustomItem sword_skel_item = new CustomItem(sword_skel, true);
            // A component's name is its GameObject's name, so this renames the whole prefab to
            // "item_sword_eternal_flame".
            sword_skel_item.ItemDrop.name = "item_sword_eternal_flame";
            ItemManager.Instance.AddItem(sword_skel_item);
            // Queued for icon rendering in RenderSprites.
            item_sprites.Add(sword_skel_item);
         
            // The item is registered whether or not crafting is enabled; this switch only controls
            // the recipe.
            if (CraftableWeaponsConfig.Value)
            {
                // The recipe is built as a raw Recipe object; the crafting station and materials
                // are mocks, resolved by the CustomRecipe created below.
                Recipe sword_skel_recipe = ScriptableObject.CreateInstance<Recipe>();
                sword_skel_recipe.name = "SwordEternalFlame";
                sword_skel_recipe.m_item = sword_skel_drop;
                // Station mock named "blackforge"; the later recipes use RecipeConfig with the
                // string "BlackForge" instead.
                sword_skel_recipe.m_craftingStation = Jotunn.Entities.Mock<CraftingStation>.Create("blackforge");
                // Materials: Flametal 15 plus 5 per upgrade level, Iron 5 plus 1, YggdrasilWood 3
                // plus 1.
                Piece.Requirement fireMetalRequirement = MockRequirement.Create("Flametal", 15, true);
                fireMetalRequirement.m_amountPerLevel = 5;
                Piece.Requirement ironRequirement = MockRequirement.Create("Iron", 5, true);
                ironRequirement.m_amountPerLevel = 1;
                Piece.Requirement woodRequirement = MockRequirement.Create("YggdrasilWood", 3, true);
                woodRequirement.m_amountPerLevel = 1;


                // The array order sets the order in which the requirements are listed.
                List<Piece.Requirement> reqs = new List<Piece.Requirement>() { fireMetalRequirement, ironRequirement, woodRequirement };
                sword_skel_recipe.m_resources = reqs.ToArray();
                // Both true flags ask Jotunn to fix the mocked references: the station and the
                // requirement items.
                CustomRecipe craftable_sword = new CustomRecipe(sword_skel_recipe, true, true);
                ItemManager.Instance.AddRecipe(craftable_sword);
            }
        }


        /// <summary>
        /// Clones the vanilla bile bomb, its projectile and its explosion into a fire bomb,
        /// attaches burning torch particles to the held bomb and the projectile, and turns the
        /// explosion's poison damage into fire damage.
        /// </summary>
        private static void AddBombEternalFlame()
        {
            // The three clones are linked to each other below: the item fires the projectile,
            // which spawns the explosion on hit.
            GameObject bombeternalflame = PrefabManager.Instance.CreateClonedPrefab("bomb_eternal_flame", "BombBile");
            GameObject bombeternalflame_projectile = PrefabManager.Instance.CreateClonedPrefab("bomb_eternal_flame_projectile", "bilebomb_projectile");
            GameObject bombeternalflame_explosion = PrefabManager.Instance.CreateClonedPrefab("bomb_eternal_flame_explosion", "bilebomb_explosion");

            // Carried-torch particles on the surtling trophy serve as the flame source for the
            // bomb and its projectile.
            Transform surtlingTorch = PrefabManager.Instance.GetPrefab("TrophySurtling").transform.Find("attach").Find("fx_Torch_Carried");
            PrefabManager.Instance.CreateClonedPrefab("bidfenring", "Fenring_attack_flames_aoe");

            // A second copy of the torch is parented under the held bomb's "attach" child and
            // centred on it.
            GameObject bid_bomb_fire = PrefabManager.Instance.CreateClonedPrefab("bid_bomb_fire", surtlingTorch.gameObject);
            bid_bomb_fire.layer = 12; // to hit destroyable ground
            bid_bomb_fire.transform.parent = bombeternalflame.transform.Find("attach");
            bid_bomb_fire.transform.localPosition = Vector3.zero;

            // The explosion deals 30 fire damage instead of poison and lasts 3 seconds.
            Aoe aoe = bombeternalflame_explosion.GetComponent<Aoe>();
            aoe.m_damage.m_poison = 0f;
            aoe.m_damage.m_fire = 30f;
            aoe.m_ttl = 3f;
            // Marks explosion damage with FireToolTier, as the sword does.
            aoe.m_toolTier = FireToolTier;

            // Removes the two wet splash particle children inherited from the bile explosion.
            Transform particler = bombeternalflame_explosion.transform.Find("particles");
            UnityEngine.Object.Destroy(particler.Find("wetsplsh").gameObject);
            UnityEngine.Object.Destroy(particler.Find("splash_overtime").gameObject);

            // The projectile now spawns the fire explosion on impact.
            bombeternalflame_projectile.GetComponent<Projectile>().m_spawnOnHit = bombeternalflame_explosion;
            // Another torch copy rides on the projectile so the bomb burns visibly in flight.
            GameObject bid_projectile_fire = PrefabManager.Instance.CreateClonedPrefab("bid_projectile_fire", surtlingTorch.gameObject);
            bid_projectile_fire.layer = 12; // to hit destroyable ground
            bid_projectile_fire.transform.parent = bombeternalflame_projectile.transform;
            bid_projectile_fire.transform.localPosition = Vector3.zero;

            ItemDrop bomb_drop = bombeternalflame.GetComponent<ItemDrop>();
            // Throwing the item launches the cloned projectile instead of the vanilla one.
            bomb_drop.m_itemData.m_shared.m_attack.m_attackProjectile = bombeternalflame_projectile;
            bomb_drop.m_itemData.m_shared.m_name = "$item_bomb_eternal";
            bomb_drop.m_itemData.m_shared.m_description = "$item_bomb_eternal_description";

            // Projectile and explosion are spawned at runtime rather than carried as items, so
            // they are registered as prefabs on their own.
            PrefabManager.Instance.AddPrefab(bombeternalflame_projectile);
            PrefabManager.Instance.AddPrefab(bombeternalflame_explosion);
            
            // Registers the bomb; the rename after it must match the name used by the recipe
            // below.
            CustomItem bombeternalflame_item = new CustomItem(bombeternalflame, true);
            // Renames the prefab GameObject to "item_bomb_eternal_flame", the name the recipe
            // below refers to.
            bombeternalflame_item.ItemDrop.name = "item_bomb_eternal_flame";
            ItemManager.Instance.AddItem(bombeternalflame_item);
            item_sprites.Add(bombeternalflame_item);

            // Reads CraftableWeaponsConfig, the same switch as the sword and arrows.
            if (CraftableWeaponsConfig.Value)
            {
                // Tar 5, Flametal 1 and Bilebag 1 at the BlackForge, yielding 3 bombs per craft.
                RecipeConfig bomb_recipe = new RecipeConfig();
                bomb_recipe.Item = "item_bomb_eternal_flame";
                bomb_recipe.AddRequirement(new RequirementConfig("Flametal", 1));
                bomb_recipe.AddRequirement(new RequirementConfig("Bilebag", 1));
                bomb_recipe.AddRequirement(new RequirementConfig("Tar", 5));
                bomb_recipe.CraftingStation = "BlackForge";
                bomb_recipe.Amount = 3;

                ItemManager.Instance.AddRecipe(new CustomRecipe(bomb_recipe));
            }
        }


        /// <summary>
        /// Returns a new gradient that keeps s_waterColor at full alpha over the whole particle
        /// lifetime, with identical keys at times 0 and 1.
        /// </summary>
        private static Gradient GetWaterGradient()
        {
            var gradient = new Gradient();
            var colorKeys = new GradientColorKey[2];
            var alphaKeys = new GradientAlphaKey[2];
            colorKeys[0].color = s_waterColor;
            colorKeys[0].time = 0f;
            colorKeys[1].color = colorKeys[0].color;
            colorKeys[1].time = 1f;
            alphaKeys[0].alpha = 1f;
            alphaKeys[0].time = 0f;
            alphaKeys[1].alpha = 1f;
            alphaKeys[1].time = 1f;
            gradient.SetKeys(colorKeys, alphaKeys);
            return gradient;
        }

        /// <summary>
        /// Takes one particle object out of a fresh clone of the vanilla wet effect, parents it
        /// under the given object at zero local offset, tints it with the water gradient and
        /// returns its particle system so callers can tune it.
        /// </summary>
        private static ParticleSystem AddWaterToGO(GameObject parent)
        {
            // Every call clones under the same name, "bid_water_item"; the clone is only a source
            // and is destroyed right after.
            GameObject bid_water_item = PrefabManager.Instance.CreateClonedPrefab("bid_water_item", "vfx_Wet");

            // Only the "vfx_BloodHit 1" child is kept.
            GameObject water = bid_water_item.transform.Find("vfx_BloodHit 1").gameObject;
            // The child is detached first so that destroying the clone does not destroy it too.
            water.transform.parent = null;
            // Destroy runs at the end of the frame; by then the child has already left the clone's
            // hierarchy.
            UnityEngine.Object.Destroy(bid_water_item);

            water.layer = 12; // to hit destroyable ground
            water.transform.parent = parent.transform;
            water.transform.localPosition = Vector3.zero;
            // The first particle system in the child or below it is the one returned.
            var particleSystem = water.GetComponentInChildren<ParticleSystem>();

            // Particle modules are views onto the system, so setting the color on this local copy
            // changes the system itself.
            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particleSystem.colorOverLifetime;
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(GetWaterGradient());

            return particleSystem;
        }

        /// <summary>
        /// Builds the water bomb from the bile bomb: the mesh gets a dimmer copy of a blue brazier
        /// coal material, water particles go on the held bomb, projectile and explosion, and the
        /// explosion becomes a harmless splash that hits everyone in range.
        /// </summary>
        private static void AddBombWater()
        {
            GameObject bombwater = PrefabManager.Instance.CreateClonedPrefab("bomb_water", "BombBile");
            GameObject bombwater_projectile = PrefabManager.Instance.CreateClonedPrefab("bomb_water_projectile", "bilebomb_projectile");
            GameObject bombwater_explosion = PrefabManager.Instance.CreateClonedPrefab("bomb_water_explosion", "bilebomb_explosion");

            // new Material copies the brazier's shared material, so the edits below leave the
            // brazier unchanged.
            Material _bombTorchMat = new Material(PrefabManager.Instance.GetPrefab("MountainKit_brazier_blue").transform.Find("_enabled").Find("Coal (1)").GetComponent<MeshRenderer>().sharedMaterial);
            // Tiles the texture six times in each direction across the mesh.
            _bombTorchMat.mainTextureScale = new Vector2(6, 6);
            Color c = _bombTorchMat.GetColor("_EmissionColor");
            // Halves all four emission channels, so (0.8, 0.4, 1, 1) becomes (0.4, 0.2, 0.5, 0.5).
            Color resCol = new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f, c.a * 0.5f);
            _bombTorchMat.SetColor("_EmissionColor", resCol);

            // The held bomb and the projectile share this one material instance.
            bombwater.transform.Find("attach").Find("bomb").GetComponent<MeshRenderer>().sharedMaterial = _bombTorchMat;
            // Removes the ooze child of the bile bomb from the held model.
            UnityEngine.Object.Destroy(bombwater.transform.Find("attach").Find("bomb").Find("ooz").gameObject);
            bombwater_projectile.transform.Find("bomb").GetComponent<MeshRenderer>().sharedMaterial = _bombTorchMat;
            // The held bomb gets a slow drip: rate 5 per second, 0.6 second lifetime and a narrow
            // emission shape.
            ParticleSystem particleSystem = AddWaterToGO(bombwater.transform.Find("attach").Find("bomb").gameObject);
            // coordinate the timing with the swing animation
            ParticleSystem.MainModule main = particleSystem.main;
            main.startLifetime = 0.6f;
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.rateOverTime = 5f;
            ParticleSystem.ShapeModule shape = particleSystem.shape;
            shape.scale = new Vector3(0.25f, 0.5f, 0.25f);
            
            // The projectile gets water particles with default settings, and its ooze child is
            // removed.
            AddWaterToGO(bombwater_projectile);
            UnityEngine.Object.Destroy(bombwater_projectile.transform.Find("ooz").gameObject);

            // Radius 3, no poison, fire or blunt damage, and 1.3 seconds of life; the explosion
            // touches every target kind but does no damage.
            Aoe aoe = bombwater_explosion.GetComponent<Aoe>();
            aoe.m_hitSame = true; // also hit same kind (enemies and players affected)
            aoe.m_hitOwner = true;
            aoe.m_hitFriendly = true;
            aoe.m_hitEnemy = true;
            aoe.m_radius = 3f;
            aoe.m_damage.m_poison = 0f;
            aoe.m_damage.m_fire = 0f;
            aoe.m_damage.m_blunt = 0f;
            aoe.m_ttl = 1.3f;
            // Negative FireToolTier, the opposite sign to the fire items.
            aoe.m_toolTier = -FireToolTier;

            // Strips seven fire, ooze and splash particle children left over from the bile
            // explosion.
            Transform particler = bombwater_explosion.transform.Find("particles");
            UnityEngine.Object.Destroy(particler.Find("wetsplsh").gameObject);
            UnityEngine.Object.Destroy(particler.Find("splash_overtime").gameObject);
            UnityEngine.Object.Destroy(particler.Find("ooz (1)").gameObject);
            UnityEngine.Object.Destroy(particler.Find("flakes").gameObject);
            UnityEngine.Object.Destroy(particler.Find("flame ring").gameObject);
            UnityEngine.Object.Destroy(particler.Find("low_flames").gameObject);
            UnityEngine.Object.Destroy(particler.Find("flames (2)").gameObject);
            // Tints the explosion's first light with the water color.
            bombwater_explosion.GetComponentInChildren<Light>().color = s_waterColor;

            // Connects the projectile to the water explosion it spawns on impact.
            bombwater_projectile.GetComponent<Projectile>().m_spawnOnHit = bombwater_explosion;
            // Explosion water fills a wide box, 7.5 by 5 by 7.5, with up to 300 particles at 200
            // per second.
            particleSystem = AddWaterToGO(bombwater_explosion);
            main = particleSystem.main;
            shape = particleSystem.shape;
            shape.scale = new Vector3(7.5f, 5f, 7.5f);
            main.maxParticles = 300;
            emission = particleSystem.emission;
            emission.rateOverTime = 200f;

            // Clones a bathtub splash effect as the explosion's splash, recolors its "RightSplash"
            // system and removes its "drops (1)" child.
            GameObject water_splash = PrefabManager.Instance.CreateClonedPrefab("vfx_watersplash_bomb", "vfx_watersplash_bathtub");
            particleSystem = water_splash.transform.Find("RightSplash").GetComponent<ParticleSystem>();
            UnityEngine.Object.Destroy(water_splash.transform.Find("drops (1)").gameObject);
            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particleSystem.colorOverLifetime;
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(GetWaterGradient());
            // Parented under the explosion's particles so the splash spawns with every explosion.
            water_splash.transform.parent = bombwater_explosion.transform.Find("particles");
            water_splash.transform.localPosition = Vector3.zero;
            // Every particle system in the splash, including "RightSplash", gets a 5.63 cube
            // shape, up to 300 particles and 200 per second.
            foreach ( ParticleSystem ps in water_splash.GetComponentsInChildren<ParticleSystem>())
            {
                main = ps.main;
                shape = ps.shape;
                shape.scale = new Vector3(5.63f, 5.63f, 5.63f);
                main.maxParticles = 300;
                emission = ps.emission;
                emission.rateOverTime = 200f;
            }
            
            // The item launches the water projectile and shows its own name and description
            // tokens.
            ItemDrop bomb_drop = bombwater.GetComponent<ItemDrop>();
            bomb_drop.m_itemData.m_shared.m_attack.m_attackProjectile = bombwater_projectile;
            bomb_drop.m_itemData.m_shared.m_name = "$item_bomb_water";
            bomb_drop.m_itemData.m_shared.m_description = "$item_bomb_water_description";

            // Registered for runtime spawning, as with the fire bomb.
            PrefabManager.Instance.AddPrefab(bombwater_projectile);
            PrefabManager.Instance.AddPrefab(bombwater_explosion);
            
            // The rename to "item_bomb_water" must match bombwater_recipe.Item below.
            CustomItem bombwater_item = new CustomItem(bombwater, true);
            bombwater_item.ItemDrop.name = "item_bomb_water";
            ItemManager.Instance.AddItem(bombwater_item);
            item_sprites.Add(bombwater_item);
         
            // Gated by its own switch, separate from the fire weapons.
            if (CraftableWaterBombConfig.Value)
            {
                RecipeConfig bombwater_recipe = new RecipeConfig();
                bombwater_recipe.Item = "item_bomb_water";
                bombwater_recipe.AddRequirement(new RequirementConfig("LeatherScraps", 1));
                bombwater_recipe.CraftingStation = "piece_workbench";
                bombwater_recipe.Amount = 5;

                ItemManager.Instance.AddRecipe(new CustomRecipe(bombwater_recipe));
            }
        }

        /// <summary>
        /// Clones the vanilla fire arrow into a stronger fire arrow with FireToolTier and 72 fire
        /// damage, and adds a torch flame at the arrow's tail.
        /// </summary>
        private static void AddArrowEternalFlame()
        {
            // Same torch source as the fire bomb.
            Transform surtlingTorch = PrefabManager.Instance.GetPrefab("TrophySurtling").transform.Find("attach").Find("fx_Torch_Carried");
            
            // Parented under the arrow model further down.
            GameObject bid_arrow_fire = PrefabManager.Instance.CreateClonedPrefab("bid_arrow_fire", surtlingTorch.gameObject);
            // Projectile clone is assigned to the arrow's attack further down; no damage or tier
            // is changed on the projectile itself.
            GameObject arrowflame = PrefabManager.Instance.CreateClonedPrefab("arrow_eternal_flame", "ArrowFire");
            GameObject projectile = PrefabManager.Instance.CreateClonedPrefab("arrow_eternal_flame_projectile", "bow_projectile_fire");

            ItemDrop arrowflame_drop = arrowflame.GetComponent<ItemDrop>();
            arrowflame_drop.m_autoPickup = true;
            arrowflame_drop.m_itemData.m_shared.m_name = "$item_arrow_eternal";
            arrowflame_drop.m_itemData.m_shared.m_description = "$item_arrow_eternal_description";
            // Tags the arrow's fire damage with FireToolTier, like the sword.
            arrowflame_drop.m_itemData.m_shared.m_toolTier = FireToolTier;
            // Fire damage is set to 72.
            arrowflame_drop.m_itemData.m_shared.m_damages.m_fire = 72f;
        
            CustomItem arrowflame_item = new CustomItem(arrowflame, true);
            // Renames the prefab to "item_arrow_eternal_flame", the name the recipe uses.
            arrowflame_item.ItemDrop.name = "item_arrow_eternal_flame";
            
            // Set after the CustomItem is created; it writes to the same ItemDrop, so the
            // registered item still sees it.
            arrowflame_drop.m_itemData.m_shared.m_attack.m_attackProjectile = projectile;

            bid_arrow_fire.layer = 12; // to hit destroyable ground
            // Offset half a unit along local -z under "model".
            bid_arrow_fire.transform.parent = arrowflame.transform.Find("model");
            bid_arrow_fire.transform.localPosition = new Vector3(0, 0, -0.5f);

            // Only the projectile is added as a prefab; this method creates no explosion.
            PrefabManager.Instance.AddPrefab(projectile);
            ItemManager.Instance.AddItem(arrowflame_item);
            item_sprites.Add(arrowflame_item);
            
            // Tar 5, Flametal 2 and YggdrasilWood 10 yield 20 arrows at the BlackForge.
            if (CraftableWeaponsConfig.Value)
            {
                RecipeConfig f_arrow_recipe = new RecipeConfig();
                f_arrow_recipe.Item = "item_arrow_eternal_flame";
                f_arrow_recipe.AddRequirement(new RequirementConfig("Flametal", 2));
                f_arrow_recipe.AddRequirement(new RequirementConfig("YggdrasilWood", 10));
                f_arrow_recipe.AddRequirement(new RequirementConfig("Tar", 5));
                f_arrow_recipe.Amount = 20;
                f_arrow_recipe.CraftingStation = "BlackForge";
            
                ItemManager.Instance.AddRecipe(new CustomRecipe(f_arrow_recipe));
            }
        }

        /// <summary>
        /// Builds the fire template from the vanilla fire pit's high-quality particle child. It
        /// stores the template in particlesChild and the coal drop in m_coal_itemdrop; this must
        /// run before any Add* method that calls AddFireComponents.
        /// </summary>
        private void PrepareFireMaster()
        {
            
            // "_enabled_high" is the fire pit's burning-state child used as the particle source.
            var mainObject = PrefabManager.Instance.GetPrefab("fire_pit");
            Transform particlesTransform = mainObject.transform.Find("_enabled_high");

            // Cloned so the edits below leave the real fire pit unchanged.
            particlesChild = PrefabManager.Instance.CreateClonedPrefab("bid_fire", particlesTransform.gameObject).transform;
            // Cached for code that needs the coal drop.
            m_coal_itemdrop = PrefabManager.Instance.GetPrefab("Coal").GetComponent<ItemDrop>();
            
            // Disable referenced, but unneeded particles
            string[] childNames = { "Point light", "SmokeSpawner", "SFX" };
            // Children missing from the clone are skipped rather than causing a failure.
            foreach (var childName in childNames)
            {
                Transform child = particlesChild.transform.Find(childName);
                if (child != null)
                {
                    child.gameObject.SetActive(false);
                }
            }
            
            // Disable unnecessary particles for performance
            Transform particlesObject = particlesChild.transform.Find("Particles");
            // "Particles" is not null-checked, so the fire pit must still have that child.
            string[] particleChildNames = { "smoke (1)", "sparcs (1)", "flare"};
            foreach (var particleChildName in particleChildNames)
            {
                Transform child = particlesObject.Find(particleChildName);
                if (child != null)
                {
                    child.gameObject.SetActive(false);
                }
            }
            
            // disable light source other than fire
            UnityEngine.Object.Destroy(particlesChild.transform.Find("Quad (1)").gameObject);
            
            // remove base fire source
            UnityEngine.Object.Destroy(particlesChild.transform.Find("Particles").Find("low_flames").gameObject);
            // With both base flame systems removed, "flames (1)" is the main flame left.
            UnityEngine.Object.Destroy(particlesChild.transform.Find("Particles").Find("flames").gameObject);

            // make fire texture higher resolution)
            ParticleSystemRenderer mainFire =
                particlesChild.transform.Find("Particles").Find("flames (1)").GetComponent<ParticleSystemRenderer>();
            // Reading .material gives this renderer its own material instance, so the upscaled
            // 256x256 texture affects only the template and its copies.
            mainFire.material.mainTexture = Scaler.ScaleTexture(mainFire.material.mainTexture, 256, 256);
        }

        /// <summary>
        /// Clones the vanilla lightning area effect as "fire_lightning", gives each of its Aoe
        /// components FireToolTier, and registers it as a prefab.
        /// </summary>
        private void PrepareLightningMaster()
        {
            var lightning = PrefabManager.Instance.CreateClonedPrefab("fire_lightning", "lightningAOE");
            foreach (Aoe aoe in lightning.GetComponentsInChildren<Aoe>())
            {
                aoe.m_toolTier = FireToolTier;
            }
            PrefabManager.Instance.AddPrefab(lightning);
        }

        /// <summary>
        /// Runs once vanilla prefabs exist: builds the fire template, then the four item clones and
        /// the lightning prefab.
        /// </summary>
        private void AddClonedItems()
        {
            //https://valheim-modding.github.io/Jotunn/guides/clone-items.html
            PrepareFireMaster();
            // Each item method adds its item to item_sprites, which MakeIcons uses later.
            AddSwordEternalFlame();
            AddBombEternalFlame();
            AddArrowEternalFlame();
            AddBombWater();
            PrepareLightningMaster();
            
            // Unsubscribes, so any later raise of the event does not run the cloning again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddClonedItems;
            
        }

        /// <summary>
        /// Waits one frame, then renders a 128x128 isometric icon for every queued item and
        /// replaces the item's icon array with it. The queue is cleared at the end, so a second run
        /// renders nothing.
        /// </summary>
        private static IEnumerator RenderSprites()
        {
            //it needs a sec for everything to load, otherwise it will just make dark icons
            yield return null;
            foreach (CustomItem i in item_sprites)
            {
                i.ItemDrop.m_itemData.m_shared.m_icons = new Sprite[1]; //has to be recreated 
                
                // Create a render request
                RenderManager.RenderRequest request = new RenderManager.RenderRequest(i.ItemPrefab);
                request.Width = 128;
                request.Height = 128;
                request.Rotation = RenderManager.IsometricRotation;

                // The rendered sprite goes into the single slot of the new icon array.
                i.ItemDrop.m_itemData.m_shared.m_icons[0] = RenderManager.Instance.Render(request);
            }   
            // Cleared after rendering so the items are not kept or rendered again.
            item_sprites.Clear();
        }

        /// <summary>
        /// The coroutine is an instance method of this MonoBehaviour, so RenderSprites' static
        /// iterator can run over several frames.
        /// </summary>
        private void MakeIcons()
        {
            StartCoroutine(RenderSprites());
        }

        /// <summary>
        /// Goes through every prefab name known to the scene and adds fire components to each
        /// prefab that is burnable or holds a fire source.
        /// </summary>
        public static void AddFirePrefabs()
        {
            print("adding fire to pieces");
            // Needs ZNetScene.instance, so it can run only once a scene exists.
            List<string> prefabNames = ZNetScene.instance.GetPrefabNames();
            
            foreach (string prefabName in prefabNames)
            {
                // Resolves the name through Jotunn's PrefabManager.
                GameObject piecePrefab = PrefabManager.Instance.GetPrefab(prefabName);
                if (FireController.IsBurnable(piecePrefab) || FireController.ContainsFireSource(piecePrefab))
                {
                    // Safe to call again later, since AddFireComponents returns early when
                    // "bid_fire" is already present.
                    FireSpreads.AddFireComponents(piecePrefab);
                }
            }
        }

        /// <summary>
        /// Collects every object with a WearNTear, TreeBase, TreeLog or Destructible in each
        /// location prefab and adds fire components to those that are burnable or hold a fire
        /// source.
        /// </summary>
        public static void AddFireLocations()
        {
            print("adding fire to locations");
            // Lazy query: locations with a null prefab are skipped, and an object with several of
            // the four components appears once for each.
            IEnumerable<GameObject> pieces =
                from loc in ZoneSystem.instance.m_locations where loc.m_prefab != null 
                from piece in
                    loc.m_prefab.GetComponentsInChildren<WearNTear>().Select((WearNTear wnt) => wnt.gameObject)
                    .Concat(loc.m_prefab.GetComponentsInChildren<TreeBase>().Select((TreeBase tree) => tree.gameObject))
                    .Concat(loc.m_prefab.GetComponentsInChildren<TreeLog>().Select((TreeLog log) => log.gameObject))
                    .Concat(loc.m_prefab.GetComponentsInChildren<Destructible>().Select((Destructible destruct) => destruct.gameObject))
                select piece;
            // ToList gathers the whole result before any fire child is added; repeats of an object
            // return early in AddFireComponents.
            pieces.Where(piece => FireController.IsBurnable(piece) || FireController.ContainsFireSource(piece)).ToList().ForEach(wnt => AddFireComponents(wnt.gameObject));        
        }
        
        /// <summary>
        /// Adds fire components to burnable objects in dungeon room prefabs. Unlike the other two
        /// passes, it checks only IsBurnable, not fire sources.
        /// </summary>
        public static void AddFireDungeons()
        {
            print("adding fire to dungeons");
            // Each room holds a list of networked views; every view is checked separately.
            foreach (DungeonDB.RoomData room in DungeonDB.instance.m_rooms)
            {
                // Per view, only the first component of each of the four kinds in it or its
                // children is considered.
                foreach (ZNetView netview in room.m_netViews)
                {
                    // Kinds are checked one after another, so a view can get fire on several
                    // objects, or twice on one object, which AddFireComponents then ignores.
                    WearNTear wearAndTear = netview.gameObject.GetComponentInChildren<WearNTear>();
                    if (wearAndTear != null && FireController.IsBurnable(wearAndTear.gameObject))
                    {
                        FireSpreads.AddFireComponents(wearAndTear.gameObject);
                    }
                    
                    TreeBase treeBase = netview.gameObject.GetComponentInChildren<TreeBase>();
                    if (treeBase != null && FireController.IsBurnable(treeBase.gameObject))
                    {
                        FireSpreads.AddFireComponents(treeBase.gameObject);
                    }
                    
                    TreeLog treeLog = netview.gameObject.GetComponentInChildren<TreeLog>();
                    if (treeLog != null && FireController.IsBurnable(treeLog.gameObject))
                    {
                        FireSpreads.AddFireComponents(treeLog.gameObject);
                    }
                    
                    Destructible destructible = netview.gameObject.GetComponentInChildren<Destructible>();
                    if (destructible != null && FireController.IsBurnable(destructible.gameObject))
                    {
                        FireSpreads.AddFireComponents(destructible.gameObject);
                    }
                }
            }
        }
        
        /// <summary>
        /// Gives the world-space box for an object: a 1-unit cube at its position grown to hold
        /// every MeshRenderer below it. Tree footprints are then narrowed, and small firs are
        /// enlarged.
        /// </summary>
        public static Bounds CalculateCombinedBounds(Transform transform)
        {
            // Inactive renderers are included here and filtered out in the loop.
            MeshRenderer[] childRenderers = transform.GetComponentsInChildren<MeshRenderer>();
            
            Bounds combinedBounds = new Bounds(transform.position, Vector3.one); // cannot be 0,0,0; // Initialize with the object's position
            foreach (var renderer in childRenderers)
            {
                // Tests only the renderer's own GameObject flag, not whether its parents are
                // active.
                if (renderer.gameObject.activeSelf)
                {
                    Bounds childBounds = renderer.bounds;
                    combinedBounds.Encapsulate(childBounds);
                }
            }

            // For TreeBase objects the x and z extents are multiplied by 0.7, or by 0.5 for
            // prefabs named with "Beech1". Extents (2, 5, 2) become (1.4, 5, 1.4); height is
            // unchanged.
            if (transform.GetComponent<TreeBase>() != null)
            {
                float factor = 0.7f;
                // Uses the prefab name from Utils.GetPrefabName, whereas the fir check below uses
                // the raw GameObject name.
                if (Utils.GetPrefabName(transform.gameObject).Contains("Beech1") )
                {
                    factor = 0.5f;
                }
                Vector3 cbe = combinedBounds.extents;
                cbe.z *= factor;
                cbe.x *= factor;
                combinedBounds.extents = cbe;
            }

            // Runs after the tree factor, so a small fir with x extent 2 becomes 1.4 and then
            // 1.68.
            if (transform.gameObject.name.StartsWith("FirTree_small"))
            {
                combinedBounds.extents = Vector3.Scale(combinedBounds.extents, new Vector3(1.2f, 1.2f, 1.2f));
            }
            
            return combinedBounds;
        }

        /// <summary>
        /// Measures the flame or torch particle systems of a prefab. It returns null when none are
        /// found, so a fire-source prefab can end up with a null m_firesource.
        /// </summary>
        public static PrefabBounds CalculateFireSourcePrefabBounds(GameObject prefab)
        {

            // May include inactive systems, because FindParticleSystemInChildren asks for those
            // too.
            List<ParticleSystem> particleSystemScript = FindParticleSystemInChildren(prefab.transform);
            if (particleSystemScript == null || particleSystemScript.Count == 0)
            {
                print("particle system not found for " + prefab.name);
                return null;
            }
            
            // Starts as a zero-size box at the origin; each estimate below is also centred at the
            // origin.
            Bounds combinedBounds = new Bounds();
            PrefabBounds prefabBounds = new PrefabBounds();
            
            ParticleSystem particleSystemPrefab = null;
            foreach (var particleSystem in particleSystemScript)
            {
                // All boxes share the origin as their centre, so the union takes the largest size
                // on each axis: (0.5, 0.5, 0.5) and (1, 0.4, 1) give (1, 0.5, 1).
                Bounds psBounds =  EstimateParticleSystemBounds(particleSystem);
                combinedBounds.Encapsulate(psBounds.min);
                combinedBounds.Encapsulate(psBounds.max);
                particleSystemPrefab = particleSystem;
            }
            
            // After the loop, particleSystemPrefab holds the last system found, and the box is
            // moved to that system's world position.
            combinedBounds.center = particleSystemPrefab.transform.position;
            prefabBounds.m_bounds = combinedBounds;
            prefabBounds.m_rotation = prefab.transform.rotation;
            // Offset from the box centre back to the prefab's own position, stored the same way as
            // for mesh bounds.
            prefabBounds.m_offset = prefab.transform.position - combinedBounds.center;
            
            return prefabBounds;
        }
        
        /// <summary>
        /// Returns particle systems at or below the transform, including inactive ones, whose names
        /// contain "flame" or "torch" in any case, then adds the results of the same search on each
        /// direct child.
        /// </summary>
        public static List<ParticleSystem> FindParticleSystemInChildren(Transform currentTransform)
        {
            // ToLower makes "Flames" and "TORCH" match.
            List<ParticleSystem> result = currentTransform.GetComponentsInChildren<ParticleSystem>(true).Where(script => script.name.ToLower().Contains("flame") || script.name.ToLower().Contains("torch")).ToList();
            // add flames recursion to support elder trees
            result.AddRange(currentTransform.Cast<Transform>()
                .SelectMany(child => FindParticleSystemInChildren(child)));
           
            return result;
        }
        
        /// <summary>
        /// Estimates a particle system's size as a cube with edges equal to its constant start
        /// size, centred at the origin; local-space systems are stretched by their shape scale.
        /// </summary>
        private static Bounds EstimateParticleSystemBounds(ParticleSystem psPrefab)
        {
            // start with width as starting size (shurikens)
            Bounds bounds = new Bounds();
            ParticleSystem.MainModule main = psPrefab.main;
            // Reads only the constant form of start size.
            bounds.size = new Vector3(main.startSize.constant, main.startSize.constant, main.startSize.constant);
            
            // if the fire is attached to an object (not stationary), extend the shape based on scale
            if (main.simulationSpace == ParticleSystemSimulationSpace.Local)
            {
                // Start size 0.5 with shape scale (2, 1, 2) gives a size of (1, 0.5, 1).
                ParticleSystem.ShapeModule shape = psPrefab.shape;
                bounds.size = Vector3.Scale(bounds.size, shape.scale);
            }
            
            return bounds;
        }

        /// <summary>
        /// Attaches a disabled fire copy to a prefab, stores its bounds in
        /// FireController.m_allBounds by prefab name, adds FireWearNTear to burnable WearNTear
        /// objects, caches whether it has rigidbodies, and hands off to Scaler.
        /// </summary>
        public static void AddFireComponents(GameObject prefab)
        {
            // A "bid_fire" child marks a prefab that is already done, so repeated calls from the
            // three Add* passes change nothing.
            if( prefab.transform.Find("bid_fire") != null )
            {
                return;
            }

            // particlesChild must already be set, which PrepareFireMaster does.
            GameObject fire = GameObject.Instantiate(particlesChild.gameObject);
            fire.name = "bid_fire";
            // The fire stays inactive in the prefab, so copies spawned from it start unlit.
            fire.SetActive(false);
            
            // Measured on the prefab while it sits at its own origin and rotation; both are stored
            // so the box can be related to the object later.
            Bounds combinedBounds = CalculateCombinedBounds(prefab.transform);
            PrefabBounds prefabBounds = new PrefabBounds();
            prefabBounds.m_bounds = combinedBounds;
            prefabBounds.m_rotation = prefab.transform.rotation;
            // Position minus box centre, for example (0, 0, 0) - (0, 1.5, 0) = (0, -1.5, 0).
            prefabBounds.m_offset = prefab.transform.position - combinedBounds.center;
            
            // Fire sources also get their own particle-based bounds, which can be null.
            if ( FireController.ContainsFireSource(prefab) ) {
                prefabBounds.m_firesource = CalculateFireSourcePrefabBounds(prefab);
            }
            // Keyed by name, so a second prefab with the same name overwrites the entry.
            FireController.m_allBounds[prefab.name] = prefabBounds;

            fire.transform.parent = prefab.transform; //connect to parent for synchronous rotation
            fire.transform.localPosition = Vector3.zero;
            fire.transform.localRotation = Quaternion.identity;
            // Only burnable objects with WearNTear get FireWearNTear; trees, logs and
            // destructibles get just the fire child.
            if (prefab.GetComponent<WearNTear>() != null && FireController.IsBurnable(prefab))
                prefab.AddComponent<FireWearNTear>();

            // Computed once per prefab name; later prefabs with the same name reuse the first
            // result.
            if (!FireController.s_hasRigidBody.ContainsKey(prefab.name))
            {
                FireController.s_hasRigidBody[prefab.name] = (prefab.GetComponentsInChildren<Rigidbody>().Length != 0);
            }

            // Scaler receives the bounds just built.
            Scaler scaler = Scaler.GetScaler(prefab, prefabBounds);
            scaler.ScalePrefab();
            
        }

        /// <summary>
        /// Advances FireController every frame, then samples the frame rate. Time and frames
        /// accumulate until m_refreshTime is reached, and then the rate is frames divided by
        /// seconds: 16 frames over 0.52 s gives about 30.8.
        /// </summary>
        private void Update()
        {
            // Runs before the counters, on every frame including the frame that closes a window.
            FireController.Instance.Update();
            if (m_timeCounter < m_refreshTime)
            {
                m_timeCounter += Time.deltaTime;
                m_frameCounter++;
            }
            else
            {
                // The division is by the measured time, not by m_refreshTime, so overshoot past
                // 0.5 s is taken into account.
                m_lastFramerate = m_frameCounter/m_timeCounter;
                m_frameCounter = 0;
                m_timeCounter = 0f;
            }
        }

        private void OnDestroy()
        {
            // Removes only the patches applied under this plugin's Harmony id.
            harmony.UnpatchAll(harmony.Id);
        }

        /// <summary>
        /// Splits a comma-separated string, trims each part and drops empty ones, so " a, ,b "
        /// gives ["a", "b"].
        /// </summary>
        public static List<string> Parse2List(string input)
        {
            return input.Split(',')
                .Select(part => part.Trim())
                .Where(trimmedPart => !string.IsNullOrEmpty(trimmedPart))
                .ToList();
        }
    
    }
}
