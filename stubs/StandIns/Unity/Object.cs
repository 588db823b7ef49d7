/*
 * Stand-in for Unity's object model: objects, GameObjects and their components, kept in one list
 * of live objects that draws nothing. An object destroyed with Destroy leaves that list at once
 * and from then on compares equal to null, as in Unity; destroying a GameObject destroys its
 * components and its children. Transform holds its values as they are set, with no hierarchy
 * math; a child counts as active only while its parents are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public class Object : Il2CppObjectBase
{
    private static readonly List<Object> Live = new();
    private bool _destroyed;

    public Object() => Live.Add(this);

    public Object(IntPtr pointer) : base(pointer) => Live.Add(this);

    public virtual string name { get; set; }
    public HideFlags hideFlags { get; set; }

    /// <summary>Unity's null check: a destroyed object equals null.</summary>
    public static bool operator ==(Object a, Object b)
    {
        bool aGone = a is null || a._destroyed;
        bool bGone = b is null || b._destroyed;
        return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => other is Object o && this == o;

    public override int GetHashCode() => base.GetHashCode();

    /// <summary>The stand-in has one scene that is never unloaded, so every object already stays.</summary>
    public static void DontDestroyOnLoad(Object target) { }

    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        obj._destroyed = true;
        Live.Remove(obj);
        obj.OnDestroyed();
    }

    /// <summary>Every live object of that type.</summary>
    public static Il2CppReferenceArray<Object> FindObjectsOfType(Il2CppSystem.Type type) =>
        new(Live.Where(type.Managed.IsInstanceOfType).ToArray());

    private protected virtual void OnDestroyed() { }
}

public enum HideFlags
{
    DontUnloadUnusedAsset = 32,
}

public sealed class GameObject : Object
{
    private readonly List<Component> _components = new();
    private bool _activeSelf = true;

    public GameObject(string name)
    {
        this.name = name;
        transform = Attach(new Transform());
    }

    public Transform transform { get; }
    public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) => _activeSelf = value;

    public T AddComponent<T>() where T : Component
    {
        // A type injected into the runtime is made through Il2CppInterop's pointer constructor,
        // the others through their plain one.
        var injected = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
        return Attach(injected != null ? (T)injected.Invoke(new object[] { NewPointer() }) : Activator.CreateInstance<T>());
    }

    private T Attach<T>(T component) where T : Component
    {
        component.gameObject = this;
        _components.Add(component);
        return component;
    }

    private protected override void OnDestroyed()
    {
        foreach (Transform child in transform.Children.ToArray()) Destroy(child.gameObject);
        foreach (Component component in _components) Destroy(component);
        if (transform.parent is Transform parent) parent.Children.Remove(transform);
    }
}

public class Component : Object
{
    public Component() { }

    public Component(IntPtr pointer) : base(pointer) { }

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
}

public class Behaviour : Component
{
    public Behaviour() { }

    public Behaviour(IntPtr pointer) : base(pointer) { }

    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    public MonoBehaviour() { }

    public MonoBehaviour(IntPtr pointer) : base(pointer) { }
}

public sealed class Transform : Component
{
    internal readonly List<Transform> Children = new();

    public Vector3 position { get; set; }
    public Quaternion rotation { get; set; } = Quaternion.identity;
    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
    public Transform parent { get; private set; }

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        if (parent is Transform old) old.Children.Remove(this);
        parent = newParent;
        newParent?.Children.Add(this);
    }
}

public sealed class Camera : Behaviour
{
    /// <summary>The first enabled camera in an active object; the stand-in scene has one.</summary>
    public static Camera main => FindObjectsOfType(Il2CppType.Of<Camera>())
        .Cast<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy);
}

public static class Time
{
    /// <summary>Seconds since the start, unaffected by the time scale; the stand-in game advances it each frame.</summary>
    public static float unscaledTime { get; set; }
}

public static class Mathf
{
    public static float Max(float a, float b) => a > b ? a : b;
}
