// Stand-in for the app's order server (not the real one): the in-memory data, loaded from seed.json.
using System.Globalization;
using System.Text.Json;
using SelbeZo.Model;

namespace OrderHub;

public class Depot { public int Id { get; set; } public string Name { get; set; } public string District { get; set; } public decimal Lat { get; set; } public decimal Long { get; set; } }
public class Category { public int Id { get; set; } public string Name { get; set; } public int Parent { get; set; } }
public class Pack { public int Id { get; set; } public string Name { get; set; } public string Qty { get; set; } public decimal Mrp { get; set; } public decimal Rate { get; set; } public decimal Stock { get; set; } }
public class Item
{
    public int Id { get; set; } public string Name { get; set; } public string Brand { get; set; } public int Category { get; set; }
    public bool Tintable { get; set; } public int Returnable { get; set; } public List<Pack> Packs { get; set; } = new();
}
public class Site
{
    public int Id { get; set; } public string Date { get; set; } public string Mob { get; set; } public string Name { get; set; }
    public string Mob1 { get; set; } public string Mob2 { get; set; } public string Address { get; set; }
    public decimal? Lat { get; set; } public decimal? Long { get; set; } public int Distance { get; set; }
    public int Gid { get; set; } public string Gname { get; set; } public int Status { get; set; }
    public int DaysAgo { get; set; }
}
public class Order
{
    public int Id { get; set; } public string Mob { get; set; } public int SiteId { get; set; } public string Sitename { get; set; }
    public DateTime Placed { get; set; } public int Status { get; set; } public decimal Amount { get; set; }
    public string Tm1 { get; set; } = ""; public string Tm2 { get; set; } = ""; public string Tm3 { get; set; } = ""; public string Tm4 { get; set; } = "";
    public BillDetail Bill { get; set; }
    public List<SaleBillItem> Lines { get; set; } = new();
}
public class LedgerEntry { public string Mob { get; set; } public string Typ { get; set; } public DateTime Date { get; set; } public int DaysAgo { get; set; } public string Refid { get; set; } public decimal Value { get; set; } public string Narr { get; set; } }
public class Connection { public string Id { get; set; } public string Mob { get; set; } public string Kind { get; set; } public string Device { get; set; } public DateTime At { get; set; } }

/// <summary>Everything the server holds. Lock on <see cref="Sync"/> when reading while clients may be calling.</summary>
public class Store
{
    public const string TimeFormat = "dd-MMM-yyyy HH:mm";
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public object Sync { get; } = new();
    public List<string> Districts { get; set; } = new();
    public List<UserId> Users { get; set; } = new();
    public Dictionary<string, List<AreaPoints>> Areas { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public List<Depot> Depots { get; set; } = new();
    public List<Category> Categories { get; set; } = new();
    public List<Item> Items { get; set; } = new();
    public List<Site> Sites { get; set; } = new();
    public List<Order> Orders { get; set; } = new();
    public List<LedgerEntry> Ledger { get; set; } = new();
    public Dictionary<string, Connection> Connections { get; } = new();

    class SeedLine { public int Product { get; set; } public decimal Qty { get; set; } public string Color { get; set; } = ""; public decimal ColorCharge { get; set; } }
    class SeedOrder { public int Id { get; set; } public string Mob { get; set; } public int Site { get; set; } public int DaysAgo { get; set; } public string At { get; set; } = "10:00"; public int Status { get; set; } public List<SeedLine> Lines { get; set; } = new(); }
    class Seed
    {
        public List<string> Districts { get; set; } = new(); public List<UserId> Users { get; set; } = new();
        public Dictionary<string, List<AreaPoints>> Areas { get; set; } = new(); public List<Depot> Depots { get; set; } = new();
        public List<Category> Categories { get; set; } = new(); public List<Item> Items { get; set; } = new();
        public List<Site> Sites { get; set; } = new(); public List<SeedOrder> Orders { get; set; } = new(); public List<LedgerEntry> Ledger { get; set; } = new();
    }

    static readonly JsonSerializerOptions SeedJson = new() { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    /// <summary>A fresh store from a seed file (default: seed.json beside the program); dates are days-ago offsets from now.</summary>
    public static Store Load(string? path = null)
    {
        path ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), SeedJson)!;
        var now = DateTime.Now;
        var s = new Store
        {
            Districts = seed.Districts, Users = seed.Users, Depots = seed.Depots, Categories = seed.Categories,
            Items = seed.Items, Sites = seed.Sites, Ledger = seed.Ledger,
            Areas = new(seed.Areas, StringComparer.OrdinalIgnoreCase),
        };
        foreach (var site in s.Sites)
        {
            site.Date = now.AddDays(-site.DaysAgo).ToString("dd-MMM-yyyy", Inv).ToUpperInvariant();
            var d = s.NearestDepot(site.Lat ?? 0, site.Long ?? 0, s.Users.FirstOrDefault(u => u.Mob == site.Mob)?.District);
            if (d != null) { site.Gid = d.Value.depot.Id; site.Gname = d.Value.depot.Name; site.Distance = d.Value.meters; }
        }
        foreach (var e in s.Ledger) e.Date = now.Date.AddDays(-e.DaysAgo);
        foreach (var so in seed.Orders)
        {
            var site = s.Sites.First(x => x.Id == so.Site);
            var placed = now.Date.AddDays(-so.DaysAgo) + TimeSpan.Parse(so.At, Inv);
            if (placed > now) placed = now;
            var o = new Order { Id = so.Id, Mob = so.Mob, SiteId = site.Id, Sitename = site.Name, Placed = placed, Tm1 = placed.ToString(TimeFormat, Inv) };
            foreach (var l in so.Lines)
            {
                var (item, pack) = s.FindPack(l.Product)!.Value;
                decimal rate = pack.Rate + l.ColorCharge;
                // Run stays false; the model itself turns ColorCharge into "0" when Color is empty, as on the phone.
                o.Lines.Add(new SaleBillItem
                {
                    Id = pack.Id.ToString(Inv), Item = item.Name, Brand = item.Brand, Pack = pack.Name, Tintable = item.Tintable, Returnable = item.Returnable,
                    Color = l.Color, ColorCharge = l.ColorCharge.ToString("F2", Inv), Quantity = l.Qty.ToString(Inv), MRP = pack.Mrp.ToString("F2", Inv),
                    Discount = "0", ExRate = pack.Rate.ToString("F2", Inv), Rate = rate.ToString("F2", Inv), Amount = (rate * l.Qty).ToString("F2", Inv),
                    Disper = "0", Disperval = "0.00", Rate2 = rate.ToString("F2", Inv), Amount2 = (rate * l.Qty).ToString("F2", Inv),
                });
            }
            o.Amount = Math.Round(o.Lines.Sum(x => decimal.Parse(x.Amount, Inv)), 0);
            string amt = o.Amount.ToString("F2", Inv);
            o.Bill = new BillDetail { Date = placed.ToString("dd-MMM-yyyy", Inv).ToUpperInvariant(), Mob = o.Mob, Siteid = site.Id.ToString(Inv), Sitename = site.Name,
                TotAmt = amt, NetAmt = amt, Totdis = "0", Freight = "0", Scheme = "0", Coupon = "" };
            s.Orders.Add(o);
            for (int n = 1; n <= so.Status; n++)
                s.Stamp(o, n, Min(placed.AddHours(n == 3 ? 26 : n == 2 ? 5 : 1), now));
            o.Status = so.Status;
        }
        return s;
    }

