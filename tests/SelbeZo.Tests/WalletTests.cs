/*
 * Checks the wallet side of the app: its own flyout shell with the signed-in user, the point
 * history ledger and its paging, returning to the bill shell with the connection still working,
 * and reconnecting from the connection label after a server shutdown.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace SelbeZo.Tests;

public class WalletTests : AppTest
{
    [Fact]
    public void PointHistoryShowsTheServersLedgerAndPages()
    {
        SignIn();
        var screen = Do("tap Wallet");
        Assert.Contains("(in FlyoutContractor)", screen);
        Assert.Contains("\"Wallet\": Ramesh Patil |", screen);
        screen = Do("tap Point History");
        // 2,600.00 is the ledger total; the first page holds 50 entries and scrolling brings all
        // 60.
        Assert.Contains("Total Points:\n2,600.00", screen);
        Assert.Contains("HistoryView: 50 items", screen);
        screen = Do("scroll HistoryView");
        Assert.Contains("HistoryView: 60 items", screen);
        Assert.Contains("SCH-05 | ", screen);
        Assert.DoesNotContain("25426", screen);
        screen = Do("tap Dashboard");
        // The dashboard opened from the wallet stays inside the wallet shell.
        Assert.Contains("== DashBoard \"DashBoard\"  (in FlyoutContractor)", screen);
        Assert.Contains("OrderListView: 3 items", Do("tap Track Order"));
    }

    [Fact]
    public void BackToBillKeepsTheUserAndTheConnection()
    {
        SignIn();
        Do("tap Wallet");
        var screen = Do("tap Back to Bill");
        Assert.Contains("(in FlyoutBar)", screen);
        Assert.Contains("\"Menu\": Ramesh Patil |", screen);
        Assert.Contains("OrderListView: 3 items", Do("tap Track Order"));
    }

    [Fact]
    public async Task TheConnectionLabelReconnects()
    {
        SignIn();
        Do("tap Wallet");
        // Reads the hub from the wallet shell, the window's page, to watch its connection state.
        var hub = ((FlyoutContractor)Phone.App!.Windows[0].Page!)._signalRHub;
        await Post("/shutdown");
        Phone.WaitIdle();
        // The push is handled off the UI thread, so the phone can look idle before the connection stops.
        Assert.True(SpinWait.SpinUntil(() => hub._hubConnection.State == HubConnectionState.Disconnected, 10000));
        // Tapping the label reconnects, and it then reads Connected.
        Assert.Contains("| Connected |", Do("tap txtConnection"));
        Assert.Contains("OrderListView: 3 items", Do("tap Back to Bill", "tap Track Order"));
        // No exception from the dropped connection may escape unhandled.
        Assert.DoesNotContain(Phone.Log, line => line.StartsWith("!! unhandled"));
        lock (Store.Sync)
            Assert.Equal(2, Store.Connections.Count); // the sign-in's connection id, then the reconnect's
    }
}
