// Stand-in for the Google Maps Routes client (Google.Maps.Routing.V2, not served here): it makes no
// network call and answers one route of one leg, the great-circle distance from origin to destination.
using Google.Type;
using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace Google.Maps.Routing.V2
{
    public enum RoutingPreference { Unspecified, TrafficUnaware, TrafficAware, TrafficAwareOptimal }

    public enum RouteTravelMode { Unspecified, Drive, Bicycle, Walk, TwoWheeler, Transit }

    public class Location
    {
        public LatLng LatLng { get; set; }
    }

    public class Waypoint
    {
        public Location Location { get; set; }
    }

    public class ComputeRoutesRequest
    {
        public Waypoint Origin { get; set; }
        public Waypoint Destination { get; set; }
        public RoutingPreference RoutingPreference { get; set; }
        public RouteTravelMode TravelMode { get; set; }
    }

    public class RouteLeg
    {
        public int DistanceMeters { get; set; }
    }

    public class Route
    {
        public IList<RouteLeg> Legs { get; } = new List<RouteLeg>();
    }

    public class ComputeRoutesResponse
    {
        public IList<Route> Routes { get; } = new List<Route>();
    }

    public static class Routes
    {
        public class RoutesClient
        {
            /// <summary>
            /// The channel is ignored here; the generated gRPC client in Google's library sends
            /// each call over it.
            /// </summary>
            public RoutesClient(ChannelBase channel)
            {
            }
        }
    }

    public class RoutesSettings
    {
        public static RoutesSettings GetDefault() => new();
    }

    public class RoutesClientImpl
    {
        const double EarthRadiusMeters = 6_371_000;

        public RoutesClientImpl(Routes.RoutesClient grpcClient, RoutesSettings settings, ILogger logger)
        {
        }

        /// <summary>
        /// TravelMode and RoutingPreference are ignored and no response field mask is needed here;
        /// the Routes service requires a field mask and answers with road distances for the chosen
        /// mode.
        /// </summary>
        public Task<ComputeRoutesResponse> ComputeRoutesAsync(ComputeRoutesRequest request)
        {
            var a = request.Origin.Location.LatLng;
            var b = request.Destination.Location.LatLng;
            int meters = (int)Math.Round(GreatCircleMeters(a.Latitude, a.Longitude, b.Latitude, b.Longitude));
            var route = new Route();
            route.Legs.Add(new RouteLeg { DistanceMeters = meters });
            var response = new ComputeRoutesResponse();
            response.Routes.Add(route);
            return Task.FromResult(response);
        }

        static double GreatCircleMeters(double lat1, double lon1, double lat2, double lon2)
        {
            double rad = Math.PI / 180;
            double dLat = (lat2 - lat1) * rad, dLon = (lon2 - lon1) * rad;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                     + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
