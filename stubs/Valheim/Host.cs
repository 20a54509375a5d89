// Stand-in for what Valheim does around the plugin: the game's start (ZNetScene with its prefabs, ObjectDB,
// Localization, EnvMan, ZoneSystem, DungeonDB), the start menu, entering a world, placing objects, a zone unloading
// and loading again, and starting a random event.
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
    private static GameObject s_dungeons;
    private static GameObject s_gameMain;

    public static void StartGame()
    {
        var netScene = new GameObject("_NetScene");
        netScene.SetActive(false);
        ZNetScene scene = netScene.AddComponent<ZNetScene>();
        scene.m_prefabs.AddRange(Prefabs.Create(out GameObject location, out GameObject room));
        netScene.SetActive(true);
        new GameObject("_ObjectDB").AddComponent<ObjectDB>().m_items.AddRange(scene.m_prefabs.Where(p => p.GetComponent<ItemDrop>() != null));
        Jotunn.Main.LoadTranslations();
        new GameObject("_EnvMan").AddComponent<EnvMan>();
        new GameObject("_ZoneSystem").AddComponent<ZoneSystem>().m_locations.Add(new ZoneSystem.ZoneLocation { m_prefab = location });

        // DungeonDB wakes with the start menu; the world's systems when a world is entered
        s_dungeons = new GameObject("_DungeonDB");
        s_dungeons.SetActive(false);
        s_dungeons.AddComponent<DungeonDB>().m_rooms.Add(new DungeonDB.RoomData { m_netViews = room.GetComponentsInChildren<ZNetView>().ToList() });
        s_gameMain = new GameObject("_GameMain");
        s_gameMain.SetActive(false);
        s_gameMain.AddComponent<RandEventSystem>();
        s_gameMain.AddComponent<SpawnSystem>();
    }

    public static void StartMenu(params Vector3[] firPositions)
    {
        var menu = new GameObject("StartScene");
        foreach (Vector3 position in firPositions)
        {
            var fir = new GameObject("Menu_fir");
            fir.transform.parent = menu.transform;
            fir.transform.localPosition = position;
            Prefabs.Model(fir, new Vector3(3f, 8f, 3f), 4f, "model", false);
        }

        menu.AddComponent<FejdStartup>();
        s_dungeons.SetActive(true);
        Engine.Frame();
    }

    public static void StartWorld() => s_gameMain.SetActive(true);

    public static GameObject Spawn(string prefabName, Vector3 position)
    {
        return Object.Instantiate(ZNetScene.instance.GetPrefab(prefabName), position, Quaternion.identity);
    }

    // its zone unloads (the ZDO keeps where it is) and loads again
    public static GameObject Reload(GameObject go)
    {
        ZDO zdo = go.GetComponent<ZNetView>().GetZDO();
        zdo.m_position = go.transform.position;
        zdo.m_rotation = go.transform.rotation;
        Object.Destroy(go);
        return ZNetScene.instance.CreateObject(zdo);
    }

    public static void StartEvent(string name, Vector3 position)
    {
        RandEventSystem.instance.SetRandomEvent(RandEventSystem.instance.m_events.First(e => e.m_name == name), position);
    }
}
