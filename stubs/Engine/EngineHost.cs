/*
 * Stand-in for the Unity engine's player loop; not an engine class. The example and the tests
 * drive the engine through it: they queue a key press or a click, run frames, read the screen (the
 * lines of the last Repaint) and may hold the clock.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>When set, Time.realtimeSinceStartup reads this instead of the wall clock.</summary>
        public static float? HeldClock;

        public static IReadOnlyList<string> Screen { get; private set; } = new List<string>();

        static Event input;
        static int click;

        public static void Press(KeyCode key) => input = new Event { type = EventType.KeyDown, keyCode = key };

        /// <summary>Clicks [n] of the last screen.</summary>
        public static void Click(int n)
        {
            input = new Event { type = EventType.MouseUp };
            click = n;
        }

        /// <summary>
        /// One frame as Unity runs it: Update, then LateUpdate on every live MonoBehaviour, then
        /// OnGUI once for the queued input, if any, and once for Repaint.
        /// </summary>
        public static void Frame()
        {
            foreach (var message in new[] { "Update", "LateUpdate" })
                foreach (var mb in Behaviours()) mb.Call(message);

            if (input != null) Gui(input, click);
            input = null;
            click = 0;
            Screen = Gui(new Event { type = EventType.Repaint }, 0);
        }

        static MonoBehaviour[] Behaviours() => Object.FindObjectsOfType(typeof(MonoBehaviour)).Cast<MonoBehaviour>().ToArray();

        static List<string> Gui(Event e, int clicked)
        {
            GUI.lines = new List<string>();
            GUI.row = null;
            GUI.controls = 0;
            GUI.clicked = clicked;
            Event.current = e;
            foreach (var mb in Behaviours()) mb.Call("OnGUI");
            return GUI.lines;
        }
    }
}
