/*
 * Shows a user's point ledger. Refresh asks the hub for the balance and every entry, then keeps
 * the full list in ledger1 while ledger2 holds a prefix of it that starts at 50 entries and grows
 * by 20 on each LoadMoreCommand. Refresh runs from the constructor and from the refresh button.
 */
using SelbeZo.Model;
using System.Collections.ObjectModel;

namespace SelbeZo;

public partial class PointHistory : ContentPage
{
    public SignalRHub _signalRHub;

    public ObservableCollection<Ledger> ledger1 { get; set; }
    public ObservableCollection<Ledger> ledger2 { get; set; }

    public Command LoadMoreCommand { get; }

    bool _isItemLoading = false;
    decimal _totalAmount;

    /// <summary>
    /// Raises PropertyChanged only when the value actually changes.
    /// </summary>
    public decimal TotalBal
    {
        get { return _totalAmount; }
        set
        {
            if(_totalAmount!= value)
            {
                _totalAmount = value;
                OnPropertyChanged(nameof(TotalBal));
            }
        }
    }

    public PointHistory(SignalRHub signalRHub)
    {
        InitializeComponent();

        _signalRHub = signalRHub;

        ledger1= new ObservableCollection<Ledger>();
        ledger2= new ObservableCollection<Ledger>();        
        // Assigned before the binding context, so the list's threshold binding picks it up.
        LoadMoreCommand = new Command(LoadMore);

        BindingContext = this;
        // Not awaited, so the constructor returns before the hub calls finish.
        Refresh();
    }
    
    void LoadMore()
    {
        // If there's an item loading operation happening or if
        // all items in the collection have been loaded, don't
        // attempt to load more items.
        if (_isItemLoading || ledger2.Count >= ledger1.Count)
            return;

        _isItemLoading = true;

        // Load more items.
        foreach (Ledger ledger in ledger1.Skip(ledger2.Count).Take(20))
            ledger2.Add(ledger);

        _isItemLoading = false;
    }

    public async Task Refresh()
    {               
        // Both lists are cleared first, so a failed fetch leaves them empty rather than stale.
        ledger1.Clear();
        ledger2.Clear();
            
        List<Ledger> lg = new List<Ledger>();

        try
        {            
            TotalBal = await _signalRHub.GetLedgerBal("Point", _signalRHub._userId.Mob);                                                
            lg = await _signalRHub.GetLedger("Point", _signalRHub._userId.Mob);                                           
        }
        catch (Exception ex)
        {
            // If only the ledger call fails, TotalBal keeps the newly fetched balance.
            await DisplayAlert("Warning", ex.ToString(), "Ok");
            return;
        }

        foreach (var lt in lg)                    
            ledger1.Add(lt);                    
            
        // Seeds the window with the first 50 entries. LoadMore extends it from there.
        foreach (var lm in ledger1.Take(50))                    
            ledger2.Add(lm);                                     
    }

    private async void btnRefresh_Clicked(object sender, EventArgs e)
    {
        await Refresh();
    }    
}
