using Xunit;

namespace SelbeZo.Tests;

public class CustomerTests : AppTest
{
    /// <summary>
    /// Signs in and fills the new-site form up to the map step; callers then pin or search a place
    /// and tap btnAddSite.
    /// </summary>
    string NewSiteForm()
    {
        SignIn();
        Do("tap Add Customer", "tap Add New");
        return Do("type txtCust Deshpande House", "type txtMob1 9822000009", "type txtAdd Civil Lines, Nagpur", "tap Proceed");
    }

    [Fact]
    public void APinnedSiteInsideTheAreaIsSavedWithItsNearestDepot()
    {
        SignIn();
        Assert.Contains("HistoryView: 3 items", Do("tap Add Customer"));
        Do("tap Add New");
        Assert.Contains("ALERT Warning: Please Enter Customer Name.", Do("tap Proceed"));
        Assert.Contains("ALERT Warning: Please Enter Mobile Number.", Do("type txtCust Deshpande House", "tap Proceed"));
        Assert.Contains("ALERT Warning: Please Enter Address Details.", Do("type txtMob1 9822000009", "tap Proceed"));
        Do("type txtAdd Civil Lines, Nagpur", "tap Proceed");
        Assert.Contains("ALERT Warning!: Please Pin Location on the Map.", Do("tap btnAddSite"));

        // This point is inside the area and about 4 km from the nearest depot, hence the 3900 to
        // 4200 range checked below.
        Do("map 21.15 79.09");
        Assert.Contains("ALERT Successfull.", Do("tap btnAddSite"));
        var site = Store.Sites.Single(s => s.Name == "Deshpande House");
        Assert.Equal(("9876543210", "9822000009", 1, "Wardhaman Nagar Depot"), (site.Mob, site.Mob1, site.Gid, site.Gname));
        Assert.InRange(site.Distance, 3900, 4200);
        Assert.Equal(21.15m, site.Lat);
    }

    [Fact]
    public void ASearchedPlaceOutsideTheAreaIsRefused()
    {
        NewSiteForm();
        var screen = Do("search searchBar Wardha", "tap btnAddSite");
        Assert.Contains("ALERT Alert!: Selected Location is Outside of Permitted Area.", screen);
        // The refused save leaves the four seeded sites and adds none.
        Assert.Equal(4, Store.Sites.Count);
    }

    [Fact]
    public void APointBelowACornerOfTheAreaCountsOnce()
    {
        NewSiteForm();
        // Straight south of the area's northern corner (21.25, 79.05): the ray meets two edges at
        // that corner and must count it once.
        Assert.Contains("ALERT Successfull.", Do("map 21.15 79.05", "tap btnAddSite"));
        // A fifth site shows the point was counted inside the area.
        Assert.Equal(5, Store.Sites.Count);
    }

    [Theory]
    [InlineData("area", "ALERT Alert!: Selected Location is Outside of Permitted Area.")]
    [InlineData("depots", "ALERT Server Error: No Depot Found in District Nagpur.")]
    public void WithoutTheAreaOrADepotNothingIsSaved(string missing, string alert)
    {
        // Changes go through the store's lock because the hub can read these lists while the phone
        // is connected.
        lock (Store.Sync)
            if (missing == "area") Store.Areas.Clear(); else Store.Depots.Clear();
        SignIn();
        Do("tap Add Customer", "item HistoryView 2 Edit", "type txtCust Gupta Villa Annex", "tap Proceed");
        Assert.Contains(alert, Do("tap btnAddSite"));
        // Site 2 keeps its seeded name, so the refused edit saved nothing.
        Assert.Equal("Gupta Villa", Store.Sites.Single(s => s.Id == 2).Name);
    }

    [Fact]
    public void EditingASiteUpdatesIt()
    {
        SignIn();
        Do("tap Add Customer");
        var screen = Do("item HistoryView 2 Edit");
        Assert.Contains("[txtCust: Gupta Villa]", screen);
        Do("type txtCust Gupta Villa Annex", "tap Proceed");
        Assert.Contains("ALERT Successfull.", Do("tap btnAddSite"));
        Assert.Contains("ALERT Successfull.", Do("tap btnAddSite"));      // saved again: still this site
        // Both saves updated site 2 in place: it has the new name and the store still holds four
        // sites.
        Assert.Equal(new[] { "Sharma Residence", "Gupta Villa Annex" }, Store.Sites.Where(s => s.Id <= 2).OrderBy(s => s.Id).Select(s => s.Name));
        Assert.Equal(4, Store.Sites.Count);
    }
}
