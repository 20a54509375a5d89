// Stand-in for the Unity engine's core: objects, game objects, components, transforms, time, the frame loop and
// coroutines. Prefabs stay out of the scene and never wake; copies in the scene wake as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public class DefaultExecutionOrder : Attribute
{
    public int order;

    public DefaultExecutionOrder(int order)
    {
        this.order = order;
    }
}

public class Object
{
    [NonSerialized] internal bool m_destroyed;
    private string m_name = "";
    private static readonly object s_skip = new object();

    public virtual string name
    {
        get => m_name;
        set => m_name = value;
    }

    public override string ToString() => name;

    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object o) => !IsNull(o);

    private static bool IsNull(Object o) => o is null || o.m_destroyed;

    public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null);

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        return Clone(original, null, (position, rotation));
    }

    private static T Clone<T>(T original, Transform parent, (Vector3, Quaternion)? placement) where T : Object
    {
        GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject copy = CopyObject(source, map);
        copy.name = source.name + "(Clone)";
        foreach (KeyValuePair<object, object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
        {
            CopyFields(pair.Key, pair.Value, map);
        }

        if (placement != null)
        {
            copy.transform.m_localPosition = placement.Value.Item1;
            copy.transform.m_localRotation = placement.Value.Item2;
        }

        copy.m_prefab = GameObject.s_creatingPrefabs;
        if (parent != null)
        {
            copy.transform.m_parent = parent;
            parent.m_children.Add(copy.transform);
        }
        else if (!copy.m_prefab)
        {
            GameObject.s_roots.Add(copy);
        }

        copy.WakeAll();
        return (T)map[original];
    }

    private static GameObject CopyObject(GameObject source, Dictionary<object, object> map)
    {
        var copy = new GameObject(source.name, true) { layer = source.layer, m_active = source.m_active };
        Transform from = source.transform, to = copy.transform;
        to.m_localPosition = from.m_localPosition;
        to.m_localRotation = from.m_localRotation;
        to.m_localScale = from.m_localScale;
        map[source] = copy;
        map[from] = to;
        foreach (Component component in source.m_components.Where(c => !(c is Transform)))
        {
            var added = (Component)Activator.CreateInstance(component.GetType(), true);
            added.m_gameObject = copy;
            copy.m_components.Add(added);
            map[component] = added;
        }

        foreach (Transform child in from.m_children)
        {
            Transform childCopy = CopyObject(child.gameObject, map).transform;
            childCopy.m_parent = to;
            to.m_children.Add(childCopy);
        }

        return copy;
    }

    // Unity's serialization: public or [SerializeField] fields; Object references into the copy are remapped,
    // arrays, lists and [Serializable] classes copied, other classes left to the new instance.
    private static void CopyFields(object source, object target, Dictionary<object, object> map)
    {
        for (Type type = target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)) || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                {
                    continue;
                }

                object value = CloneValue(field.GetValue(source), map);
                if (value != s_skip)
                {
                    field.SetValue(target, value);
                }
            }
        }
    }

    private static object CloneValue(object value, Dictionary<object, object> map)
    {
        if (value == null || value is string || value.GetType().IsValueType)
        {
            return value;
        }

        if (value is Object unityObject)
        {
            return map.TryGetValue(unityObject, out object mapped) ? mapped : value;
        }

        if (map.TryGetValue(value, out object done))
        {
            return done;
        }

        Type type = value.GetType();
        if (value is Array array)
        {
            Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
            map[value] = copy;
            for (int i = 0; i < array.Length; i++)
            {
                copy.SetValue(CloneValue(array.GetValue(i), map), i);
            }

            return copy;
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var copy = (IList)Activator.CreateInstance(type);
            map[value] = copy;
            foreach (object item in (IList)value)
            {
                copy.Add(CloneValue(item, map));
            }

            return copy;
        }

        if (!type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace?.StartsWith("System") == true)
        {
            return s_skip;
        }

        object clone = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(type, true)
            : RuntimeHelpers.GetUninitializedObject(type);
        map[value] = clone;
        CopyFields(value, clone, map);
        return clone;
    }

    /// <summary>
    /// Destruction happens at once here, so the object reads as null straight after the call; Unity
    /// delays it until the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj == null)
        {
            return;
        }

        if (obj is GameObject go)
        {
            if (go.m_destroying)
            {
                return;
            }

            go.m_destroying = true;
            Component[] components = go.GetComponentsInChildren<Component>(true);
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().Where(b => b.m_awoken))
            {
                Engine.Call(behaviour, "OnDestroy");
            }

            foreach (Component component in components)
            {
                component.m_destroyed = true;
                component.m_gameObject.m_destroyed = true;
            }

            go.m_destroyed = true;
            go.transform.Detach();
        }
        else if (obj is Component component)
        {
            if (component.m_awoken && component is MonoBehaviour)
            {
                Engine.Call(component, "OnDestroy");
            }

            component.m_destroyed = true;
            component.m_gameObject.m_components.Remove(component);
        }
        else
        {
            obj.m_destroyed = true;
        }
    }
}

