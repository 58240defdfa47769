using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using SelbeZo.Model;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace SelbeZo;

public partial class SaleBill : ContentPage
{
    public SignalRHub _signalRHub;
    private decimal _totalAmount;
    private int _count;
    private bool load;
    private bool unload;
    private decimal _netAmount;
    private decimal _freight;
    private decimal _dis;

    public bool Load
    {
        get => load;
        set
        {
            if (load != value)
            {
                load = value;
                OnPropertyChanged("Load");
                // UnLoad is always the inverse of Load, so views can bind to either one.
                if (Load)
                    UnLoad = false;
                else
                    UnLoad = true;
            }
        }
    }

    public bool UnLoad
    {
        get { return unload; }
        set
        {
            if (unload != value)
            {
                unload = value;
                OnPropertyChanged("UnLoad");
            }
        }
    }

    public decimal TotalAmount
    {
        get => _totalAmount;
        set
        {
            if (_totalAmount != value)
            {
                _totalAmount = value;
                OnPropertyChanged("TotalAmount");
            }
        }
    }

    public decimal NetAmount
    {
        get => _netAmount;
        set
        {
            if (_netAmount != value)
            {
                _netAmount = value;
                OnPropertyChanged("NetAmount");
            }
        }
    }

    public decimal Freight
    {
        get => _freight;
        set
        {
            if (_freight != value)
            {
                _freight = value;
                OnPropertyChanged("Freight");
                UpdateNetAmount();
            }
        }
    }

    public decimal Dis
    {
        get => _dis;
        set
        {
            if (_dis != value)
            {
                _dis = value;
                OnPropertyChanged("Dis");
                UpdateNetAmount();
            }
        }
    }

    public int Count
    {
        get => _count;
        set
        {
            if (_count != value)
            {
                _count = value;
                OnPropertyChanged("Count");
            }
        }
    }

    public string BillID;

    public string BillType;

    public ObservableCollection<SaleBillItem> Items { get; set; }

    public ObservableCollection<Itemlist> ItemsList { get; set; }

    public ObservableCollection<Itemlist> FilteredItemsList { get; set; }

    public ObservableCollection<CategoryList> Categorylist { get; set; }

    public ObservableCollection<UnitCon> Unitlist { get; set; }

    public ObservableCollection<SiteList> Sitelist { get; set; }

    public Command<SiteList> btnUse { get; set; }

    List<CategoryList> Listflow = new List<CategoryList>();

    private SaleBillItem _billitem;
    private string _searchItem;

    public ICommand DeleteItemCommand { get; }

    public Command LoadMoreItemsCommand { get; }

    private string Siteid;

    private System.Timers.Timer _debounceTimer;

    public Command<Itemlist> ItemTappedCommand { get; set; }

    public Command<CategoryList> CategoryTappedCommand { get; set; }

    public Command<SaleBillItem> btnAddQtyU { get; set; }

    public Command<SaleBillItem> btnSubtractQtyU { get; set; }

    public Command<UnitCon> UnitTappedCommand { get; set; }

    private bool _isItemLoading;
    public SaleBill(SignalRHub signalRHub)
    {
        InitializeComponent();
        _signalRHub = signalRHub;
        Load = true;
        Items = new ObservableCollection<SaleBillItem>();
        Sitelist = new ObservableCollection<SiteList>();
        btnUse = new Command<SiteList>(btnUseClicked);
        Items.CollectionChanged += OnItemsCollectionChanged;
        Count = 0;
        BillType = "";
        BillID = "";
        ItemsList = new ObservableCollection<Itemlist>();
        // Freight is already zero on a new page, so the setter's equality check skips
        // UpdateNetAmount here.
        Freight = decimal.Zero;
        Categorylist = new ObservableCollection<CategoryList>();
        Unitlist = new ObservableCollection<UnitCon>();
        // This copies the empty ItemsList as it is now. The filtered list is filled later by
        // RefreshItems and the search.
        FilteredItemsList = new ObservableCollection<Itemlist>(ItemsList);
        LoadMoreItemsCommand = new Command(LoadMoreItems);
        BindingContext = this;
        ItemTappedCommand = new Command<Itemlist>(OnItemTapped);
        CategoryTappedCommand = new Command<CategoryList>(OnCategoryTapped);
        UnitTappedCommand = new Command<UnitCon>(OnUnitTapped);
        btnAddQtyU = new Command<SaleBillItem>(btnAddQtyUClicked);
        btnSubtractQtyU = new Command<SaleBillItem>(btnSubtractQtyUClicked);
        DeleteItemCommand = new Command<SaleBillItem>(DeleteItem);
        // AutoReset is false, so each keystroke restarts a single 500 ms countdown. The filter
        // runs only once typing pauses.
        _debounceTimer = new System.Timers.Timer
        {
            Interval = 500, // 500 ms delay
            AutoReset = false
        };
        _debounceTimer.Elapsed += OnDebounceTimerElapsed;
        _searchItem="";
        Load = false;
    }

