/*
 * Tests the plugin once WorldTest has started the game, loaded the plugin and reset the world. It
 * checks the config sections, the Harmony patches, the four added items with their recipes, icons
 * and words, the three thunder events, the start menu firs, the non-burnable list and sprite
 * saving. The small helpers look items and recipes up in ObjectDB and fire an item's projectile
 * straight into a target. Config changes go through Set, so Dispose puts them back after each
 * test. AssertNoRecipeWhenOff only means something after the matching config has been set to
 * false.
 */
using System.IO;
using System.Linq;
using FireSpreads;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Plugin = FireSpreads.FireSpreads;

// The plugin's start and what it adds: configs, patches, items, recipes, icons, words, events, the main menu.
public class PluginTests : WorldTest
{
    /// <summary>
    /// The four item prefab names that the icon test and the words test walk through.
    /// </summary>
    private static readonly string[] s_items = { "item_sword_eternal_flame", "item_bomb_eternal_flame", "item_arrow_eternal_flame", "item_bomb_water" };

    /// <summary>
    /// Gives the ItemDrop's shared data, which holds damages, tool tier, attack, icons, name and
    /// description.
    /// </summary>
    private static ItemDrop.ItemData.SharedData Item(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.m_shared;

    /// <summary>
    /// Single throws unless exactly one recipe makes the item, so every call also checks there is
    /// no duplicate recipe.
    /// </summary>
    private static Recipe RecipeOf(string item) => ObjectDB.instance.m_recipes.Single(r => r.m_item.name == item);

    // the item's attack throws its projectile, which hits the target
    private static void Throw(string item, GameObject target)
    {
        ItemDrop.ItemData.SharedData shared = Item(item);
        // The projectile starts one unit above the target, and OnHit is called directly, so no
        // flight or physics is needed.
        Projectile projectile = Object.Instantiate(shared.m_attack.m_attackProjectile, target.transform.position + Vector3.up, Quaternion.identity)
            .GetComponent<Projectile>();
        // Copies the item's damages onto the new projectile before the hit.
        projectile.m_damage = shared.m_damages;
        projectile.OnHit(target.GetComponentInChildren<Collider>(), target.transform.position, false, Vector3.up);
    }

    // the recipe comes only while its config is on: adding the item again with it off adds no recipe
    private static void AssertNoRecipeWhenOff(string addMethod)
    {
        int recipes = ObjectDB.instance.m_recipes.Count;
        // AccessTools finds the add method by name even when it is not public, and it is invoked
        // as static with no arguments.
        AccessTools.Method(typeof(Plugin), addMethod).Invoke(null, null);
        Assert.Equal(recipes, ObjectDB.instance.m_recipes.Count);
    }

    [Fact]
    public void PluginStartsWithItsConfigsPatchesAndController()
    {
        // Ordinal order sorts "5 - Event ThunderSnow" before "5 - Events": at index 9 a space
        // (0x20) sorts below 's'.
        Assert.Equal(new[] { "1 - General", "2 - Pieces", "3 - Vegetation", "4 - Weapons", "5 - Event ThunderSnow", "5 - Event ThunderStormDry",
            "5 - Event ThunderStruck", "5 - Events", "6 - Client config" }, s_plugin.Config.Keys.Select(k => k.Section).Distinct().OrderBy(s => s, System.StringComparer.Ordinal));
        // When the key is already bound, Bind returns the existing entry and ignores the default
        // and description, so Same shows the plugin bound exactly this key.
        Assert.Same(Plugin.FireDamageCausesBurningConfig, s_plugin.Config.Bind("1 - General", "FireDamageCausesBurning", false, ""));
        Assert.Same(Plugin.LightningDamageCausesBurningConfig, s_plugin.Config.Bind("1 - General", "LightningDamageCausesBurning", false, ""));

        // The list holds every patched method owned by the plugin's GUID, sorted, so an extra or a
        // missing patch fails the test.
        string[] patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.PluginGUID))
            .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "Character.RPC_Damage", "Destructible.Awake", "Destructible.Destroy", "Destructible.RPC_Damage", "DungeonDB.Start",
            "FejdStartup.Start", "Fireplace.Awake", "Piece.DropResources", "Projectile.OnHit", "RandEventSystem.Awake", "SpawnSystem.FindBaseSpawnPoint",
            "SpawnSystem.IsSpawnPointGood", "TreeBase.Awake", "TreeBase.RPC_Damage", "TreeBase.SpawnLog", "TreeLog.Awake", "TreeLog.Destroy",
            "TreeLog.RPC_Damage", "WearNTear.RPC_Damage", "WearNTear.RPC_Repair", "WearNTear.UpdateVisual", "ZNetView.OnDestroy" }, patched);
        Assert.NotNull(FireController.Instance);
    }

    [Fact]
    public void SwordOfEternalFlameSetsATreeOnFireAndIsCraftableAtTheBlackForgeOnlyWhileSet()
    {
        ItemDrop.ItemData.SharedData sword = Item("item_sword_eternal_flame");
        Assert.Equal(0, ZNetScene.instance.GetPrefab("skeleton_sword_hildir").GetComponent<ItemDrop>().m_itemData.m_shared.m_toolTier);
        GameObject tree = Spawn("Beech1", 0f);
        for (int swing = 0; swing < 2; swing++)
            tree.GetComponent<IDestructible>().Damage(new HitData { m_damage = sword.m_damages, m_toolTier = (short)sword.m_toolTier });
        Assert.True(Burning(tree));

        Recipe recipe = RecipeOf("item_sword_eternal_flame");
        Assert.Equal("blackforge", recipe.m_craftingStation.name);
        // Each resource reads as "name amount", in the recipe's own order.
        Assert.Equal(new[] { "Flametal 15", "Iron 5", "YggdrasilWood 3" }, recipe.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount));
        Set(Plugin.CraftableWeaponsConfig, false);
        AssertNoRecipeWhenOff("AddSwordEternalFlame");
    }

    [Fact]
    public void EternalFlameBombExplosionSetsATreeOnFire()
    {
        GameObject tree = Spawn("Beech1", 0f);
        Throw("item_bomb_eternal_flame", tree);
        // The hit alone does not set the tree burning; it burns only after 2.5 seconds of engine
        // time.
        Assert.False(Burning(tree));
        Engine.Run(2.5f);
        Assert.True(Burning(tree));
        Assert.Equal("blackforge", RecipeOf("item_bomb_eternal_flame").m_craftingStation.name);
    }

    [Fact]
    public void EternalFlameArrowSetsATreeOnFireThroughItsTierWhereAPlainFireArrowDoesNot()
    {
        // With fire damage no longer causing burning, a plain fire arrow cannot ignite anything,
        // so only the eternal flame arrow's tier can.
        Set(Plugin.FireDamageCausesBurningConfig, false);
        GameObject tree = Spawn("Beech1", 0f), other = Spawn("Beech1", 10f);
        Throw("item_arrow_eternal_flame", tree);
        Throw("ArrowFire", other);
        Assert.True(Burning(tree));
        // Resist falls back to the maximum when the key is unset, so the other tree was never
        // weakened.
        Assert.Equal(Plugin.MaxFireHealthConfig.Value, Resist(other));
        Assert.Equal(20, RecipeOf("item_arrow_eternal_flame").m_amount);
    }

    [Fact]
    public void WaterBombPutsOutTreesAndWallsAndWetsABurningCharacterAndIsCraftableOnlyWhileSet()
    {
        // All three targets lie within 2.5 units of the tree, where the water bomb lands.
        GameObject tree = Spawn("Beech1", 0f), wall = Spawn("woodwall", 2.5f), greyling = Spawn("Greyling", -2f);
        // 60 fire at FireToolTier sets the tree and the wall alight, while 1 fire only gives the
        // greyling the Burning status effect.
        Hit(tree, fire: 60f, tier: Plugin.FireToolTier);
        Hit(wall, fire: 60f, tier: Plugin.FireToolTier);
        Hit(greyling, fire: 1f);
        SEMan seman = greyling.GetComponent<Character>().m_seman;
        Assert.True(Burning(tree) && Burning(wall) && seman.HaveStatusEffect("Burning".GetStableHashCode()));

        Throw("item_bomb_water", tree);
        Engine.Run(0.5f);
        Assert.False(Burning(tree));
        Assert.False(Burning(wall));
        // The splash both removes Burning and adds Wet.
        Assert.False(seman.HaveStatusEffect("Burning".GetStableHashCode()));
        Assert.True(seman.HaveStatusEffect("Wet".GetStableHashCode()));

        Assert.Equal("piece_workbench", RecipeOf("item_bomb_water").m_craftingStation.name);
        Set(Plugin.CraftableWaterBombConfig, false);
        AssertNoRecipeWhenOff("AddBombWater");
    }

    [Fact]
    public void EachAddedItemHasItsIconOnceThePiecesAreRegistered()
    {
        foreach (string item in s_items)
        {
            // Single also checks that each item has exactly one icon.
            Texture icon = Assert.Single(Item(item).m_icons).texture;
            Assert.Equal((128, 128), (icon.width, icon.height));
        }
    }

    [Fact]
    public void ThunderEventsCarryTheirConfigAndThunderstruckLightningSetsATreeOnFire()
    {
        RandomEvent[] events = RandEventSystem.instance.m_events.ToArray();
        // Exact sequence: the event list holds only these three, in this order.
        Assert.Equal(new[] { "Thunderstruck", "Thundersnow", "Thunderstormdry" }, events.Select(e => e.m_name));
        Assert.Equal((Plugin.EventThunderstruckDurationConfig.Value, Plugin.EventThundersnowBiomeConfig.Value),
            (events[0].m_duration, events[1].m_biome));
        Assert.Equal(new[] { "defeated_bonemass" }, events[0].m_notRequiredGlobalKeys);
        Assert.Equal(new[] { "defeated_dragon" }, events[2].m_requiredGlobalKeys);
        SpawnSystem.SpawnData lightning = events[0].m_spawn[0];
        Assert.Equal(("fire_lightning", Plugin.EventThunderstruckSpawnIntervalConfig.Value, Plugin.EventThunderstruckMaxSpawnRadiusConfig.Value),
            (lightning.m_prefab.name, lightning.m_spawnInterval, lightning.m_spawnRadiusMax));

        GameObject tree = Spawn("Beech1", 100f, 100f);
        // This spawn data is shared event data, not a config entry, so Set cannot restore it; the
        // finally block puts it back instead.
        lightning.m_spawnRadiusMax = 2f;
        try
        {
            Host.StartEvent("Thunderstruck", tree.transform.position);
            Engine.Run(0.5f);
            float distance = Vector3.Distance(Assert.Single(Live("fire_lightning")).transform.position, tree.transform.position);
            Assert.InRange(distance, lightning.m_spawnRadiusMin, 2f);
            Assert.True(Burning(tree));
            Engine.Run(lightning.m_spawnInterval);
            // One interval later there is still exactly one live lightning.
            Assert.Single(Live("fire_lightning"));
        }
        finally
        {
            lightning.m_spawnRadiusMax = Plugin.EventThunderstruckMaxSpawnRadiusConfig.Value;
        }

        Transform thor = SceneManager.GetActiveScene().GetRootGameObjects().Single(go => go.name == "Thor(Clone)").transform;
        // Thor hangs at height 85 and the tree stands at y 0, so the distance checked below is
        // horizontal.
        Assert.Equal(85f, thor.position.y);
        Assert.InRange(Vector3.Distance(thor.position, tree.transform.position + Vector3.up * 85f),
            Plugin.EventThunderstruckMinSpawnRadiusConfig.Value, Plugin.EventThunderstruckMaxSpawnRadiusConfig.Value);
    }

    [Fact]
    public void MenuFirsLeftOfMinus170GetFireByChance()
    {
        GameObject menu = SceneManager.GetActiveScene().GetRootGameObjects().Single(go => go.name == "StartScene");
        Transform[] firs = menu.transform.Cast<Transform>().ToArray();
        Transform[] alight = firs.Where(fir => fir.Find("bid_fire") != null).ToArray();
        Assert.All(alight, fir => Assert.True(fir.position.x < -170f));
        // If the menu holds the 40 firs WorldTest passes to StartMenu (x from -395 to -5), then 23
        // stand left of -170. Between 1 and 22 may burn: some burn, but never all.
        Assert.InRange(alight.Length, 1, firs.Count(fir => fir.position.x < -170f) - 1);
        // Burning firs also get emission turned on in their material.
        Assert.All(alight, fir => Assert.True(fir.GetComponentInChildren<MeshRenderer>().material.IsKeywordEnabled("_EMISSION")));
    }

    [Fact]
    public void ANameAddedToNonBurnablePrefabsAndSynchronizedNoLongerBurns()
    {
        GameObject prefab = PrefabManager.Instance.CreateClonedPrefab("wood_wall_synced", "stone_wall_1x1");
        // A stone wall given wood material counts as burnable, so the change that follows comes
        // only from the list.
        prefab.GetComponent<WearNTear>().m_materialType = WearNTear.MaterialType.Wood;
        PrefabManager.Instance.AddPrefab(prefab);
        Assert.True(FireController.IsBurnable(prefab));

        // The spaces and the trailing comma check that names are trimmed and empty entries are
        // ignored.
        Set(Plugin.NonBurnablesConfig, " wood_wall_synced ,");
        Jotunn.Main.ConfigurationSynchronized();
        // Fire prefabs are added again after the sync, and the listed prefab now gets no fire
        // child.
        Plugin.AddFirePrefabs();
        Assert.Null(prefab.transform.Find("bid_fire"));
        GameObject wall = Spawn("wood_wall_synced", 0f);
        Hit(wall, fire: 100f, tier: Plugin.FireToolTier);
        Assert.Equal(Plugin.MaxFireHealthConfig.Value, Resist(wall));
    }

    [Fact]
    public void ItemsAndEventMessagesReadAsWords()
    {
        Assert.Equal("Sword of eternal flame", Localization.instance.Localize(Item("item_sword_eternal_flame").m_name));
        string items = Localization.instance.Localize(string.Concat(s_items.Select(Item).Select(item => item.m_name + item.m_description)));
        string events = string.Concat(RandEventSystem.instance.m_events.Select(e => e.m_startMessage + e.m_endMessage));
        // A "$" left over would mean an unresolved localization token.
        Assert.DoesNotContain("$", items + events);
    }

    [Fact]
    public void SaveSpriteAsImageWritesAPngOfTheSprite()
    {
        string path = Path.Combine(Path.GetTempPath(), "firespreads_icon.png");
        FireSpreads.Debug.SaveSpriteAsImage(Item("item_bomb_water").m_icons[0], path);
        byte[] png = File.ReadAllBytes(path);
        // PNG signature; the width is a 4-byte big-endian value at bytes 16 to 19, so 128 sits
        // entirely in byte 19.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        Assert.Equal(128, png[19]); // the width in the header
    }
}
