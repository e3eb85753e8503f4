// A plain stand-in for the Unity engine, which is not on these machines: only what the scripts in
// src/Assets call, with Unity's names, and the engine's part (Engine): the scene and its frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) => (this.x, this.y) = (x, y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 right => new(1, 0, 0);
    public static Vector3 forward => new(0, 0, 1);
    /// <summary>
    /// Any index other than 0 or 1 gives z here, where Unity throws for an index outside 0 to 2.
    /// </summary>
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public float magnitude => MathF.Sqrt(Dot(this, this));
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);
    public static Quaternion identity => new(0, 0, 0, 1);

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        var half = angle * MathF.PI / 360;
        var v = axis * (MathF.Sin(half) / axis.magnitude);
        return new(v.x, v.y, v.z, MathF.Cos(half));
    }

    // Unity's order: z, then x, then y.
    public static Quaternion Euler(Vector3 euler) =>
        AngleAxis(euler.y, Vector3.up) * AngleAxis(euler.x, Vector3.right) * AngleAxis(euler.z, Vector3.forward);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        var t = 2 * Vector3.Cross(u, v);
        return v + q.w * t + Vector3.Cross(u, t);
    }
}

public static class Mathf
{
    public static float Abs(float f) => Math.Abs(f);
    public static float Pow(float f, float p) => MathF.Pow(f, p);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
}

public static class Random
{
    private static readonly System.Random random = new();
    public static float value => random.NextSingle();
    public static float Range(float min, float max) => min + value * (max - min);

    public static Vector2 insideUnitCircle
    {
        get
        {
            var radius = MathF.Sqrt(value);
            var angle = value * 2 * MathF.PI;
            return new(radius * MathF.Cos(angle), radius * MathF.Sin(angle));
        }
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
}

public class Object
{
    public static T FindObjectOfType<T>() where T : Component => Engine.Find<T>().FirstOrDefault();

    public static T Instantiate<T>(T original) where T : Component
    {
        var copy = new GameObject(original.gameObject.name + "(Clone)") { layer = original.gameObject.layer };
        copy.components.Clear();
        foreach (var component in original.gameObject.components)
        {
            // Components are copied field by field and not remapped, so a field that refers to the
            // original's own object or components still refers to the original, where Unity points
            // such references at the copy; children are not copied here either.
            var clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        return copy.GetComponent<T>();
    }

    public static void Destroy(GameObject gameObject)
    {
        // Removal from the scene and OnDestroy happen at once here, while Unity destroys the
        // object at the end of the current frame.
        Engine.Scene.Remove(gameObject);
        gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(b => Engine.Send(b, "OnDestroy"));
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public string name;
    public int layer;

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
        Engine.Scene.Add(this);
    }

    public Transform transform => GetComponent<Transform>();
    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    public static GameObject Find(string name) => Engine.Scene.Find(o => o.name == name);

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() where T : Component => GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();

    public T GetComponentInChildren<T>() where T : Component => GetComponent<T>()
        ?? Engine.Scene.Where(o => o.transform.parent == transform).Select(o => o.transform.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
}

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;
    /// <summary>
    /// Parent is only a link here: position and rotation stay in world space and don't follow the
    /// parent, unlike Unity's transform hierarchy.
    /// </summary>
    public Transform parent;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 forward => rotation * Vector3.forward;
}

public class Behaviour : Component { }

public class MonoBehaviour : Behaviour { }

public enum TransparencySortMode
{
    Default,
    Perspective,
    Orthographic
}

public class Camera : Behaviour
{
    public TransparencySortMode transparencySortMode;
}

public class SelectionBaseAttribute : Attribute { }

public class Rigidbody : Component
{
    public Vector3 velocity;
    public Vector3 angularVelocity;
    private Vector3 force, torque;

    public void AddForce(Vector3 force) => this.force += force;
    public void AddRelativeForce(Vector3 force) => AddForce(transform.rotation * force);
    public void AddRelativeTorque(Vector3 torque) => this.torque += transform.rotation * torque;

    public void AddForceAtPosition(Vector3 force, Vector3 position)
    {
        AddForce(force);
        torque += Vector3.Cross(position - transform.position, force);
    }

    // One plain step under gravity, for a unit mass and inertia.
    internal void Step(float step)
    {
        velocity += (force + Physics.gravity) * step;
        angularVelocity += torque * step;
        force = torque = new();
        transform.position += velocity * step;
        var turn = angularVelocity.magnitude * step * 180 / MathF.PI;
        if (turn > 0)
        {
            transform.rotation = Quaternion.AngleAxis(turn, angularVelocity) * transform.rotation;
        }
    }
}

public class BoxCollider : Component
{
    public Vector3 size = new(1, 1, 1);
}

public struct Ray
{
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) => (this.origin, this.direction) = (origin, direction);
}

public struct RaycastHit
{
    public BoxCollider collider;
}

public struct LayerMask
{
    // The project's layers, as its settings would name them.
    private static readonly List<string> layers = new() { "Default", "iso_piece" };

    public static int NameToLayer(string name) => layers.IndexOf(name);
    public static int GetMask(params string[] names) => names.Aggregate(0, (mask, name) => mask | 1 << NameToLayer(name));
}

public static class Physics
{
    public static Vector3 gravity = new(0, -9.81f, 0);

    public static void Simulate(float step)
    {
        foreach (var body in Engine.Find<Rigidbody>())
        {
            body.Step(step);
        }
    }

    // The nearest box on a layer in the mask that the ray enters within maxDistance.
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = new();
        foreach (var box in Engine.Find<BoxCollider>().Where(b => (layerMask >> b.gameObject.layer & 1) != 0))
        {
            // The box is axis-aligned at the object's position, with its rotation and scale
            // ignored, unlike Unity's BoxCollider; only BoxColliders can be hit here.
            var low = box.transform.position - box.size * 0.5f - ray.origin;
            var enter = float.NegativeInfinity;
            var exit = maxDistance;
            for (var i = 0; i < 3; i++)
            {
                var a = low[i] / ray.direction[i];
                var b = (low[i] + box.size[i]) / ray.direction[i];
                enter = Math.Max(enter, Math.Min(a, b));
                exit = Math.Min(exit, Math.Max(a, b));
            }
            if (enter >= 0 && enter <= exit)
            {
                maxDistance = enter;
                hitInfo.collider = box;
            }
        }
        return hitInfo.collider != null;
    }
}

// The host's part, the one name not from Unity: the scene's objects and its frame loop.
public static class Engine
{
    public static readonly List<GameObject> Scene = new();
    private static readonly HashSet<MonoBehaviour> started = new();

    public static List<T> Find<T>() => Scene.SelectMany(o => o.components).OfType<T>().ToList();

    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        var behaviours = Find<MonoBehaviour>();
        foreach (var behaviour in behaviours.Where(started.Add))
        {
            Send(behaviour, "Start");
        }
        behaviours.ForEach(b => Send(b, "Update"));
        behaviours.ForEach(b => Send(b, "LateUpdate"));
        Physics.Simulate(deltaTime);
    }

    internal static void Send(MonoBehaviour behaviour, string message) =>
        behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
}
