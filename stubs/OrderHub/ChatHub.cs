// Stand-in for the app's order server (not the real one): the SignalR hub at /chat, every method SignalRHub invokes.
using System.Globalization;
using Microsoft.AspNetCore.SignalR;
using SelbeZo.Model;

namespace OrderHub;

public class ChatHub(Store store) : Hub
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public override async Task OnConnectedAsync()
    {
        await Clients.Caller.SendAsync("Connectionid", Context.ConnectionId);
        await base.OnConnectedAsync();
    }

    // ---- users ----
    // The password is checked here: a wrong one gets no profile and no stored password back.
    public UserId GetUser(string mob, string pw)
    {
        lock (store.Sync)
        {
            var u = store.Users.FirstOrDefault(x => x.Mob == mob);
            if (u == null) return new UserId { Id = "", Mob = mob, UserName = "User Not Registered. Please Sign Up." };
            if (u.Password != pw) return new UserId { Id = u.Id, Mob = u.Mob, Password = "" };
            return new UserId { Id = u.Id, Mob = u.Mob, UserType = u.UserType, UserTypId = u.UserTypId, UserName = u.UserName,
                Password = u.Password, District = u.District, Lat = u.Lat, Long = u.Long };
        }
    }

    public string Updateuser(string conid, UserId user, string kind, string device)
    {
        lock (store.Sync)
        {
            if (user == null || string.IsNullOrEmpty(user.Mob)) return "No user given.";
            if (!store.Users.Any(x => x.Mob == user.Mob)) return "User Not Registered.";
            store.Connections[conid ?? Context.ConnectionId] = new Connection { Id = conid, Mob = user.Mob, Kind = kind, Device = device, At = DateTime.Now };
            return "Updated";
        }
    }

    public Result SignUp(UserId user)
    {
        lock (store.Sync)
        {
            if (user == null || string.IsNullOrWhiteSpace(user.Mob) || string.IsNullOrWhiteSpace(user.UserName) || string.IsNullOrEmpty(user.Password))
                return new Result { Code = 400, Msg = "Please give name, mobile number and password.", Refid = "" };
            if (store.Users.Any(x => x.Mob == user.Mob))
                return new Result { Code = 300, Msg = "Mobile Number " + user.Mob + " is Already Registered. Please Sign In.", Refid = "" };
            int id = store.Users.Select(x => int.TryParse(x.Id, out var n) ? n : 0).DefaultIfEmpty().Max() + 1;
            store.Users.Add(new UserId { Id = id.ToString(Inv), Mob = user.Mob, Password = user.Password, UserName = user.UserName, UserType = user.UserType,
                UserTypId = user.UserTypId, District = user.District, Lat = user.Lat, Long = user.Long });
            return new Result { Code = 200, Msg = "Registered Successfully. Please Sign In.", Refid = id.ToString(Inv) };
        }
    }

    public List<string> GetDisList() { lock (store.Sync) return store.Districts.ToList(); }

    // ---- catalogue ----
    public List<Itemlist> GetItemList()
    {
        lock (store.Sync)
            return store.Items.OrderBy(i => i.Name).Select(i => new Itemlist { Id = i.Id, Item = i.Name, Brand = i.Brand }).ToList();
    }

    public List<CategoryList> GetCategoryList(string parent)
    {
        lock (store.Sync)
        {
            if (!int.TryParse(parent, out int p)) return new();
            return store.Categories.Where(c => c.Parent == p).Select(c => new CategoryList
            {
                Id = c.Id, CategoryName = c.Name, Parent = p, Next = store.Categories.Any(x => x.Parent == c.Id) ? 1 : 0,
            }).ToList();
        }
    }

    public List<CategoryList> GetSelectedItem(string id)
    {
        lock (store.Sync)
        {
            if (!int.TryParse(id, out int cat)) return new();
            return store.Items.Where(i => i.Category == cat)
                .Select(i => new CategoryList { Id = i.Id, CategoryName = i.Name, Parent = cat, Next = -1 }).ToList();
        }
    }

    public List<UnitCon> GetUnitList(string itemId)
    {
        lock (store.Sync)
        {
            var item = int.TryParse(itemId, out int id) ? store.Items.FirstOrDefault(i => i.Id == id) : null;
            if (item == null) return new();
            return item.Packs.Select(p => new UnitCon
            {
                ProId1 = item.Id, ProId2 = p.Id, Unit = p.Name, Rate = p.Rate.ToString("F2", Inv), Qty = p.Qty, Stock = p.Stock,
                Available = p.Stock > 0 ? 1 : 0, Availablestr = p.Stock > 0 ? "Available" : "Out of Stock",
            }).ToList();
        }
    }

    public SaleBillItem GetItemDetail(string productId)
    {
        lock (store.Sync)
        {
            var found = int.TryParse(productId, out int id) ? store.FindPack(id) : null;
            if (found == null) return new SaleBillItem { Id = "-1", Item = "Product Not Found." };
            var (item, pack) = found.Value;
            string rate = pack.Rate.ToString("F2", Inv);
            return new SaleBillItem
            {
                Run = false, Id = pack.Id.ToString(Inv), Item = item.Name, Pack = pack.Name, Brand = item.Brand, MRP = pack.Mrp.ToString("F2", Inv),
                ExRate = rate, Rate = rate, Amount = rate, Tintable = item.Tintable, Returnable = item.Returnable,
                Color = "", ColorCharge = "", Quantity = "1", Discount = "0",
            };
        }
    }

    // ---- orders ----
    public Result SaveBill(List<SaleBillItem> lines, BillDetail bill)
    {
        lock (store.Sync)
        {
            if (lines == null || lines.Count == 0) return new Result { Code = 400, Msg = "Please Add Atleast One Item.", Refid = "" };
            if (bill == null || string.IsNullOrWhiteSpace(bill.Siteid)) return new Result { Code = 400, Msg = "Please Select a Site.", Refid = "" };
            var site = int.TryParse(bill.Siteid, out int sid) ? store.Sites.FirstOrDefault(s => s.Id == sid) : null;
            if (site == null) return new Result { Code = 400, Msg = "Site " + bill.Siteid + " Not Found.", Refid = "" };
            // Deserializing with Run = true let the setters recalculate, but each sent value is set after the ones it
            // depends on, so the lines hold what the phone sent; Run = false keeps them that way from here on.
            foreach (var l in lines) l.Run = false;
            var now = DateTime.Now;
            int id = store.Orders.Select(o => o.Id).DefaultIfEmpty(2000).Max() + 1;
            store.Orders.Add(new Order
            {
                Id = id, Mob = bill.Mob, SiteId = site.Id, Sitename = string.IsNullOrEmpty(bill.Sitename) ? site.Name : bill.Sitename,
                Placed = now, Status = 0, Tm1 = now.ToString(Store.TimeFormat, Inv), Amount = ParseAmount(bill.NetAmt, lines),
                Bill = bill, Lines = lines,
            });
            return new Result { Code = 200, Msg = id.ToString(Inv), Refid = id.ToString(Inv) };
        }
    }

    static decimal ParseAmount(string net, List<SaleBillItem> lines)
    {
        if (decimal.TryParse(net, NumberStyles.Float, Inv, out var d) || decimal.TryParse(net, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) return d;
        return lines.Sum(l => decimal.TryParse(l.Amount, NumberStyles.Float, Inv, out var a) ? a : 0);
    }

    public List<Orderlist> GetPendingOrder(string mob, string orderid)
    {
        lock (store.Sync)
        {
            if (string.IsNullOrEmpty(orderid))
                return store.Orders.Where(o => o.Mob == mob && o.Status < 3).OrderByDescending(o => o.Id).Select(Store.ToOrderlist).ToList();
            var one = int.TryParse(orderid, out int id) ? store.Orders.FirstOrDefault(o => o.Id == id && o.Mob == mob) : null;
            if (one == null) return new() { new Orderlist { Orderid = -1, Sitename = "Order No. " + orderid + " Not Found.", Status = "0" } };
            return new() { Store.ToOrderlist(one) };
        }
    }

    public List<Preorderlist> GetPreorderList(string from, string to, string mob)
    {
        if (!DateTime.TryParseExact(from, "dd-MMM-yyyy", Inv, DateTimeStyles.None, out var f) || !DateTime.TryParseExact(to, "dd-MMM-yyyy", Inv, DateTimeStyles.None, out var t))
            return new() { new Preorderlist { Orderid = -1, Sitename = "Invalid Date Range " + from + " to " + to + "." } };
        lock (store.Sync)
            return store.Orders.Where(o => o.Mob == mob && o.Placed.Date >= f && o.Placed.Date <= t)
                .OrderByDescending(o => o.Placed).ThenByDescending(o => o.Id)
                .Select(o => new Preorderlist { Orderid = o.Id, Date = o.Placed.ToString("dd-MMM-yyyy", Inv).ToUpperInvariant(), Sitename = o.Sitename, Mob = o.Mob, Amount = o.Amount })
                .ToList();
    }

    public List<SaleBillItem2> GetSaleBill(string orderid)
    {
        lock (store.Sync)
        {
            var o = int.TryParse(orderid, out int id) ? store.Orders.FirstOrDefault(x => x.Id == id) : null;
            if (o == null) return new() { new SaleBillItem2 { Id = "-1", Item = "Order No. " + orderid + " Not Found." } };
            return o.Lines.Select((l, i) => new SaleBillItem2
            {
                srno = i + 1, Tintable = l.Tintable, Id = l.Id, Item = l.Item, Color = l.Color, ColorCharge = l.ColorCharge, Quantity = l.Quantity,
                Pack = l.Pack, MRP = l.MRP, Discount = l.Discount, ExRate = l.ExRate, Rate = l.Rate, Amount = l.Amount,
            }).ToList();
        }
    }

    // ---- sites ----
    public List<SiteList> GetSiteList(string mob, string typ)
    {
        lock (store.Sync)
            return store.Sites.Where(s => s.Mob == mob && (typ != "1" || s.Status == 1))
                .Select(s => new SiteList { Siteid = s.Id, Sitename = s.Name, Mob = s.Mob1, Distance = s.Distance, Status = s.Status }).ToList();
    }

    public Tabsite GetSiteDetail(string id)
    {
        lock (store.Sync)
        {
            var s = int.TryParse(id, out int sid) ? store.Sites.FirstOrDefault(x => x.Id == sid) : null;
            return s == null ? new Tabsite { Latitude = 400, Longitude = 400, Gname = "Site " + id + " Not Found." } : Store.ToTabsite(s);
        }
    }

    public Result SaveSite(Tabsite ts)
    {
        lock (store.Sync)
        {
            if (ts == null || string.IsNullOrWhiteSpace(ts.Mob) || string.IsNullOrWhiteSpace(ts.Name))
                return new Result { Code = 400, Msg = "Please give the customer name and your mobile number.", Refid = "" };
            Site s;
            if (ts.New)
            {
                s = new Site { Id = store.Sites.Select(x => x.Id).DefaultIfEmpty().Max() + 1, Mob = ts.Mob, Status = 1,
                    Date = string.IsNullOrEmpty(ts.Date) ? DateTime.Now.ToString("dd-MMM-yyyy", Inv).ToUpperInvariant() : ts.Date };
                store.Sites.Add(s);
            }
            else
            {
                s = store.Sites.FirstOrDefault(x => x.Id == ts.Id);
                if (s == null) return new Result { Code = 400, Msg = "Site " + ts.Id + " Not Found.", Refid = "" };
            }
            (s.Name, s.Mob1, s.Mob2, s.Address, s.Lat, s.Long) = (ts.Name, ts.Mob1, ts.Mob2, ts.Address, ts.Latitude, ts.Longitude);
            (s.Distance, s.Gid, s.Gname) = (ts.Distance, ts.Gid, ts.Gname);
            return new Result { Code = 200, Msg = ts.New ? "Customer Site Saved Successfully." : "Customer Site Updated Successfully.", Refid = s.Id.ToString(Inv) };
        }
    }

    public List<AreaPoints> GetAreaMarked(string district)
    {
        lock (store.Sync)
            return district != null && store.Areas.TryGetValue(district, out var pts)
                ? pts.Select(p => new AreaPoints { Lat = p.Lat, Long = p.Long }).ToList() : new();
    }

    public Tabsite GetNearestGodown(double lat, double lng, string district)
    {
        lock (store.Sync)
        {
            var d = store.NearestDepot((decimal)lat, (decimal)lng, district);
            if (d == null) return new Tabsite { Latitude = 400, Longitude = 400, Gname = "No Depot Found in District " + district + "." };
            var (depot, m) = d.Value;
            return new Tabsite { Gid = depot.Id, Gname = depot.Name, Latitude = depot.Lat, Longitude = depot.Long, Distance = m };
        }
    }

    // ---- points ----
    public List<Ledger> GetLedger(string typ, string mob)
    {
        lock (store.Sync)
        {
            decimal bal = 0;
            return Entries(typ, mob).OrderBy(e => e.Date)
                .Select(e => new Ledger { Date = e.Date.ToString("dd-MM-yyyy", Inv), Refid = e.Refid, Value = e.Value, Bal = bal += e.Value, Narr = e.Narr })
                .ToList();
        }
    }

    public decimal GetLedgerBal(string typ, string mob)
    {
        lock (store.Sync)
            return Entries(typ, mob).Sum(e => e.Value);
    }

    IEnumerable<LedgerEntry> Entries(string typ, string mob) =>
        store.Ledger.Where(e => e.Mob == mob && string.Equals(e.Typ, typ, StringComparison.OrdinalIgnoreCase));
}
