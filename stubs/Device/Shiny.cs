// Stands in for Shiny.Core and Shiny.Locations: the startup host, the service container and geofencing
// driven by the phone's location fixes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Shiny.Locations;

namespace Shiny
{
    public abstract class ShinyStartup
    {
        public abstract void ConfigureServices(IServiceCollection services);
    }

    public static class AndroidShinyHost
    {
        public static void Init(Application androidApp, ShinyStartup startup)
        {
            var services = new ServiceCollection();
            startup.ConfigureServices(services);
            ShinyHost.Container = services.BuildServiceProvider();
        }
    }

    public static class ShinyHost
    {
        internal static IServiceProvider Container;

        public static T Resolve<T>() => Container.GetService<T>();
    }

    public static class ServiceCollectionExtensions
    {
        // Permission comes from the phone's setting when asked, so there is nothing to request on start.
        public static bool UseGeofencing<T>(this IServiceCollection services, bool requestPermissionOnStart) where T : class, IGeofenceDelegate
        {
            services.AddSingleton<IGeofenceDelegate, T>();
            services.AddSingleton<IGeofenceManager, GeofenceManager>();
            return true;
        }
    }

    // Shiny's hooks into the activity's lifecycle; geofencing here needs none of them.
    public static class ShinyAndroidActivityExtensions
    {
        public static void ShinyOnCreate(this Activity activity)
        {
        }

        public static void ShinyOnNewIntent(this Activity activity, Intent intent)
        {
        }

        public static void ShinyRequestPermissionsResult(this Activity activity, int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public enum AccessState
    {
        Unknown,
        NotSupported,
        NotSetup,
        Disabled,
        Restricted,
        Denied,
        Available
    }

    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class Distance
    {
        Distance(double miles)
        {
            TotalMiles = miles;
        }

        public double TotalMiles { get; }

        public static Distance FromMiles(double miles) => new Distance(miles);
    }
}

namespace Shiny.Locations
{
    public enum GeofenceState
    {
        Unknown,
        Entered,
        Exited
    }

    public class GeofenceRegion
    {
        public GeofenceRegion(string identifier, Position center, Distance radius)
        {
            Identifier = identifier;
            Center = center;
            Radius = radius;
        }

        public string Identifier { get; }
        public Position Center { get; }
        public Distance Radius { get; }
    }

    public interface IGeofenceDelegate
    {
        Task OnStatusChanged(GeofenceState newStatus, GeofenceRegion region);
    }

    public interface IGeofenceManager
    {
        Task<AccessState> RequestAccess();
        Task StartMonitoring(GeofenceRegion region);
        Task StopAllMonitoring();
    }

    // Keeps the monitored regions and checks each of the phone's fixes against them: entering a region (from any
    // other state) or leaving an entered one calls the delegate on the main looper.
    sealed class GeofenceManager : IGeofenceManager
    {
        readonly IGeofenceDelegate geofenceDelegate;
        readonly Dictionary<string, (GeofenceRegion Region, GeofenceState State)> regions = new Dictionary<string, (GeofenceRegion, GeofenceState)>();

        public GeofenceManager(IGeofenceDelegate geofenceDelegate)
        {
            this.geofenceDelegate = geofenceDelegate;
            Phone.Fix += OnFix;
        }

        public Task<AccessState> RequestAccess() => Task.FromResult(Phone.LocationPermissionGranted ? AccessState.Available : AccessState.Denied);

        public Task StartMonitoring(GeofenceRegion region)
        {
            lock (regions) regions[region.Identifier] = (region, GeofenceState.Unknown);
            return Task.CompletedTask;
        }

        public Task StopAllMonitoring()
        {
            lock (regions) regions.Clear();
            return Task.CompletedTask;
        }

        void OnFix(double latitude, double longitude)
        {
            var here = new Xamarin.Essentials.Location(latitude, longitude);
            lock (regions)
            {
                foreach (var (region, state) in regions.Values.ToList())
                {
                    var center = new Xamarin.Essentials.Location(region.Center.Latitude, region.Center.Longitude);
                    var inside = Xamarin.Essentials.Location.CalculateDistance(here, center, Xamarin.Essentials.DistanceUnits.Miles) <= region.Radius.TotalMiles;
                    var now = inside ? GeofenceState.Entered : state == GeofenceState.Entered ? GeofenceState.Exited : state;
                    if (now == state) continue;
                    regions[region.Identifier] = (region, now);
                    Phone.Post(() => geofenceDelegate.OnStatusChanged(now, region));
                }
            }
        }
    }
}

namespace Shiny.Logging
{
    public static class Log
    {
        public static bool ConsoleCrashes { get; private set; }
        public static bool ConsoleEvents { get; private set; }
        public static bool DebugCrashes { get; private set; }
        public static bool DebugEvents { get; private set; }

        public static void UseConsole(bool crashes = true, bool events = false)
        {
            ConsoleCrashes = crashes;
            ConsoleEvents = events;
        }

        public static void UseDebug(bool crashes = true, bool events = false)
        {
            DebugCrashes = crashes;
            DebugEvents = events;
        }
    }
}
