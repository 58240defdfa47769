/*
 * Hosts the contractor-side flyout, whose detail area holds a NavigationPage of dashboard or
 * point-history pages. It has no hub of its own: the creator must assign _signalRHub and then call
 * AttachHub before the menu is used. A connection label lets the user restart the hub when it is
 * not connected, and the back-to-bill tap rebuilds a FlyoutBar around the same hub and makes it
 * the app's main page.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace SelbeZo
{
    public partial class FlyoutContractor : FlyoutPage
    {
        /// <summary>
        /// Left null by the constructor; the handlers that use it expect the creator to have
        /// assigned it.
        /// </summary>
        public SignalRHub _signalRHub;
        public FlyoutContractor()
        {
            InitializeComponent();
        }

        private async void txtConnection_Tapped(object sender, EventArgs e)
        {
            // Reconnects only when the hub is in any state other than Connected; the label turns
            // green only if InitializeAsync reports success, and on failure it keeps its previous
            // text and color.
            if (_signalRHub._hubConnection.State != Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected)
            {
                bool con = await _signalRHub.InitializeAsync();
                if (con)
                {
                    txtConnection.TextColor = Colors.Green;
                    txtConnection.Text = "Connected";

                }
            }
        }

        private void DashBoardTapped(object sender, TappedEventArgs e)
        {
            Detail = new NavigationPage(new DashBoard() { _signalRHub = _signalRHub });
        }
        private void PointHistoryTapped(object sender, TappedEventArgs e)
        {
            // A new PointHistory stack is built when the detail is not a NavigationPage or its
            // root is some other page; if PointHistory is already the root, the stack is kept and
            // only the flyout closes.
            if(Detail is not NavigationPage nav || nav.RootPage is not PointHistory)
            {
                var ph = new PointHistory(_signalRHub);
                Detail = new NavigationPage(ph);
            }else
                IsPresented = false;

        }
        private void CashHistoryTapped(object sender, TappedEventArgs e)
        {

        }
        private void CashWithdrawTapped(object sender, TappedEventArgs e)
        {

        }
        private void SchemeLetterTapped(object sender, TappedEventArgs e)
        {

        }
        private void StockClearanceTapped(object sender, TappedEventArgs e)
        {

        }
        private void BacktoBillTapped(object sender, TappedEventArgs e)
        {
            // Mirrors the wallet switch in FlyoutBar: AttachHub runs after the hub is set, since
            // it reads the user name from the hub and subscribes to its Closed event.
            var flyoutBar = new FlyoutBar()
            {
                _signalRHub = _signalRHub,
            };
            var dashboard = new DashBoard();
            dashboard._signalRHub = this._signalRHub;
            flyoutBar._signalRHub = this._signalRHub;
            flyoutBar.AttachHub();
            flyoutBar.Detail = new NavigationPage(dashboard);
            Application.Current.MainPage = flyoutBar;

        }
        public void AttachHub()
        {
            txtName.Text = _signalRHub._userId.UserName;
        }
    }
}
