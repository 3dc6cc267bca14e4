// Stands in for Xamarin.Essentials on the phone (its netstandard build only throws): preferences in a file, the
// phone's network and location permission, app info, intents the phone shows, display, vibration, locations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // Essentials finds the current activity through Activity.Current here, so there is nothing to keep.
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        // Permissions are answered at once from the phone's setting, so no request waits for a result.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public static class Preferences
    {
        static string FilePath => Path.Combine(Phone.DataDirectory, "preferences.json");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static string Get(string key, string defaultValue)
        {
            lock (Phone.Gate) return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (Phone.Gate)
            {
                var all = Load();
                if (value == null) all.Remove(key);
                else all[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Phone.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;

        // The phone reaches the network through its Wi-Fi.
        static IEnumerable<ConnectionProfile> ConnectionProfiles => Phone.NetworkOn ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void RaiseChanged()
        {
            var args = new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles);
            Phone.Post(() => ConnectivityChanged?.Invoke(null, args));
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
        }

        public class LocationAlways : BasePermission
        {
        }

        static Task<PermissionStatus> Status => Task.FromResult(Phone.LocationPermissionGranted ? PermissionStatus.Granted : PermissionStatus.Denied);

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Status;

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Status;
    }

    public static class AppInfo
    {
        public static string Name => Phone.AppName;
        public static string VersionString => Phone.VersionString;
        public static string BuildString => Phone.BuildString;

        public static void ShowSettingsUI()
        {
            Start(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Phone.PackageName)));
        }

        internal static void Start(Intent intent)
        {
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            AppInfo.Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(new Uri(uri).AbsoluteUri)));
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            AppInfo.Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)));
            return Task.CompletedTask;
        }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            var uri = string.Format(CultureInfo.InvariantCulture, "geo:{0},{1}?q={2}", location.Latitude, location.Longitude, Uri.EscapeDataString(options.Name ?? ""));
            AppInfo.Start(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
            return Task.CompletedTask;
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var metrics = Android.Content.Res.Resources.System.DisplayMetrics;
                return new DisplayInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
            }
        }
    }

    public static class Vibration
    {
        public static void Vibrate() => Phone.Print("[vibrate]");
    }

    public enum DistanceUnits
    {
        Kilometers = 0,
        Miles = 1
    }

    public class Location
    {
        const double EarthRadiusKm = 6371;
        const double MilesPerKm = 0.621371192237334;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        // Great-circle distance (haversine).
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            double Rad(double degrees) => degrees * Math.PI / 180;
            var dLat = Rad(locationEnd.Latitude - locationStart.Latitude);
            var dLon = Rad(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(locationStart.Latitude)) * Math.Cos(Rad(locationEnd.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            var km = EarthRadiusKm * 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            return units == DistanceUnits.Miles ? km * MilesPerKm : km;
        }
    }
}
