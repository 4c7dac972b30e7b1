/*
 * The start: a console program doing the host's part and no more. It creates a run in the game
 * stand-in, loads the plug-in as the loader does, then reads commands from standard input, one a
 * line; after each it runs one frame and prints the screen. See README.md for the commands.
 */
using System;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using SellEverything;
using UnityEngine;

GameHost.StartRun();
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
EngineHost.HeldClock = 0f;   // each command is one frame, a second after the last

string line;
while ((line = Console.ReadLine()) != null)
{
    // Runs of spaces count as one separator, so a blank line is skipped with no echo and no frame.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    Console.WriteLine("> " + string.Join(" ", words));
    try
    {
        Command(words);
    }
    catch (Exception e)
    {
        // Any failure lands here, such as a missing word, a bad number or an unknown command;
        // continue skips both the clock and the frame, so nothing else changes.
        Console.WriteLine("? " + e.Message);
        continue;
    }
    // The clock moves before the frame, so that frame reads a time one second past the last.
    EngineHost.HeldClock += 1f;
    EngineHost.Frame();
    if (words[0] == "state") State();   // after the frame, so it shows what the frame did
    if (EngineHost.Screen.Count == 0) Console.WriteLine("  (nothing drawn)");
    foreach (string shown in EngineHost.Screen) Console.WriteLine("  " + shown);
}

static void Command(string[] w)
{
    switch (w[0])
    {
        // Key names ignore case: "key f8" presses F8, and the press is handled in this command's
        // frame.
        case "key": EngineHost.Press(Enum.Parse<KeyCode>(w[1], true)); break;
        // n is the [n] printed on the last screen; the click is handled in the input pass of the
        // frame that follows.
        case "click": EngineHost.Click(int.Parse(w[1])); break;
        case "go":
            if (!new[] { "shop", "level", "lobby" }.Contains(w[1])) throw new ArgumentException("go shop|level|lobby");
            GameHost.Place = w[1];
            break;
        case "end": GameHost.EndRun(); break;
        // Money counts thousands: "money 5" shows as $5K.
        case "money": GameHost.Money = int.Parse(w[1]); break;
        case "hp":
            GameHost.Local.playerHealth.health = int.Parse(w[1]);
            if (w.Length > 2) GameHost.Local.playerHealth.maxHealth = int.Parse(w[2]);
            break;
        // Needs a run: after end, StatsManager.instance is null and the command fails with a "?"
        // line.
        case "upgrade": GameHost.SetUpgrade(w[1], int.Parse(w[2])); break;
        case "item":
            // The key may hold spaces: "item Item Cloak Disc 2 3000" gives key "Item Cloak Disc",
            // two bought at $3000 each; "none" leaves the asset with no value.
            GameHost.AddItem(string.Join(" ", w[1..^2]), int.Parse(w[^2]),
                w[^1] == "none" ? null : float.Parse(w[^1], CultureInfo.InvariantCulture));
            break;
        case "teammate": GameHost.AddPlayer(w[1], int.Parse(w[2])); break;
        case "role":
            if (w[1] != "host" && w[1] != "client") throw new ArgumentException("role host|client");
            PhotonNetwork.InRoom = true;
            PhotonNetwork.IsMasterClient = w[1] == "host";
            break;
        // When not the master client, nothing is delivered and the events stay queued.
        case "deliver": Console.WriteLine("delivered {0} event(s)", PhotonNetwork.Deliver()); break;
        case "state": break;
        default: throw new ArgumentException("unknown command " + w[0]);
    }
}

static void State()
{
    var stats = StatsManager.instance;
    // Place is shown only while a run exists; after end the run reads none.
    Console.WriteLine("run: {0}, money ${1}K, {2}", stats == null ? "none" : GameHost.Place, GameHost.Money,
        !PhotonNetwork.InRoom ? "single player" : PhotonNetwork.IsMasterClient ? "host" : "client");
    foreach (var p in GameHost.Players)
        Console.WriteLine("player {0} ({1}): {2}/{3} HP, {4}", p.playerName, p.steamID,
            p.playerHealth.health, p.playerHealth.maxHealth, p.isDisabled ? "dead" : "alive");
    if (stats != null)
    {
        foreach (var u in stats.dictionaryOfDictionaries)
            Console.WriteLine("{0}: {1}", u.Key, string.Join(", ", u.Value.Select(kv => kv.Key + " LV " + kv.Value)));
        // The second count is the live ItemAttributes objects for that key, so it falls below the
        // bought count once such objects are destroyed.
        foreach (var i in stats.itemsPurchased)
            Console.WriteLine("bought {0}: {1}, in the world {2}", i.Key, i.Value,
                UnityEngine.Object.FindObjectsOfType(typeof(ItemAttributes)).Count(o => ((ItemAttributes)o).itemAssetName == i.Key));
    }
    if (PlayerController.instance != null)
        Console.WriteLine("stamina: {0}/{1}", PlayerController.instance.EnergyCurrent, PlayerController.instance.EnergyStart);
    Console.WriteLine("cursor: {0}, {1}", Cursor.lockState, Cursor.visible ? "visible" : "hidden");
    foreach (var e in PhotonNetwork.Queued)
        Console.WriteLine("queued event {0}: {1}", e.Code, string.Join(", ", (object[])e.CustomData));
}
