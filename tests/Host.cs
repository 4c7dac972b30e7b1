// Drives the plug-in as the example does: a run, the plug-in loaded, frames, keys, clicks, the screen.
using System.Linq;
using System.Text.RegularExpressions;
using SellEverything;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
    /// <summary>A fresh run in the shop and the plug-in loaded as the loader does, on a held clock.</summary>
    public static void Load()
    {
        foreach (var o in Object.FindObjectsOfType(typeof(GameObject))) Object.Destroy(o);
        EngineHost.HeldClock = 100f;
        GameHost.StartRun();
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public static string Screen => string.Join("\n", EngineHost.Screen);

    public static void Key(KeyCode key = KeyCode.F8)
    {
        EngineHost.Press(key);
        EngineHost.Frame();
    }

    /// <summary>Clicks the tab or button named text, or else the button on the line that holds text.</summary>
    public static void Click(string text)
    {
        string line = EngineHost.Screen.First(l => l.Contains(text));
        var m = Regex.Match(line, @"\[(\d+)\] " + Regex.Escape(text));
        if (!m.Success) m = Regex.Match(line, @"\[(\d+)\]");
        EngineHost.Click(int.Parse(m.Groups[1].Value));
        EngineHost.Frame();
    }

    /// <summary>A frame one second on, past the menu's next refresh.</summary>
    public static void Later()
    {
        EngineHost.HeldClock += 1f;
        EngineHost.Frame();
    }
}
