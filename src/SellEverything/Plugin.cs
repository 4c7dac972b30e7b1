/*
 * Registers the plugin's settings and creates a persistent menu object at load, then supplies the
 * reflection layer that the rest of the plugin uses to read and drive game state. Game types and
 * members are found by name string and cached, including failed lookups, so each name is resolved
 * by reflection only once. The lookups return null, zero or false instead of throwing when a name
 * is missing. Most game-state helpers first call a static SemiFunc method and, if that yields
 * nothing usable, read fields on static "instance" singletons such as StatsManager or RunManager.
 * Money, upgrades and items are changed by writing straight into the run's dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace SellEverything
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "melteria.selleverything";
        public const string NAME = "Sell Everything";
        public const string VERSION = "1.1.0";

        internal static ManualLogSource Log;

        /// <summary>
        /// Settings are static so other classes read .Value at the moment of use, and edits to the
        /// config file are picked up without caching old values.
        /// </summary>
        internal static ConfigEntry<KeyCode> MenuKey;
        internal static ConfigEntry<int> HealthChunk, HealthChunkPrice, MinHealthLeft;
        internal static ConfigEntry<int> FriendPrice, UpgradePrice, ItemSellPercent;
        internal static ConfigEntry<int> HealthPerUpgrade, StaminaPerUpgrade;

        void Awake()
        {
            // Assigned before anything else because the static helpers log through Plugin.Log and
            // would hit a null logger if used earlier.
            Log = Logger;

            MenuKey = Config.Bind("General", "MenuKey", KeyCode.F8,
                "Key that opens and closes the sell menu.");

            // The host pays max(1, round(amount / HealthPerSale * PricePerSale)); with defaults,
            // selling 30 HP pays 3K and selling 5 HP rounds 0.5 down to 0, which the minimum lifts
            // to 1K.
            HealthChunk = Config.Bind("Health", "HealthPerSale", 10,
                "How much HP one health sale takes.");
            HealthChunkPrice = Config.Bind("Health", "PricePerSale", 1,
                "Money ($K) paid for one health sale.");
            MinHealthLeft = Config.Bind("Health", "MinimumHealthLeft", 1,
                "You can't sell health below this amount.");

            FriendPrice = Config.Bind("Friends", "PricePerFriend", 10,
                "Money ($K) paid for selling a teammate (they die).");

            UpgradePrice = Config.Bind("Upgrades", "PricePerUpgradeLevel", 3,
                "Money ($K) paid per upgrade level sold.");

            // Used by Game.ItemSellPrice as a percentage of the item's average value, so 50 halves
            // it.
            ItemSellPercent = Config.Bind("Items", "SellPercent", 50,
                "Percentage of an item's shop value you get back.");

            HealthPerUpgrade = Config.Bind("Advanced", "HealthPerHealthUpgrade", 20,
                "Max HP one Health upgrade gives (removed immediately when sold).");
            StaminaPerUpgrade = Config.Bind("Advanced", "StaminaPerStaminaUpgrade", 10,
                "Max stamina one Stamina upgrade gives (removed immediately when sold).");

            // The menu gets its own GameObject so it is independent of the plugin object;
            // DontDestroyOnLoad keeps it across scene changes, and HideAndDontSave also keeps it
            // out of the hierarchy and out of unused-asset unloading.
            var go = new GameObject("SellEverythingMenu");
            DontDestroyOnLoad(go);
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<SellMenu>();

            Log.LogInfo($"{NAME} {VERSION} loaded. Press {MenuKey.Value} in game to open the sell menu.");
        }
    }

    /// <summary>Safe, cached reflection into R.E.P.O.'s mostly private game code.</summary>
    internal static class Game
    {
        /// <summary>
        /// Used only for method searches, so one lookup returns static and instance overloads
        /// together.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance
            | BindingFlags.NonPublic | BindingFlags.Public
            | BindingFlags.Static;

        /// <summary>
        /// Null results are stored too, so a type name that doesn't exist stays null without
        /// searching the assemblies again.
        /// </summary>
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        /// <summary>
        /// Static lookups append "#s" to the name, so a static and an instance member with the same
        /// name are cached under different keys.
        /// </summary>
        static readonly Dictionary<(Type, string), MemberInfo> memberCache
            = new Dictionary<(Type, string), MemberInfo>();
        /// <summary>
        /// Holds every overload with a given name; TryCall chooses among them on each call.
        /// </summary>
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache
            = new Dictionary<(Type, string), MethodInfo[]>();

        public static Type T(string name)
        {
            if (!typeCache.TryGetValue(name, out var t))
            {
                // AccessTools.TypeByName searches the loaded assemblies by full or short name.
                t = AccessTools.TypeByName(name);
                typeCache[name] = t;
            }
            return t;
        }

        /// <summary>
        /// Walks from the given type up through its base classes with DeclaredOnly, because a plain
        /// GetField with NonPublic does not return private members declared on a base class. At
        /// each level a field wins over a property, and the most derived match wins.
        /// </summary>
        static MemberInfo FindMember(Type type, string name, bool isStatic)
        {
            var key = (type, name + (isStatic ? "#s" : ""));
            if (memberCache.TryGetValue(key, out var m)) return m;

            var flags = BindingFlags.Public | BindingFlags.NonPublic
                | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            for (var t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetField(name, flags | BindingFlags.DeclaredOnly)
                 ?? (MemberInfo)t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
            }
            memberCache[key] = m;
            return m;
        }

        public static object Get(object obj, string name)
        {
            if (obj == null) return null;
            // Passing a Type means a static member is read, with a null target; any other object
            // means an instance member on its runtime type.
            bool isType = obj is Type;
            var type = isType ? (Type)obj : obj.GetType();
            object target = isType ? null : obj;
            try
            {
                switch (FindMember(type, name, isType))
                {
                    case FieldInfo f: return f.GetValue(target);
                    case PropertyInfo p: return p.CanRead ? p.GetValue(target, null) : null;
                }
            }
            catch { }
            // Null covers a null object, a missing member, a write-only property and a getter that
            // threw; value types come back boxed, so callers test them with patterns such as "is
            // int".
            return null;
        }

        /// <summary>
        /// Returns true only when the write actually ran; a read-only property falls through to
        /// false with no warning, while a thrown exception is logged.
        /// </summary>
        public static bool Set(object obj, string name, object value)
        {
            if (obj == null) return false;
            bool isType = obj is Type;
            var type = isType ? (Type)obj : obj.GetType();
            object target = isType ? null : obj;
            try
            {
                switch (FindMember(type, name, isType))
                {
                    case FieldInfo f: f.SetValue(target, value); return true;
                    case PropertyInfo p when p.CanWrite: p.SetValue(target, value, null); return true;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Couldn't set {name}: {e.Message}");
            }
            return false;
        }

        /// <summary>Static "instance" of a game singleton, e.g. StaticInstance("StatsManager").</summary>
        public static object StaticInstance(string typeName)
        {
            var t = T(typeName);
            // The singleton is read from a static member named "instance", so a missing type or a
            // missing member both give null.
            return t == null ? null : Get(t, "instance");
        }

        /// <summary>
        /// Calls a method by name, ignoring overload types (matches the number of arguments).
        /// </summary>
        public static bool TryCall(object target, Type type, string method, out object result,
            params object[] args)
        {
            result = null;
            if (type == null) return false;
            if (!methodCache.TryGetValue((type, method), out var cands))
            {
                cands = type.GetMethods(All).Where(x => x.Name == method).ToArray();
                methodCache[(type, method)] = cands;
            }
            foreach (var m in cands)
            {
                var p = m.GetParameters();
                // An overload with fewer parameters than supplied arguments can never fit and is
                // skipped.
                if (p.Length < args.Length) continue;
                var call = new object[p.Length];
                bool ok = true;
                // Supplied arguments fill the leading parameters; each remaining parameter takes
                // its declared default, or default(T) for value types and null for reference types
                // when it has none.
                for (int i = 0; i < p.Length; i++)
                {
                    if (i < args.Length)
                    {
                        try
                        {
                            // An argument already of the parameter's type is passed as is;
                            // otherwise Convert.ChangeType attempts a conversion (int to float,
                            // for example), and if that throws the overload is rejected.
                            call[i] = args[i] == null || p[i].ParameterType.IsInstanceOfType(args[i])
                                ? args[i]
                                : Convert.ChangeType(args[i], p[i].ParameterType);
                        }
                        catch { ok = false; break; }
                    }
                    else if (p[i].HasDefaultValue) call[i] = p[i].DefaultValue;
                    else call[i] = p[i].ParameterType.IsValueType ? Activator.CreateInstance(p[i].ParameterType) : null;
                }
                if (!ok) continue;

                // Static methods ignore the target; instance methods are skipped when no target is
                // given, so CallStatic only ever reaches static overloads.
                if (m.IsStatic) target = null;
                else if (target == null) continue;

                try
                {
                    // Once an overload has been invoked, no other overload is tried, even if this
                    // one threw; the exception is logged and the result is false.
                    result = m.Invoke(target, call);
                    return true;
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning($"{type.Name}.{method} threw: {e.InnerException?.Message ?? e.Message}");
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks the method up on the target's runtime type and discards the return value, so the
        /// result only tells whether a call ran.
        /// </summary>
        public static bool TryCall(object target, string method, params object[] args)
            => target != null && TryCall(target, target.GetType(), method, out _, args);

        /// <summary>
        /// Null means either the call failed or the method returned null or void; callers tell
        /// these apart only by checking the type of the result.
        /// </summary>
        public static object CallStatic(string typeName, string method, params object[] args)
        {
            return TryCall(null, T(typeName), method, out var r, args) ? r : null;
        }

        // ----- Game state -----

        public static bool InRun => StaticInstance("StatsManager") != null && LocalPlayer != null;

        public static bool IsHostOrSingleplayer
        {
            get
            {
                var e = CallStatic("SemiFunc", "IsMasterClientOrSingleplayer");
                // When the result isn't a bool (type missing or call failed), the player counts as
                // host, so a solo game still carries out sales locally.
                return !(e is bool b) || b;   // assume host when unsure (single player)
            }
        }

        /// <summary>
        /// The opposite default from IsHostOrSingleplayer: an unknown answer counts as not
        /// multiplayer.
        /// </summary>
        public static bool IsMultiplayer => CallStatic("SemiFunc", "IsMultiplayer") is bool b && b;

        /// <summary>True while the player is inside the shop.</summary>
        public static bool InShop
        {
            get
            {
                var e = CallStatic("SemiFunc", "RunIsShop");
                if (e is bool b) return b;

                // Fallback: compare the current level to the shop level.
                var run = StaticInstance("RunManager");
                var cur = Get(run, "levelCurrent");
                // A missing RunManager or current level gives false, so selling stays closed when
                // the shop can't be identified.
                return cur != null && Equals(cur, Get(run, "levelShop"));
            }
        }

        public static bool InLevel
        {
            get
            {
                // The fallback treats any current level that isn't one of the six named menu,
                // lobby, shop, arena or tutorial levels as a playable level.
                var e = CallStatic("SemiFunc", "RunIsLevel");
                if (e is bool b) return b;

                var run = StaticInstance("RunManager");
                var cur = Get(run, "levelCurrent");
                if (cur == null) return false;
                // A field that can't be read returns null, and Equals(cur, null) is false for a
                // non-null cur, so a missing field excludes nothing.
                foreach (var n in new[] { "levelShop", "levelLobby", "levelLobbyMenu", "levelMainMenu", "levelArena", "levelTutorial" })
                    if (Equals(cur, Get(run, n))) return false;
                return true;
            }
        }

        /// <summary>
        /// The currency is kept in thousands; the fallback reads the "currency" key of runStats,
        /// and 0 is returned when neither source works.
        /// </summary>
        public static int GetMoney()
        {
            var v = CallStatic("SemiFunc", "StatGetRunCurrency");
            if (v is int i) return i;
            var dict = Get(StaticInstance("StatsManager"), "runStats") as Dictionary<string, int>;
            return dict != null && dict.TryGetValue("currency", out var c) ? c : 0;
        }

        public static void AddMoney(int amountK)
        {
            // Read-then-write: with 12 in the run and amountK 3, the new total of 15 is written
            // through StatSetRunCurrency, or into runStats["currency"] when that call fails.
            int newAmount = GetMoney() + amountK;

            // Preferred path: the game's own stat setter.
            if (TryCall(null, T("SemiFunc"), "StatSetRunCurrency", out _, newAmount)) return;

            // Fallback: raw dictionary.
            var dict = Get(StaticInstance("StatsManager"), "runStats") as Dictionary<string, int>;
            if (dict != null) dict["currency"] = newAmount;
            else Plugin.Log.LogError("Couldn't find the run's money to update.");
        }

        /// <summary>Looks up a player (avatar) by Steam id.</summary>
        public static object PlayerBySteamId(string steamId)
        {
            // A linear scan over AllPlayers, comparing each player's steamID string; returns null
            // when nobody matches.
            return AllPlayers().FirstOrDefault(p => SteamId(p) == steamId);
        }

        // ----- Players -----

        public static object LocalPlayer =>
            CallStatic("SemiFunc", "PlayerAvatarLocal")
            ?? StaticInstance("PlayerAvatar");

        /// <summary>
        /// Null entries are dropped, and a new empty list is returned when neither SemiFunc nor
        /// GameDirector supplies one.
        /// </summary>
        public static List<object> AllPlayers()
        {
            var list = CallStatic("SemiFunc", "PlayerGetList") as System.Collections.IEnumerable;
            if (list == null)
                list = Get(StaticInstance("GameDirector"), "PlayerList") as System.Collections.IEnumerable;

            return list?.Cast<object>().Where(p => p != null).ToList() ?? new List<object>();
        }

        /// <summary>
        /// Missing values fall back to "", "Unknown" and false, so callers never have to handle
        /// null from these three.
        /// </summary>
        public static string SteamId(object player) => Get(player, "steamID") as string ?? "";
        public static string PlayerName(object player) => Get(player, "playerName") as string ?? "Unknown";
        public static bool IsDead(object player) => Get(player, "isDisabled") is bool b && b;

        public static object Health(object player) => Get(player, "playerHealth");
        /// <summary>
        /// A player without a readable health component reports 0 for both current and max HP.
        /// </summary>
        public static int Hp(object player) => Get(Health(player), "health") is int h ? h : 0;
        public static int MaxHp(object player) => Get(Health(player), "maxHealth") is int m ? m : 0;

        /// <summary>Hurts ourself through the game's own health method.</summary>
        public static bool HurtSelf(object player, int damage)
        {
            var health = Health(player);
            // True means a matching Hurt overload ran without throwing, not that any health was
            // actually removed.
            return health != null && TryCall(health, "Hurt", damage, false);
        }

        /// <summary>
        /// Kills another player using the game's own damage or death methods.
        /// </summary>
        public static bool KillOther(object player)
        {
            var health = Health(player);
            // Damage is the current HP (at least 1) plus 999, so it always goes over the remaining
            // health; 100 HP gives 1099 and an unreadable 0 gives 1000.
            int dmg = Math.Max(Hp(player), 1) + 999;

            // Three attempts in order: HurtOther at the player's position, then Hurt, then
            // PlayerDeath(-1) on the avatar. Each later step runs only when the earlier call found
            // no overload or threw.
            if (health != null)
            {
                // R.E.P.O.: PlayerHealth.HurtOther(int damage, Vector3 position, bool savingGrace = false)
                if (TryCall(health, health.GetType(), "HurtOther", out _, dmg, ((Component)health).transform.position, false))
                    return true;
                if (TryCall(health, "Hurt", dmg, false))
                    return true;
            }

            // Fallback: the player's own death method.
            return TryCall(player, "PlayerDeath", -1);
        }

        // ----- Statistics -----

        public static Dictionary<string, Dictionary<string, int>> AllDictionaries()
            => Get(StaticInstance("StatsManager"), "dictionaryOfDictionaries")
                as Dictionary<string, Dictionary<string, int>>;

        /// <summary>
        /// Collects every "playerUpgrade" dictionary where this id has a positive level, sorted by
        /// name so the list order stays the same between calls.
        /// </summary>
        public static List<KeyValuePair<string, int>> OwnedUpgrades(string steamId)
        {
            var res = new List<KeyValuePair<string, int>>();
            var all = AllDictionaries();
            if (all == null) return res;
            foreach (var kv in all)
            {
                if (kv.Key.StartsWith("playerUpgrade") && kv.Value != null
                    && kv.Value.TryGetValue(steamId, out int amt) && amt > 0)
                    res.Add(new KeyValuePair<string, int>(kv.Key, amt));
            }
            return res.OrderBy(k => k.Key).ToList();
        }

        public static string PrettyUpgrade(string dictName)
        {
            // Example: "playerUpgradeSprintSpeed" becomes "SprintSpeed", then the regex puts a
            // space at each lower-to-upper case change, giving "Sprint Speed".
            string n = dictName.Replace("playerUpgrade", "");
            n = System.Text.RegularExpressions.Regex.Replace(n, "(?<=[a-z])(?=[A-Z])", " ");
            return n;
        }

        // ----- Items -----

        public static Dictionary<string, int> ItemsPurchased()
            => Get(StaticInstance("StatsManager"), "itemsPurchased") as Dictionary<string, int>;

        public static object ItemAsset(string key)
        {
            // Read as a non-generic IDictionary, so the value type doesn't need to be known at
            // compile time.
            var dict = Get(StaticInstance("StatsManager"), "itemDictionary") as System.Collections.IDictionary;
            return dict != null && dict.Contains(key) ? dict[key] : null;
        }

        public static string ItemDisplayName(string key)
        {
            var asset = ItemAsset(key);
            string name = Get(asset, "itemName") as string;
            // Without a readable itemName, the key minus its "Item " prefix is shown, so "Item
            // Cloak Disc" becomes "Cloak Disc".
            return string.IsNullOrEmpty(name) ? key.Replace("Item ", "") : name;
        }

        /// <summary>
        /// A sensible resale value: the item's shop value times the configured percentage.
        /// </summary>
        public static int ItemSellPrice(string key)
        {
            // Fall back to $4K per item when there's no value set.
            float avg = 0f;
            var val = Get(ItemAsset(key), "value");
            if (val != null)
            {
                // The item's value object carries valueMin and valueMax floats; a missing max
                // takes the min, so the average is then the min itself.
                float min = Get(val, "valueMin") is float mn ? mn : 0f;
                float max = Get(val, "valueMax") is float mx ? mx : min;
                avg = (min + max) / 2f;
                // Averages of 1000 or more are treated as raw dollars; min 2000 and max 3000
                // average 2500, which becomes 2.5, and at 50% that is 1.25, rounded to 1K.
                if (avg >= 1000f) avg /= 1000f;    // convert to $K
            }
            // With no value data the price is based on 4K, which gives 2K at the default 50%.
            if (avg <= 0f) avg = 4f;
            return Math.Max(1, Mathf.RoundToInt(avg * Plugin.ItemSellPercent.Value / 100f));
        }

        /// <summary>Destroys one in-game instance of a purchased item.</summary>
        public static bool DestroyOneInstance(string key)
        {
            var type = T("ItemAttributes");
            if (type == null) return false;
            // FindObjectsOfType(Type) returns only active objects, so inactive copies of an item
            // are never picked.
            var all = UnityEngine.Object.FindObjectsOfType(type);
            foreach (var attr in all)
            {
                var asset = Get(attr, "item") as UnityEngine.Object;
                string name = Get(attr, "itemAssetName") as string;
                // The first instance whose item asset name or itemAssetName equals the key is
                // removed, and the search stops there.
                if ((asset != null && asset.name == key) || name == key)
                {
                    var go = ((Component)attr).gameObject;
                    if (IsMultiplayer)
                    {
                        // In multiplayer PhotonNetwork.Destroy is tried first so the removal
                        // reaches every client; if that call fails, the object is destroyed
                        // locally only.
                        if (TryCall(null, T("Photon.Pun.PhotonNetwork"), "Destroy", out _, go)) return true;
                    }
                    UnityEngine.Object.Destroy(go);
                    return true;
                }
            }
            return false;
        }
    }
}
