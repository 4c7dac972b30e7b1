/*
 * Builds and caches flat, framed and dashed textures, then uses them to make paper-style GUIStyles
 * and to draw rules, dotted leaders, rotated stamps and background bands in IMGUI. Style builders
 * call SetFont and SetAlign, which resolve the GUIStyle font and alignment properties once by
 * reflection and load two system fonts. Textures are shared through one cache keyed by kind,
 * colour and sizes. Drawing helpers reserve layout space on every event but only paint during
 * Repaint, so layout stays the same across events.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PaperKit
{
    internal static class Paper
    {
        /// <summary>
        /// These are passed to SetAlign and converted to the alignment property's enum. They match
        /// the middle-row anchors of Unity's TextAnchor.
        /// </summary>
        public const int Left = 3, Center = 4, Right = 5;

        /// <summary>
        /// Cached textures are never removed or destroyed, so each distinct colour and size
        /// combination stays alive for the rest of the session.
        /// </summary>
        private static readonly Dictionary<string, Texture2D> texCache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Set before the lookup runs, so a failed font or property lookup is never retried.
        /// </summary>
        private static bool fontsTried;
        private static object mono, head;
        private static PropertyInfo alignProp, fontProp;

        /// <summary>
        /// Looks up the static CreateDynamicFontFromOSFont(string[], int) on the font property's
        /// type. Each name array is an ordered fallback list. If the method is missing or throws,
        /// mono and head stay null and SetFont leaves the skin font in place.
        /// </summary>
        private static void Fonts()
        {
            if (fontsTried) return;
            fontsTried = true;
            try
            {
                alignProp = typeof(GUIStyle).GetProperty("alignment");
                fontProp = typeof(GUIStyle).GetProperty("font");
                MethodInfo create = fontProp?.PropertyType.GetMethod(
                    "CreateDynamicFontFromOSFont", new[] { typeof(string[]), typeof(int) });
                if (create == null) return;
                mono = create.Invoke(null, new object[] { new[] { "Courier New", "Courier", "Consolas" }, 14 });
                head = create.Invoke(null, new object[] { new[] { "Bahnschrift", "Arial Narrow", "Arial" }, 24 });
            }
            catch { }
        }

        /// <summary>
        /// Fonts must run first because it is what fills alignProp.
        /// </summary>
        public static void SetAlign(GUIStyle s, int anchor)
        {
            Fonts();
            try { alignProp?.SetValue(s, Enum.ToObject(alignProp.PropertyType, anchor), null); }
            catch { }
        }

        private static void SetFont(GUIStyle s, bool heading)
        {
            Fonts();
            object f = heading ? head : mono;
            try { if (f != null) fontProp?.SetValue(s, f, null); }
            catch { }
        }

        /// <summary>
        /// Fills the texture pixel by pixel and uploads it with Apply. Point filtering keeps hard
        /// pixel edges when a 1px or 8px texture is stretched.
        /// </summary>
        private static Texture2D Make(int w, int h, Func<int, int, Color> pixel, bool point = true)
        {
            var t = new Texture2D(w, h);
            t.hideFlags = HideFlags.HideAndDontSave;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    t.SetPixel(x, y, pixel(x, y));
            t.Apply();
            if (point) t.filterMode = FilterMode.Point;
            return t;
        }

        /// <summary>
        /// Builds one cache key per distinct request. For example, Key("s", red) gives
        /// "s1,0,0,1:0:0".
        /// </summary>
        private static string Key(string kind, Color c, int a = 0, int b = 0, Color? d = null)
        {
            return kind + c.r + "," + c.g + "," + c.b + "," + c.a + ":" + a + ":" + b
                   + (d == null ? "" : ":" + d.Value.r + "," + d.Value.g + "," + d.Value.b);
        }

        public static Texture2D Solid(Color c)
        {
            string key = Key("s", c);
            if (!texCache.TryGetValue(key, out var t)) texCache[key] = t = Make(1, 1, (x, y) => c);
            return t;
        }

        /// <summary>
        /// Makes an 8x8 tile. With edgePx 2, rows and columns 0, 1, 6 and 7 take the edge colour
        /// and the inner 4x4 takes the fill. Styles pair it with a matching border RectOffset so
        /// the frame stays fixed while the centre stretches.
        /// </summary>
        public static Texture2D Framed(Color fill, Color edge, int edgePx)
        {
            string key = Key("f", fill, edgePx, 0, edge);
            if (!texCache.TryGetValue(key, out var t))
                texCache[key] = t = Make(8, 8, (x, y) =>
                    (x < edgePx || y < edgePx || x >= 8 - edgePx || y >= 8 - edgePx) ? edge : fill);
            return t;
        }

        /// <summary>
        /// Makes one row of on+off pixels: the first on pixels are coloured and the rest are
        /// transparent. Callers tile it along a line with texture coordinates.
        /// </summary>
        private static Texture2D Dash(Color c, int on, int off)
        {
            string key = Key("d", c, on, off);
            if (!texCache.TryGetValue(key, out var t))
                texCache[key] = t = Make(on + off, 1, (x, y) => x < on ? c : new Color(0, 0, 0, 0));
            return t;
        }

        public static GUIStyle Text(int size, Color color, int align = Left, bool heading = false, bool wrap = false)
        {
            var s = new GUIStyle(GUI.skin.label)
            {
                fontSize = size, richText = true, wordWrap = wrap,
                normal = { textColor = color }, padding = new RectOffset(0, 0, 1, 1), margin = new RectOffset(0, 0, 0, 0)
            };
            SetFont(s, heading);
            SetAlign(s, align);
            return s;
        }

        /// <summary>
        /// A font size of 1 and a transparent text colour hide the window title. The border of 1
        /// matches the 1px frame from Framed.
        /// </summary>
        public static GUIStyle Window(Color paper)
        {
            var s = new GUIStyle(GUI.skin.window) { fontSize = 1, richText = true };
            Texture2D t = Framed(paper, Ink.Edge, 1);
            s.normal.background = s.onNormal.background = t;
            s.border = new RectOffset(1, 1, 1, 1);
            s.padding = new RectOffset(26, 26, 22, 20);
            s.normal.textColor = s.onNormal.textColor = new Color(0, 0, 0, 0);
            return s;
        }

        public static GUIStyle Button(Color bg, Color fg, Color hover, int size = 13)
        {
            var s = new GUIStyle(GUI.skin.button) { fontSize = size, richText = true };
            s.normal.background = Solid(bg);
            s.hover.background = Solid(hover);
            s.active.background = Solid(Ink.Black);
            s.normal.textColor = fg;
            s.hover.textColor = fg;
            s.active.textColor = Ink.Paper;
            s.border = new RectOffset(0, 0, 0, 0);
            s.padding = new RectOffset(12, 12, 5, 5);
            s.margin = new RectOffset(8, 0, 1, 1);
            SetFont(s, false);
            SetAlign(s, Center);
            return s;
        }

        /// <summary>
        /// The on* states apply while the tab is selected, drawing it as paper-coloured text on
        /// solid black.
        /// </summary>
        public static GUIStyle Tab(Color paper, int size = 14)
        {
            var s = new GUIStyle(GUI.skin.button) { fontSize = size, richText = true };
            s.normal.background = Framed(paper, Ink.Black, 2);
            s.hover.background = Framed(Ink.Shade, Ink.Black, 2);
            s.active.background = Solid(Ink.Black);
            s.onNormal.background = s.onHover.background = s.onActive.background = Solid(Ink.Black);
            s.normal.textColor = s.hover.textColor = Ink.Black;
            s.active.textColor = s.onNormal.textColor = s.onHover.textColor = s.onActive.textColor = paper;
            s.border = new RectOffset(2, 2, 2, 2);
            s.padding = new RectOffset(8, 8, 7, 7);
            s.margin = new RectOffset(0, 0, 0, 0);
            SetFont(s, false);
            SetAlign(s, Center);
            return s;
        }

        public static GUIStyle Box(Color fill, int size, Color text)
        {
            GUIStyle s = Text(size, text, Left, false, true);
            s.normal.background = Solid(fill);
            s.padding = new RectOffset(14, 14, 9, 9);
            return s;
        }

        public static GUIStyle CheckBox()
        {
            return new GUIStyle(GUI.skin.label)
            {
                normal = { background = Framed(new Color(0, 0, 0, 0), Ink.Black, 2) },
                border = new RectOffset(2, 2, 2, 2),
                margin = new RectOffset(0, 10, 2, 0),
                padding = new RectOffset(0, 0, 0, 0)
            };
        }

        /// <summary>
        /// GetRect calls run on every event to keep the layout consistent, but drawing happens only
        /// in this phase.
        /// </summary>
        private static bool Painting { get { return Event.current.type == EventType.Repaint; } }

        /// <summary>
        /// A dashed line repeats the dash tile r.width/(dash+gap) times. For example, a width of
        /// 300 with dash 4 and gap 2 gives 50 dashes. Half of spaceAround goes above the line and
        /// half below.
        /// </summary>
        public static void Rule(Color c, int thickness = 2, int dash = 0, int gap = 0, float spaceAround = 10)
        {
            GUILayout.Space(spaceAround / 2f);
            Rect r = GUILayoutUtility.GetRect(10f, thickness, GUILayout.ExpandWidth(true));
            if (Painting)
            {
                if (dash <= 0) GUI.DrawTexture(r, Solid(c));
                else GUI.DrawTextureWithTexCoords(
                    r, Dash(c, dash, gap), new Rect(0, 0, r.width / (dash + gap), 1));
            }
            GUILayout.Space(spaceAround / 2f);
        }

        /// <summary>
        /// Passes 0 spacing to the inner rules so only the 2px gap separates them.
        /// </summary>
        public static void DoubleRule(Color c, float spaceAround = 10)
        {
            GUILayout.Space(spaceAround / 2f);
            Rule(c, 1, 0, 0, 0);
            GUILayout.Space(2);
            Rule(c, 1, 0, 0, 0);
            GUILayout.Space(spaceAround / 2f);
        }

        /// <summary>
        /// Draws a 2px dotted line inset 6px from each side and 6px up from the bottom. The dash
        /// period of 5 gives width/5 repeats, so a 112px rect yields a 100px line with 20 dots.
        /// </summary>
        public static void Leader(float height = 20)
        {
            Rect r = GUILayoutUtility.GetRect(16, height, GUILayout.ExpandWidth(true));
            if (!Painting) return;
            Rect line = new Rect(r.x + 6, r.y + r.height - 6, Math.Max(0, r.width - 12), 2);
            GUI.DrawTextureWithTexCoords(line, Dash(Ink.Rule, 2, 3), new Rect(0, 0, line.width / 5f, 1));
        }

        /// <summary>
        /// Saves GUI.matrix, rotates about the centre of area, draws four bars inside area and the
        /// label, then restores the matrix. Without the restore, everything drawn afterwards would
        /// stay rotated. It reserves no layout space, so area is in absolute GUI coordinates.
        /// </summary>
        public static void Stamp(Rect area, string text, Color color, float angle, GUIStyle textStyle, int thickness = 4)
        {
            if (!Painting) return;
            Matrix4x4 m = GUI.matrix;
            GUIUtility.RotateAroundPivot(angle, new Vector2(area.x + area.width / 2, area.y + area.height / 2));
            Texture2D t = Solid(color);
            GUI.DrawTexture(new Rect(area.x, area.y, area.width, thickness), t);
            GUI.DrawTexture(new Rect(area.x, area.y + area.height - thickness, area.width, thickness), t);
            GUI.DrawTexture(new Rect(area.x, area.y, thickness, area.height), t);
            GUI.DrawTexture(new Rect(area.x + area.width - thickness, area.y, thickness, area.height), t);
            GUI.Label(area, text, textStyle);
            GUI.matrix = m;
        }

        /// <summary>
        /// Estimates 0.62 of the font size per character plus 30px of frame room. For example, 4
        /// characters at size 20 give 49.6 + 30 = 79.6.
        /// </summary>
        public static float StampWidth(string text, int fontSize)
        {
            return text.Length * fontSize * 0.62f + 30f;
        }

        /// <summary>
        /// Paints at the origin of the current GUI coordinates without taking layout space.
        /// </summary>
        public static void Band(float width, float height, Color c)
        {
            if (Painting) GUI.DrawTexture(new Rect(0, 0, width, height), Solid(c));
        }
    }
}
