/*
 * Wraps one SignalR connection to the order server and exposes its hub calls as typed async
 * methods. InitializeAsync builds the connection, registers handlers for the server pushes
 * Shutdown, Connectionid and Updateorder, then starts it and reports the outcome through Connected
 * or Closed. Each request method first awaits CheckConnection, which throws when offline and
 * restarts a connection that is neither connecting nor connected. Most then invoke the hub method
 * of the same name and return its typed result. The Connectionid push stores the id and registers
 * the user, so _userId must be set before connecting.
 */
using Microsoft.AspNetCore.SignalR.Client;
using SelbeZo.Model;
using Microsoft.Maui.Devices;

using System;
using Microsoft.Maui.Controls;
using SelbeZo.Behaviors;

namespace SelbeZo;

public class SignalRHub
{
    public HubConnection _hubConnection;
    /// <summary>
    /// login writes the server's connection id into this object, so it must be assigned before the
    /// Connectionid push arrives.
    /// </summary>
    public UserId _userId;
    /// <summary>
    /// Set from the Connectionid push and sent with every Updateuser call.
    /// </summary>
    public string conid;
    public List<SaleBillItem> sale;
    public List<UnitCon> _units;
    /// <summary>
    /// Raised with a message when the server sends Shutdown and when the first start in
    /// InitializeInternal fails.
    /// </summary>
    public event Action<string> Closed;
    public event Action Closed2;
    /// <summary>
    /// Raised only after a successful start in InitializeInternal; restarts done by CheckConnection
    /// do not raise it.
    /// </summary>
    public event Action Connected;
    public event Action<Orderlist> OnUpdateOrder;

    /// <summary>
    /// Any state other than Connecting or Connected, such as Disconnected or Reconnecting, discards
    /// the current connection and builds a new one. A usable connection returns true without doing
    /// anything.
    /// </summary>
    public async Task<bool> InitializeAsync()
    {

        if (_hubConnection == null || (_hubConnection.State != HubConnectionState.Connecting && _hubConnection.State != HubConnectionState.Connected))
        {
            return await InitializeInternal();
        }

        return true;
    }

    private async Task<bool> InitializeInternal()
    {
        // The ORDERHUB_URL environment variable, when set, overrides the built-in hub address.
        string url = Environment.GetEnvironmentVariable("ORDERHUB_URL") ?? "https://orderhub.example/chat";

        _hubConnection = new HubConnectionBuilder()
            .WithUrl(url)
            .Build();
        // Subscribers receive the server's message before the connection is stopped.
        _hubConnection.On<string>("Shutdown", async (msg) =>
        {

            Closed?.Invoke(msg);
            await _hubConnection.StopAsync();
        });

        _hubConnection.On<string>("Connectionid", (s1) =>
        {
            login(s1);
        });

        // Pushes arrive off the main thread; subscribers repaint views, so they are told on it.
        _hubConnection.On<Orderlist>("Updateorder", (ol) =>
        {
            MainThread.BeginInvokeOnMainThread(() => OnUpdateOrder?.Invoke(ol));
        });

        try
        {
            await _hubConnection.StartAsync();
            Connected?.Invoke();
        }
        catch (Exception ex)
        {
            // A failed start is reported through Closed and the false return instead of being
            // thrown.
            Closed?.Invoke("Unable to Connect to Server. " + ex.ToString());
            return false;
        }
        return true;

    }

    /// <summary>
    /// Keeps the id both here and on the user object, because Updateuser sends each of them to the
    /// server.
    /// </summary>
    private void login(string id)
    {
        conid = id;
        _userId.Id = id;
        if (_userId.Mob != "")
        {
            Updateuser();
        }
    }

    /// <summary>
    /// Guards every request. It throws InternetConnectivityException when offline. A connection
    /// that is neither connecting nor connected is restarted in place, which keeps its registered
    /// handlers, and a missing one is built. A failed start is rethrown as
    /// InvalidOperationException.
    /// </summary>
    private async Task CheckConnection()
    {
        if (!ConnectivityHelper.IsInternetConnected())
        {
            throw new InternetConnectivityException();
        }
        if (_hubConnection == null || (_hubConnection.State != HubConnectionState.Connecting && _hubConnection.State != HubConnectionState.Connected))
        {
            try
            {
                if (_hubConnection == null)
                    await InitializeAsync();
                else
                    await _hubConnection.StartAsync();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Unable to Connect to Server. " + ex.ToString());
            }
        }
    }

