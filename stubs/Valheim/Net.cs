// Stand-in for Valheim's network layer as one peer that owns everything: ZDOs (an object's saved state), ZNetView,
// ZNetScene (the prefabs and the live network objects), ZDOVars, stable string hashes and prefab names.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class ZDO
{
    public int m_prefab;
    public Vector3 m_position;
    public Quaternion m_rotation = Quaternion.identity;
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public void Set(int hash, float value) => m_values[hash] = value;

    public void Set(int hash, bool value) => m_values[hash] = value;

    public float GetFloat(int hash, float defaultValue) => m_values.TryGetValue(hash, out object v) ? (float)v : defaultValue;

    public bool GetBool(int hash, bool defaultValue) => m_values.TryGetValue(hash, out object v) ? (bool)v : defaultValue;
}

public static class ZDOVars
{
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_fuel = "fuel".GetStableHashCode();
}

// wakes before the other components of its object, so that they find their ZDO
[DefaultExecutionOrder(-1000)]
public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    // set by ZNetScene.CreateObject while it brings a saved object back
    public static bool m_useInitZDO;
    public static ZDO m_initZDO;

    [NonSerialized] public ZDO m_zdo;
    private readonly Dictionary<int, Action<long, object[]>> m_functions = new Dictionary<int, Action<long, object[]>>();

    private void Awake()
    {
        if (m_useInitZDO && m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
        }
        else
        {
            m_zdo = new ZDO
            {
                m_prefab = Utils.GetPrefabName(gameObject).GetStableHashCode(),
                m_position = transform.position,
                m_rotation = transform.rotation
            };
        }

        ZNetScene.instance.m_instances[m_zdo] = this;
    }

    private void OnDestroy()
    {
        if (m_zdo != null)
        {
            ZNetScene.instance.m_instances.Remove(m_zdo);
        }
    }

    public bool IsValid() => m_zdo != null;

    public bool IsOwner() => m_zdo != null;

    // the only peer owns everything already
    public void ClaimOwnership()
    {
    }

    public ZDO GetZDO() => m_zdo;

    public void ResetZDO() => m_zdo = null;

    public string GetPrefabName() => Utils.GetPrefabName(gameObject);

    public void Register<T>(string name, Action<long, T> function)
    {
        m_functions[name.GetStableHashCode()] = (sender, args) => function(sender, (T)args[0]);
    }

    // every target is this peer: the object's own handler runs
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method.GetStableHashCode(), out Action<long, object[]> function))
        {
            function(0L, parameters);
        }
    }
}

public class ZNetScene : MonoBehaviour
{
    private static ZNetScene s_instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    [NonSerialized] public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    [NonSerialized] public Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    public static ZNetScene instance => s_instance;

    private void Awake()
    {
        s_instance = this;
        foreach (GameObject prefab in m_prefabs)
        {
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;

    public List<string> GetPrefabNames() => m_namedPrefabs.Values.Select(prefab => prefab.name).ToList();

    // brings a saved object back: its ZNetView takes this ZDO instead of a new one
    public GameObject CreateObject(ZDO zdo)
    {
        ZNetView.m_useInitZDO = true;
        ZNetView.m_initZDO = zdo;
        GameObject go = Instantiate(GetPrefab(zdo.m_prefab), zdo.m_position, zdo.m_rotation);
        ZNetView.m_useInitZDO = false;
        ZNetView.m_initZDO = null;
        return go;
    }

    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.IsValid())
        {
            m_instances.Remove(view.GetZDO());
            view.ResetZDO();
        }

        Object.Destroy(go);
    }
}

public static class StringExtensionMethods
{
    // FNV-1a over the UTF-16 code units: the same number in every run
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261;
        foreach (char c in str)
        {
            hash = unchecked((hash ^ c) * 16777619);
        }

        return unchecked((int)hash);
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone < 0 ? name : name.Substring(0, clone);
    }
}
