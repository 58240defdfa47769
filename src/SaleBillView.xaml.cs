/*
 * Shows the item lines of one sale bill in a bindable view. LoadBill clears the list, records the
 * order id, fetches rows through the hub and fills Items unless an exception or a server error row
 * stops it. The back button invokes Back only when a callback is set.
 */
using SelbeZo.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SelbeZo;

public partial class SaleBillView : ContentView
{
    public SignalRHub _signalRHub;
    public Action Back;
    private string _orderid;
    /// <summary>
    /// The setter raises change notification only when the value actually differs.
    /// </summary>
    public string Orderid
    {
        get => _orderid;
        set
        {
            if (_orderid != value)
            {
                _orderid = value;
                OnPropertyChanged();
            }
        }
    }
    private string _sitename;
    public string Sitename
    {
        get => _sitename;
        set
        {
            if (_sitename != value)
            {
                _sitename = value;
                OnPropertyChanged();
            }
        }
    }

    private decimal _amt;

    public decimal Amount
    {
        get => _amt;
        set 
        {
            if (_amt != value)
            {
                _amt = value;
                OnPropertyChanged();
            }
        }

    }

    public ObservableCollection<SaleBillItem2> Items { get; set; }

    public SaleBillView()
    {
        InitializeComponent();
        Items = new ObservableCollection<SaleBillItem2>();

        // Binding to itself lets bindings resolve against Orderid, Sitename, Amount and Items.
        BindingContext = this;
    }

    private void btnBillBack_Clicked(object sender, EventArgs e)
    {
        if (Back is not null)
        {
            Back();
        }
    }

    public async void LoadBill(string orderid)
    {
        Items.Clear();
        // This is set before the await so the stale-reply check compares against the newest
        // request. For example, LoadBill("A") then LoadBill("B") makes A's reply return early.
        Orderid = orderid;

        List<Model.SaleBillItem2> _res = new List<SaleBillItem2>();
        try
        {
            _res = await _signalRHub.GetSaleBill(orderid);
            // A reply for an order that another call has replaced since is dropped.
            if (orderid != Orderid)
                return;
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Warning", ex.ToString(), "Ok");
            return;
        }

        if (_res.Count > 0)
        {
            // A first row with Id "-1" marks a server error, so its Item text is shown and no rows
            // are added.
            if (_res.First().Id == "-1")
            {
                await Application.Current.MainPage.DisplayAlert("Error On Server", _res.First().Item, "Ok");
                return;
            }
        }

        foreach (var bill in _res)
        {
            Items.Add(bill);
        }

    }
}
