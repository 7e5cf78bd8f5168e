/*
 * Stand-in for the Unity engine: game objects with components, a transform tree and active state,
 * cloning and destroying, and the console in place of the engine's log and speakers. No rendering,
 * physics or frame loop: the host's part calls the game's methods itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;

    // Clones the object with copies of its components and children, placed under parent.
    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        var clone = new GameObject(original.name);
        clone.SetActive(original.activeSelf);
        clone.transform.localPosition = original.transform.localPosition;
        clone.transform.parent = parent;
        foreach (var component in original.components) clone.Attach(component.Copy());
        foreach (var child in original.transform.children) Instantiate(child.gameObject, clone.transform);
        return clone;
    }

    public static void Destroy(Object obj)
    {
        if (obj is Component component) component.gameObject.components.Remove(component);
        // A destroyed game object leaves the tree, and its components and children go with it.
        if (obj is GameObject gameObject) (gameObject.destroyed, gameObject.transform.parent) = (true, null);
    }

    internal virtual bool IsDestroyed => false;

    // As in Unity, a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) =>
        a is null || a.IsDestroyed ? b is null || b.IsDestroyed : ReferenceEquals(a, b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => base.Equals(other);

    public override int GetHashCode() => base.GetHashCode();
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    internal bool destroyed;

    public GameObject(string name = "GameObject")
    {
        this.name = name;
        transform = new Transform { gameObject = this };
    }

    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);

    public void SetActive(bool value) => activeSelf = value;

    internal override bool IsDestroyed => destroyed || (transform.parent?.gameObject.IsDestroyed ?? false);

    public T AddComponent<T>() where T : Component, new()
    {
        var component = Attach(new T());
        // Unity runs a component's Awake as it is added.
        typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(component, null);
        return component;
    }

    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component
    {
        if (!includeInactive && !activeInHierarchy) return null;
        return GetComponent<T>() ?? transform.children
            .Select(child => child.gameObject.GetComponentInChildren<T>(includeInactive))
            .FirstOrDefault(found => found != null);
    }

    internal T Attach<T>(T component) where T : Component
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    internal override bool IsDestroyed =>
        gameObject.IsDestroyed || (this is not Transform && !gameObject.components.Contains(this));

    internal Component Copy() => (Component)MemberwiseClone();
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    private Transform parentTransform;

    public Vector3 localPosition;

    public Transform parent
    {
        get => parentTransform;
        set
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];
}

public class MonoBehaviour : Component
{
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static Vector3 one => new(1, 1, 1);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
}

public struct LayerMask
{
    public int value;

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new() { value = value };
}

public class AudioClip : Object
{
}

public class AudioSource : MonoBehaviour
{
    // The console stands in for the speakers: it shows what a player would hear.
    public void PlayOneShot(AudioClip clip, float volumeScale) =>
        Console.WriteLine($"{gameObject.name} plays {clip.name} at volume {volumeScale}");
}

public class Collider : Component
{
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}
