/*
 * A sign-up page that collects a name, mobile number, password, profession and district and sends
 * them through the SignalRHub it is given. The constructor stores that hub, sets the page as its
 * own binding context so bindings resolve against Pw and Cpw, and starts filling the district
 * picker. The sign-up button validates the inputs, builds a UserId and calls the hub. On code 200
 * it pushes a MainPage that reuses the same hub, and the back button does the same after a
 * confirmation.
 */
using SelbeZo.Model;
using Microsoft.Maui.Controls;

namespace SelbeZo;

public partial class SignUp : ContentPage
{
    /// <summary>
    /// Raises a change notification only when the new value differs, so setting the same text again
    /// fires nothing.
    /// </summary>
    public string Pw
    {
        get => pw;
        set
        {
            if (pw != value)
            {
                pw = value;
                OnPropertyChanged(nameof(Pw));
            }
        }
    }
   
    public string Cpw
    {
        get => cpw;
        set
        {
            if (cpw != value)
            {
                cpw = value;
                OnPropertyChanged(nameof(Cpw));
            }
        }
    }

    private string pw;
    private string cpw;
    /// <summary>
    /// The constructor replaces this initializer's hub with the one passed in, so every later call
    /// uses the caller's hub.
    /// </summary>
    public SignalRHub _signalRHub = new SignalRHub();
    public SignUp(SignalRHub signalRHub)
	{
        _signalRHub = signalRHub;
        InitializeComponent();
        Pw = "";
        Cpw = "";
        BindingContext = this;
        // Not awaited, so the constructor returns before the districts arrive, and a fetch failure
        // shows an alert rather than throwing here.
        RefreshAct();
    }

    private async void btnSignUp_Clicked(object sender, EventArgs e)
    {
        // Checks run in a fixed order and stop at the first failure. For example, an empty mobile
        // number and an empty name together show only the mobile warning.
        if (string.IsNullOrEmpty(txtPw.Text) || string.IsNullOrEmpty(txtCPw.Text))
        {
            await DisplayAlert("Warning", "Please Enter Password.", "Ok");
            return;
        }
        if (string.IsNullOrEmpty(txtMob.Text))
        {
            await DisplayAlert("Warning", "Please Enter Your Mobile Number.", "Ok");
            return;
        }
        if (string.IsNullOrEmpty(txtName.Text))
        {
            await DisplayAlert("Warning", "Please Enter Your Name.", "Ok");
            return;
        }
        if (!painterRadioButton.IsChecked && !plumberRadioButton.IsChecked)
        {
            await DisplayAlert("Warning", "Please Select Your Profession.", "Ok");
            return;
        }
        if (pkDis.SelectedItem == null)
        {
            await DisplayAlert("Warning", "Please Choose Your District.", "Ok");
            return;
        }
        if (txtPw.Text != txtCPw.Text)
        {
            await DisplayAlert("Warning", "Both Password are Not Matched.", "Ok");
            // Only the confirm field is cleared, so the first password stays for the user to
            // retype against.
            txtCPw.Text = "";
            return;
        }
        int tp = 0;
        string tpn = "";
        if (painterRadioButton.IsChecked)
        {
            tp = 1;
            tpn = "Painter";
        }
        // Checked after the painter button, so if both were checked the plumber values would
        // overwrite tp and tpn.
        if (plumberRadioButton.IsChecked)
        {
            tp = 2;
            tpn = "Plumber";
        }
        UserId userId = new UserId() { Id = "", Mob = txtMob.Text, Password = txtPw.Text, UserName = txtName.Text, UserType = tpn, UserTypId = tp, District = pkDis.SelectedItem.ToString() };
        Result rs = new Result();
        try
        {
            rs = await _signalRHub.SignUp(userId);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Alert!", "Error as: " + ex.ToString(), "Ok");
            return;
        }
        // Any code other than 200, 300 or 400 returns silently with no message.
        if (rs.Code == 200)
        {
            await DisplayAlert("Done!", rs.Msg, "Ok");
            MainPage mp = new MainPage();
            mp._signalRHub = _signalRHub;
            await Navigation.PushAsync(mp);
            // Load is set only after the push has completed.
            mp.Load = false;
        }
        else if (rs.Code == 300)
        {
            await DisplayAlert("Error on Server!", rs.Msg, "Ok");
        }
        else if (rs.Code == 400)
        {
            await DisplayAlert("Error on Server!", rs.Msg, "Ok");
        }
    }

    private async void btnBack_Clicked(object sender, EventArgs e)
    {
        bool answer = await DisplayAlert("Alert", "Are You Sure You Want to Go to Log In Page?", "Yes", "No");
        if (answer == true)
        {
            MainPage mp = new MainPage();
            mp._signalRHub = _signalRHub;
            await Navigation.PushAsync(mp);
            mp.Load = false;
        }
    }

    private async void txtCPw_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Compares the Cpw and Pw properties, not the entry text, so the tint depends on those
        // properties being kept in step with the entries. An empty confirm field returns without
        // changing the colour.
        if (string.IsNullOrEmpty(Cpw))
        {
            return;
        }
        if (string.IsNullOrEmpty(Pw))
        {
            await DisplayAlert("Warning", "Please Enter Password in Above Field", "Ok");
            txtCPw.Text = "";
            txtCPw.BackgroundColor = Colors.White;
            return;
        }
        // Shows a green tint on a match and a red tint otherwise, and it updates on every
        // keystroke.
        if (Cpw == Pw)
        {
            txtCPw.BackgroundColor = Color.FromArgb("#e6fce8");
        }
        else
        {
            txtCPw.BackgroundColor = Color.FromArgb("#fce6e6");
        }
    }

    private void txtName_Completed(object sender, EventArgs e)
    {
        txtMob.Focus();
    }

    private void txtMob_Completed(object sender, EventArgs e)
    {
        txtPw.Focus();
    }

    private void txtPw_Completed(object sender, EventArgs e)
    {
        txtCPw.Focus();
    }

    private async void pkDis_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    public async System.Threading.Tasks.Task RefreshAct()
    {
        List<string> dis = new List<string>();
        try
        {
            dis = await _signalRHub.GetDisList();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Warning", ex.ToString(), "Ok");
            return;
        }
        // The list is cleared only after a successful fetch, so a failed refresh leaves the
        // previous districts in place.
        pkDis.Items.Clear();
        foreach (String di in dis)
        {
            pkDis.Items.Add(di);
        }
    }
}
