// Stand-in platform build of Xamarin.Essentials: geolocation and geocoding over the stand-in
// device's position and places, with the served package's signatures.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Both location calls require services on, then permission granted; a fresh fix copies
    /// Position, restamps it and stores it as last known, while no Position waits out the full
    /// timeout and then gives null.
    /// </summary>
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public Location(Location point)
        {
            Latitude = point.Latitude;
            Longitude = point.Longitude;
            Accuracy = point.Accuracy;
            Timestamp = point.Timestamp;
        }

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync()
        {
            EnsureAllowed();
            return Task.FromResult(Copy(StandInDevice.LastKnownPosition));
        }

        /// <summary>A fresh fix, taken now; it becomes the last known one. A device with no position
        /// keeps looking until the request's timeout, then answers null.</summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            EnsureAllowed();
            StandInDevice.LocationRequests++;
            var fix = Copy(StandInDevice.Position);
            if (fix != null)
            {
                fix.Timestamp = DateTimeOffset.UtcNow;
                StandInDevice.LastKnownPosition = Copy(fix);
            }
            else await Task.Delay(request.Timeout);
            return fix;
        }

        private static void EnsureAllowed()
        {
            if (!StandInDevice.LocationServicesOn)
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            if (StandInDevice.LocationPermission != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: " + StandInDevice.LocationPermission);
        }

        private static Location Copy(Location location) => location == null ? null : new Location(location);
    }

    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            // Only the one place nearest by squared degree difference is returned, and none when
            // Places is empty; Xamarin.Essentials asks the platform geocoder instead.
            IEnumerable<Placemark> nearest = StandInDevice.Places
                .OrderBy(p => Math.Pow(p.Location.Latitude - location.Latitude, 2) + Math.Pow(p.Location.Longitude - location.Longitude, 2))
                .Take(1).ToList();
            return Task.FromResult(nearest);
        }
    }
}
