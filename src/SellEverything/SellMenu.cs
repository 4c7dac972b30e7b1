/*
 * Shows a draggable IMGUI window, toggled by the configured hotkey, where the local player trades
 * parts of their run for team money. While the window is open, Refresh polls game state every 0.3
 * s and rebuilds cached rows of upgrades, bought items or living teammates. OnGUI then draws one
 * of three pages: a tabbed buyback slip in the shop, a liquidation form in a level, or a closed
 * notice elsewhere. Each sale button calls a Sell method that re-checks live game data, sends a
 * Net.Request and calls Say. Say shows a status line and an optional stamp, and forces the next
 * LateUpdate to refresh. Separately, Update retries network hooking every 3 s during a run until
 * it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PaperKit;

namespace SellEverything
{
    internal class SellMenu : MonoBehaviour
    {
        /// <summary>
        /// Fixed layout width in pixels, also used to centre the sale stamp and to place the
        /// MONITORED stamp.
        /// </summary>
        private const float Width = 480f;
        private const float RefreshEvery = 0.3f;
        /// <summary>
        /// The order of these labels fixes the tab indices 0 to 2 that DrawSlip switches on.
        /// </summary>
        private static readonly string[] ShopTabs = { "HP", "UPGRADES", "ITEMS" };
        /// <summary>
        /// Only used to pick a slip number when the window opens.
        /// </summary>
        private static readonly System.Random Rng = new System.Random();

        private bool open;
        /// <summary>
        /// Height starts at 0 and is reset to 0 on every OnGUI pass, so GUILayout.Window sizes it
        /// to the content. The x and y values persist, so a dragged position sticks.
        /// </summary>
        private Rect window = new Rect(60f, 60f, Width, 0f);
        private int tab;
        private string status = "";
        /// <summary>
        /// Realtime deadline after which status is hidden. Say sets it 6 s ahead.
        /// </summary>
        private float statusUntil;
        private string greeting = "";
        private string saleStamp = "";
        private string nothingLine = "";
        private bool lastWasShop;          // so the counter flips personality on surface change
        private int slipNo;                // a fresh slip number each time the window opens
        private float saleStampUntil;      // bang for a moment, then gone

        /// <summary>
        /// Realtime at which LateUpdate next calls Refresh. Say zeroes it, so the frame after a
        /// sale repolls.
        /// </summary>
        private float nextRefresh;
        /// <summary>
        /// Limits the network hook retry in Update to once every 3 s.
        /// </summary>
        private float nextBackgroundCheck;
        private bool inRun;
        /// <summary>
        /// inShop wins over inLevel: Refresh sets inLevel only when not in the shop, so at most one
        /// is true and DrawWindow draws exactly one page.
        /// </summary>
        private bool inShop;
        private bool inLevel;
        private int money;
        private int hp;
        private int maxHp;
        /// <summary>
        /// The local player as returned by Game. It is only passed back into Game calls and never
        /// inspected here.
        /// </summary>
        private object me;

        /// <summary>
        /// Rebuilt on every Refresh. Upgrades and items are filled only in the shop and friends
        /// only in a level, so the other lists stay empty.
        /// </summary>
        private readonly List<(string dict, string label, int level)> upgrades = new List<(string, string, int)>();
        private readonly List<(string key, string label, int count, int price)> items = new List<(string, string, int, int)>();
        private readonly List<(object who, string label, int hp)> friends = new List<(object, string, int)>();

        /// <summary>
        /// Styles are created lazily by Build on the first OnGUI pass while the window is open.
        /// </summary>
        private bool built;
        private GUIStyle slipWin, formWin, title, titleRed, sub, body, bodyBold, bodyWrap, small, smallRight, red, quote, tabStyle, redBtn, inkBtn, check, stampSmall, stampBig;

        /// <summary>
        /// Creates every GUIStyle once. The two stamp styles use the same red at partial alpha
        /// through Ink.A.
        /// </summary>
        private void Build()
        {
            slipWin = Paper.Window(Ink.Paper);
            formWin = Paper.Window(Ink.Form);
            title = Paper.Text(26, Ink.Black, Paper.Left, true, false);
            titleRed = Paper.Text(26, Ink.Red, Paper.Left, true, false);
            sub = Paper.Text(13, Ink.Black, Paper.Left, false, false);
            body = Paper.Text(15, Ink.Black, Paper.Left, false, false);
            bodyBold = Paper.Text(15, Ink.Black, Paper.Left, false, false);
            bodyWrap = Paper.Text(14, Ink.Black, Paper.Left, false, true);
            small = Paper.Text(12, Ink.Grey, Paper.Left, false, true);
            smallRight = Paper.Text(12, Ink.Grey, Paper.Right, false, false);
            red = Paper.Text(14, Ink.Red, Paper.Left, false, true);
            quote = Paper.Box(Ink.Shade, 14, Ink.Black);
            tabStyle = Paper.Tab(Ink.Paper, 14);
            redBtn = Paper.Button(Ink.Red, Ink.Paper, Ink.RedDark, 13);
            inkBtn = Paper.Button(Ink.Black, Ink.Form, Ink.Red, 13);
            check = Paper.CheckBox();
            stampSmall = Paper.Text(20, Ink.A(Ink.Red, 0.85f), Paper.Center, true, false);
            stampBig = Paper.Text(34, Ink.A(Ink.Red, 0.9f), Paper.Center, true, false);
            built = true;
        }

        // ---------------- data ----------------

        private void Say(string msg, string stamp = null)
        {
            status = msg;
            statusUntil = Time.realtimeSinceStartup + 6f;
            Plugin.Log.LogInfo(msg);
            if (stamp != null) { saleStamp = stamp; saleStampUntil = Time.realtimeSinceStartup + 1.6f; }
            nextRefresh = 0;
        }

        /// <summary>
        /// Outside a run, this updates only inRun and returns, leaving the old rows in place.
        /// LateUpdate then closes the window, and the hotkey will not open it.
        /// </summary>
        private void Refresh()
        {
            nextRefresh = Time.realtimeSinceStartup + RefreshEvery;
            inRun = Game.InRun;
            if (!inRun) return;

            inShop = Game.InShop;
            inLevel = !inShop && Game.InLevel;
            money = Game.GetMoney();
            me = Game.LocalPlayer;
            hp = Game.Hp(me);
            maxHp = Game.MaxHp(me);

            upgrades.Clear();
            items.Clear();
            friends.Clear();

            if (inShop)
            {
                // Labels are formatted once here; for example, a key at level 3 becomes its pretty
                // name followed by "LV 3".
                foreach (var owned in Game.OwnedUpgrades(Game.SteamId(me)))
                    upgrades.Add((owned.Key, string.Format("{0}  LV {1}", Game.PrettyUpgrade(owned.Key).ToUpper(), owned.Value), owned.Value));

                var bought = Game.ItemsPurchased();
                if (bought != null)
                {
                    // Zero counts are dropped and keys are sorted, so row order stays stable
                    // between refreshes. The sell price is captured now and passed unchanged to
                    // SellItem.
                    foreach (var kv in bought.Where(kv => kv.Value > 0).OrderBy(kv => kv.Key))
                        items.Add((kv.Key, string.Format("{0} ×{1}", Game.ItemDisplayName(kv.Key).ToUpper(), kv.Value), kv.Value, Game.ItemSellPrice(kv.Key)));
                }
            }
            else if (inLevel)
            {
                // Lists every other living player. The local player is excluded by reference
                // comparison with me.
                foreach (object player in Game.AllPlayers())
                    if (player != me && !Game.IsDead(player))
                        friends.Add((player, Game.PlayerName(player).ToUpper(), Game.Hp(player)));
            }
        }

        // ---------------- hud ----------------

        private void Update()
        {
            // Runs whether or not the window is open. Once Net.Hooked is true it does nothing;
            // until then it asks Net to hook at most every 3 s, and only during a run.
            if (Net.Hooked || Time.realtimeSinceStartup < nextBackgroundCheck) return;
            nextBackgroundCheck = Time.realtimeSinceStartup + 3f;
            if (Game.InRun)
                Net.HookIfNeeded();
        }

        /// <summary>
        /// The cursor is freed on every frame the window is open, not just once, so a lock applied
        /// earlier in the frame is overridden. Leaving the run closes the window and relocks the
        /// cursor.
        /// </summary>
        private void LateUpdate()
        {
            if (!open) return;
            if (Time.realtimeSinceStartup >= nextRefresh) Refresh();
            if (!inRun)
            {
                Close();
                return;
            }
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>
        /// Relocks and hides the cursor for gameplay. Called by the hotkey and by LateUpdate when
        /// the run ends.
        /// </summary>
        private void Close()
        {
            open = false;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        private void OnGUI()
        {
            Event e = Event.current;
            // The hotkey is read from IMGUI events, so it toggles even while the window has focus.
            // e.Use stops other GUI code from also handling the key.
            if (e.type == EventType.KeyDown && e.keyCode == Plugin.MenuKey.Value)
            {
                if (open) Close();
                else
                {
                    // Refreshes first so that inRun and inShop are current before deciding whether
                    // to open and which greeting to pick.
                    Refresh();
                    if (inRun)
                    {
                        open = true;
                        lastWasShop = inShop;
                        greeting = inShop ? Voice.ShopGreeting() : Voice.TaxGreeting();
                        nothingLine = inShop ? Voice.ShopNothing() : Voice.TaxNoFriends();
                        slipNo = Rng.Next(1000, 99999);
                        status = "";
                    }
                }
                e.Use();
            }
            if (!open) return;
            if (!built) Build();
            // If the player moved between shop and level while the window was open, the greeting
            // and empty-list lines are redrawn from the matching voice.
            if (inShop != lastWasShop)
            {
                lastWasShop = inShop;
                greeting = inShop ? Voice.ShopGreeting() : Voice.TaxGreeting();
                nothingLine = inShop ? Voice.ShopNothing() : Voice.TaxNoFriends();
            }
            window.width = Width;
            window.height = 0;
            // A level uses the form style; the shop and the closed page use the slip style.
            window = GUILayout.Window(24081, window, DrawWindow, "", inLevel ? formWin : slipWin, GUILayout.Width(Width));
        }

        private void DrawWindow(int id)
        {
            // An exception from any page is shown in the window and logged, instead of escaping
            // OnGUI.
            try
            {
                if (inShop) DrawSlip();
                else if (inLevel) DrawForm();
                else DrawClosed();
                // The stamp is drawn after the page so it overlays it, placed at 42% of the window
                // height from the last layout.
                if (Time.realtimeSinceStartup < saleStampUntil && saleStamp.Length > 0)
                {
                    float dw = Paper.StampWidth(saleStamp, 34);
                    Paper.Stamp(new Rect((Width - dw) / 2f, window.height * 0.42f, dw, 56),
                        saleStamp, Ink.A(Ink.Red, 0.9f), -8f, stampBig, 5);
                }
            }
            catch (Exception ex)
            {
                GUILayout.Label(Voice.Broken() + " " + ex.Message, red);
                Plugin.Log.LogError(ex);
            }
            // The drag strip covers the top 70 pixels. It is added last so that buttons in that
            // area still get clicks first.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 70f));
        }

        private void DrawSlip()
        {
            GUILayout.Label("<b>ROY'S SERVICE STATION</b>", title);
            GUILayout.Label(string.Format("SECURITY BUYBACK SLIP · Nº {0:000000}", slipNo), sub);
            Paper.Rule(Ink.Rule, 2, 6, 4, 16f);
            GUILayout.Label("<b>\"" + greeting + "\"</b>", bodyWrap);
            GUILayout.Space(10f);

            // The selected tab persists across opens because tab is a field.
            tab = GUILayout.Toolbar(tab, ShopTabs, tabStyle);
            GUILayout.Space(8f);

            switch (tab)
            {
                case 0: DrawHealth(); break;
                case 1: DrawUpgrades(); break;
                case 2: DrawItems(); break;
            }

            GUILayout.Space(6f);
            Line("<b>TEAM FUNDS</b>", string.Format("<b>${0}K</b>", money), null, null);
            Paper.Rule(Ink.Rule, 2, 6, 4, 14f);
            if (Time.realtimeSinceStartup < statusUntil && status.Length > 0)
            {
                GUILayout.Label("› " + status, red);
                GUILayout.Space(4f);
            }

            // Only the items tab states the configured sell percentage.
            Footer(tab == 2 ? string.Format("USED GOODS PAY {0}%. NO REFUNDS.", Plugin.ItemSellPercent.Value)
                            : "ALL SALES FINAL. NO REFUNDS.");

            float sw = Paper.StampWidth("MONITORED", 20);
            // x = 480 - 26 - sw + 6, so the stamp ends 20 px from the window's right edge.
            Paper.Stamp(new Rect(Width - 26f - sw + 6f, 16, sw, 34), "<b>MONITORED</b>", Ink.A(Ink.Red, 0.8f), -12f, stampSmall, 3);
        }

        /// <summary>
        /// Draws a label, a leader and a value on one row, plus an optional button. Returns true
        /// only when that button was pressed. With a null button, no button is added and it returns
        /// false.
        /// </summary>
        private bool Line(string label, string value, string button, GUIStyle buttonStyle)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, body, GUILayout.ExpandWidth(false));
            Paper.Leader(20f);
            GUILayout.Label(value, bodyBold, GUILayout.ExpandWidth(false));
            bool pressed = button != null && GUILayout.Button(button, buttonStyle, GUILayout.ExpandWidth(false));
            GUILayout.EndHorizontal();
            GUILayout.Space(4f);
            return pressed;
        }

        private void Footer(string left)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(left, small, GUILayout.ExpandWidth(true));
            GUILayout.Label(string.Format("[{0}] CLOSE", Plugin.MenuKey.Value), smallRight, GUILayout.ExpandWidth(false));
            GUILayout.EndHorizontal();
        }

        // ---------------- shop tabs ----------------

        private void DrawHealth()
        {
            int chunk = Plugin.HealthChunk.Value;
            int chunkPrice = Plugin.HealthChunkPrice.Value;

            Line("STRUCTURAL INTEGRITY", string.Format("{0} / {1} HP", hp, maxHp), null, null);
            GUILayout.Label(string.Format("${0}K PER {1} HP · MINIMUM {2} HP LEFT IN THE CHASSIS", chunkPrice, chunk, Plugin.MinHealthLeft.Value), small);
            GUILayout.Space(6f);

            // Only HP above the configured floor can be sold. For example, 80 HP with a floor of
            // 20 gives 60; with a chunk of 10, the first row sells 10 and the second sells all 60.
            int sellable = Math.Max(0, hp - Plugin.MinHealthLeft.Value);
            if (sellable == 0)
            {
                GUILayout.Label(nothingLine, bodyWrap);
                return;
            }

            // If less than one chunk remains, the single-step row sells just the remainder.
            int step = Math.Min(chunk, sellable);
            if (Line(string.Format("SELL {0} HP", step), string.Format("+${0}K", Pay(step)), "SELL", redBtn))
                SellHealth(step);
            if (Line(string.Format("SELL ALL SPARE ({0} HP)", sellable), string.Format("+${0}K", Pay(sellable)), "SELL", redBtn))
                SellHealth(sellable);
        }

        /// <summary>
        /// Pays in proportion to the chunk price, rounded to a whole K with a floor of 1. With
        /// chunk 10 and price 4, 15 HP pays 6. With price 2, 1 HP gives 0.2, which rounds to 0 and
        /// is lifted to 1.
        /// </summary>
        private static int Pay(int hpAmount)
        {
            float p = hpAmount / (float)Plugin.HealthChunk.Value * Plugin.HealthChunkPrice.Value;
            return Mathf.Max(1, Mathf.RoundToInt(p));
        }

        private void SellHealth(int amount)
        {
            if (amount <= 0)
                return;
            // Rechecks the live shop flag, because the cached inShop can be up to 0.3 s old.
            if (!Game.InShop)
            {
                Say(Voice.ShopWrongPlace(), null);
                return;
            }

            int pay = Pay(amount);
            // Damage is applied locally first. The network request is sent only if HurtSelf
            // reports success.
            if (!Game.HurtSelf(me, amount))
            {
                Say(Voice.Broken(), null);
                return;
            }

            Net.Request(Net.Health, Game.SteamId(me), "", amount);
            Say(Voice.ShopHealthSold(amount, pay), "CONFISCATED");
        }

        private void DrawUpgrades()
        {
            if (upgrades.Count == 0)
            {
                GUILayout.Label(nothingLine, bodyWrap);
                return;
            }
            // Every row shows the same configured price whatever the level. The loop stops after a
            // sale, so one click sells one upgrade.
            foreach (var u in upgrades)
                if (Line(u.label, string.Format("${0}K", Plugin.UpgradePrice.Value), "SELL", redBtn))
                {
                    SellUpgrade(u.dict);
                    break;
                }
            GUILayout.Label("HEALTH & STAMINA DROP AT ONCE. OTHER MODULES STOP FROM THE NEXT LEVEL.", small);
        }

        private void SellUpgrade(string dictName)
        {
            var all = Game.AllDictionaries();
            string id = Game.SteamId(me);
            // Rechecks the live upgrade dictionary rather than the cached row. A missing
            // dictionary, a missing player entry or a level of zero all report the upgrade as
            // gone.
            if (all == null || !all.TryGetValue(dictName, out var dict)
                            || !dict.TryGetValue(id, out var level) || level <= 0)
            {
                Say(Voice.GoneAlready(), null);
                return;
            }

            // Only a non-host client lowers its own copy of the level here. On host or
            // singleplayer, this method leaves the dictionary value untouched.
            if (!Game.IsHostOrSingleplayer) dict[id] = level - 1;
            RemoveUpgradeEffectNow(dictName);
            Net.Request(Net.Upgrade, id, dictName, 1);
            Say(Voice.ShopUpgradeSold(Game.PrettyUpgrade(dictName), Plugin.UpgradePrice.Value), "SEIZED");
        }

        private void RemoveUpgradeEffectNow(string dictName)
        {
            // Only health and stamina change immediately. Every other key falls through with no
            // effect here, matching the note under the upgrade list.
            if (dictName == "playerUpgradeHealth")
            {
                object health = Game.Health(me);
                // For example, a max of 120 with 20 per upgrade gives 100; if current HP is 110,
                // the player takes 10 damage to fit. The max never drops below 1.
                int newMax = Math.Max(1, Game.MaxHp(me) - Plugin.HealthPerUpgrade.Value);
                Game.Set(health, "maxHealth", newMax);
                if (Game.Hp(me) > newMax)
                    Game.HurtSelf(me, Game.Hp(me) - newMax);
            }
            else if (dictName == "playerUpgradeStamina")
            {
                object controller = Game.StaticInstance("PlayerController");
                // The pattern match skips the change when the returned value is not a float.
                if (Game.Get(controller, "EnergyStart") is float start)
                {
                    float newMax = Mathf.Max(1f, start - Plugin.StaminaPerUpgrade.Value);
                    Game.Set(controller, "EnergyStart", newMax);
                    // Current follows max down so the bar doesn't sit above its cap.
                    if (Game.Get(controller, "EnergyCurrent") is float now && now > newMax)
                        Game.Set(controller, "EnergyCurrent", newMax);
                }
            }
        }

        private void DrawItems()
        {
            if (items.Count == 0)
            {
                GUILayout.Label(nothingLine, bodyWrap);
                return;
            }
            // Returns after a sale, so at most one item is sold per click. The next refresh
            // redraws the list.
            foreach (var it in items)
                if (Line(it.label, string.Format("${0}K", it.price), "SELL", redBtn))
                {
                    SellItem(it.key, it.price);
                    return;
                }
        }

        private void SellItem(string key, int price)
        {
            // Re-reads the live purchase counts, while the price still comes from the cached row.
            var dict = Game.ItemsPurchased();
            if (dict == null || !dict.TryGetValue(key, out var have) || have <= 0)
            {
                Say(Voice.GoneAlready(), null);
                return;
            }

            // The request is sent before the local decrement, the reverse of the order in
            // SellUpgrade.
            Net.Request(Net.Item, Game.SteamId(me), key, 1);
            if (!Game.IsHostOrSingleplayer) dict[key] = have - 1;
            Say(Voice.ShopItemSold(Game.ItemDisplayName(key), price), "RECLAIMED");
        }

        // ---------------- level form ----------------

        private void DrawForm()
        {
            Paper.Band(Width, 10f, Ink.Red);
            GUILayout.Space(4f);
            GUILayout.BeginHorizontal();
            GUILayout.Label("<b>LIQUIDATION ORDER</b>", titleRed, GUILayout.ExpandWidth(true));
            GUILayout.Label("FORM TX-9", smallRight, GUILayout.ExpandWidth(false));
            GUILayout.EndHorizontal();
            GUILayout.Label("<i>" + greeting + "</i>", bodyWrap);
            Paper.Rule(Ink.Faint, 1, 0, 0, 12f);

            if (friends.Count == 0)
                GUILayout.Label(nothingLine, bodyWrap);

            foreach ((object who, string label, int hpLeft) in friends)
            {
                GUILayout.BeginHorizontal();
                // An empty label drawn in the checkbox style, purely as decoration and not a
                // toggle.
                GUILayout.Label("", check, GUILayout.Width(18), GUILayout.Height(18));
                GUILayout.Label("<b>" + label + "</b>", body, GUILayout.ExpandWidth(false));
                Paper.Leader(20f);
                GUILayout.Label(string.Format("{0} HP", hpLeft), body, GUILayout.ExpandWidth(false));
                bool sold = GUILayout.Button(string.Format("SIGN · ${0}K", Plugin.FriendPrice.Value), inkBtn, GUILayout.ExpandWidth(false));
                GUILayout.EndHorizontal();
                Paper.Rule(Ink.Faint, 1, 0, 0, 10f);
                // Stops after the first signed row, so one click sells one teammate.
                if (sold) { SellFriend(who); break; }
            }

            GUILayout.Label("Signed assets are decommissioned immediately. Revival not guaranteed.", small);
            GUILayout.Space(6f);
            if (Time.realtimeSinceStartup < statusUntil && status.Length > 0)
            {
                GUILayout.Label("› " + status, red);
                GUILayout.Space(4f);
            }
            Footer("PERSONAL PARTS ARE TRADED AT ROY'S.");
        }

        /// <summary>
        /// Changes nothing locally. It only sends a request naming both players' ids with amount 0,
        /// then announces the configured price.
        /// </summary>
        private void SellFriend(object friend)
        {
            string name = Game.PlayerName(friend);
            Net.Request(Net.Friend, Game.SteamId(me), Game.SteamId(friend), 0);
            Say(Voice.TaxFriendSold(name, Plugin.FriendPrice.Value), "LIQUIDATED");
        }

        /// <summary>
        /// Shown during a run when neither the shop nor a level is detected.
        /// </summary>
        private void DrawClosed()
        {
            GUILayout.Label("<b>OFFICE CLOSED</b>", title);
            Paper.Rule(Ink.Rule, 2, 6, 4, 14f);
            GUILayout.Label(Voice.ShopWrongPlace(), bodyWrap);
            GUILayout.Space(6f);
            GUILayout.Label("Parts and purchases are bought back at Roy's. Colleagues are liquidated on the job.", small);
            Paper.Rule(Ink.Rule, 2, 6, 4, 14f);
            Footer("");
        }
    }
}
