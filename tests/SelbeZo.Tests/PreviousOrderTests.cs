/*
 * Checks the previous-order history: widening its date range, opening an order's bill and
 * returning, and paging when there are more orders than one page holds.
 */
extern alias hub;
using hub::OrderHub;
using Xunit;

namespace SelbeZo.Tests;

public class PreviousOrderTests : AppTest
{
    [Fact]
    public void ATappedOrderShowsItsBillAndBackReturns()
    {
        SignIn();
        var screen = Do("tap Previous Order");
        Assert.Contains("HistoryView: 3 items", screen);
        // Moving the start date 25 days back brings in two older orders.
        screen = Do($"date dtpFrom {DateTime.Today.AddDays(-25):yyyy-MM-dd}", "tap btnRefresh");
        Assert.Contains("HistoryView: 5 items", screen);

        var row = screen.Split('\n').First(l => l.Contains("2001"));
        // The row's number before its first dot is the position passed to the item command.
        screen = Do("item HistoryView " + row.Trim().Split('.')[0]);
        Assert.Contains("Order Id:\n2001", screen);
        Assert.Contains("Site Name:\nSharma Residence", screen);
        Assert.Contains("Amount:\n¤2,940.00", screen);
        Assert.Contains("Silk Touch Interior Emulsion", screen);
        Assert.Contains("BillPreView: ", screen);

        Assert.Contains("HistoryView: 5 items", Do("tap btnBillBack"));
    }

    [Fact]
    public void MoreThanFiftyOrdersPageIn()
    {
        lock (Store.Sync)
            for (int i = 1; i <= 60; i++)
                Store.Orders.Add(new Order { Id = 3000 + i, Mob = "9876543210", SiteId = 1, Sitename = "Sharma Residence", Placed = DateTime.Now, Amount = i });
        SignIn();
        Assert.Contains("HistoryView: 50 items", Do("tap Previous Order"));
        // The first page holds 50; scrolling loads the rest, the 60 added plus the 3 already in
        // the default range.
        Assert.Contains("HistoryView: 63 items", Do("scroll HistoryView"));
    }
}
