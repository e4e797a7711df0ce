// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.AI): a plain object
// model with game objects, components and transforms, enough for the plugin's code to run outside
// the engine. There is no renderer, physics or navigation mesh; Start and Update are called by the
// host program as the engine would.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every object that exists and has not been destroyed, for the Find methods.
        internal static readonly List<Object> live = new();

        public string name;

        public Object() { live.Add(this); }

        // The clone is active even when the prefab is not: the host keeps its prefabs inactive so
        // that, as assets, they stay out of FindObjectsOfType.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new(original.name + "(Clone)");

            foreach (Component component in original.components.Where(c => c is not Transform))
                copy.Attach(component.CopyFor());

            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        // Any other object, such as a scriptable object, is copied field by field.
        public static T Instantiate<T>(T original) where T : Object
        {
            T copy = (T)((Object)original).MemberwiseClone();
            copy.name = original.name + "(Clone)";
            live.Add(copy);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
                foreach (Component component in gameObject.components.ToList())
                    Destroy(component);
            else if (obj is Component component)
                component.gameObject.components.Remove(component);

            live.Remove(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return live.OfType<T>().Where(x => x is Component c && c.gameObject.activeSelf).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);

            // A RectTransform takes the place of the plain Transform, as in the engine.
            if (component is Transform)
                components.RemoveAt(0);

            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;

            if (component is Transform)
                components.Insert(0, component);
            else
                components.Add(component);

            component.GetType()
                .GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public new string name => gameObject.name;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.gameObject.GetComponent<T>();

                if (found != null)
                    return found;
            }

            return default;
        }

        // Instantiate copies each component field by field, as the engine clones a prefab.
        internal Component CopyFor()
        {
            Component copy = (Component)MemberwiseClone();
            live.Add(copy);
            return copy;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 eulerAngles;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent { get; private set; }
        readonly List<Transform> children = new();

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parent == null)
                return;

            parent.children.Remove(this);
            parent.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 pivot;
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Canvas : Behaviour { }

    public class Material : Object { }

    public static class Resources
    {
        // Unlike FindObjectsOfType, this also finds assets such as scriptable objects.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new(0f, 1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new() { w = 1f };
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);

        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Max(float a, float b) => Math.Max(a, b);

        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);

        // Halves round to the even number, as in the engine.
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        static System.Random generator = new();

        public static void InitState(int seed) => generator = new System.Random(seed);

        public static float value => (float)generator.NextDouble();

        // The int form excludes max; a range with max at or below min gives min.
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);

        // The float form includes both ends.
        public static float Range(float min, float max) => min + (max - min) * value;
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds) { }
    }

    public class WaitForEndOfFrame : YieldInstruction { }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour { }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit { }
}
