using System.Collections.ObjectModel;
using System.Collections.Generic;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Graphics;
using Google.Maps.Routing.V2;
using Google.Type;
namespace SelbeZo;

public partial class AddSite: ContentView
{
	public ObservableCollection<Model.SiteList> Sitelist { get; set; }
	public Command<Model.SiteList> btnUse { get; set; }
	public Command<Model.SiteList> btnEdit { get; set; }
	private double latitude, longitude;
    private double ini_latitude, ini_longitude;
    private List<Microsoft.Maui.Devices.Sensors.Location> polygonVertices;
    public SignalRHub _signalRHub;
	bool edit = false,_load;
	Model.Tabsite editTS;
	public event Action<string,string> Used;
	/// <summary>
	/// Drives the loading overlay through binding. It raises a change only when the value actually
	/// differs.
	/// </summary>
	public bool Load
	{
		get => _load;
		set
		{
			if (_load != value)
			{
				_load = value;
				OnPropertyChanged(nameof(Load));
			}
		}
	}
    public AddSite()
	{
		InitializeComponent();
		Sitelist = new ObservableCollection<Model.SiteList>();
        Load = true;
        btnUse = new Command<Model.SiteList>(btnUseClicked);
        btnEdit = new Command<Model.SiteList>(btnEditClicked);
        BindingContext = this;		
	}
	void btnUseClicked(Model.SiteList list)
	{       
		// Tells the host which site was chosen, as its id text and name. It throws if nothing has
		// subscribed.
		Used.Invoke(list.Siteid.ToString(),list.Sitename);
	}
    public async Task RefreshList()
    {
        var Mylist = new List<Model.SiteList>();
        try
        {
            // Lists the sites for the signed-in user's mobile number. On failure the current list
            // is left unchanged.
            Mylist = await _signalRHub.GetSiteList(_signalRHub._userId.Mob, "");
        }
        catch (Exception wx)
        {
            await Application.Current.MainPage.DisplayAlert("Warning", wx.ToString(), "Ok");
            return;
        }
        // The list is cleared only after a successful fetch, then refilled one item at a time,
        // because the CollectionView binds to this same collection.
        Sitelist.Clear();
        foreach (var i in Mylist)
        {
            Sitelist.Add(i);
        }
    }
    /// <summary>
    /// async void, so callers cannot await it. Add Site may be tapped before the area has loaded.
    /// </summary>
    public async void DrawPolygonOnMap()
    {
        var polygon = new Polygon
        {
            StrokeColor = Colors.Blue,
            FillColor = Colors.LightBlue.WithAlpha(0.3f),
            StrokeWidth = 5
        };
        var ap = new List<Model.AreaPoints>();
        try
        {
            ap=await _signalRHub.GetAreaMarked("Nagpur");
        }
        catch(Exception wx)
        {
            await Application.Current.MainPage.DisplayAlert("Error", wx.ToString(), "OK");
            return;
        }
        // The server reports a failed area lookup with -1 as the first point's latitude.
        if(ap.Count > 0)
        {
            if (ap.First().Lat == -1)
            {
                await Application.Current.MainPage.DisplayAlert("Error on Server", "Unable to Fetch Area.", "OK");
                return;
            }
        }
        // With no vertices the area cannot be drawn and polygonVertices stays unset.
        if (ap.Count == 0)
        {
            await Application.Current.MainPage.DisplayAlert("Error on Server", "Unable to Fetch Area.", "OK");
            return;
        }
        // The same Location objects go to the drawn outline and to the list used by the
        // inside-area test, so the check matches what the user sees.
        polygonVertices = new List<Microsoft.Maui.Devices.Sensors.Location>();
        foreach (var i in ap)
        {
            var loc= new Microsoft.Maui.Devices.Sensors.Location(i.Lat, i.Long);
            polygon.Geopath.Add(loc);
            polygonVertices.Add(loc);
        }        
        myMap.MapElements.Add(polygon);
    }
    private async void Map_MapClicked(object? sender, MapClickedEventArgs e)
    {
        latitude = e.Location.Latitude;
        longitude = e.Location.Longitude;
        var pin = new Pin
        {
            Label = "Your Location",
            Location = new Microsoft.Maui.Devices.Sensors.Location(latitude, longitude)
        };
        // Only one pin is kept, so the latest tap, search result or GPS fix is always what gets
        // saved.
        myMap.Pins.Clear();
        myMap.Pins.Add(pin);
    }
    public async void PageLoad()
    {
        // Centres the map on the user's stored position before the area and the list load. Load
        // stays true until both have been started.
        latitude = _signalRHub._userId.Lat;
        longitude = _signalRHub._userId.Long;
        var mapSpan = new MapSpan(new Microsoft.Maui.Devices.Sensors.Location(latitude, longitude), 0.5, 0.5);
        myMap.MoveToRegion(mapSpan);
        // Resets the stored pin to 0,0 after centring the map. btnAddSite_Clicked reads a zero
        // coordinate as "nothing pinned yet", so the user's home position is never taken as the
        // site.
        latitude = longitude = 0;
        await RefreshList();
        DrawPolygonOnMap();
        Load = false;
    }
    async Task<int> GetDistance(double lat2, double lon2)
    {
        // The server signals failure with this sentinel latitude and puts the error text in Gname.
        int calcError = 400;
        // Every failure path shows its alert and returns -1, so the save stops there.
        var minDist = 0;
        var ts = new Model.Tabsite();
        try
        {
            ts = await _signalRHub.GetNearestGodown(lat2, lon2, _signalRHub._userId.District);
        }
        catch (Exception wx)
        {
            await Application.Current.MainPage.DisplayAlert("Error", wx.ToString(), "OK");
            return -1;
        }
        // A sentinel reply carries no depot, so there is no distance.
        if (ts.Latitude == calcError)
        {
            await Application.Current.MainPage.DisplayAlert("Server Error", ts.Gname, "OK");
            return -1;
        }
        double lat1, lon1;
        lat1 = double.Parse(ts.Latitude.ToString());
        lon1 = double.Parse(ts.Longitude.ToString());
        // editTS keeps the nearest depot's Gid and Gname, and the save copies them into the site
        // record. Because of this, GetDistance must run before the Tabsite is built in
        // btnAddSite_Clicked. An edited site's Id, kept in editTS, stays.
        editTS ??= new Model.Tabsite();
        editTS.Gid = ts.Gid;
        editTS.Gname = ts.Gname;
        var rs = new Model.Result();
        try
        {
            rs = await _signalRHub.GetMapAPIKey();
        }
        catch (Exception wx)
        {
            await Application.Current.MainPage.DisplayAlert("Error", wx.ToString(), "OK");
            return -1;
        }
        if(rs.Code != 200)
        {
            await Application.Current.MainPage.DisplayAlert("Server Error", rs.Msg, "OK");
            return -1;
        }
        var ApiKey = rs.Msg;
        var channelTarget = "routes.googleapis.com";
        try
        {
            var channelCredentials = new Grpc.Core.SslCredentials();
            // Adds the API key and field mask as headers on each gRPC call over the TLS channel.
            var callCredentials = Grpc.Core.CallCredentials.FromInterceptor((context, metadata) =>
            {
                metadata.Add("X-Goog-Api-Key", ApiKey);
                // The Routes API rejects calls with no field mask; "*" asks for every response
                // field.
                metadata.Add("X-Goog-Fieldmask", "*");
                return Task.CompletedTask;
            });
            using var channel = Grpc.Net.Client.GrpcChannel.ForAddress($"https://{channelTarget}", new Grpc.Net.Client.GrpcChannelOptions { Credentials = Grpc.Core.ChannelCredentials.Create(channelCredentials, callCredentials) });
            var client = new RoutesClientImpl(new Google.Maps.Routing.V2.Routes.RoutesClient(channel), RoutesSettings.GetDefault(), null);
            var request = new ComputeRoutesRequest
            {
                Origin = new Waypoint
                {
                    Location = new Google.Maps.Routing.V2.Location
                    {
                        LatLng = new LatLng { Latitude = lat1, Longitude = lon1 }
                    }
                },
                Destination = new Waypoint
                {
                    Location = new Google.Maps.Routing.V2.Location
                    {
                        LatLng = new LatLng { Latitude = lat2, Longitude = lon2 }
                    }
                },
                RoutingPreference = Google.Maps.Routing.V2.RoutingPreference.TrafficAware,
                TravelMode = Google.Maps.Routing.V2.RouteTravelMode.Drive
            };
            var response = await client.ComputeRoutesAsync(request);
            // If several routes come back, only the last route's first-leg distance is kept. With
            // no routes the value stays 0.
            foreach (var route in response.Routes)
            {
                minDist = route.Legs[0].DistanceMeters;                    
            }
            return minDist;
        }
        catch (Exception wx)
        {
            await Application.Current.MainPage.DisplayAlert("Error", "Failed to fetch directions: " + wx.Message, "OK");
            return -1;
        }
    }
    async Task GetCurrentLocationAsync()
    {
        try
        {
            var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                await Application.Current.MainPage.DisplayAlert("Permission Denied", "Location permission is required to access the location.", "OK");
                return;
            }
            // The last known fix is tried first because it returns fast. A fresh high-accuracy fix
            // with a 30-second limit is the fallback.
            var location = await Geolocation.GetLastKnownLocationAsync();

            // Check if location is null (not available)
            if (location == null)
            {
                // Fallback to current location if GetLastKnownLocationAsync returns null
                location = await Geolocation.GetLocationAsync(new GeolocationRequest
                {
                    DesiredAccuracy = GeolocationAccuracy.High,
                    Timeout = TimeSpan.FromSeconds(30)
                });
            }

            if (location != null)
            {
                // Get the current location
                latitude = location.Latitude;
                longitude = location.Longitude;
                Console.WriteLine($"Latitude: {latitude}, Longitude: {longitude}");

                // Move the map region to the selected location
                var mapSpan = new MapSpan(new Microsoft.Maui.Devices.Sensors.Location(latitude, longitude), 0.05, 0.05);
                myMap.MoveToRegion(mapSpan);

                // Add the location to the map as a Pin
                var pin = new Pin
                {
                    Label = "Selected Location",
                    Location = location
                };
                myMap.Pins.Clear();
                myMap.Pins.Add(pin);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Could not retrieve location. Please try again later.", "OK");
            }
        }
        catch (FeatureNotSupportedException)
        {
            await Application.Current.MainPage.DisplayAlert("Error", "Geolocation is not supported on this device.", "OK");
        }
        catch (FeatureNotEnabledException)
        {
            await Application.Current.MainPage.DisplayAlert("Error", "Location services are not enabled. Please turn on location.", "OK");

            // Redirect the user to the device's location settings
#if ANDROID
            var intent = new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            intent.AddFlags(Android.Content.ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
#endif
        }
        catch (PermissionException)
        {
            await Application.Current.MainPage.DisplayAlert("Permission Denied", "Location permission is required to access the location.", "OK");
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Error", "An error occurred: " + ex.Message, "OK");
        }
    }
    /// <summary>
    /// Needs polygonVertices from DrawPolygonOnMap; until the area has loaded no point is inside.
    /// The polygon is treated as flat latitude/longitude, which is enough for a local area.
    /// </summary>
    private bool IsLocationInsidePolygon(double latitude, double longitude)
    {
        bool inside = false;
        int vertexCount = polygonVertices?.Count ?? 0;
        // j starts at the last vertex, so the closing edge from the last point back to the first
        // is also tested.
        for (int i = 0, j = vertexCount - 1; i < vertexCount; j = i++)
        {
            var vi = polygonVertices[i];
            var vj = polygonVertices[j];

            // Ray-casting test: each edge whose longitude span contains the point and which
            // crosses above it flips the result, so an odd number of crossings means inside.
            // Vertical edges are skipped, which also keeps the division below from dividing by
            // zero.
            if (longitude > Math.Min(vi.Longitude, vj.Longitude) && longitude <= Math.Max(vi.Longitude, vj.Longitude) &&
                latitude <= Math.Max(vi.Latitude, vj.Latitude) && vi.Longitude != vj.Longitude &&
                (longitude - vi.Longitude) * (vj.Latitude - vi.Latitude) / (vj.Longitude - vi.Longitude) + vi.Latitude > latitude)
            {
                inside = !inside;
            }
        }

        return inside;
    }
    private async void OnGetLocationClicked(object sender, EventArgs e)
    {
        await GetCurrentLocationAsync(); // Get the current location
    }
    private async void searchBar_SearchButtonPressed(object sender, EventArgs e)
    {
        string query = searchBar.Text; // Get the search text

        if (!string.IsNullOrEmpty(query))
        {
            // Only the first geocoding match is used. The map centres on it and the pin moves
            // there, and that sets the coordinates that get saved.
            var locations = await Geocoding.GetLocationsAsync(query);
            var location = locations?.FirstOrDefault();
            if (location != null)
            {
                latitude = location.Latitude;
                longitude = location.Longitude;
                myMap.MoveToRegion(MapSpan.FromCenterAndRadius(location, Distance.FromMiles(1)));
                var pin = new Pin { Label = query, Location = location };
                myMap.Pins.Clear();
                myMap.Pins.Add(pin);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Location not found.", "OK");
            }
        }
    }

