// Stand-in for Jötunn's managers: cloned and added prefabs, items and recipes put into the game's databases,
// the start-up events (raised by the host through Jotunn.Main), and a renderer stand-in for item icons.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn.Managers;

public class PrefabManager
{
    public static PrefabManager Instance { get; } = new PrefabManager();

    public static event Action OnVanillaPrefabsAvailable;

    private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

    // Whatever make() creates is a prefab: not in the scene, never awake.
    internal static T AsPrefab<T>(Func<T> make)
    {
        GameObject.s_creatingPrefabs = true;
        try
        {
            return make();
        }
        finally
        {
            GameObject.s_creatingPrefabs = false;
        }
    }

    public GameObject GetPrefab(string name)
    {
        return prefabs.TryGetValue(name, out GameObject prefab) && prefab != null ? prefab : ZNetScene.instance.GetPrefab(name);
    }

    public GameObject CreateClonedPrefab(string name, string baseName) => CreateClonedPrefab(name, GetPrefab(baseName));

    public GameObject CreateClonedPrefab(string name, GameObject original)
    {
        GameObject clone = AsPrefab(() => Object.Instantiate(original));
        clone.name = name;
        prefabs[name] = clone;
        return clone;
    }

    /// <summary>
    /// Registers in ZNetScene.instance at once, so the scene must exist; Jötunn instead keeps
    /// custom prefabs and adds them when the scene starts. A second prefab with the same name
    /// replaces the first in the dictionary rather than being refused, and the scene keeps the
    /// first one.
    /// </summary>
    public void AddPrefab(GameObject prefab)
    {
        prefabs[prefab.name] = prefab;
        int hash = prefab.name.GetStableHashCode();
        if (!ZNetScene.instance.m_namedPrefabs.ContainsKey(hash))
        {
            ZNetScene.instance.m_prefabs.Add(prefab);
            ZNetScene.instance.m_namedPrefabs[hash] = prefab;
        }
    }

    // By name, ignoring case: our own prefabs first, then the game's items and prefabs.
    internal GameObject Find(string name)
    {
        return prefabs.Values.Concat(ObjectDB.instance.m_items).Concat(ZNetScene.instance.m_prefabs)
            .FirstOrDefault(prefab => prefab != null && string.Equals(prefab.name, name, StringComparison.OrdinalIgnoreCase));
    }
}

public class ItemManager
{
    public static ItemManager Instance { get; } = new ItemManager();

    /// <summary>
    /// Adds straight to ObjectDB.instance, which must exist at call time. Jötunn instead holds the
    /// item and adds it when the object database starts.
    /// </summary>
    public bool AddItem(CustomItem item)
    {
        GameObject prefab = item.ItemPrefab;
        if (ObjectDB.instance.m_items.Exists(other => other.name == prefab.name))
        {
            Logger.LogWarning("Item " + prefab.name + " already exists");
            return false;
        }
        ObjectDB.instance.m_items.Add(prefab);
        PrefabManager.Instance.AddPrefab(prefab);
        return true;
    }

    /// <summary>
    /// Mocks are resolved and the recipe is added immediately, whereas Jötunn defers both until the
    /// object database starts. Every prefab a mock names must therefore already be findable, or the
    /// mock stays in the recipe.
    /// </summary>
    public bool AddRecipe(CustomRecipe customRecipe)
    {
        Recipe recipe = customRecipe.Recipe;
        if (customRecipe.FixReference)
        {
            recipe.m_item = Resolve(recipe.m_item);
            recipe.m_craftingStation = Resolve(recipe.m_craftingStation);
        }
        if (customRecipe.FixRequirementReferences)
        {
            foreach (Piece.Requirement requirement in recipe.m_resources)
            {
                requirement.m_resItem = Resolve(requirement.m_resItem);
            }
        }
        ObjectDB.instance.m_recipes.Add(recipe);
        return true;
    }

    // A mock becomes the component of the real prefab it names; anything else stays.
    private static T Resolve<T>(T component) where T : Component
    {
        if (component == null || !component.name.StartsWith(Mock<T>.Prefix))
        {
            return component;
        }
        string name = component.name.Substring(Mock<T>.Prefix.Length);
        GameObject prefab = PrefabManager.Instance.Find(name);
        T real = prefab == null ? null : prefab.GetComponent<T>();
        if (real == null)
        {
            Logger.LogWarning($"No {typeof(T).Name} prefab named {name}");
            return component;
        }
        return real;
    }
}

public static class PieceManager
{
    public static event Action OnPiecesRegistered;

    internal static void RaisePiecesRegistered() => OnPiecesRegistered?.Invoke();
}

public class ConfigurationSynchronizationEventArgs : EventArgs
{
    public bool InitialSynchronization;
}

public static class SynchronizationManager
{
    public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

    internal static void RaiseConfigurationSynchronized(bool initial)
    {
        OnConfigurationSynchronized?.Invoke(null, new ConfigurationSynchronizationEventArgs { InitialSynchronization = initial });
    }
}

public class RenderManager
{
    public static RenderManager Instance { get; } = new RenderManager();

    public static readonly Quaternion IsometricRotation = Quaternion.Euler(30f, 45f, 0f);

    // No renderer here: a blank sprite of the requested size.
    public Sprite Render(RenderRequest request)
    {
        return Sprite.Create(new Texture2D(request.Width, request.Height), new Rect(0, 0, request.Width, request.Height), new Vector2(0.5f, 0.5f));
    }

    public class RenderRequest(GameObject target)
    {
        public GameObject Target = target;
        public int Width = 128;
        public int Height = 128;
        public Quaternion Rotation = Quaternion.identity;
    }
}
