/*
 * Lists the user's pending orders from the shared SignalR hub and, when one is tapped, swaps the
 * list for a tracking panel that shows that order's progress over four steps. Refresh fills the
 * list, and btnTrack_Clicked fetches the tapped order, copies its id, site name and amount into
 * bindable properties, and draws its steps through Updatestatus. While the page is visible, the
 * hub's push event calls the same Updatestatus, which acts only on the stored Orderid. A server
 * error comes back as a first row with Orderid -1, and that row's Sitename carries the message.
 */
using System.Collections.ObjectModel;
using SelbeZo.Model;

namespace SelbeZo;

public partial class Trackorder : ContentPage
{
	public SignalRHub _signalRHub;
	private string _orderid;
	/// <summary>
	/// Held as text because Updatestatus compares each pushed order's id by its string form. It is
	/// null until an order is opened, so pushes before then match nothing. Going back to the list
	/// does not clear it.
	/// </summary>
	public string Orderid
	{
		get { return _orderid; }
		set
		{
			// Change is raised only when the value really changes, so the bound labels on the
			// tracking panel are not redrawn needlessly.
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
		get { return _sitename; }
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
		get { return _amt; }
		set
		{
			if (_amt != value)
			{
				_amt = value;
				OnPropertyChanged();
			}
		}
	}
	public ObservableCollection<Orderlist> OrderList { get; set; }
	/// <summary>
	/// Bound from each list row; it receives that row's Orderlist.
	/// </summary>
	public Command<Orderlist> btnTrack { get; set; }
    public Trackorder(SignalRHub signalRHub)
	{
		InitializeComponent();

        _signalRHub = signalRHub;
		OrderList = new ObservableCollection<Orderlist>();

        btnTrack = new Command<Orderlist>(btnTrack_Clicked);
        // Set after OrderList and btnTrack exist, so the first binding pass finds both.
        this.BindingContext = this;
        // Refresh is async void, so the constructor returns before the list loads. Rows show as
        // they are added to the observable collection.
        Refresh();
    }
    // The page hears live order updates while it is shown, so a closed page is not kept alive by
    // the shared hub. A pushed order is drawn on the tracking panel only when it is the order shown
    // there.
    protected override void OnAppearing()
    {
        base.OnAppearing();
        _signalRHub.OnUpdateOrder += Updatestatus;
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _signalRHub.OnUpdateOrder -= Updatestatus;
    }
    private async void btnTrack_Clicked(Orderlist ol)
    {
        List<Orderlist> li = new List<Orderlist>();
        try
        {
            // The tapped id is passed as the filter, where Refresh passes an empty string.
            li = await _signalRHub.GetPendingOrder(_signalRHub._userId.Mob, ol.Orderid.ToString());
            if (li.Count > 0 && li.First().Orderid == -1)
            {
                await DisplayAlert("Error On Server", li.First().Sitename, "Ok");
                return;
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Warning", ex.ToString(), "Ok");
            return;
        }
        // With no rows, the list stays shown and the panel stays hidden.
        if (li.Count == 0)
        {
            return;
        }
        Orderlist _ol = li.First();
        OrderListView.IsVisible = false;
        pnlTrack.IsVisible = true;
        // Must be set before Updatestatus, which drops any order whose id text differs from
        // Orderid.
        this.Orderid = _ol.Orderid.ToString();
        this.Sitename = _ol.Sitename;
        this.Amount = _ol.Amount;
        Updatestatus(_ol);

    }
    /// <summary>
    /// Status n lights steps 1 to n+1 in green with their times and greys the rest with blank
    /// times. For example, status 1 turns steps 1 and 2 green with Tm1 and Tm2 and greys steps 3
    /// and 4. A status outside 0 to 3 matches no branch and leaves the panel as it was.
    /// </summary>
    private void Updatestatus(Orderlist ol)
    {
        if (ol.Orderid.ToString() != Orderid)
            return;
        if (int.Parse(ol.Status) == 0)
        {
            Point1.Color = Color.FromArgb("#009A00");
            Line1.Color = Color.FromArgb("#009A00");
            txt1.TextColor = Color.FromArgb("#009A00");
            txttm1.Text = ol.Tm1;

            Point2.Color = Colors.LightGray;
            Line2.Color = Colors.LightGray;
            txt2.TextColor = Colors.LightGray;
            txttm2.Text = "";

            Point3.Color = Colors.LightGray;
            Line3.Color = Colors.LightGray;
            txt3.TextColor = Colors.LightGray;
            txttm3.Text = "";

            // The last step has no connecting line, so only its point and text are coloured.
            Point4.Color = Colors.LightGray;
            txt4.TextColor = Colors.LightGray;
            txttm4.Text = "";
        }

        if (int.Parse(ol.Status) == 1)
        {
            Point1.Color = Color.FromArgb("#009A00");
            Line1.Color = Color.FromArgb("#009A00");
            txt1.TextColor = Color.FromArgb("#009A00");
            txttm1.Text = ol.Tm1;

            Point2.Color = Color.FromArgb("#009A00");
            Line2.Color = Color.FromArgb("#009A00");
            txt2.TextColor = Color.FromArgb("#009A00");
            txttm2.Text = ol.Tm2;

            Point3.Color = Colors.LightGray;
            Line3.Color = Colors.LightGray;
            txt3.TextColor = Colors.LightGray;
            txttm3.Text = "";

            Point4.Color = Colors.LightGray;
            txt4.TextColor = Colors.LightGray;
            txttm4.Text = "";
        }
        if (int.Parse(ol.Status) == 2)
        {
            Point1.Color = Color.FromArgb("#009A00");
            Line1.Color = Color.FromArgb("#009A00");
            txt1.TextColor = Color.FromArgb("#009A00");
            txttm1.Text = ol.Tm1;

            Point2.Color = Color.FromArgb("#009A00");
            Line2.Color = Color.FromArgb("#009A00");
            txt2.TextColor = Color.FromArgb("#009A00");
            txttm2.Text = ol.Tm2;

            Point3.Color = Color.FromArgb("#009A00");
            Line3.Color = Color.FromArgb("#009A00");
            txt3.TextColor = Color.FromArgb("#009A00");
            txttm3.Text = ol.Tm3;

            Point4.Color = Colors.LightGray;
            txt4.TextColor = Colors.LightGray;
            txttm4.Text = "";
        }
        if (int.Parse(ol.Status) == 3)
        {
            Point1.Color = Color.FromArgb("#009A00");
            Line1.Color = Color.FromArgb("#009A00");
            txt1.TextColor = Color.FromArgb("#009A00");
            txttm1.Text = ol.Tm1;

            Point2.Color = Color.FromArgb("#009A00");
            Line2.Color = Color.FromArgb("#009A00");
            txt2.TextColor = Color.FromArgb("#009A00");
            txttm2.Text = ol.Tm2;

            Point3.Color = Color.FromArgb("#009A00");
            Line3.Color = Color.FromArgb("#009A00");
            txt3.TextColor = Color.FromArgb("#009A00");
            txttm3.Text = ol.Tm3;

            Point4.Color = Color.FromArgb("#009A00");
            txt4.TextColor = Color.FromArgb("#009A00");
            txttm4.Text = ol.Tm4;
        }
    }
    private async void Refresh()
    {
        // Clearing first keeps a reload from duplicating rows. On any error the list stays empty.
        OrderList.Clear();
        List<Orderlist> li = new List<Orderlist>();
        try
        {
            // An empty id asks for the user's pending orders without an order filter.
            li = await _signalRHub.GetPendingOrder(_signalRHub._userId.Mob, "");
            if (li.Count > 0)
            {
                Orderlist _l = li.First();
                if (_l.Orderid == -1)
                {
                    await DisplayAlert("Error On Server", _l.Sitename, "Ok");
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Warning", ex.ToString(), "Ok");
            return;
        }
        foreach (Orderlist o in li)
        {
            OrderList.Add(o);
        }

    }

    /// <summary>
    /// The panel is hidden and the list is reloaded from the hub. Orderid keeps the last tracked
    /// value.
    /// </summary>
    private void btnItemBack_Clicked(object sender, EventArgs e)
    {
        pnlTrack.IsVisible = false;
        OrderListView.IsVisible = true;
        Refresh();
    }
}
