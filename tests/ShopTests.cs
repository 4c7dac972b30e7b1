/*
 * Sells health, upgrades and items on the menu's three pages with the default settings, checking
 * the game state and the money after each sale. Host.Later runs between clicks so the page redraws
 * before the next one.
 */
using UnityEngine;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Me is read anew on each use, so every assert sees the current health.
    /// </summary>
    static PlayerHealth Me => GameHost.Local.playerHealth;

    [Fact]
    public void Hp_SellsAStepThenAllSpare_NeverBelowTheMinimum_ThenShowsTheNothingLine()
    {
        Host.Load();
        Host.Key();
        // 10 HP at 1 per chunk takes health from 100 to 90 and money from 0 to 1.
        Host.Click("SELL 10 HP");
        Assert.Equal(90, Me.health);
        Assert.Equal(1, GameHost.Money);
        Assert.Contains("CONFISCATED", Host.Screen);

        Host.Later();
        // The spare amount is 90 minus MinHealthLeft 1, which is 89 HP. Its 8.9 chunks pay 9,
        // bringing money to 10.
        Host.Click("SELL ALL SPARE (89 HP)");
        Assert.Equal(1, Me.health);
        Assert.Equal(10, GameHost.Money);

        Host.Later();
        Assert.Contains("NOTHING", Host.Screen);
        Assert.DoesNotContain("SELL ALL", Host.Screen);
    }

    [Fact]
    public void Hp_SaleIsRefusedWhenTheRunHasLeftTheShop()
    {
        Host.Load();
        Host.Key();
        // Place changes after the menu opened, so the click must change nothing.
        GameHost.Place = "level";
        Host.Click("SELL 10 HP");
        Assert.Contains("BUYBACK IS ONLY PROCESSED", Host.Screen);
        Assert.Equal(100, Me.health);
        Assert.Equal(0, GameHost.Money);
    }

    [Fact]
    public void Upgrade_SellsOneLevel_HealthAndStaminaDropAtOnce()
    {
        Host.Load();
        GameHost.SetUpgrade("Health", 2);
        GameHost.SetUpgrade("Stamina", 1);
        Host.Key();
        Host.Click("UPGRADES");
        // One level pays UpgradePrice 3. Max and current health drop to 80 together.
        Host.Click("HEALTH  LV 2");
        Assert.Equal(1, StatsManager.instance.dictionaryOfDictionaries["playerUpgradeHealth"][GameHost.Local.steamID]);
        Assert.Equal(3, GameHost.Money);
        Assert.Equal(80, Me.maxHealth);
        Assert.Equal(80, Me.health);
        Assert.Contains("SEIZED", Host.Screen);

        Host.Later();
        Host.Click("STAMINA");
        Assert.Equal(30f, PlayerController.instance.EnergyStart);
        Assert.Equal(30f, PlayerController.instance.EnergyCurrent);
        Assert.Equal(6, GameHost.Money);
    }

    [Fact]
    public void Upgrade_AlreadyGoneWhenClicked_PaysNothing()
    {
        Host.Load();
        GameHost.SetUpgrade("Speed", 1);
        Host.Key();
        Host.Click("UPGRADES");
        // The upgrade is removed after the page was drawn, so the click pays nothing.
        GameHost.SetUpgrade("Speed", 0);
        Host.Click("SPEED");
        Assert.Contains("NO LONGER IN YOUR POSSESSION", Host.Screen);
        Assert.Equal(0, GameHost.Money);
    }

    [Fact]
    public void Item_SellsOne_RemovesItsObject_PaysThePercentOfItsValueOr4K()
    {
        Host.Load();
        GameHost.AddItem("Item Cloak Disc", 2, 6000f);
        GameHost.AddItem("Item Gun", 1, null);
        Host.Key();
        Host.Click("ITEMS");
        // 50 percent of 6000 is $3K, paid as 3. The Gun has no value, so half of the 4K fallback
        // gives $2K.
        Assert.Contains("CLOAK DISC ×2  $3K", Host.Screen);
        Assert.Contains("GUN ×1  $2K", Host.Screen);

        Host.Click("CLOAK DISC");
        Assert.Equal(1, StatsManager.instance.itemsPurchased["Item Cloak Disc"]);
        // Exactly one of the two Cloak Disc objects must remain.
        Assert.Single(Object.FindObjectsOfType(typeof(ItemAttributes)), o => ((ItemAttributes)o).itemAssetName == "Item Cloak Disc");
        Assert.Equal(3, GameHost.Money);
        Assert.Contains("RECLAIMED", Host.Screen);

        Host.Later();
        Host.Click("GUN");
        Assert.Equal(5, GameHost.Money);
    }
}
