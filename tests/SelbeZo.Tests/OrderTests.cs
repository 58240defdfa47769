/*
 * Exercises the order flow against the server's Store, from building a bill out of the browse and
 * search lists through pricing, rounding and deleting lines and applying and removing a coupon, to
 * choosing a site and paying, then reading the saved order back. Other tests cover the server
 * refusing an order with no site, the checks run on Proceed, paging of search results, and that
 * leaving the order page drops its subscription to the static SaleBillItem.AmountChanged event.
 */
extern alias hub;
using hub::OrderHub;
using Xunit;

namespace SelbeZo.Tests;

public class OrderTests : AppTest
{
    [Fact]
    public void PlacedOrderIsSavedOnTheServerWithItsLines()
    {
        SignIn();
        // Browses to the second unit of an item, gives it a colour with a charge of 20 and taps +
        // on the line; the saved line later shows quantity 2 at 1120.00, so 2240.00.
        Do("tap Place Order", "tap Browse", "item CategoryListView 1", "item CategoryListView 1", "item CategoryListView 1",
           "item UnitListView 2", "type BillView:1:ColorEntry Ivory", "type BillView:1:ColorChargeEntry 20", "item BillView 1 +");
        var screen = Do("tap Add Item", "search ItemSearchBar putty", "item ItemView 1", "item UnitListView 1");
        Assert.Contains("Rate: | [RateEntry: 700.00]", screen.Split('\n').Single(l => l.Contains("Smooth Wall Putty")));
        screen = Do("tap Proceed");
        // 2,940.00 is 2240.00 for the coloured line plus 700.00 for the putty.
        Assert.Contains("Total: | 2,940.00", screen);
        Do("type txtCouponCode SAVE5", "tap Apply", "tap Select Site", "item SiteListView 1 Use");
        Assert.Contains("Silk Touch Interior Emulsion | x 2 | 2240.00", Do("tap Preview"));
        Do("tap btnPreviewBack");
        screen = Do("tap Proceed to Pay");
        Assert.Contains("ALERT Alert: Here I want integrate Payment Gateway. [Ok]", screen);
        Assert.Contains("ALERT Successfull.: 2007", screen);

        // SAVE5 takes 5 percent, so 147.00 off 2940.00 leaves 2793.00, and the order is saved
        // under the id the success alert showed.
        var order = Store.Orders.Single(o => o.Id == 2007);
        Assert.Equal(("9876543210", 1, "2793.00", "147.00"), (order.Mob, order.SiteId, order.Bill.NetAmt, order.Bill.Totdis));
        Assert.Equal(new[] { "1002", "1006" }, order.Lines.Select(l => l.Id));
        Assert.Equal(("Ivory", "2", "1120.00", "2240.00"), (order.Lines[0].Color, order.Lines[0].Quantity, order.Lines[0].Rate, order.Lines[0].Amount));
        Assert.Equal(("700.00", "700.00"), (order.Lines[1].Rate, order.Lines[1].Amount));
    }

    [Fact]
    public void AnOrderWithoutASiteIsRefusedByTheServer()
    {
        SignIn();
        Do("tap Place Order", "tap Add Item", "search ItemSearchBar putty", "item ItemView 1", "item UnitListView 1", "tap Proceed");
        var screen = Do("tap Proceed to Pay");
        Assert.Contains("ALERT Alert: ", screen.Split('\n').Last(l => l.StartsWith("ALERT")));
        Assert.DoesNotContain("Successfull.", screen);
        // No order was added, so the store keeps its six.
        Assert.Equal(6, Store.Orders.Count);
    }

    [Fact]
    public void TotalsRoundCouponAppliesAndLinesGo()
    {
        SignIn();
        Do("tap Place Order", "tap Add Item", "search ItemSearchBar putty", "item ItemView 1", "item UnitListView 1");
        Assert.Contains("Total: 12.00", Do("type BillView:1:RateEntry 12.5"));       // 12.5 rounds to even
        Assert.Contains("Total: 14.00", Do("type BillView:1:RateEntry 13.5"));
        Assert.Contains("ALERT Alert: Item Smooth Wall Putty is Already Added.", Do("tap Add Item", "search ItemSearchBar putty", "item ItemView 1", "item UnitListView 1"));
        Do("item UnitListView 2");                                                     // the 40 kg pack is another product
        var screen = Do("type BillView:2:RateEntry 100", "tap Proceed");
        // 114.00 is the putty line at 14 plus the 40 kg line at 100.
        Assert.Contains("Total: | 114.00", screen);

        screen = Do("type txtCouponCode SAVE5", "tap Apply");
        // 5 percent of 114.00 is 5.70.
        Assert.Contains("Discount: | 5.70", screen);
        Assert.Contains("Net Amount: | 108.00", screen);                               // 108.30 rounded
        Assert.Contains("(Remove)", screen);
        screen = Do("tap Remove");
        Assert.Contains("Discount: | 0.00", screen);
        Assert.Contains("Net Amount: | 114.00", screen);

        Do("tap btnSaveBack");
        screen = Do("item BillView 1 Delete");
        // Deleting the first line, the putty at 14, leaves only the line at 100.
        Assert.Contains("Total: 100.00", screen);
        Assert.Contains("BillView: 1 item", screen);
    }

    [Fact]
    public void ProceedNeedsAFilledLine()
    {
        SignIn();
        Do("tap Place Order");
        Assert.Contains("ALERT Incomplete Bill: Please Add Atleast One Item.", Do("tap Proceed"));
        // Typing with no value clears the quantity, so the line counts as unfilled.
        Do("tap Add Item", "search ItemSearchBar putty", "item ItemView 1", "item UnitListView 1", "type BillView:1:QuantityEntry");
        var screen = Do("tap Proceed");
        Assert.Contains("ALERT Incomplete Bill: Item With Item Name Smooth Wall Putty Something Remain Unfilled.", screen);
        Assert.Contains("(Add Item) | (Browse) | (Proceed)", screen);
    }

    [Fact]
    public void MoreSearchMatchesPageInMatchesOnly()
    {
        // Seeding happens under Store.Sync, the lock the other Store reads and writes in these
        // tests also take.
        lock (Store.Sync)
            for (int i = 1; i <= 30; i++)
                Store.Items.Add(new Item { Id = 500 + i, Name = $"Enamel Shade {i:00}", Brand = "ColorNest", Category = 3 });
        SignIn();
        // Search shows 20 matches per page; scrolling loads the other 10 of the 30 enamel items
        // and nothing outside the search.
        Assert.Contains("ItemView: 20 items", Do("tap Place Order", "tap Add Item", "search ItemSearchBar enamel"));
        var screen = Do("scroll ItemView");
        Assert.Contains("ItemView: 30 items", screen);
        Assert.DoesNotContain("Putty", screen);
    }

    [Fact]
    public void BackOnTheOrderPageAsksThenGoesBack()
    {
        SignIn();
        // The count is taken after sign-in, so only the order page's own subscriptions are
        // compared.
        int listeners = AmountListeners();
        Do("tap Place Order");
        var screen = Do("back");
        Assert.Contains("Back: Do you want to go back?", screen);
        Assert.Contains("== DashBoard", Do("yes"));
        Assert.Equal(listeners, AmountListeners());                       // the closed page is let go
    }

    /// <summary>
    /// Reads the private static AmountChanged event's backing delegate by reflection and counts its
    /// handlers; a null delegate means none, so 0.
    /// </summary>
    static int AmountListeners() => (typeof(SelbeZo.Model.SaleBillItem).GetField("AmountChanged",
        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null) as Delegate)?.GetInvocationList().Length ?? 0;
}
