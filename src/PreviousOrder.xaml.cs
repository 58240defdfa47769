/*
 * Fetches previous orders for a date range through the SignalR hub and keeps them in ledger1,
 * while ledger2 holds a growing prefix of that list. Refresh refills ledger1 and seeds ledger2
 * with its first 50 items, and LoadMore appends 20 more at a time. Tapping a bill swaps the list
 * panel for the sale-bill view, whose Back callback refreshes the list and swaps the panels back.
 */
using System.Collections.ObjectModel;

namespace SelbeZo;

public partial class PreviousOrder : ContentPage
{
    public SignalRHub _signalRHub;
    /// <summary>
    /// True only while LoadMore copies a batch, so a call made during that copy returns without
    /// adding anything.
    /// </summary>
    bool _isItemLoading;

    public ObservableCollection<Model.Preorderlist> ledger1 { get; set; }
    public ObservableCollection<Model.Preorderlist> ledger2 { get; set; }
    public Command LoadMoreCommand { get; }
    public Command<SelbeZo.Model.Preorderlist> BillTappedCommand { get; set; }

    public PreviousOrder(SignalRHub signalRHub)
    {
        InitializeComponent();
        _signalRHub = signalRHub;
        Cvsalebill._signalRHub = signalRHub;
        Cvsalebill.Back = () => OnBackClicked();

        ledger1 = new ObservableCollection<Model.Preorderlist>();
        ledger2 = new ObservableCollection<Model.Preorderlist>();
        LoadMoreCommand = new Command(LoadMore);
        BindingContext = this;

        var today = DateTime.Now;
        BillTappedCommand = new Command<Model.Preorderlist>(OnBillTapped);
        // The From date defaults to seven days before now, and dtpTo keeps whatever value it
        // already has.
        var dateTime = today.AddDays(-7);
        dtpFrom.Date = dateTime;
        // Not awaited, so the constructor returns before the orders arrive.
        Refresh();
    }
    private void OnBackClicked()
    {
        Refresh();
        pnlSaleBill.IsVisible = false;
        pnlPreOrder.IsVisible = true;
    }
    private void OnBillTapped(Model.Preorderlist ol)
    {
        pnlSaleBill.IsVisible = true;
        pnlPreOrder.IsVisible = false;
        Cvsalebill.Sitename = ol.Sitename;
        Cvsalebill.Amount = ol.Amount;
        Cvsalebill.LoadBill(ol.Orderid.ToString());
    }
    void LoadMore()
    {
        // Stops when a batch is already loading or ledger2 already holds every item in ledger1.
        if (_isItemLoading || ledger2.Count >= ledger1.Count)
        {
            return;
        }

        _isItemLoading = true;

        // Skips the items already shown, so with 50 shown and 120 fetched this adds items 50 to
        // 69.
        var itemsToLoad = ledger1
            .Skip(ledger2.Count)
            .Take(20)
            .ToList();

        foreach (var item in itemsToLoad)
        {
            ledger2.Add(item);
        }

        _isItemLoading = false;
    }
    public async Task Refresh()
    {
        ledger1.Clear();
        ledger2.Clear();
        List<Model.Preorderlist> orders = new List<Model.Preorderlist>();
        try
        {
            // Both dates are sent as day, uppercase three-letter month and four-digit year,
            // formatted with the invariant culture.
            orders = await _signalRHub.GetPreorderList(dtpFrom.Date.Value.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture).ToUpper(), dtpTo.Date.Value.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture).ToUpper(), _signalRHub._userId.Mob);
        }
        catch (Exception ex)
        {
            // Both collections were cleared first, so any failure leaves the list empty after
            // showing the full exception text.
            await DisplayAlert("Warning", ex.ToString(), "Ok");
            return;
        }

        // An Orderid of -1 on the first row marks a server-side error, and that row's Sitename
        // carries the message.
        if (orders.Count > 0 && orders.First().Orderid == -1)
        {
            await DisplayAlert("Error On Server", orders.First().Sitename, "Ok");
            return;
        }

        foreach (var item in orders)
        {
            ledger1.Add(item);
        }
        foreach (var item in ledger1.Take(50))
        {
            ledger2.Add(item);
        }
    }
    private async void btnRefresh_Clicked(object sender, EventArgs e)
    {
        await Refresh();
    }

    private async void OnSelectedDateChanged(object sender, DateChangedEventArgs e)
    {
    }
}
