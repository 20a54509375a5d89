// Stand-in for Valheim's world services: ObjectDB, Localization, EnvMan (weather and wind), ZoneSystem locations,
// DungeonDB rooms, the start menu, random events and the spawns they bring, and a flat Heightmap.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

public class ObjectDB : MonoBehaviour
{
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    public static ObjectDB instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(item => item.name == name);
}

public class Localization
{
    private static Localization s_instance;
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public static Localization instance => s_instance ??= new Localization();

    /// <summary>
    /// Always returns "English" in this stub, unlike the game, which returns the language the
    /// player has selected.
    /// </summary>
    public string GetSelectedLanguage() => "English";

    public void AddWord(string key, string text) => m_words[key] = text;

    // each $token becomes its word; unknown tokens stay as they are
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
    }
}

[Serializable]
public class EnvSetup
{
    public string m_name = "";
    public bool m_isWet;
}

public class EnvMan : MonoBehaviour
{
    // set by the host (or a test): the weather now and the wind's strength (0..1)
    public EnvSetup m_currentEnv = new EnvSetup { m_name = "Clear" };
    public float m_windIntensity;

    public static EnvMan instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    public EnvSetup GetCurrentEnvironment() => m_currentEnv;

    public float GetWindIntensity() => m_windIntensity;
}

public class ZoneSystem : MonoBehaviour
{
    public List<ZoneLocation> m_locations = new List<ZoneLocation>();

    public static ZoneSystem instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    [Serializable]
    public class ZoneLocation
    {
        public GameObject m_prefab;
    }
}

public class DungeonDB : MonoBehaviour
{
    public List<RoomData> m_rooms = new List<RoomData>();

    public static DungeonDB instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    // the game sets up its room lookups here; the stand-in has none to set up
    private void Start()
    {
    }

    [Serializable]
    public class RoomData
    {
        public List<ZNetView> m_netViews = new List<ZNetView>();
    }
}

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance { get; private set; }

    private void Start()
    {
        instance = this;
    }
}

[Serializable]
public class RandomEvent
{
    public string m_name = "";
    public bool m_enabled = true;
    public float m_duration = 60f;
    public string m_startMessage = "";
    public string m_endMessage = "";
    public string m_forceEnvironment = "";
    public Heightmap.Biome m_biome;
    public List<string> m_requiredGlobalKeys = new List<string>();
    public List<string> m_notRequiredGlobalKeys = new List<string>();
    public List<SpawnSystem.SpawnData> m_spawn = new List<SpawnSystem.SpawnData>();
    [NonSerialized] public Vector3 m_pos;
    [NonSerialized] public float m_time;
}

public class RandEventSystem : MonoBehaviour
{
    public List<RandomEvent> m_events = new List<RandomEvent>();
    [NonSerialized] public RandomEvent m_randomEvent;

    public static RandEventSystem instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (m_randomEvent != null && (m_randomEvent.m_time += Time.deltaTime) >= m_randomEvent.m_duration)
        {
            m_randomEvent = null;
        }
    }

    public void SetRandomEvent(RandomEvent ev, Vector3 pos)
    {
        ev.m_pos = pos;
        ev.m_time = 0f;
        m_randomEvent = ev;
    }
}

public class SpawnSystem : MonoBehaviour
{
    // seconds since each spawn of the running event last spawned; one that has not spawned yet is due at once
    private readonly Dictionary<SpawnData, float> m_timers = new Dictionary<SpawnData, float>();

    private void Update()
    {
        RandomEvent ev = RandEventSystem.instance.m_randomEvent;
        if (ev == null)
        {
            m_timers.Clear();
            return;
        }

        // Only m_enabled is checked here; the biome and day/night settings of a spawn have no
        // effect in this stub, unlike the game, which filters spawns by them.
        foreach (SpawnData spawn in ev.m_spawn.Where(s => s.m_enabled))
        {
            m_timers[spawn] = m_timers.GetValueOrDefault(spawn, spawn.m_spawnInterval) + Time.deltaTime;
            if (m_timers[spawn] < spawn.m_spawnInterval)
            {
                continue;
            }

            m_timers[spawn] = 0f;
            if (FindBaseSpawnPoint(spawn, out Vector3 point) && IsSpawnPointGood(spawn, ref point))
            {
                Object.Instantiate(spawn.m_prefab, point, Quaternion.identity);
            }
        }
    }

    private bool FindBaseSpawnPoint(SpawnData spawn, out Vector3 spawnCenter)
    {
        // Every spawn appears exactly at the event's position in this stub, unlike the game, which
        // picks a point around its centre using the spawn radius.
        spawnCenter = RandEventSystem.instance.m_randomEvent.m_pos;
        return true;
    }

    /// <summary>
    /// Accepts every point and leaves it unchanged in this stub, unlike the game, which can reject
    /// a point or move it onto the ground.
    /// </summary>
    public bool IsSpawnPointGood(SpawnData spawn, ref Vector3 spawnPoint) => true;

    [Serializable]
    public class SpawnData
    {
        public bool m_enabled = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
        public bool m_spawnAtDay = true;
        public bool m_spawnAtNight = true;
        public float m_spawnInterval = 4f;
        public float m_spawnRadiusMin;
        public float m_spawnRadiusMax;
    }
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
    }

    // a flat world at height 0
    public static bool GetHeight(Vector3 worldPos, out float height)
    {
        height = 0f;
        return true;
    }
}
