/*
 * Hosts the billing-side flyout menu, whose detail area holds a NavigationPage; most menu taps act
 * on whichever page sits there. Taps for bills, sites, tracking and pre-orders are forwarded to
 * the DashBoard's own handlers, but only while the DashBoard is the current page. One SignalRHub
 * object is handed to each page this flyout creates, and the wallet tap swaps the whole app over
 * to a FlyoutContractor that shares the same hub. The remaining taps open web pages through the
 * platform launcher.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System;
using System.Threading.Tasks;

namespace SelbeZo
{
    public partial class FlyoutBar : FlyoutPage
    {
        /// <summary>
        /// A new hub is created per instance, but the code that switches flyouts overwrites this
        /// field so the same hub travels between pages; AttachHub must run after the final
        /// assignment.
        /// </summary>
        public SignalRHub _signalRHub = new SignalRHub();
        public FlyoutBar()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Shows the hub's user name and subscribes to the hub's Closed event; each call adds
        /// another subscription, so after repeated calls one close shows one alert per
        /// subscription.
        /// </summary>
        public void AttachHub()
        {
            txtName.Text = _signalRHub._userId.UserName;
            _signalRHub.Closed += _signalRHub_Closed;
        }

        private void _signalRHub_Closed(string obj)
        {
            // DisplayAlert touches the page, so it is posted to the UI thread; the string passed
            // with the Closed event becomes the alert body.
            MainThread.BeginInvokeOnMainThread(async () => await DisplayAlert("Disconneted", obj, "Ok"));
        }
        /// <summary>
        /// Returns true unless the detail's root page is a SaleBill holding at least one item, in
        /// which case the user's Yes or No decides; for example, an empty bill returns true without
        /// asking.
        /// </summary>
        async Task<bool> bill()
        {
            bool e = true;
            if(Detail is NavigationPage nav)
            {
                if(nav.RootPage is SaleBill bd)
                {
                    if(bd.Items.Count > 0)
                    {
                        e = await DisplayAlert("Alert!", "The Order You Created Will be Closed. Do You Want To Proceed?आप द्वारा बनाया गया बिल बंद हो जाएगा। क्या आप आगे बढ़ना चाहते हैं?","Yes","No");
                    }
                }
            }
            return e;

        }
        private void DashBoardTapped(object sender, EventArgs e)
        {
            // Always builds a fresh DashBoard and navigation stack, dropping whatever was open,
            // and passes on the shared hub.
            Detail = new NavigationPage(new DashBoard() { _signalRHub = _signalRHub });
        }
        /// <summary>
        /// Looks at the top of the navigation stack, so a SaleBill pushed over another root still
        /// counts, unlike bill, which checks the root page.
        /// </summary>
        public bool IsSaleBillOpen()
        {
            if (Detail is NavigationPage nav)
            {
                // Check if the current page is 'SaleBill'
                return nav.CurrentPage is SaleBill;
            }
            return false;
        }
        /// <summary>
        /// When the DashBoard is not the current page the tap does nothing and the flyout stays
        /// open; otherwise the flyout closes first and the DashBoard handler runs with this page as
        /// sender and null event args.
        /// </summary>
        public void BillTapped(object sender, TappedEventArgs e)
        {
            if(Detail is NavigationPage nav)
            {
                if(nav.CurrentPage is DashBoard db)
                {
                    this.IsPresented = false;
                    db.PlaceOrder_Tapped(this, null);
                }
            }
        }
        /// <summary>
        /// Same forwarding rule as BillTapped, routed to the DashBoard's customer handler.
        /// </summary>
        public void AddSiteTapped(object sender, TappedEventArgs e)
        {
            if (Detail is NavigationPage nav)
            {
                if (nav.CurrentPage is DashBoard db)
                {
                    this.IsPresented = false;
                    db.AddCust_Tapped(this, null) ;
                }
            }
        }
        /// <summary>
        /// Same forwarding rule, routed to the DashBoard's order-tracking handler.
        /// </summary>
        public void TrackTapped(object sender, TappedEventArgs e)
        {
            if (Detail is NavigationPage nav)
            {
                if (nav.CurrentPage is DashBoard db)
                {
                    this.IsPresented = false;
                    db.TrackOrder_Tapped(this, null);
                }
            }
        }
        /// <summary>
        /// Same forwarding rule, routed to the DashBoard's pre-order handler.
        /// </summary>
        public void PreOrderTapped(object sender, TappedEventArgs e)
        {   
            if (Detail is NavigationPage nav)
            {
                if (nav.CurrentPage is DashBoard db)
                {
                    this.IsPresented = false;
                    db.PreOrder_Tapped(this, null);
                }
            }
        }
        private void WalletTapped(object sender, TappedEventArgs e)
        {
            // Replaces the application's main page, so this flyout and its navigation stack are
            // discarded; only the hub object carries over to the new contractor flyout and its
            // DashBoard.
            var flyoutContractor = new FlyoutContractor()
            {
                _signalRHub = _signalRHub,
            };
            var dashboard = new DashBoard();
            dashboard._signalRHub = this._signalRHub;
            flyoutContractor._signalRHub = this._signalRHub;
            // Must follow the hub assignment, because AttachHub reads the user name from the hub.
            flyoutContractor.AttachHub();
            flyoutContractor.Detail = new NavigationPage(dashboard);
            Application.Current.MainPage = flyoutContractor;
        }
        /// <summary>
        /// Each link handler hands a fixed web address to the platform launcher and awaits it;
        /// nothing in the flyout changes.
        /// </summary>
        private async void AboutusTapped(object sender, TappedEventArgs e)
        {
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync("https://www.shopsite.example/about-us.html");
        }
        private async void TermsTapped(object sender, TappedEventArgs e)
        {
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync("https://www.shopsite.example/terms-&-conditions.html");
        }

        private async void RefundTapped(object sender, TappedEventArgs e)
        {
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync("https://www.shopsite.example/return-policy.html");
        }
        private async void PrivacyTapped(object sender, TappedEventArgs e)
        {
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync("https://www.shopsite.example/privacy-policy.html");
        }
    }
}
