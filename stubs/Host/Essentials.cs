// Part of the stand-in for the phone (not a real device): what the phone's platform answers to MAUI
// Essentials. On plain net10.0 Essentials have no platform and throw, so the host sets these through
// their internal SetDefault/SetCurrent. Permissions has no such setter: a permission request still
// throws here, as the app's current-location button shows.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace SelbeZo.Host;

internal static class PhoneEssentials
{
    /// <summary>Kept for the whole process, like the phone's key store: restart still finds it.</summary>
    public static readonly PhoneSecureStorage SecureStorage = new();

    public static readonly PhoneConnectivity Connectivity = new();

    public static readonly PhoneDeviceInfo DeviceInfo = new();

    public static void Install(Action<string> print)
    {
        Set(typeof(Microsoft.Maui.Storage.SecureStorage), "SetDefault", SecureStorage);
        Set(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
        Set(typeof(Microsoft.Maui.Devices.DeviceInfo), "SetCurrent", DeviceInfo);
        Set(typeof(Microsoft.Maui.ApplicationModel.Launcher), "SetDefault", new PhoneLauncher(print));
        Set(typeof(Microsoft.Maui.Devices.Sensors.Geocoding), "SetCurrent", new PhoneGeocoding());
        // Named font sizes in XAML (FontSize="Small") ask the platform for their size.
        if (!s_fontSizesRegistered)
        {
            DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new PhoneFontNamedSizes());
            s_fontSizesRegistered = true;
        }
    }

    static bool s_fontSizesRegistered;

    static void Set(Type facade, string method, object implementation)
    {
        var m = facade.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(facade.FullName, method);
        m.Invoke(null, new[] { implementation });
    }
}

internal sealed class PhoneSecureStorage : ISecureStorage
{
    /// <summary>
    /// Values sit unencrypted in memory and vanish when the host process ends, unlike MAUI's
    /// SecureStorage, which keeps them encrypted on the device.
    /// </summary>
    readonly ConcurrentDictionary<string, string> _values = new();

    public Task<string?> GetAsync(string key) => Task.FromResult(_values.TryGetValue(key, out var v) ? v : null);

    public Task SetAsync(string key, string value)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));
        _values[key] = value;
        return Task.CompletedTask;
    }

    public bool Remove(string key) => _values.TryRemove(key, out _);

    public void RemoveAll() => _values.Clear();
}

internal sealed class PhoneConnectivity : IConnectivity
{
    volatile bool _online = true;

    public bool Online
    {
        get => _online;
        set
        {
            if (_online == value)
                return;
            _online = value;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        }
    }

    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        _online ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();

    public NetworkAccess NetworkAccess => _online ? NetworkAccess.Internet : NetworkAccess.None;

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
}

internal sealed class PhoneDeviceInfo : IDeviceInfo
{
    /// <summary>
    /// Every property but Name is a fixed value, not read from a device as the real DeviceInfo
    /// does.
    /// </summary>
    public string Model => "Host stand-in";

    public string Manufacturer => "SelbeZo";

    public string Name => Environment.MachineName;

    public string VersionString => "14";

    public Version Version => new(14, 0);

    public DevicePlatform Platform => DevicePlatform.Android;

    public DeviceIdiom Idiom => DeviceIdiom.Phone;

    public DeviceType DeviceType => DeviceType.Virtual;
}

internal sealed class PhoneLauncher : ILauncher
{
    readonly Action<string> _print;

    public PhoneLauncher(Action<string> print) => _print = print;

    /// <summary>
    /// Any URI counts as openable, and OpenAsync only prints it, where MAUI's Launcher hands it to
    /// another app.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        _print("OPEN " + uri.OriginalString);
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        _print("OPEN " + request.File?.FullPath);
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

/// <summary>Looks places up in places.txt beside the host (name;latitude;longitude).</summary>
internal sealed class PhoneGeocoding : IGeocoding
{
    static readonly Lazy<List<(string Name, double Lat, double Long)>> Places = new(Load);

    static List<(string, double, double)> Load()
    {
        var list = new List<(string, double, double)>();
        var file = Path.Combine(AppContext.BaseDirectory, "places.txt");
        // Places come from places.txt, not a platform geocoder; without the file every lookup
        // finds nothing.
        if (!File.Exists(file))
            return list;
        foreach (var raw in File.ReadAllLines(file))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#'))
                continue;
            var parts = line.Split(';');
            if (parts.Length < 3)
                continue;
            if (double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                list.Add((parts[0].Trim(), lat, lon));
        }
        return list;
    }

    public static (string Name, double Lat, double Long)? Find(string text)
    {
        var q = (text ?? "").Trim();
        if (q.Length == 0)
            return null;
        var places = Places.Value;
        foreach (var p in places)
            if (string.Equals(p.Name, q, StringComparison.OrdinalIgnoreCase))
                return p;
        // "Sitabuldi, Nagpur": the first listed place named in the text.
        foreach (var p in places)
            if (q.Contains(p.Name, StringComparison.OrdinalIgnoreCase))
                return p;
        return null;
    }

    public Task<IEnumerable<Location>> GetLocationsAsync(string address)
    {
        var p = Find(address);
        IEnumerable<Location> result = p == null
            ? Array.Empty<Location>()
            : new[] { new Location(p.Value.Lat, p.Value.Long) };
        return Task.FromResult(result);
    }

    public Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
    {
        // The nearest listed place is returned however far away, with the country always India.
        var nearest = Places.Value
            .OrderBy(p => Math.Pow(p.Lat - latitude, 2) + Math.Pow(p.Long - longitude, 2))
            .Select(p => new Placemark { Location = new Location(p.Lat, p.Long), Locality = p.Name, FeatureName = p.Name, CountryName = "India", CountryCode = "IN" })
            .Take(1);
        return Task.FromResult<IEnumerable<Placemark>>(nearest.ToList());
    }
}

/// <summary>Android's sizes for XAML's named font sizes.</summary>
internal sealed class PhoneFontNamedSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    /// <summary>
    /// The size depends on size alone; targetElementType and useOldSizes are ignored.
    /// </summary>
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Body => 16,
        NamedSize.Header => 96,
        NamedSize.Title => 24,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => 14,
    };
}
