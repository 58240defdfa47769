using System.Collections.Generic; // Add this using statement for List<T>

namespace SelbeZo
{
    public partial class DashBoard : ContentPage
    {
        public SignalRHub _signalRHub;
        private bool _load = false;
        public bool Load
        {
            get => _load;
            set
            {
                // Change notification fires only on a real change, because both IsVisible and Run
                // of LoadView are bound to Load.
                if (_load != value)
                {
                    _load = value;
                    OnPropertyChanged(nameof(Load));
                }
            }
        }
        private List<string> imageUrls = new()
        {
            "jkbanner1.jpg","jkbanner2.jpg"
        };

        private int currentImageIndex = 0;

        public DashBoard()
        {
            InitializeComponent();
            Load = true;
            // This call is not awaited. It returns at the first Task.Delay, and the constructor
            // carries on.
            StartImageSlideshow();
            
            this.BindingContext = this;
            Load = false;
        }
        protected override bool OnBackButtonPressed()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                bool close = await DisplayAlert("Exit", "Do you want to close application?", "Yes", "No");
                if (close)
                {
                    CloseApplication();
                }
            });

            // Returning true consumes the back press. The alert runs afterwards on the main
            // thread, so the page stays open unless the user picks Yes.
            return true;
        }

        private void CloseApplication()
        {
            // Terminate the application
#if ANDROID
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
#endif
        }
        private async void StartImageSlideshow()
        {
            // This loop has no exit. Each pass yields for 3 seconds, so the UI thread is not
            // blocked.
            while (true)
            {
                bannerImage.Source = imageUrls[currentImageIndex];
                await Task.Delay(3000);
                // The modulo wraps the index. With two banners it goes 0, 1, 0, 1. The list must
                // not be empty, or the indexing above throws.
                currentImageIndex = (currentImageIndex + 1) % imageUrls.Count;
            }
        }
        private void OnBannerSizeChanged(object sender, EventArgs e)
        {
            double gridWidth = Banner.Width;
            // Before layout the width is not positive, so sizing waits until a real width arrives.
            if (gridWidth > 0)
            {
                // For example, a width of 360 gives a height of 120.
                Banner.HeightRequest = gridWidth / 3; // Keeps 3:1 ratio
            }
        }

        public async void PlaceOrder_Tapped(object sender, TappedEventArgs e)
        {
            // The indicator covers the push only. It clears once the page is shown, not when it is
            // closed.
            Load = true;
            await Navigation.PushAsync(new SaleBill(_signalRHub));
            Load = false;
        }

        public async void TrackOrder_Tapped(object sender, TappedEventArgs e)
        {
            Load = true;
            await Navigation.PushAsync(new Trackorder(_signalRHub));
            Load = false;

        }

        public async void PreOrder_Tapped(object sender, TappedEventArgs e)
        {
            Load = true;
            await Navigation.PushAsync(new PreviousOrder(_signalRHub));
            Load = false;

        }

        public async void AddCust_Tapped(object sender, TappedEventArgs e)
        {
            Load = true;
            await Navigation.PushAsync(new AddSitePage(_signalRHub));
            Load = false;

        }
    }
}
