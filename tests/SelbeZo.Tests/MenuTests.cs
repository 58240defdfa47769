/*
 * Drives the signed-in app through its menu: dashboard tiles open the order and history lists,
 * link items open their pages, a server shutdown push surfaces as an alert, and back on the
 * dashboard raises an exit prompt that "no" dismisses.
 */
using Xunit;

namespace SelbeZo.Tests;

public class MenuTests : AppTest
{
    [Fact]
    public void TheMenusDashboardOpensWorkingTiles()
    {
        SignIn();
        Assert.Contains("== DashBoard", Do("tap Dashboard"));
        Assert.Contains("OrderListView: 3 items", Do("tap Track Order"));
        // Returns to the dashboard before tapping its Previous Order tile.
        Assert.Contains("HistoryView: 3 items", Do("tap Dashboard", "tap Previous Order"));
    }

    [Fact]
    public void MenuLinksOpenTheirPages()
    {
        SignIn();
        Assert.Contains("OPEN https://www.shopsite.example/about-us.html", Do("tap About us"));
        Assert.Contains("OPEN https://www.shopsite.example/terms-&-conditions.html", Do("tap Terms & Conditions"));
        Assert.Contains("OPEN https://www.shopsite.example/return-policy.html", Do("tap Refund Policy"));
        Assert.Contains("OPEN https://www.shopsite.example/privacy-policy.html", Do("tap Privacy Policy"));
    }

    [Fact]
    public async Task AServerShutdownIsShown()
    {
        SignIn();
        await Post("/shutdown");
        // The shutdown arrives as a push, so the test waits on the phone log instead of reading
        // the screen once.
        Assert.True(Phone.WaitFor(_ => Phone.Log.Any(l => l.StartsWith("ALERT Disconneted: Server is going down for maintenance."))));
    }

    [Fact]
    public void BackOnTheDashboardAsksBeforeClosing()
    {
        SignIn();
        var screen = Do("back");
        Assert.Contains("Exit: Do you want to close application?", screen);
        // The exit prompt stays pending until it is answered, and answering "no" clears it and
        // keeps the dashboard.
        Assert.NotNull(Phone.PendingAlert);
        Assert.Contains("== DashBoard", Do("no"));
        Assert.Null(Phone.PendingAlert);
    }
}
