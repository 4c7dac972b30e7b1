using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Xunit;

public class LevelAndNetTests
{
    [Fact]
    public void Teammate_SigningKillsAndPays_TheDeadAndTheLocalPlayerAreNotListed()
    {
        Host.Load();
        var bob = GameHost.AddPlayer("Bob", 80);
        // At 0 HP Ann is added already dead, so she must not be offered.
        GameHost.AddPlayer("Ann", 0);
        GameHost.Place = "level";
        Host.Key();
        // Money counts thousands, so "SIGN · $10K" pays 10.
        Assert.Contains("BOB  80 HP  [1] SIGN · $10K", Host.Screen);
        Assert.DoesNotContain("ANN", Host.Screen);
        Assert.DoesNotContain("YOU", Host.Screen);

        // No button is labelled BOB, so Host.Click falls back to the first [n] on Bob's line,
        // which is the SIGN button.
        Host.Click("BOB");
        Assert.True(bob.isDisabled);
        Assert.Equal(10, GameHost.Money);
        Assert.Contains("LIQUIDATED", Host.Screen);

        Host.Later();
        Assert.DoesNotContain("SIGN", Host.Screen);
        Assert.Matches("How lonely|Everyone else is already broken", Host.Screen);
    }

    [Fact]
    public void Teammate_AlreadyDeadWhenSigned_PaysNothing()
    {
        Host.Load();
        var bob = GameHost.AddPlayer("Bob", 80);
        GameHost.Place = "level";
        Host.Key();
        // Hurt takes 80 HP to 0 and marks Bob dead before the click, so signing him pays nothing.
        bob.playerHealth.Hurt(80, false);
        Host.Click("BOB");
        Assert.Equal(0, GameHost.Money);
    }

    [Fact]
    public void Client_HpSaleIsPaidOnlyWhenTheHostReceivesIt()
    {
        Host.Load();
        PhotonNetwork.InRoom = true;
        Host.Key();
        Host.Click("SELL 10 HP");
        // As a client the health drops at once, but the money waits for the host.
        Assert.Equal(90, GameHost.Local.playerHealth.health);
        Assert.Equal(0, GameHost.Money);
        Assert.Equal(173, Assert.Single(PhotonNetwork.Queued).Code);

        PhotonNetwork.IsMasterClient = true;
        Assert.Equal(1, PhotonNetwork.Deliver());
        Assert.Equal(1, GameHost.Money);
    }

    [Fact]
    public void Host_IgnoresASaleFromTheWrongPlace()
    {
        Host.Load();
        var bob = GameHost.AddPlayer("Bob", 80);
        PhotonNetwork.InRoom = true;
        GameHost.Place = "level";
        Host.Key();
        Host.Click("BOB");
        // The sale is queued while in the level and delivered after the move to the shop, so the
        // host checks the place when the event arrives.
        GameHost.Place = "shop";
        PhotonNetwork.IsMasterClient = true;
        PhotonNetwork.Deliver();
        Assert.False(bob.isDisabled);
        Assert.Equal(0, GameHost.Money);
    }

    [Fact]
    public void Host_IgnoresAnEventWithAnotherCode()
    {
        Host.Load();
        PhotonNetwork.InRoom = PhotonNetwork.IsMasterClient = true;
        Host.Key();
        var options = new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient };
        object[] sale = { "health", GameHost.Local.steamID, "", 10 };
        // The payload is the same one sent as 173 below, so only the event code differs.
        PhotonNetwork.RaiseEvent(172, sale, options, SendOptions.SendReliable);
        PhotonNetwork.Deliver();
        Assert.Equal(0, GameHost.Money);

        PhotonNetwork.RaiseEvent(173, sale, options, SendOptions.SendReliable);
        PhotonNetwork.Deliver();
        Assert.Equal(1, GameHost.Money);
    }
}