    private async void btnCurrLocation_Clicked(object sender, EventArgs e)
    {
        await GetCurrentLocationAsync(); // Get the current location
    }
    private async void btnEditClicked(Model.SiteList list)
    {
        int calcError = 400;
        Load = true;
        // Marks the form as an edit, so the save sends New = false. btnNew_Clicked clears it
        // again.
        edit = true;
        var ts = new Model.Tabsite();
        try
        {
            ts = await _signalRHub.GetSiteDetail(list.Siteid.ToString());
        }
        catch (Exception wx)
        {
            await Application.Current.MainPage.DisplayAlert("Error", wx.ToString(), "OK");
            Load = false;
            return;
        }
        // GetSiteDetail uses the same 400-latitude sentinel, with the message in Gname.
        if (ts.Latitude == calcError)
        {
            await Application.Current.MainPage.DisplayAlert("Error", ts.Gname, "OK");
            Load = false;
            return;
        }
        // In edit mode the site id is kept in editTS.Id; GetDistance adds the depot's Gid and Gname.
        editTS = new Model.Tabsite();
        editTS.Id = list.Siteid;
        txtCust.Text = ts.Name;
        txtMob1.Text = ts.Mob1;
        txtMob2.Text = ts.Mob2;
        txtAdd.Text = ts.Address;
        // Loads the saved coordinates as the current pin, so saving without moving it keeps the
        // old position.
        latitude = double.Parse(ts.Latitude.ToString());
        longitude = double.Parse(ts.Longitude.ToString());
        var pin = new Pin
        {
            Label = "Selected Location",
            Location = new Microsoft.Maui.Devices.Sensors.Location(latitude, longitude)
        };
        myMap.Pins.Clear();
        myMap.Pins.Add(pin);
        pnl1.IsVisible = true;        
        pnlList.IsVisible = false;
        Load = false;
    }
    private async void btnAddSite_Clicked(object sender, EventArgs e)
    {
        Load = true;
        // A zero in either coordinate means no pin was placed, because PageLoad resets both to 0.
        if (latitude == 0 || longitude == 0)
        {
            await Application.Current.MainPage.DisplayAlert("Warning!", "Please Pin Location on the Map.", "OK");
            txtAdd.Focus();
            Load = false;
            return;
        }
        else
        {
            if (!IsLocationInsidePolygon(latitude, longitude))
            {
                await Application.Current.MainPage.DisplayAlert("Alert!", "Selected Location is Outside of Permitted Area.", "OK");
                Load = false;
                return;
            }
        }
        var rs = new Model.Result();
        try
        {
            var distance = await GetDistance(latitude, longitude);
            if (distance < 0)
            {
                Load = false;
                return;
            }
            var ts = new Model.Tabsite
            {
                Id = edit ? editTS.Id : 0,
                Date = System.DateTime.Now.ToString("dd-MMM-yyyy").ToUpper(),
                Mob = _signalRHub._userId.Mob,
                Name = txtCust.Text,
                Mob1 = txtMob1.Text,
                Mob2 = txtMob2.Text,
                Address = txtAdd.Text,
                Distance = distance,
                Latitude = decimal.Parse(latitude.ToString()),
                Longitude = decimal.Parse(longitude.ToString()),
                Gid = editTS.Gid,
                Gname = editTS.Gname,
                New = !edit
            };
            rs = await _signalRHub.SaveSite(ts);
        }
        catch (Exception wx)
        {
            await Application.Current.MainPage.DisplayAlert("Error", wx.ToString(), "OK");
            Load = false;
            return;
        }
        // Code 400 is a rejection with a message to show. Any code other than 200 or 400 just ends
        // quietly.
        if (rs.Code == 400)
        {
            await Application.Current.MainPage.DisplayAlert("Alert", rs.Msg, "Ok");
            Load = false;
            return;
        }
        if (rs.Code == 200)
        {
            await Application.Current.MainPage.DisplayAlert("Successfull.", rs.Msg, "Ok");
        }
        Load = false;        
    }

    private async void btnProceed_Clicked(object sender, EventArgs e)
    {
        // Only the name, primary mobile and address are required. The secondary mobile may be
        // empty.
        if (string.IsNullOrEmpty(txtCust.Text))
        {
            await Application.Current.MainPage.DisplayAlert("Warning", "Please Enter Customer Name.", "OK");
            txtCust.Focus();
            return;
        }
        if (string.IsNullOrEmpty(txtMob1.Text))
        {
            await Application.Current.MainPage.DisplayAlert("Warning", "Please Enter Mobile Number.", "OK");
            txtMob1.Focus();
            return;
        }
        if (string.IsNullOrEmpty(txtAdd.Text))
        {
            await Application.Current.MainPage.DisplayAlert("Warning", "Please Enter Address Details.", "OK");
            txtAdd.Focus();
            return;
        }
        pnl1.IsVisible = false;        
        pnl2.IsVisible = true;
    }

    private void btnBack_Clicked(object sender, EventArgs e)
    {
        pnl1.IsVisible = true;
        pnl2.IsVisible = false;
    }

    private void btnNew_Clicked(object sender, EventArgs e)
    {
        pnlList.IsVisible = false;
        pnl1.IsVisible = true;
        edit = false;
    }
}
