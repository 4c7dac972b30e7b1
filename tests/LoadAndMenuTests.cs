/*
 * Tests the SellEverything plugin through the Host, GameHost and EngineHost helpers. It covers
 * default and config-file settings, opening and closing the menu with its cursor state, and the
 * page shown for the lobby, a level or the shop. Every test calls Host.Load first.
 */
using System;
using System.IO;
using BepInEx;
using SellEverything;
using UnityEngine;
using Xunit;

public class LoadAndMenuTests
{
    [Fact]
    public void Load_BindsTheNineSettingsWithDefaults_CreatesTheMenuAndLogs()
    {
        // The log is captured to find the load message. The finally restores Console.Out so a
        // failing load cannot leave later tests writing into this buffer.
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        try { Host.Load(); }
        finally { Console.SetOut(stdout); }

        Assert.Equal(KeyCode.F8, Plugin.MenuKey.Value);
        // These are the eight integer defaults in order; with MenuKey they make the nine settings.
        Assert.Equal(new[] { 10, 1, 1, 10, 3, 50, 20, 10 }, new[]
        {
            Plugin.HealthChunk.Value, Plugin.HealthChunkPrice.Value, Plugin.MinHealthLeft.Value, Plugin.FriendPrice.Value,
            Plugin.UpgradePrice.Value, Plugin.ItemSellPercent.Value, Plugin.HealthPerUpgrade.Value, Plugin.StaminaPerUpgrade.Value
        });
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(SellMenu)));
        Assert.Contains("loaded. Press F8", log.ToString());
    }

    [Fact]
    public void Load_TheCfgFileValueWinsOverTheDefault()
    {
        // A fresh temporary folder keeps the real config path untouched, and the finally puts that
        // path back.
        string folder = Directory.CreateTempSubdirectory().FullName;
        // HealthPerSale under [Health] feeds HealthChunk. HealthChunkPrice is absent from the
        // file, so it must stay at its default of 1.
        File.WriteAllText(Path.Combine(folder, Plugin.GUID + ".cfg"),
            "[General]\n# the menu key\nMenuKey = F9\n\n[Health]\nHealthPerSale = 25\n");
        string before = Paths.ConfigPath;
        Paths.ConfigPath = folder;
        try { Host.Load(); }
        finally { Paths.ConfigPath = before; }

        Assert.Equal(KeyCode.F9, Plugin.MenuKey.Value);
        Assert.Equal(25, Plugin.HealthChunk.Value);
        Assert.Equal(1, Plugin.HealthChunkPrice.Value);
        // The configured F9 has to open the menu, and the sell button then shows the 25 HP chunk.
        Host.Key(KeyCode.F9);
        Assert.Contains("SELL 25 HP", Host.Screen);
    }

    [Fact]
    public void Menu_TheKeyOpensTheShopSlipAndClosesIt_FreeingAndRelockingTheCursor()
    {
        Host.Load();
        Host.Key();
        Assert.Contains("ROY'S SERVICE STATION", Host.Screen);
        Assert.Contains("[1] HP*  [2] UPGRADES  [3] ITEMS", Host.Screen);
        // The cursor is checked only after Host.Later, so it is expected to be free once pending
        // updates have run.
        Host.Later();
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);

        Host.Key();
        Assert.Empty(EngineHost.Screen);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
    }

    [Fact]
    public void Menu_DoesNotOpenOutsideARun_AndLeavingTheRunClosesIt()
    {
        Host.Load();
        GameHost.EndRun();
        Host.Key();
        Assert.Empty(EngineHost.Screen);

        GameHost.StartRun();
        Host.Key();
        Assert.NotEmpty(EngineHost.Screen);
        GameHost.EndRun();
        // Ending the run while the menu is open must close it by the next Host.Later and relock
        // the cursor.
        Host.Later();
        Assert.Empty(EngineHost.Screen);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void ClosedNotice_OutsideShopAndLevel_AndMovingSwitchesPageAndGreeting()
    {
        Host.Load();
        GameHost.Place = "lobby";
        Host.Key();
        Assert.Contains("OFFICE CLOSED", Host.Screen);

        // Place changes while the menu stays open, and the page follows on the next Host.Later.
        GameHost.Place = "level";
        Host.Later();
        Assert.Contains("LIQUIDATION ORDER", Host.Screen);

        GameHost.Place = "shop";
        Host.Later();
        Assert.Contains("ROY'S SERVICE STATION", Host.Screen);
        string greeting = EngineHost.Screen[2];   // the shop keeper shouts; the form's voice does not
        Assert.Equal(greeting.ToUpperInvariant(), greeting);
    }
}
