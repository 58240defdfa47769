// Stand-in for the MAUI map control (Microsoft.Maui.Controls.Maps, not served here): it keeps the
// region, pins and shapes it is given and raises MapClicked when the phone stand-in taps it.
using System.Collections.ObjectModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Controls.Maps")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Maps")]

namespace Microsoft.Maui.Maps
{
    public enum MapType { Street, Satellite, Hybrid }

    /// <summary>
    /// A class here with only FromMiles and Meters; in MAUI, Distance is a struct that also offers
    /// FromMeters, FromKilometers and other units.
    /// </summary>
    public class Distance
    {
        const double MetersPerMile = 1609.344;
        Distance(double meters) => Meters = meters;
        public double Meters { get; }
        public static Distance FromMiles(double miles) => new(miles * MetersPerMile);
    }

    public class MapSpan
    {
        const double MetersPerDegree = 111_320;
        public MapSpan(Location center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }
        public Location Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Location center, Distance radius)
        {
            double degrees = 2 * radius.Meters / MetersPerDegree;
            return new MapSpan(center, degrees, degrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 0.01));
        }
    }
}

namespace Microsoft.Maui.Controls.Maps
{
    public class MapClickedEventArgs : EventArgs
    {
        public MapClickedEventArgs(Location location) => Location = location;
        public Location Location { get; }
    }

    public class MapElement : Element
    {
    }

    public class Polygon : MapElement
    {
        public Color StrokeColor { get; set; }
        public Color FillColor { get; set; }
        public float StrokeWidth { get; set; }
        public IList<Location> Geopath { get; } = new List<Location>();
    }

    public class Pin : Element
    {
        public string Label { get; set; }
        public Location Location { get; set; }
    }

    public class Map : View
    {
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public MapType MapType { get; set; }
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// VisibleRegion takes the span at once here; in MAUI it is set from what the platform map
        /// reports after the move.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;

        // What the platform map calls when the user taps it.
        public void Clicked(Location location) => MapClicked?.Invoke(this, new MapClickedEventArgs(location));
    }
}
