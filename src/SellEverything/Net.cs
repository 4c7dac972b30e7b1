using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace SellEverything
{
    /// <summary>
    /// Multiplayer plumbing.
    ///
    /// The host (master client) carries out every sale. Requests from other players
    /// travel as raw Photon events that this plugin defines for itself, reached
    /// through reflection.
    /// </summary>
    internal static class Net
    {
        const byte SellEventCode = 173;

        public const string Health = "health";
        public const string Upgrade = "upgrade";
        public const string Item = "item";
        public const string Friend = "friend";

        public static void Request(string action, string sellerSteamId, string key, int amount)
        {
            // The host (or a solo player) handles it directly.
            if (Game.IsHostOrSingleplayer || !InRoom)
            {
                HandleOnHost(action, sellerSteamId, key, amount);
                return;
            }

            // Non-host: ask the host to carry it out.
            if (!SendToHost(new object[] { action, sellerSteamId, key ?? "", amount }))
                Plugin.Log.LogError("Couldn't send the sale to the host.");
        }

        static Type PhotonNetworkT => Game.T("Photon.Pun.PhotonNetwork");

        static bool InRoom => Game.Get(PhotonNetworkT, "InRoom") is bool b && b;

        /// <summary>True once incoming sell requests are hooked, or after giving up.</summary>
        public static bool Hooked => hooked || hookAttempts >= 5;

        static bool hooked;
        static int hookAttempts;

        /// <summary>
        /// Subscribes to incoming sell requests. Retried on each call until it succeeds
        /// or gives up after five attempts.
        /// </summary>
        public static void HookIfNeeded()
        {
            if (Hooked) return;
            hookAttempts++;

            try
            {
                var client = Game.Get(PhotonNetworkT, "NetworkingClient");
                if (client == null)
                {
                    // Photon isn't fully up yet; try again next time.
                    if (hookAttempts >= 5)
                        Plugin.Log.LogError("Couldn't find Photon's NetworkingClient; multiplayer sales won't reach the host.");
                    return;
                }

                // Locate the event by name, then create the delegate with the event's
                // real type via Delegate.CreateDelegate.
                EventInfo ev = null;
                for (var et = client.GetType(); et != null && ev == null; et = et.BaseType)
                    ev = et.GetEvent("EventReceived", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

                if (ev == null)
                {
                    Plugin.Log.LogError("Couldn't find EventReceived on " + client.GetType().FullName
                        + "; multiplayer sales won't reach the host.");
                    hookAttempts = 5;   // give up, don't retry every frame
                    return;
                }

                var handler = typeof(Net).GetMethod("OnEvent", BindingFlags.Static | BindingFlags.Public);
                var del = Delegate.CreateDelegate(ev.EventHandlerType, handler);
                ev.GetAddMethod(true).Invoke(client, new object[] { del });

                hooked = true;
                Plugin.Log.LogInfo("Listening for sales from other players.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Couldn't hook multiplayer events: " + (e.InnerException?.Message ?? e.Message));
            }
        }

        static bool SendToHost(object[] payload)
        {
            try
            {
                var opts = Activator.CreateInstance(Game.T("Photon.Realtime.RaiseEventOptions"));
                var targetGroup = Game.T("Photon.Realtime.ReceiverGroup");
                Traverse.Create(opts).Field("Receivers").SetValue(Enum.ToObject(targetGroup, /*MasterClient*/ 2));

                var send = Traverse.Create(Game.T("ExitGames.Client.Photon.SendOptions")).Field("SendReliable").GetValue();

                // (byte code, object content, RaiseEventOptions, SendOptions)
                var raiseEvent = PhotonNetworkT.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "RaiseEvent" && m.GetParameters().Length == 4);
                if (raiseEvent == null) return false;
                raiseEvent.Invoke(null, new object[] { SellEventCode, payload, opts, send });
                return true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("RaiseEvent failed: " + (e.InnerException?.Message ?? e.Message));
                return false;
            }
        }

        static object Member(object obj, string name) => Game.Get(obj, name);

        public static void OnEvent(object ev)
        {
            try
            {
                if (!(Member(ev, "Code") is byte code) || code != SellEventCode) return;
                if (!Game.IsHostOrSingleplayer) return;   // only the host acts on this

                var data = (object[])Member(ev, "CustomData");
                HandleOnHost((string)data[0], (string)data[1], (string)data[2], (int)data[3]);
            }
            catch (Exception e) { Plugin.Log.LogError("Bad sell request: " + e.Message); }
        }

        static void HandleOnHost(string action, string seller, string key, int amount)
        {
            var player = Game.PlayerBySteamId(seller);
            string who = player != null ? Game.PlayerName(player) : "Someone";

            // Selling is only allowed in the shop (health, items, upgrades) and in
            // levels (selling people). Re-check on the host.
            if (action == Friend ? !Game.InLevel : !Game.InShop)
            {
                Plugin.Log.LogInfo($"Ignored {who}'s {action} sale: wrong place.");
                return;
            }

            switch (action)
            {
                case Health:
                {
                    int money = Mathf.Max(1, Mathf.RoundToInt(
                        (float)amount / Plugin.HealthChunk.Value * Plugin.HealthChunkPrice.Value));
                    Game.AddMoney(money);
                    Plugin.Log.LogInfo($"{who} sold {amount} HP for ${money}K.");
                    break;
                }

                case Upgrade:
                {
                    // "key" is the playerUpgrade* dictionary name; decrement that player's level.
                    var all = Game.AllDictionaries();
                    if (all == null || !all.TryGetValue(key, out var dict)) break;
                    dict.TryGetValue(seller, out int lvl);
                    if (lvl <= 0) break;
                    dict[seller] = lvl - 1;

                    Game.AddMoney(Plugin.UpgradePrice.Value);
                    Plugin.Log.LogInfo($"{who} sold 1 level of {Game.PrettyUpgrade(key)}.");
                    break;
                }

                case Item:
                {
                    // "key" is the purchased-item dictionary entry (e.g. "Item Cloak Disc").
                    var purchased = Game.ItemsPurchased();
                    if (purchased == null || !purchased.TryGetValue(key, out int owned) || owned <= 0)
                        break;

                    purchased[key] = owned - 1;
                    Game.DestroyOneInstance(key);
                    int price = Game.ItemSellPrice(key);
                    Game.AddMoney(price);
                    Plugin.Log.LogInfo($"{who} sold {Game.ItemDisplayName(key)} for ${price}K.");
                    break;
                }

                case Friend:
                {
                    // "key" is the target's Steam id.
                    var target = Game.PlayerBySteamId(key);
                    if (target == null || Game.IsDead(target)) break;
                    if (!Game.KillOther(target)) break;

                    Game.AddMoney(Plugin.FriendPrice.Value);
                    Plugin.Log.LogInfo($"{who} sold {Game.PlayerName(target)}.");
                    break;
                }
            }
        }
    }
}
