/*
 * Checks the order tracker: the list of open orders, the four stage markers painted from an
 * order's status, and live repaints when the server posts a status change, which touch only the
 * order being shown.
 */
using Xunit;

namespace SelbeZo.Tests;

public class TrackTests : AppTest
{
    const string Green = "color=#009A00", Grey = "color=#D3D3D3";

    /// <summary>
    /// Maps each stage marker to done or open by its colour, and to ? when neither colour is found.
    /// </summary>
    string[] Points() => new[] { "Point1", "Point2", "Point3", "Point4" }
        .Select(p => Do("look " + p)).Select(look => look.Contains(Green) ? "done" : look.Contains(Grey) ? "open" : "?").ToArray();

    [Fact]
    public async Task TrackShowsTheStagesAndRepaintsLive()
    {
        SignIn();
        var screen = Do("tap Track Order");
        Assert.Contains("OrderListView: 3 items", screen);
        Assert.Contains("2005 | ¤2,650.00 | Customer: | Sharma Residence | 0 | (Track)", screen);
        Do("item OrderListView 1 Track");
        Assert.Equal(new[] { "done", "open", "open", "open" }, Points());

        await Post("/orders/2005/status/1");
        Assert.True(Phone.WaitFor(s => s.Contains("Order Confirmed.") && Do("look Point2").Contains(Green)));
        Assert.Equal(new[] { "done", "done", "open", "open" }, Points());

        await Post("/orders/2003/status/3");                 // another order: the one shown stays
        Phone.WaitIdle();
        Assert.Equal(new[] { "done", "done", "open", "open" }, Points());

        screen = Do("tap btnItemBack");
        // The list now shows status 1 for this order.
        Assert.Contains("2005 | ¤2,650.00 | Customer: | Sharma Residence | 1 | (Track)", screen);
        Assert.Contains("OrderListView: 2 items", screen);   // 2003 is delivered now
    }

    [Fact]
    public async Task EachStatusPaintsItsStages()
    {
        SignIn();
        Do("tap Track Order", "item OrderListView 1 Track");
        var expected = new[]
        {
            new[] { "done", "done", "done", "done" },
            new[] { "done", "done", "done", "open" },
            new[] { "done", "done", "open", "open" },
            new[] { "done", "open", "open", "open" },
        };
        // Walks status from 3 down to 0; status n marks the first n + 1 stages done, so expected[3
        // - status] is the row to match, all four for 3 and one for 0.
        for (int status = 3; status >= 0; status--)
        {
            await Post($"/orders/2005/status/{status}");
            Assert.True(Phone.WaitFor(_ => Points().SequenceEqual(expected[3 - status])), $"status {status}");
        }
        var times = Do("look txttm4");
        // Back at status 0 the fourth stage's time label is empty.
        Assert.Contains("Label \"\"", times);
    }
}
