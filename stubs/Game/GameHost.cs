/*
 * Stand-in for the game's running state; not a game class. The example and the tests drive the
 * game stand-in through it: start, move and end a run, set money, add teammates, upgrades and
 * bought items.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public static class GameHost
{
    /// <summary>Where the run is: "shop", "level" or "lobby" (neither).</summary>
    public static string Place = "shop";
    public static int Money;
    public static PlayerAvatar Local;
    public static readonly List<PlayerAvatar> Players = new List<PlayerAvatar>();

    /// <summary>A new single-player run in the shop: the local player alone, 100 of 100 HP, the cursor locked for play.</summary>
    public static void StartRun()
    {
        Place = "shop";
        Money = 0;
        PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = false;
        PhotonNetwork.Queued.Clear();
        Players.Clear();
        StatsManager.instance = new StatsManager();
        PlayerController.instance = new PlayerController { EnergyStart = 40f, EnergyCurrent = 40f };
        Local = AddPlayer("You", 100);
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public static void EndRun()
    {
        StatsManager.instance = null;
        PlayerController.instance = null;
    }

    /// <summary>A player of 100 max HP with hp left; at 0 HP, dead.</summary>
    public static PlayerAvatar AddPlayer(string name, int hp)
    {
        var go = new GameObject(name);
        var health = go.AddComponent<PlayerHealth>();
        var avatar = go.AddComponent<PlayerAvatar>();
        health.maxHealth = 100;
        health.health = hp;
        health.playerAvatar = avatar;
        avatar.playerHealth = health;
        avatar.playerName = name;
        avatar.steamID = "7656119" + (Players.Count + 1);
        avatar.isDisabled = hp <= 0;
        Players.Add(avatar);
        return avatar;
    }

    /// <summary>Sets the local player's level of "playerUpgrade" + name.</summary>
    public static void SetUpgrade(string name, int level)
    {
        var all = StatsManager.instance.dictionaryOfDictionaries;
        if (!all.TryGetValue("playerUpgrade" + name, out var levels))
            all["playerUpgrade" + name] = levels = new Dictionary<string, int>();
        levels[Local.steamID] = level;
    }

    /// <summary>A bought item: its asset (with no value when dollars is null), its count, and that many objects in the world.</summary>
    public static void AddItem(string key, int count, float? dollars)
    {
        var item = new Item { name = key, itemName = key.Replace("Item ", "") };
        if (dollars != null) item.value = new Value { valueMin = dollars.Value, valueMax = dollars.Value };
        StatsManager.instance.itemDictionary[key] = item;
        StatsManager.instance.itemsPurchased[key] = count;
        for (int i = 0; i < count; i++)
        {
            var attributes = new GameObject(key).AddComponent<ItemAttributes>();
            attributes.item = item;
            attributes.itemAssetName = key;
        }
    }
}
