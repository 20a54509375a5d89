using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using FireSpreads;
using UnityEngine;
using Xunit;
using Plugin = FireSpreads.FireSpreads;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The one world of the test process, started once as the example starts it: the game's side, the plugin loaded as
// BepInEx loads it, Jötunn's events, the start menu and a world. Each test begins with an empty, dry, calm world
// and puts back every config it changes.
public abstract class WorldTest : IDisposable
{
    protected static readonly Plugin s_plugin;
    private readonly List<Action> m_restore = new List<Action>();

    static WorldTest()
    {
        // A fixed seed makes chance results repeat, such as which menu firs burn.
        Random.InitState(3);
        Host.StartGame();
        s_plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Jotunn.Main.VanillaPrefabsAvailable();
        Jotunn.Main.PiecesRegistered();
        Engine.Run(1f);
        // 40 firs from x = -395 to -5, 10 apart, at z = 80.
        Host.StartMenu(Enumerable.Range(0, 40).Select(i => new Vector3(-395f + 10f * i, 0f, 80f)).ToArray());
        Host.StartWorld();
    }

    protected WorldTest()
    {
        // The instances are copied first because destroying them removes them from the dictionary
        // being walked.
        foreach (ZNetView nview in ZNetScene.instance.m_instances.Values.ToList())
            ZNetScene.instance.Destroy(nview.gameObject);
        EnvMan.instance.m_currentEnv = new EnvSetup { m_name = "Clear" };
        EnvMan.instance.m_windIntensity = 0f;
        RandEventSystem.instance.m_randomEvent = null;
    }

    public void Dispose()
    {
        // Restores run newest first, so an entry set twice ends at the value it had before the
        // test.
        m_restore.ForEach(restore => restore());
    }

    protected void Set<T>(ConfigEntry<T> entry, T value)
    {
        T before = entry.Value;
        m_restore.Insert(0, () => entry.Value = before);
        entry.Value = value;
    }

    protected static GameObject Spawn(string prefab, float x, float z = 0f, float y = 0f) => Host.Spawn(prefab, new Vector3(x, y, z));

    protected static void Hit(GameObject go, float fire = 0f, float lightning = 0f, int tier = 0)
    {
        go.GetComponent<IDestructible>().Damage(new HitData
        {
            m_damage = new HitData.DamageTypes { m_fire = fire, m_lightning = lightning },
            m_toolTier = (short)tier,
            m_point = go.transform.position
        });
    }

    // as a burning tree sets its log and stump alight
    protected static void Ignite(GameObject go) => FireController.Instance.SetFire(go.GetComponent<ZNetView>(), go.GetComponent<ZNetView>(), 0f, true);

    protected static bool Burning(GameObject go) => FireController.Instance.IsBurning(go.GetComponent<ZNetView>());

    /// <summary>
    /// NaN when the object has no health stored.
    /// </summary>
    protected static float Health(GameObject go) => go.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_health, float.NaN);

    /// <summary>
    /// An object that never took fire reads as having full fire resistance.
    /// </summary>
    protected static float Resist(GameObject go) =>
        go.GetComponent<ZNetView>().GetZDO().GetFloat("bid_fireresist".GetStableHashCode(), Plugin.MaxFireHealthConfig.Value);

    protected static List<GameObject> Live(string prefab) =>
        ZNetScene.instance.m_instances.Values.Where(v => v.GetPrefabName() == prefab).Select(v => v.gameObject).ToList();
}
