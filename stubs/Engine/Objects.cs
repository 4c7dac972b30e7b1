/*
 * Stand-in for the Unity engine's objects, components and values: only the members the plug-in and
 * the game stand-in call. Live objects are kept in one list: a new GameObject and AddComponent
 * register, Destroy removes, FindObjectsOfType finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None, HideAndDontSave }
    public enum FilterMode { Point }
    public enum CursorLockMode { None, Locked }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static Object[] FindObjectsOfType(Type type) => Live.Where(type.IsInstanceOfType).ToArray();

        /// <summary>A GameObject goes with its components.</summary>
        public static void Destroy(Object obj)
        {
            Live.Remove(obj);
            if (obj is GameObject go) Live.RemoveAll(o => o is Component c && c.gameObject == go);
        }

        /// <summary>There is one scene here, so nothing is unloaded.</summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        public readonly Transform transform = new Transform();

        public GameObject(string name)
        {
            this.name = name;
            Live.Add(this);
        }

        /// <summary>Registers the component and runs its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this, name = name };
            Live.Add(c);
            if (c is MonoBehaviour mb) mb.Call("Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the engine message of that name, private or not, if the class has one.</summary>
        internal void Call(string message)
        {
            GetType().GetMethod(message, System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);
        }
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class Texture2D : Object
    {
        public FilterMode filterMode;
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font { name = fontnames[0] };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public struct Matrix4x4 { }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>Real seconds, unless the host holds the clock (EngineHost.HeldClock).</summary>
        public static float realtimeSinceStartup => EngineHost.HeldClock ?? (float)Clock.Elapsed.TotalSeconds;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }
}
