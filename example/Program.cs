// The host's part: Valheim, BepInEx and Jötunn around the plugin, through the stand-ins of stubs/. It starts the
// game's side, loads the plugin as BepInEx does, raises Jötunn's events, shows the main menu, and lets a small
// world burn, printing one line for each thing that happens.
using System.Collections.Generic;
using System.Linq;
using FireSpreads;
using UnityEngine;

// A fixed seed makes Random's draws the same on every run.
Random.InitState(1);
Host.StartGame();
new GameObject("BepInEx_Manager").AddComponent<FireSpreads.FireSpreads>();
Jotunn.Main.VanillaPrefabsAvailable();
Jotunn.Main.PiecesRegistered();
// One second is 30 frames of 1/30 s, so Start, Update and any coroutines begun so far run before
// the items are read.
Engine.Run(1f);

foreach (GameObject prefab in ObjectDB.instance.m_items.Where(i => i.name.Contains("eternal") || i.name.Contains("bomb_water")))
{
    ItemDrop.ItemData.SharedData item = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
    Texture icon = item.m_icons[0].texture;
    Print($"item {prefab.name}: {Localization.instance.Localize(item.m_name)}, \"{Localization.instance.Localize(item.m_description)}\"," +
          $" fire damage {item.m_damages.m_fire}, tool tier {item.m_toolTier}, icon {icon.width}x{icon.height}");
}

foreach (Recipe recipe in ObjectDB.instance.m_recipes)
    Print($"recipe {recipe.m_amount} x {recipe.m_item.name} at {recipe.m_craftingStation.name}: " +
          string.Join(", ", recipe.m_resources.Select(r => $"{r.m_amount} {r.m_resItem.name}")));

// Eight spots along x, from -320 + 40 * i: -320, -280, …, -40, each at z 60.
Host.StartMenu(Enumerable.Range(0, 8).Select(i => new Vector3(-320 + 40 * i, 0, 60)).ToArray());
GameObject menu = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().First(go => go.name == "StartScene");
// Enumerating a Transform and Find both see only direct children, so a tree counts as alight when
// bid_fire sits right under it.
foreach (Transform fir in menu.transform.Cast<Transform>().Where(t => t.name == "Menu_fir"))
    Print($"menu tree at x {fir.position.x}: " + (fir.Find("bid_fire") != null ? "set alight" : "green"));

Host.StartWorld();
foreach (RandomEvent randomEvent in RandEventSystem.instance.m_events)
    Print($"event {randomEvent.m_name}: \"{randomEvent.m_startMessage}\" ... \"{randomEvent.m_endMessage}\"");

FireSpreads.FireSpreads.FireDamageConfig.Value = 2f; // as a player would set it in the config file, to burn faster
// Two beeches 2.2 apart on x, a wood wall 2.2 to the other side and a stone wall 1.6 behind; only
// this first beech is struck.
GameObject tree = Host.Spawn("Beech1", Vector3.zero);
Host.Spawn("Beech1", new Vector3(2.2f, 0f, 0f));
Host.Spawn("woodwall", new Vector3(-2.2f, 0f, 0f));
Host.Spawn("stone_wall_1x1", new Vector3(0f, 0f, -1.6f));
ItemDrop.ItemData.SharedData sword = ObjectDB.instance.GetItemPrefab("item_sword_eternal_flame").GetComponent<ItemDrop>().m_itemData.m_shared;
for (int swing = 1; swing <= 2; swing++)
{
    Print($"swing {swing} of the sword of eternal flame at the Beech1");
    tree.GetComponent<IDestructible>().Damage(new HitData { m_damage = sword.m_damages, m_toolTier = (short)sword.m_toolTier, m_point = tree.transform.position });
}

// The last printed name and burning state for each view, so only changes print and a destroyed
// view can still be named.
var seen = new Dictionary<ZNetView, (string name, bool burning)>();
// 241 passes, 0 s through 240 s, each followed by one simulated second.
for (int second = 0; second <= 240; second++)
{
    foreach (ZNetView nview in ZNetScene.instance.m_instances.Values.ToList())
    {
        string name = nview.GetPrefabName() + " at " + nview.transform.position;
        bool burning = FireController.Instance.IsBurning(nview);
        // On first sight only a dropped item or a burning object is reported; anything else gives
        // null, which Print skips.
        if (!seen.TryGetValue(nview, out var before))
            Print(nview.GetComponent<ItemDrop>() != null ? $"{second}s: {name} dropped" : burning ? $"{second}s: {name} catches fire" : null);
        else if (burning != before.burning)
            Print($"{second}s: {name} " + (burning ? "catches fire" : "goes out"));
        // Every 20 s a burning object's health is read from its ZDO, with 0f as the default.
        if (burning && second % 20 == 0)
            Print($"{second}s: {name} burns, health {nview.GetZDO().GetFloat(ZDOVars.s_health, 0f):0.#}");
        seen[nview] = (name, burning);
    }

    // A destroyed view compares equal to null under Unity's Object equality yet still works as a
    // key, so this collects what vanished since the last pass.
    foreach (ZNetView gone in seen.Keys.Where(n => n == null).ToList())
    {
        // Only objects burning when last seen are reported: a Beech1 falls, anything else burns
        // down.
        if (seen[gone].burning)
            Print($"{second}s: {seen[gone].name} " + (seen[gone].name.StartsWith("Beech1") ? "falls" : "burns down"));
        seen.Remove(gone);
    }

    Engine.Run(1f);
}

static void Print(string line)
{
    if (line != null)
        System.Console.WriteLine(line);
}
