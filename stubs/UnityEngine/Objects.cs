// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour,
// Transform): not the real engine. It keeps the rules DigForHoe relies on: Awake runs once per
// MonoBehaviour when it is or becomes active in its hierarchy, clones copy components and children,
// and messages reach private methods.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public virtual string name { get; set; }

    public static GameObject Instantiate(GameObject original, Transform parent) => Instantiate(original, parent, original.transform.position);

    /// <summary>Places a clone at a world position, with no parent, as the game places pieces.</summary>
    public static GameObject Instantiate(GameObject original, Vector3 position) => Instantiate(original, null, position);

    static GameObject Instantiate(GameObject original, Transform parent, Vector3 position)
    {
        GameObject copy = Clone(original, parent);
        copy.name = original.name + "(Clone)";
        copy.transform.position = position;
        GameObject.Wake(copy);
        return copy;
    }

    static GameObject Clone(GameObject original, Transform parent)
    {
        GameObject copy = new GameObject(original.name) { activeSelf = original.activeSelf };
        copy.transform.position = original.transform.position;
        copy.transform.parent = parent;
        foreach (Component c in original.components)
            copy.components.Add(c.CopyFor(copy));
        foreach (Transform child in original.transform.children)
            Clone(child.gameObject, copy.transform);
        return copy;
    }

    public static void DontDestroyOnLoad(Object target) { }   // there are no scenes to unload here

    /// <summary>Removes a component from its object, or detaches and deactivates an object.</summary>
    public static void DestroyImmediate(Object target)
    {
        if (target is Component c)
            c.gameObject.components.Remove(c);
        else if (target is GameObject go)
        {
            go.transform.parent = null;
            go.activeSelf = false;
        }
    }

    public static void Destroy(Object target) => DestroyImmediate(target);
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
    }

    public Transform transform { get; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        activeSelf = value;
        Wake(this);
    }

    public T GetComponent<T>()
    {
        foreach (Component c in components)
            if (c is T t)
                return t;
        return default;
    }

    public T GetComponentInChildren<T>()
    {
        T found = GetComponent<T>();
        if (found != null)
            return found;
        foreach (Transform child in transform.children)
        {
            found = child.gameObject.GetComponentInChildren<T>();
            if (found != null)
                return found;
        }
        return default;
    }

    public T AddComponent<T>() where T : Component, new()
    {
        T c = new T { gameObject = this };
        components.Add(c);
        Wake(this);
        return c;
    }

    /// <summary>Calls the named method, private or not, on each MonoBehaviour of this object.</summary>
    public void SendMessage(string methodName)
    {
        foreach (Component c in components.ToArray())
            if (c is MonoBehaviour)
                Call(c, methodName);
    }

    /// <summary>Runs Awake on every component not woken yet, here and in active children.</summary>
    internal static void Wake(GameObject go)
    {
        foreach (Component c in go.components.ToArray())
        {
            if (!go.activeInHierarchy)
                return;
            if (c.awake || !(c is MonoBehaviour))
                continue;
            c.awake = true;
            Call(c, "Awake");
        }
        foreach (Transform child in new List<Transform>(go.transform.children))
            Wake(child.gameObject);
    }

    static void Call(Component c, string methodName)
    {
        for (System.Type t = c.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            if (m != null)
            {
                m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }
}

public class Component : Object
{
    internal bool awake;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

    /// <summary>A field-by-field copy of this component that belongs to another object and has not woken.</summary>
    internal Component CopyFor(GameObject owner)
    {
        Component c = (Component)MemberwiseClone();
        c.gameObject = owner;
        c.awake = false;
        return c;
    }
}

public class MonoBehaviour : Component { }

public class Transform : Component
{
    readonly List<Transform> _children = new List<Transform>();
    Transform _parent;

    public Vector3 position { get; set; }
    public IReadOnlyList<Transform> children => _children;

    public Transform parent
    {
        get => _parent;
        set
        {
            _parent?._children.Remove(this);
            _parent = value;
            value?._children.Add(this);
        }
    }
}