public sealed class GameObject : Object
{
    // stub-only: while set, new objects and copies are prefabs, kept out of the scene (never awake)
    public static bool s_creatingPrefabs;
    internal static readonly List<GameObject> s_roots = new List<GameObject>();
    internal readonly List<Component> m_components = new List<Component>();
    internal bool m_prefab;
    internal bool m_active = true;
    internal bool m_destroying;
    public int layer;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name) : this(name, s_creatingPrefabs)
    {
        if (!m_prefab)
        {
            s_roots.Add(this);
        }
    }

    internal GameObject(string name, bool prefab)
    {
        base.name = name;
        m_prefab = prefab;
        m_components.Add(new Transform { m_gameObject = this, m_awoken = true });
    }

    public Transform transform => (Transform)m_components[0];

    public GameObject gameObject => this;

    public bool activeSelf => m_active;

    public bool activeInHierarchy => m_active && !m_destroyed &&
        (transform.m_parent == null ? !m_prefab : transform.m_parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        // No OnEnable or OnDisable is called here, unlike Unity.
        m_active = value;
        WakeAll();
    }

    internal void WakeAll()
    {
        if (!activeInHierarchy)
        {
            return;
        }

        foreach (Component component in m_components.OrderBy(c => c.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList())
        {
            if (!activeInHierarchy)
            {
                return;
            }

            Wake(component);
        }

        foreach (Transform child in transform.m_children.ToList())
        {
            child.gameObject.WakeAll();
        }
    }

    private static void Wake(Component component)
    {
        if (component.m_awoken || component.m_destroyed)
        {
            return;
        }

        component.m_awoken = true;
        if (component is MonoBehaviour behaviour)
        {
            Engine.s_behaviours.Add(behaviour);
            // Only Awake is called; Unity also calls OnEnable right after Awake, which this stub
            // never calls.
            Engine.Call(behaviour, "Awake");
        }
    }

    public T AddComponent<T>() where T : Component
    {
        var component = (T)Activator.CreateInstance(typeof(T), true);
        component.m_gameObject = this;
        m_components.Add(component);
        if (activeInHierarchy)
        {
            Wake(component);
        }

        return component;
    }

    public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var result = new List<T>();
        Collect(this, includeInactive, result);
        return result.ToArray();
    }

    private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
    {
        if (!includeInactive && !go.m_active)
        {
            return;
        }

        result.AddRange(go.m_components.OfType<T>());
        foreach (Transform child in go.transform.m_children)
        {
            Collect(child.gameObject, includeInactive, result);
        }
    }

    public T GetComponentInParent<T>()
    {
        // Inactive objects are searched too here; Unity's GetComponentInParent<T>() skips them.
        for (Transform t = transform; t != null; t = t.m_parent)
        {
            T component = t.gameObject.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }

        return default;
    }
}

public class Component : Object
{
    [NonSerialized] internal GameObject m_gameObject;
    [NonSerialized] internal bool m_awoken;

    public GameObject gameObject => m_gameObject;

    public Transform transform => m_gameObject.transform;

    public override string name
    {
        get => m_gameObject.name;
        set => m_gameObject.name = value;
    }

    public T GetComponent<T>() => m_gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);

    public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    [NonSerialized] internal bool m_started;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var coroutine = new Coroutine { m_owner = this, m_routine = routine, m_startFrame = Time.frameCount };
        coroutine.Step(true);
        Engine.s_coroutines.Add(coroutine);
        return coroutine;
    }

    public static void print(object message) => Console.WriteLine(message);
}

public class ScriptableObject : Object
{
    /// <summary>
    /// Only constructs the instance; Unity also calls its Awake and OnEnable.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
}

public class Transform : Component, IEnumerable
{
    internal Transform m_parent;
    internal readonly List<Transform> m_children = new List<Transform>();
    internal Vector3 m_localPosition;
    internal Quaternion m_localRotation = Quaternion.identity;
    internal Vector3 m_localScale = Vector3.one;

    // as `transform.parent = p` in Unity, but keeping the local values
    public Transform parent
    {
        get => m_parent;
        set => SetParent(value);
    }

    /// <summary>
    /// Like the parent setter, this keeps the local values; Unity's SetParent(p) keeps the world
    /// position, rotation and scale.
    /// </summary>
    public void SetParent(Transform newParent)
    {
        bool prefab = root.gameObject.m_prefab;
        Detach();
        m_parent = newParent;
        if (newParent != null)
        {
            newParent.m_children.Add(this);
        }
        else
        {
            gameObject.m_prefab = prefab;
            if (!prefab)
            {
                GameObject.s_roots.Add(gameObject);
            }
        }

        gameObject.WakeAll();
    }