    // The amount event is static, so the page listens only while it is shown: a closed page is
    // not kept alive by it, and lines of other pages do not recalculate this page's total.
    protected override void OnAppearing()
    {
        base.OnAppearing();
        SaleBillItem.AmountChanged += UpdateTotalAmount;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        SaleBillItem.AmountChanged -= UpdateTotalAmount;
    }

    protected override bool OnBackButtonPressed()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            bool result = await DisplayAlert("Back", "Do you want to go back?","Yes", "No");
            if (result)
                if (Navigation.NavigationStack.Count > 1)
                    await Navigation.PopAsync();
        });
        // Returning true cancels the default back navigation. The page is popped only after the
        // user confirms, and never when it is the root of the stack.
        return true;
    }

    private void CloseApplication()
    {
#if ANDROID
        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
#endif
    }

    private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        UpdateSerialNumbers();
        Count = Items.Count;
    }

    private void UpdateSerialNumbers()
    {
        // Serial labels are rebuilt from scratch on every add or remove, so they stay contiguous:
        // "1.", "2.", "3." and so on.
        for (int i = 0; i < Items.Count; i++)
        {
            Items[i].sr = (i + 1).ToString() + ".";
        }
    }

    void btnUseClicked(SiteList list)
    {
        Load = true;
        Siteid = list.Siteid.ToString();
        txtSiteName.Text = list.Sitename;
        // Freight is set through its property so that the net amount updates together with the
        // chosen site.
        Freight = CalFreight(list.Distance);
        pnlSiteList.IsVisible = false;
        pnlSaveBill.IsVisible = true;
        Load = false;
    }

    private decimal CalFreight(int dis)
    {
        return decimal.Zero;
    }

    async void OnItemTapped(Itemlist it)
    {
        Load = true;
        List<UnitCon> lt = new List<UnitCon>();
        txtProName.Text = it.Item;
        try
        {
            // If loading units fails, the existing Unitlist is left unchanged and the unit panel
            // stays hidden.
            lt = await _signalRHub.GetUnitList(it.Id.ToString());
        }
        catch (Exception Ex)
        {
            await DisplayAlert("Warning", Ex.ToString(), "Ok");
            Load = false;
            return;
        }
        Unitlist.Clear();
        foreach (UnitCon con in lt)
        {
            Unitlist.Add(con);
        }
        Load = false;
        UnitListView.IsVisible = true;
        pnlItemList.IsVisible = true;
    }

    public void UpdateNetAmount()
    {
        // For example, a total of 1000, freight of 40 and discount of 50 give a net of 990. The
        // result is rounded to a whole number with banker's rounding.
        NetAmount = TotalAmount + Freight - Dis;
        NetAmount = decimal.Round(NetAmount, 0);
    }

    private async void OnShowAlert(object sender, string message)
    {
        await DisplayAlert("Warning", message, "Ok");
    }

    private void OnDebounceTimerElapsed(object sender, ElapsedEventArgs e)
    {
        if (pnlSearchItem.IsVisible)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The timer raises Elapsed on a thread-pool thread. The filter runs off the UI
                // thread, and collection updates are marshalled back to the main thread because
                // FilteredItemsList is bound to the view.
                await Task.Run(() =>
                {
                    var filtered = SearchMatches();
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        FilteredItemsList.Clear();
                        // Only the first 20 matches are shown. LoadMoreItems appends more later.
                        foreach (var item in filtered.Take(20))
                        {
                            FilteredItemsList.Add(item);
                        }
                        // Scrolling to index 1 and then back to 0 moves the list to the top of the
                        // new results. This only happens when more than one item matched.
                        if (FilteredItemsList.Count > 1)
                        {
                            ItemView.ScrollTo(1);
                            ItemView.ScrollTo(0);
                        }
                    });
                });
            });
        }
    }

    public async Task RefreshList()
    {
        List<SiteList> list = new List<SiteList>();
        try
        {
            list = await _signalRHub.GetSiteList(_signalRHub._userId.Mob, "1");
        }
        catch (Exception e)
        {
            await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Warning", e.ToString(), "Ok");
            return;
        }
        Sitelist.Clear();
        foreach (SiteList item in list)
        {
            Sitelist.Add(item);
        }
    }

    public async Task RefreshItems()
    {
        List<Itemlist> list = new List<Itemlist>();
        try
        {
            list = await _signalRHub.GetItemList();
        }
        catch (Exception e)
        {
            await DisplayAlert("Warning", e.ToString(), "Ok");
            return;
        }
        // Both lists are replaced only after a successful fetch. On error, the previously loaded
        // items remain.
        ItemsList.Clear();
        foreach (Itemlist item in list)
        {
            ItemsList.Add(item);
        }
        FilteredItemsList.Clear();
        // The first 50 items are shown initially. LoadMoreItems appends later items 20 at a time.
        foreach (var it in ItemsList.Take(50))
        {
            FilteredItemsList.Add(it);
        }
    }

    public async Task RefreshCategory(string parent)
    {
        List<CategoryList> list = new List<CategoryList>();
        try
        {
            list = await _signalRHub.GetCategoryList(parent);
        }
        catch (Exception e)
        {
            await DisplayAlert("Warning", e.ToString(), "Ok");
            return;
        }
        Categorylist.Clear();
        foreach (CategoryList item in list)
        {
            Categorylist.Add(item);
        }
    }

    // The items whose name holds the search text; an empty search matches every named item.
    private IEnumerable<Itemlist> SearchMatches() => ItemsList
                       .Where(bill => bill.Item?.IndexOf(_searchItem, StringComparison.OrdinalIgnoreCase) >= 0);

    private void LoadMoreItems()
    {
        // The flag guards against re-entry while a page is being appended. The count check stops
        // paging once every match of the current search is shown.
        var matches = SearchMatches().ToList();
        if (_isItemLoading || FilteredItemsList.Count >= matches.Count)
            return;

        _isItemLoading = true;

        // The next page starts at the current count of FilteredItemsList, which is a prefix of the
        // matches: the first 50 after RefreshItems, the first 20 after a search.
        var newItems = matches.Skip(FilteredItemsList.Count).Take(20);

        foreach (var item in newItems)
        {
            FilteredItemsList.Add(item);
        }

        _isItemLoading = false;
    }

    private void DeleteItem(SaleBillItem item)
    {
        if (item != null)
        {
            Items.Remove(item);
        }
        UpdateTotalAmount();
    }

    public void UpdateTotalAmount()
    {
        // Amount is a string. An empty or null Amount counts as zero. A non-numeric Amount makes
        // Convert.ToDecimal throw.
        TotalAmount = Items.Sum(item => string.IsNullOrEmpty(item.Amount) ? decimal.Zero : Convert.ToDecimal(item.Amount));
        // decimal.Round uses banker's rounding by default. For example, 12.5 becomes 12 and 13.5
        // becomes 14.
        TotalAmount = decimal.Round(TotalAmount, 0);
        // The net amount must be recomputed after the total changes, because only the Freight and
        // Dis setters trigger it automatically.
        UpdateNetAmount();
    }

    private async void btnProceed_Clicked(object sender, EventArgs e)
    {
        if (BillView.IsVisible == true)
        {
            if (Items.Count == 0)
            {
                await DisplayAlert("Incomplete Bill", "Please Add Atleast One Item.", "Add");
                return;
            }
            foreach (SaleBillItem bill in Items)
            {
                // Only an exactly empty Amount blocks the bill. A null Amount passes this check
                // and is treated as zero in the total.
                if (bill.Amount == "")
                {
                    await DisplayAlert("Incomplete Bill", "Item With Item Name " + bill.Item + " Something Remain Unfilled.", "Fill");
                    BillView.ScrollTo(bill);
                    return;
                }
            }
            // The total is recomputed before the save panel is shown, so it reflects any edits
            // made since the last change.
            UpdateTotalAmount();
            pnlNewBill.IsVisible = false;
            pnlSaveBill.IsVisible = true;
        }
    }

    private async void btnAddItem_Clicked(object sender, EventArgs e)
    {
        Load = true;
        ItemSearchBar.Text = "";
        await RefreshItems();
        pnlSearchItem.IsVisible = true;
        pnlNewBill.IsVisible = false;
        ItemSearchBar.Focus();   
        Load = false;
    }

    private void ItemSearchBar_TextChanged(object sender, Microsoft.Maui.Controls.TextChangedEventArgs e)
    {
        _debounceTimer.Stop();
        // A null NewTextValue becomes an empty string. An empty search matches every named item.
        _searchItem = e.NewTextValue?.ToLower() ?? string.Empty;
        _debounceTimer.Start();
    }

    private void ItemSearchBar_SearchButtonPressed(object sender, EventArgs e)
    {

    }

    private void btnItemRefresh_Clicked(object sender, EventArgs e)
    {
        Task.Run(() =>
        {
            Dispatcher.Dispatch(async () =>
            {
                await RefreshItems();
            });
        });
    }

    private void btnItemBack_Clicked(object sender, EventArgs e)
    {
        pnlSearchItem.IsVisible = false;
        pnlNewBill.IsVisible = true;
    }

    private void ColorEntry_Completed(object sender, EventArgs e)
    {
        var currentEntry = sender as Entry;
        var nextEntry = (currentEntry?.Parent)!= null ? currentEntry.Parent.FindByName<Entry>("ColorChargeEntry") : null;

        nextEntry?.Focus();
    }

    private void ColorChargeEntry_Completed(object sender, EventArgs e)
    {
        var currentEntry = sender as Entry;
        var nextEntry = (currentEntry?.Parent) != null ? currentEntry.Parent.FindByName<Entry>("QuantityEntry") : null;

        nextEntry?.Focus();
    }

    private void QuantityEntry_Completed(object sender, EventArgs e)
    {
        var currentEntry = sender as Entry;
        var nextEntry = (currentEntry?.Parent) != null ? currentEntry.Parent.FindByName<Entry>("RateEntry") : null;

        nextEntry?.Focus();
    }

    private void RateEntry_Completed(object sender, EventArgs e)
    {
        btnAddItem.SendClicked();
    }

    private void btnSaveBack_Clicked(object sender, EventArgs e)
    {
        pnlSaveBill.IsVisible = false;
        pnlNewBill.IsVisible = true;
    }


    private void btnPreviewBack_Clicked(object sender, EventArgs e)
    {
        pnlSaveBill.IsVisible = true;
        pnlPreviewBill.IsVisible = false;
    }

    async void OnUnitTapped(UnitCon con)
    {
        foreach(SaleBillItem item in Items)
        {
            // The duplicate check applies only to an existing line of the same product whose Color
            // is empty. Lines with a Color set allow the product to be added again.
            if(con.ProId2.ToString()== item.Id.ToString() && item.Color == "")
            {
                await DisplayAlert("Alert", "Item "+item.Item +" is Already Added.", "Ok");
                return;
            }
        }
        Load=true;
        SaleBillItem bill = new SaleBillItem();
        try
        {
            bill = await _signalRHub.GetItemDetail(con.ProId2.ToString());
        }
        catch (Exception ex)
        {
            Load = false;
            await DisplayAlert("Alert", "Error as: " + ex.ToString(), "Ok");
            return;
        }
        // The server reports errors as sentinel Ids. "-1" means the product is missing, and "-2"
        // carries the error message in Item.
        if(bill.Id == "-1")
        {
            await DisplayAlert("Alert", "Error as Product Not Found On Server.", "Ok");
            Load = false;
            return;
        }
        if(bill.Id== "-2")
        {
            await DisplayAlert("Alert", "Error as: "+bill.Item, "Ok");
            Load = false;
            return;
        }
        bill.Run = true;
        // The 5 percent discount applies only while the coupon button still reads "Apply" and the
        // code matches exactly, including case.
        if(btnCouponApply.Text == "Apply" && txtCouponCode.Text == "SAVE5")
            bill.Disper = "5";
        else
            bill.Disper = "0";
        Items.Add(bill);
        // The total is recomputed right after the add, and the collection change has already
        // renumbered the serial labels.
        UpdateTotalAmount();
        UnitListView.IsVisible = false;
        CategoryListView.IsVisible = true;
        pnlSearchItem.IsVisible = false;
        pnlItemList.IsVisible = false;
        pnlNewBill.IsVisible = true;
        Load=false;
    }

}