    /// <summary>
    /// The server checks the password; it sends the stored one back only to a caller who gave it.
    /// </summary>
    public async Task<UserId> GetUser(string mob, string password)
    {
        // Both exceptions from CheckConnection reach the caller here and in every request method
        // below.
        await CheckConnection();
        return await _hubConnection.InvokeAsync<UserId>("GetUser", mob, password);
    }

    public async void Updateuser()
    {
        await CheckConnection();
        // Registers this connection with the server, tagging it with the client kind "Mobile" and
        // the device name.
        await _hubConnection.InvokeAsync<string>("Updateuser", conid, _userId, "Mobile", DeviceInfo.Name);
    }

    public async Task<SaleBillItem> GetItemDetail(string id)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<SaleBillItem>("GetItemDetail", id);
    }

    public async Task<List<Itemlist>> GetItemList()
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<Itemlist>>("GetItemList");
    }

    public async Task<List<Ledger>> GetLedger(string typ,string mob)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<Ledger>>("GetLedger",typ,mob);
    }
    /// <summary>
    /// Takes the same typ and mob pair as GetLedger, but returns only the balance.
    /// </summary>
    public async Task<decimal> GetLedgerBal(string typ, string mob)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<decimal>("GetLedgerBal",typ,mob);
    }
    public async Task<List<CategoryList>> GetCategoryList(string parent)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<CategoryList>>("GetCategoryList", parent);
    }
    public async Task<List<CategoryList>> GetSelectedItem(string parent)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<CategoryList>>("GetSelectedItem", parent);
    }

    public async Task<List<UnitCon>> GetUnitList(string parent)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<UnitCon>>("GetUnitList", parent);
    }

    public async Task<List<Orderlist>> GetPendingOrder(string mob,string orderid)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<Orderlist>>("GetPendingOrder", mob,orderid);
    }


    public async Task<List<Preorderlist>> GetPreorderList(string from, string to,string mob)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<Preorderlist>>("GetPreorderList", from, to,mob);
    }

    public async Task<List<SaleBillItem2>> GetSaleBill(string id)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<SaleBillItem2>>("GetSaleBill", id);
    }

    public async Task<List<AreaPoints>> GetAreaMarked(string dis)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<AreaPoints>>("GetAreaMarked", dis);
    }

    public async Task<List<string>> GetDisList()
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<string>>("GetDisList");
    }

    /// <summary>
    /// Sends the coordinates with dis; the server picks the godown and returns its site.
    /// </summary>
    public async Task<Tabsite> GetNearestGodown(double Lat, double Long,string dis)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<Tabsite>("GetNearestGodown", Lat, Long,dis);
    }

    public async Task<Tabsite> GetSiteDetail(string id)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<Tabsite>("GetSiteDetail", id);
    }


    public async Task<Result> SignUp(UserId ud)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<Result>("SignUp", ud);
    }

    public async Task<Result> SaveBill(List<SaleBillItem> billlist, BillDetail bd)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<Result>("SaveBill", billlist,bd);
    }

    /// <summary>
    /// Builds the Result locally with code 200 and makes no hub call. It still checks the
    /// connection first, so it throws when offline like the other methods.
    /// </summary>
    public async Task<Result> GetMapAPIKey()
    {
        await CheckConnection();
        Result r = new Result();
        r.Code = 200;
        r.Msg = "YOUR_GOOGLE_MAPS_API_KEY";
        r.Refid = "";
        return r;
    }

    public async Task<Result> SaveSite(Tabsite ts)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<Result>("SaveSite", ts);
    }
    public async Task<List<SiteList>> GetSiteList(string mob, string typ)
    {
        await CheckConnection();
        return await _hubConnection.InvokeAsync<List<SiteList>>("GetSiteList", mob, typ);
    }

}