    static DateTime Min(DateTime a, DateTime b) => a < b ? a : b;

    public (Item item, Pack pack)? FindPack(int productId)
    {
        foreach (var i in Items) foreach (var p in i.Packs) if (p.Id == productId) return (i, p);
        return null;
    }

    /// <summary>Sets stage n (1..3) time in Tm(n+1), fills earlier empty stages with the same time, clears later ones.</summary>
    void Stamp(Order o, int n, DateTime at)
    {
        string t = at.ToString(TimeFormat, Inv);
        var tm = new[] { o.Tm1, o.Tm2, o.Tm3, o.Tm4 };
        for (int k = 1; k <= 3; k++)
            tm[k] = k > n ? "" : (k == n || string.IsNullOrEmpty(tm[k])) ? t : tm[k];
        (o.Tm2, o.Tm3, o.Tm4) = (tm[1], tm[2], tm[3]);
    }

    /// <summary>The back office's status change (0..3); null when there is no such order.</summary>
    public Orderlist? SetStatus(int orderId, int status)
    {
        lock (Sync)
        {
            var o = Orders.FirstOrDefault(x => x.Id == orderId);
            if (o == null) return null;
            Stamp(o, status, DateTime.Now);
            o.Status = status;
            return ToOrderlist(o);
        }
    }

    public static Orderlist ToOrderlist(Order o) => new()
    {
        Orderid = o.Id, Sitename = o.Sitename, Amount = o.Amount, Status = o.Status.ToString(Inv),
        Tm1 = o.Tm1, Tm2 = o.Tm2, Tm3 = o.Tm3, Tm4 = o.Tm4,
    };

    public static Tabsite ToTabsite(Site s) => new()
    {
        Id = s.Id, Date = s.Date, Mob = s.Mob, Name = s.Name, Mob1 = s.Mob1, Mob2 = s.Mob2, Address = s.Address,
        Latitude = s.Lat, Longitude = s.Long, Distance = s.Distance, Gid = s.Gid, Gname = s.Gname, New = false,
    };

    /// <summary>Nearest depot of the district by great-circle distance (metres), or null when the district has none.</summary>
    public (Depot depot, int meters)? NearestDepot(decimal lat, decimal lng, string? district)
    {
        (Depot, int)? best = null;
        foreach (var d in Depots.Where(d => string.Equals(d.District, district, StringComparison.OrdinalIgnoreCase)))
        {
            int m = (int)Math.Round(Meters((double)lat, (double)lng, (double)d.Lat, (double)d.Long));
            if (best == null || m < best.Value.Item2) best = (d, m);
        }
        return best;
    }

    public static double Meters(double lat1, double lon1, double lat2, double lon2)
    {
        const double R = 6371000, rad = Math.PI / 180;
        double dLat = (lat2 - lat1) * rad, dLon = (lon2 - lon1) * rad;
        double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin(dLon / 2), 2);
        return 2 * R * Math.Asin(Math.Sqrt(a));
    }
}
