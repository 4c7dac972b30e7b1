/*
 * Stand-in for Unity's IMGUI, drawn as text: in the Repaint pass each label writes its text, each
 * button and each toolbar cell writes "[N] text", numbered in draw order, and a horizontal group
 * is one line. Textures, rules, leaders and rotation draw nothing. In an input pass, a click on
 * [N] makes that button return true, or that toolbar return the cell's index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum EventType { MouseUp, KeyDown, Repaint, Used }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Insert, Delete, Home, End, PageUp, PageDown,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type;
        public KeyCode keyCode;

        public void Use() { type = EventType.Used; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public bool richText, wordWrap;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState();
        public RectOffset padding, margin, border;
        public TextAnchor alignment { get; set; }
        public Font font { get; set; }

        public GUIStyle() { }

        /// <summary>Copies the states too, so a copy never changes the style it came from.</summary>
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; richText = other.richText; wordWrap = other.wordWrap;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            onNormal = Copy(other.onNormal); onHover = Copy(other.onHover); onActive = Copy(other.onActive);
            padding = other.padding; margin = other.margin; border = other.border;
            alignment = other.alignment; font = other.font;
        }

        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };

        /// <summary>The text as it shows: rich text tags are markup, not text.</summary>
        internal string Shown(string text) => richText ? Regex.Replace(text, "<[^>]+>", "") : text;
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), window = new GUIStyle(), button = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; }

        /// <summary>The lines written in this pass, the open horizontal group, and the controls counted.</summary>
        internal static List<string> lines = new List<string>();
        internal static List<string> row;
        internal static int controls, clicked;

        internal static void Write(string text)
        {
            if (Event.current.type != EventType.Repaint || text.Length == 0) return;
            (row ?? lines).Add(text);
        }

        /// <summary>Numbers the next control; true when it is the one clicked in this input pass.</summary>
        internal static bool Control(out int n)
        {
            n = ++controls;
            return Event.current.type == EventType.MouseUp && clicked == n;
        }

        public static void Label(Rect position, string text, GUIStyle style) => Write(style.Shown(text));
        public static void DrawTexture(Rect position, Texture2D image) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture2D image, Rect texCoords) { }
        public static void DragWindow(Rect position) { }
    }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            func(id);
            return screenRect;
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Write(style.Shown(text));

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            bool pressed = GUI.Control(out int n);
            GUI.Write(string.Format("[{0}] {1}", n, style.Shown(text)));
            return pressed;
        }

        /// <summary>One line of cells; the selected one is marked with a star.</summary>
        public static int Toolbar(int selected, string[] texts, GUIStyle style, params GUILayoutOption[] options)
        {
            int result = selected;
            var cells = new List<string>();
            for (int i = 0; i < texts.Length; i++)
            {
                if (GUI.Control(out int n)) result = i;
                cells.Add(string.Format("[{0}] {1}{2}", n, style.Shown(texts[i]), i == selected ? "*" : ""));
            }
            GUI.Write(string.Join("  ", cells));
            return result;
        }

        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { GUI.row = new List<string>(); }

        public static void EndHorizontal()
        {
            var group = GUI.row;
            GUI.row = null;
            if (group.Count > 0) GUI.Write(string.Join("  ", group));
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new Rect(0, 0, width, height);
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }
}
