// Stand-in for the platform assembly of the Xamarin.Essentials package, which a phone puts in
// place of the package's netstandard one at run time: the stand-in phone's own device features,
// with only the members the app's compiled code references and the package's enum values.
//   Geolocation  the device's fix from CALRILIO_GPS ("lat,lon"), none when unset
//   Geocoding    a geocoding service with no address data: the position as the place's name
//   Permissions  CALRILIO_DENY lists what the user denied (location, camera), CALRILIO_ASK what the
//                user has not been asked yet and grants when asked; the rest is granted
//   MainThread   the phone's UI thread, through Xamarin.Forms' platform services
//   Map, Sms     print the map app or the message composer that they open; a device with
//                CALRILIO_NO_SMS set has no SMS
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class Placemark
    {
        public string FeatureName { get; set; }

        public string PostalCode { get; set; }

        public string Thoroughfare { get; set; }

        public string Locality { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (Permissions.Denied("location"))
            {
                throw new UnauthorizedAccessException("Location permission was denied.");
            }
            var fix = Environment.GetEnvironmentVariable("CALRILIO_GPS");
            if (string.IsNullOrEmpty(fix))
            {
                return Task.FromResult<Location>(null);
            }
            var values = fix.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return Task.FromResult(new Location(values[0], values[1]));
        }
    }

    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            var place = new Placemark
            {
                FeatureName = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", location.Latitude, location.Longitude),
                PostalCode = ""
            };
            return Task.FromResult<IEnumerable<Placemark>>(new[] { place });
        }
    }

    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            protected BasePermission(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }

        public class Camera : BasePermission
        {
            public Camera() : base("camera")
            {
            }
        }

        public class LocationWhenInUse : BasePermission
        {
            public LocationWhenInUse() : base("location")
            {
            }
        }

        static readonly HashSet<string> asked = new HashSet<string>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var name = new TPermission().Name;
            if (Denied(name))
            {
                return Task.FromResult(PermissionStatus.Denied);
            }
            lock (asked)
            {
                return Task.FromResult(Listed("CALRILIO_ASK", name) && !asked.Contains(name) ? PermissionStatus.Unknown : PermissionStatus.Granted);
            }
        }

        /// <summary>
        /// The user's answer to the request is the same as the phone's setting; a permission not
        /// asked yet is granted.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (asked)
            {
                asked.Add(new TPermission().Name);
            }
            return CheckStatusAsync<TPermission>();
        }

        internal static bool Denied(string name)
        {
            return Listed("CALRILIO_DENY", name);
        }

        static bool Listed(string setting, string name)
        {
            var names = Environment.GetEnvironmentVariable(setting) ?? "";
            return names.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Contains(name, StringComparer.OrdinalIgnoreCase);
        }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            return Device.InvokeOnMainThreadAsync(funcTask);
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return Device.InvokeOnMainThreadAsync(funcTask);
        }
    }

    public enum NavigationMode
    {
        None = 0,
        Default = 1,
        Bicycling = 2,
        Driving = 3,
        Transit = 4,
        Walking = 5
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            var address = new[] { placemark.Thoroughfare, placemark.Locality, placemark.PostalCode }.Where(part => !string.IsNullOrEmpty(part));
            Console.Out.WriteLine("[map] " + options.NavigationMode + " to " + string.Join(", ", address));
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, IEnumerable<string> recipients)
        {
            Body = body;
            Recipients = recipients.ToList();
        }

        public string Body { get; }

        public List<string> Recipients { get; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CALRILIO_NO_SMS")))
            {
                throw new FeatureNotSupportedException();
            }
            Console.Out.WriteLine("[sms] to " + string.Join(", ", message.Recipients) + ": " + message.Body);
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
