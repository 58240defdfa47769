/*
 * Login page that binds to itself and shows a loading view until the hub connects. The constructor
 * starts hub initialization on the UI dispatcher, and the hub's Connected event clears Load. Saved
 * credentials from SecureStorage prefill the fields. Sign-in checks the input, asks the hub for
 * the user and, on a password match, stores the credentials, moves the user into the hub and
 * replaces the app's main page with a flyout that shares the same hub.
 */
#pragma warning disable CS9113 // Parameter is unread.

namespace SelbeZo;

public partial class MainPage : ContentPage
{
    private bool load = false, unload = false;

    public bool Load
    {
        get { return load; }
        set
        {
            // The guard skips notification when the value is unchanged. UnLoad is only flipped
            // from here, so setting UnLoad directly can leave both flags equal.
            if (load != value)
            {
                load = value;
                OnPropertyChanged(nameof(Load));
                if (Load == true)
                {
                    UnLoad = false;
                }
                else
                {
                    UnLoad = true;
                }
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
                OnPropertyChanged(nameof(UnLoad));
            }
        }
    }

    public SignalRHub _signalRHub = new SignalRHub();
    public MainPage()
    {
        Load = true;

        // Task.Run only queues the dispatch, so InitializeAsync runs on the UI thread and the
        // constructor returns without waiting for it.
        Task.Run(() =>
        {
            Dispatcher.Dispatch(async () =>
            {
                await _signalRHub.InitializeAsync();
            });
        });

        // The handler sets Load to false, and the Load setter then sets UnLoad to true.
        _signalRHub.Connected += _signalRHub_Connected;
        InitializeComponent();
        BindingContext = this;
        // Getcredential is async void and writes to txtMob, txtPw and chkRemember, so it must run
        // after InitializeComponent.
        Getcredential();
        CvLoadView.SetLoadText("Connecting...");
        CvLoadView.SetBackColor(Color.FromArgb("#80FFFFFF"));

        // Id is not set here, yet sign-in copies this object's Id onto the user the server
        // returns.
        _signalRHub._userId = new Model.UserId
        {
            UserName = "",
            Mob = "",
            Password = "",
            UserType = "",
            UserTypId = 0,
            District = "",
            Lat = 0.0,
            Long = 0.0
        };
    }

    async void Getcredential()
    {
        var username = await SecureStorage.GetAsync("username") ?? "";
        var password = await SecureStorage.GetAsync("password") ?? "";

        txtMob.Text = username;
        // Remember stays checked only when a non-empty password was saved.
        if (password == "")
        {
            chkRemember.IsChecked = false;
        }
        else
        {
            chkRemember.IsChecked = true;
        }
        txtPw.Text = password;
    }

    private void _signalRHub_Connected()
    {
        Load = false;
    }

    private async void btnSignIn_Clicked(object? sender, EventArgs e)
    {
        var mob = txtMob.Text;
        var pw = txtPw.Text;

        if (mob == null || pw == null)
        {
            await DisplayAlert("Warning", "Please Enter Mobile Number and Password", "Ok");
            return;
        }

        // Input "98-76" passes (it has a digit and no letter) and "12a" fails. An empty mob has no
        // digit, so it gets this warning, and the next check only catches an empty pw.
        if (!mob.Any(char.IsDigit) || mob.Any(char.IsLetter))
        {
            await DisplayAlert("Warning", "Please Enter Correct Mobile Number", "Ok");
            return;
        }

        if (mob == "" || pw == "")
        {
            await DisplayAlert("Warning", "Please Enter Mobile Number and Password", "Ok");
            return;
        }

        var user = new Model.UserId();
        try
        {
            user = await _signalRHub.GetUser(mob, pw);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Warning", ex.ToString(), "Ok");
            return;
        }

        // An empty Id means the lookup failed, and UserName then carries the message to show.
        if (user.Id == "")
        {
            await DisplayAlert("Warning", user.UserName, "Ok");
            return;
        }

        // The server sends the stored password back only to a caller who gave it.
        if (user.Password == pw)
        {
            // The mobile number is always saved. The password is kept only while Remember is
            // checked and is removed otherwise.
            await SecureStorage.SetAsync("username", mob);
            if (chkRemember.IsChecked)
            {
                await SecureStorage.SetAsync("password", pw);
            }
            else
            {
                SecureStorage.Remove("password");
            }

            txtMob.Text = "";
            txtPw.Text = "";
            try
            {
                // The password is blanked before the user is handed to the hub.
                user.Password = "";
                user.Id = _signalRHub._userId.Id;

                _signalRHub._userId = user;
                OpenFlyout();
                _signalRHub.Updateuser();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Warning", ex.ToString(), "Ok");
            }
        }
        else
            await DisplayAlert("Warning", "Please Enter Correct Password", "Ok");
    }

    private void OpenFlyout()
    {
        FlyoutBar flyoutBar = new FlyoutBar();
        flyoutBar._signalRHub = _signalRHub;
        DashBoard dashBoard = new DashBoard();
        dashBoard._signalRHub = _signalRHub;

        flyoutBar._signalRHub = _signalRHub;
        // AttachHub runs after the hub and Detail are set. Replacing MainPage leaves the login
        // page behind.
        flyoutBar.Detail = new NavigationPage(dashBoard);
        flyoutBar.AttachHub();
        App.Current.MainPage = flyoutBar;
    }

    private async void btnSignUp_Clicked(object? sender, EventArgs e)
    {
        await Navigation.PushAsync(new SignUp(_signalRHub));
    }

    private void txtMob_Completed(object? sender, EventArgs e)
    {
        txtPw.Focus();
    }

    private void txtPw_Completed(object? sender, EventArgs e)
    {
        // Completing the password entry runs the same sign-in path as the button.
        btnSignIn_Clicked(sender, e);
    }
}
