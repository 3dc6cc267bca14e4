// Stands in for the phone itself and Android.Runtime: the state the Host drives and what the phone shows
// outside the app's own screen, printed one line each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Locations;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Phone
    {
        internal static readonly object Gate = new object();

        public static event Action<string> Output;

        public static void Print(string line)
        {
            var output = Output;
            if (output != null) output(line);
            else Console.WriteLine(line);
        }

        public static string DataDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        // The installed app as its manifest describes it (the Host fills these from the manifest, strings.xml and colors.xml).
        public static string AppName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name;
        public static string PackageName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name.ToLowerInvariant();
        public static string VersionString { get; set; } = "1.0";
        public static string BuildString { get; set; } = "1";
        public static Dictionary<int, string> Strings { get; } = new Dictionary<int, string>();
        public static Dictionary<int, int> Colors { get; } = new Dictionary<int, int>();

        static bool networkOn = true;
        public static bool NetworkOn
        {
            get => networkOn;
            set
            {
                if (networkOn == value) return;
                networkOn = value;
                Xamarin.Essentials.Connectivity.RaiseChanged();
            }
        }

        static bool gpsOn = true;
        public static bool GpsOn
        {
            get => gpsOn;
            set
            {
                if (gpsOn == value) return;
                gpsOn = value;
                LocationManager.ProviderChanged(value);
            }
        }

        public static bool LocationPermissionGranted { get; set; } = true;

        internal static event Action<double, double> Fix;

        public static void SetLocation(double latitude, double longitude, double speed = 0)
        {
            if (!GpsOn) return;
            LocationManager.Deliver(new Location(latitude, longitude, (float)speed));
            Fix?.Invoke(latitude, longitude);
        }

        internal static readonly List<AlertDialog> ShownDialogs = new List<AlertDialog>();
        public static IReadOnlyList<AlertDialog> Dialogs
        {
            get { lock (Gate) return ShownDialogs.ToList(); }
        }

        internal static readonly List<(int Id, string Line, Service Owner)> Shown = new List<(int, string, Service)>();
        public static IReadOnlyList<string> Notifications
        {
            get { lock (Gate) return Shown.Select(n => n.Line).ToList(); }
        }

        public static Action BackPressedHandler { get; set; }

        // Runs the action on the main thread: at once when already there (or when no looper runs), else posted.
        internal static void OnMain(Action action)
        {
            if (Looper.MainLooper == null || Looper.MyLooper() == Looper.MainLooper) action();
            else new Handler(Looper.MainLooper).Post(action);
        }

        // Posts the action to the main looper after the delay (to the thread pool when no looper runs).
        internal static void Post(Action action, long delayMillis = 0)
        {
            if (Looper.MainLooper != null) new Handler(Looper.MainLooper).PostDelayed(action, delayMillis);
            else System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis))).ContinueWith(_ => action());
        }
    }
}
