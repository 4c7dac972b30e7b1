/*
 * Stand-in for the game's own classes, in the global namespace as the plug-in finds them by name:
 * only the members it reads. SemiFunc answers from the run that GameHost keeps.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
    public static bool IsMasterClientOrSingleplayer() => !PhotonNetwork.InRoom || PhotonNetwork.IsMasterClient;
    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
    public static bool RunIsShop() => StatsManager.instance != null && GameHost.Place == "shop";
    public static bool RunIsLevel() => StatsManager.instance != null && GameHost.Place == "level";
    public static int StatGetRunCurrency() => GameHost.Money;
    public static void StatSetRunCurrency(int value) => GameHost.Money = value;
    public static PlayerAvatar PlayerAvatarLocal() => GameHost.Local;
    public static List<PlayerAvatar> PlayerGetList() => GameHost.Players;
}

/// <summary>The run's statistics; instance is null outside a run.</summary>
public class StatsManager
{
    public static StatsManager instance;

    /// <summary>"playerUpgrade…" name → steamID → level, among others.</summary>
    public Dictionary<string, Dictionary<string, int>> dictionaryOfDictionaries = new Dictionary<string, Dictionary<string, int>>();
    /// <summary>Item key → how many were bought.</summary>
    public Dictionary<string, int> itemsPurchased = new Dictionary<string, int>();
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
}

public class PlayerAvatar : MonoBehaviour
{
    public string steamID;
    public string playerName;
    /// <summary>True once the player is dead.</summary>
    public bool isDisabled;
    public PlayerHealth playerHealth;
}

public class PlayerHealth : MonoBehaviour
{
    public int health;
    public int maxHealth;
    internal PlayerAvatar playerAvatar;

    /// <summary>Lowers health, never below 0; at 0 the player is dead.</summary>
    public void Hurt(int damage, bool savingGrace)
    {
        health = Math.Max(0, health - damage);
        if (health == 0) playerAvatar.isDisabled = true;
    }

    public void HurtOther(int damage, Vector3 hurtPosition, bool savingGrace) => Hurt(damage, savingGrace);
}

/// <summary>The local player's stamina: its maximum and what is left.</summary>
public class PlayerController
{
    public static PlayerController instance;

    public float EnergyStart;
    public float EnergyCurrent;
}

/// <summary>An item's asset; its name is the item's key, such as "Item Cloak Disc".</summary>
public class Item : UnityEngine.Object
{
    public string itemName;
    public Value value;
}

/// <summary>A shop value range in dollars: 3000 is $3K.</summary>
public class Value
{
    public float valueMin;
    public float valueMax;
}

/// <summary>Sits on a bought item's object in the world.</summary>
public class ItemAttributes : MonoBehaviour
{
    public Item item;
    public string itemAssetName;
}