    internal void Detach()
    {
        if (m_parent != null)
        {
            m_parent.m_children.Remove(this);
        }
        else
        {
            GameObject.s_roots.Remove(gameObject);
        }

        m_parent = null;
    }

    public Transform root => m_parent == null ? this : m_parent.root;

    /// <summary>
    /// Matches a direct child's name only; Unity's Find also accepts a path through descendants
    /// separated by '/'.
    /// </summary>
    public Transform Find(string childName) => m_children.FirstOrDefault(c => c.name == childName);

    public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();

    public Vector3 localPosition
    {
        get => m_localPosition;
        set => m_localPosition = value;
    }

    public Quaternion localRotation
    {
        get => m_localRotation;
        set => m_localRotation = value;
    }

    public Vector3 localScale
    {
        get => m_localScale;
        set => m_localScale = value;
    }

    public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

    public Vector3 position
    {
        get => m_parent == null ? m_localPosition : m_parent.position + m_parent.rotation * Vector3.Scale(m_parent.lossyScale, m_localPosition);
        set
        {
            if (m_parent == null)
            {
                m_localPosition = value;
                return;
            }

            Vector3 local = Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position), scale = m_parent.lossyScale;
            m_localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }
    }

    public Quaternion rotation
    {
        get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
        set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
    }

    public Vector3 forward => rotation * Vector3.forward;
}

public static class Time
{
    public static float time { get; internal set; }

    /// <summary>
    /// Same as time here; Unity's advances in fixed-timestep steps.
    /// </summary>
    public static float fixedTime => time;

    public static float deltaTime { get; internal set; } = 1f / 30f;

    public static int frameCount { get; internal set; }
}

public class YieldInstruction
{
}

public class WaitForSeconds : YieldInstruction
{
    internal readonly float m_seconds;

    public WaitForSeconds(float seconds)
    {
        m_seconds = seconds;
    }
}

public class Coroutine : YieldInstruction
{
    internal MonoBehaviour m_owner;
    internal IEnumerator m_routine;
    internal int m_startFrame;
    internal float m_resumeAt;
    internal bool m_done;

    internal void Step(bool first = false)
    {
        if (m_done || (!first && Time.frameCount == m_startFrame) || Time.time < m_resumeAt)
        {
            return;
        }

        // Any yield other than WaitForSeconds, a yielded Coroutine included, resumes next frame
        // here; Unity waits for a yielded Coroutine to finish first.
        if (m_owner == null || !m_owner.gameObject.activeInHierarchy || !m_routine.MoveNext())
        {
            m_done = true;
        }
        else if (m_routine.Current is WaitForSeconds wait)
        {
            m_resumeAt = Time.time + wait.m_seconds;
        }
    }
}

// Stand-in for Unity's player loop, driven by the host: one call is one frame.
public static class Engine
{
    internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
    internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
    private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

    public static void Frame(float deltaTime = 1f / 30f)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        Time.frameCount++;
        s_behaviours.RemoveAll(b => b.m_destroyed);
        List<MonoBehaviour> live = s_behaviours.ToList();
        foreach (MonoBehaviour behaviour in live.Where(b => !b.m_started && Runs(b)))
        {
            behaviour.m_started = true;
            Call(behaviour, "Start");
        }

        // Update runs in wake order, ignoring DefaultExecutionOrder, and FixedUpdate and
        // LateUpdate are never called; Unity orders Update by execution order and calls both of
        // those too.
        foreach (MonoBehaviour behaviour in live.Where(b => b.m_started && Runs(b)))
        {
            Call(behaviour, "Update");
        }

        foreach (Coroutine coroutine in s_coroutines.ToList())
        {
            coroutine.Step();
        }

        s_coroutines.RemoveAll(c => c.m_done);
    }

    public static void Run(float seconds, float deltaTime = 1f / 30f)
    {
        for (int i = (int)Math.Round(seconds / deltaTime); i > 0; i--)
        {
            Frame(deltaTime);
        }
    }

    private static bool Runs(MonoBehaviour behaviour) => !behaviour.m_destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

    internal static void Call(object target, string methodName)
    {
        Type type = target.GetType();
        if (!s_methods.TryGetValue((type, methodName), out MethodInfo method))
        {
            for (Type t = type; t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }

            s_methods[(type, methodName)] = method;
        }

        try
        {
            method?.Invoke(target, null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
    }
}

// named by the plugin's using aliases; nothing calls it here
public static class Debug
{
}
