// Stand-in for Unity's engine (UnityEngine): objects and components, the player loop, maths, screen, clock, input and random.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public bool destroyed { get; private set; }
        /// <summary>
        /// Destroys at once and sends OnDestroy now; Unity waits until the end of the frame.
        /// </summary>
        public static void Destroy(Object o) { if (o.destroyed) return; o.destroyed = true; o.OnDestroyed(); }
        internal virtual void OnDestroyed() { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform = new Transform();
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf;
        public GameObject() { transform.gameObject = this; PlayerLoop.objects.Add(this); }
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            // Only Awake is sent on adding, and nothing here ever sends Start, which Unity sends
            // before the first Update.
            c.gameObject = this; components.Add(c); c.Send("Awake");
            return c;
        }
        internal override void OnDestroyed()
        {
            PlayerLoop.objects.Remove(this);
            foreach (var c in components) c.Send("OnDestroy");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component { public Vector3 position; }

    /// One call of Frame is one frame: Update to every live component, then OnGUI once for each of the frame's events and a last Repaint.
    public static class PlayerLoop
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static void Frame(params Event[] events)
        {
            foreach (var c in Live()) c.Send("Update");
            foreach (var e in events.Append(new Event { type = EventType.Repaint }))
            {
                GUI.Begin(e);
                foreach (var c in Live()) c.Send("OnGUI");
            }
            Input.held.Clear(); Input.pressed.Clear(); Input.buttons.Clear();
        }
        /// <summary>
        /// Inactive objects still get Update and OnGUI here; Unity skips them.
        /// </summary>
        static List<Component> Live() => objects.ToList().SelectMany(g => g.components.ToList()).Where(c => !c.gameObject.destroyed).ToList();
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
        public bool Overlaps(Rect r) => r.x < x + width && x < r.x + r.width && r.y < y + height && y < r.y + r.height;
    }

    /// Scale only: the one kind of matrix src/ builds.
    public struct Matrix4x4
    {
        public float m00, m11, m22;
        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z };
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => Scale(new Vector3(a.m00 * b.m00, a.m11 * b.m11, a.m22 * b.m22));
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI, Rad2Deg = 180f / PI;
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
        public static int Clamp(int v, int min, int max) => Math.Clamp(v, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public static float Repeat(float t, float length) => t - (float)Math.Floor(t / length) * length;
    }

    public static class Screen { public static int width, height; }

    /// <summary>
    /// A plain field that moves only when the host adds to it; Unity's is read-only and runs with
    /// real time.
    /// </summary>
    public static class Time { public static float realtimeSinceStartup; }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        readonly int width;
        readonly Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; pixels = new Color[width * height]; }
        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        /// <summary>
        /// Does nothing here; Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public enum KeyCode
    {
        None, Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow, DownArrow, RightArrow, LeftArrow, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    /// Held keys, keys pressed this frame, held mouse buttons and the pointer (from the bottom left, as Unity counts): set by the host for one frame.
    public static class Input
    {
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        public static readonly HashSet<int> buttons = new HashSet<int>();
        public static Vector3 mousePosition;
        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => pressed.Contains(k);
        public static bool GetMouseButton(int b) => buttons.Contains(b);
    }

    /// A seeded generator of its own (splitmix64): the same seed gives the same numbers.
    public static class Random
    {
        public struct State { internal ulong s; }
        public static State state;
        public static void InitState(int seed) => state.s = (ulong)seed;
        public static float value
        {
            get
            {
                ulong z = state.s += 0x9E3779B97F4A7C15UL;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                // Unity's Random uses another generator, so a seed gives other numbers than in
                // Unity, and this value stays below 1 while Unity's can be 1.
                return ((z ^ (z >> 31)) >> 40) / (float)(1 << 24);
            }
        }
        public static float Range(float min, float max) => min + value * (max - min);
    }
}
