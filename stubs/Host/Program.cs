// Stands in for the Android launcher and the phone's screen and touch: it reads the app's manifest, creates the
// application class and the launcher activity as a phone does, runs the main looper on the main thread, and takes
// typed commands from its input, printing the screen once the looper is idle after each one.
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace Host
{
    public static class Program
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly object OutputGate = new object();
        static Activity activity;

        public static int Main(string[] args)
        {
            string server = null, data = "phone-data";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--server") server = args[++i];
                else if (args[i] == "--data") data = args[++i];
            }

            // The app's private storage: Personal (the Documents folder under HOME), LocalApplicationData and
            // isolated storage all land in it.
            data = Path.GetFullPath(data);
            Directory.CreateDirectory(Path.Combine(data, "Documents"));
            Environment.SetEnvironmentVariable("HOME", data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(data, ".local", "share"));
            Phone.DataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // As on the phone, the app's isolated storage lies under Personal/.config/.isolated-storage.
                var link = Path.Combine(Phone.DataDirectory, ".config", ".isolated-storage");
                if (!Directory.Exists(link))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(link));
                    Directory.CreateSymbolicLink(link, (string)typeof(IsolatedStorageFile)
                        .GetProperty("RootDirectory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(store));
                }
            }
            Phone.Output += line => { lock (OutputGate) Console.WriteLine(line); };

            if (server != null)
            {
                // What the build writes into the app's base URL override on the phone.
                typeof(SymeFen.Platform.PlatformOverrides).GetField("_baseUrlOverride", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, server.TrimEnd('/'));
            }

            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;
            var strings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml")).Root
                .Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
            var app = Assembly.Load("RALLAREX.OBRORO.Droid");
            foreach (var id in app.GetType("RALLAREX.OBRORO.Resource+String").GetFields())
            {
                Phone.Strings[(int)id.GetValue(null)] = strings[id.Name];
            }
            var colors = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "colors.xml")).Root
                .Elements("color").ToDictionary(e => (string)e.Attribute("name"), e => (int)Convert.ToUInt32(e.Value.TrimStart('#'), 16));
            foreach (var id in app.GetType("RALLAREX.OBRORO.Resource+Color").GetFields())
            {
                Phone.Colors[(int)id.GetValue(null)] = colors[id.Name];
            }

            var application = manifest.Element("application");
            var label = (string)application.Attribute(AndroidNs + "label");
            Phone.AppName = label.StartsWith("@string/") ? strings[label.Substring(8)] : label;
            Phone.PackageName = (string)manifest.Attribute("package");
            Phone.VersionString = (string)manifest.Attribute(AndroidNs + "versionName");
            Phone.BuildString = (string)manifest.Attribute(AndroidNs + "versionCode");
            var launcher = application.Elements("activity").First(a => a.Descendants("category")
                .Any(c => (string)c.Attribute(AndroidNs + "name") == "android.intent.category.LAUNCHER"));

            Looper.PrepareMainLooper();
            var applicationType = app.GetType((string)application.Attribute(AndroidNs + "name"));
            var created = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            created.OnCreate();
            activity = (Activity)Activator.CreateInstance(app.GetType((string)launcher.Attribute(AndroidNs + "name")));
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();

            new Thread(() => ReadCommands(Console.In, !Console.IsInputRedirected)) { IsBackground = true }.Start();
            Looper.Loop();
            return 0;
        }

        static void ReadCommands(TextReader input, bool interactive)
        {
            var looper = Looper.MainLooper;
            looper.WaitUntilIdle(TimeSpan.FromMilliseconds(500));
            OnMain(PrintScreen);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (!interactive) Phone.Print("> " + line);
                var words = line.Split(' ', 2);
                var rest = words.Length > 1 ? words[1].Trim() : "";
                switch (words[0])
                {
                    case "quit":
                        OnMain(() => { activity.PerformPause(); activity.PerformStop(); activity.PerformDestroy(); });
                        looper.WaitUntilIdle(TimeSpan.FromMilliseconds(500));
                        OnMain(looper.Quit);
                        return;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                        break;
                    case "screen":
                        break;
                    default:
                        OnMain(() => Run(words[0], rest));
                        break;
                }

                looper.WaitUntilIdle(TimeSpan.FromMilliseconds(300));
                OnMain(PrintScreen);
            }

            OnMain(looper.Quit);
        }

        static void Run(string command, string rest)
        {
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool done = true;
            switch (command)
            {
                case "tap": done = Screen.Tap(rest); break;
                case "type":
                    // The entry's name may be quoted when it has spaces: type "Driver ID" 1001
                    var end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
                    done = end > 0 && Screen.Type(rest.Substring(0, end).Trim('"'), rest.Substring(end + 1).Trim());
                    break;
                case "swipe": done = Screen.Swipe(rest); break;
                case "back": Screen.Back(); break;
                case "location":
                    Phone.SetLocation(double.Parse(args[0], CultureInfo.InvariantCulture), double.Parse(args[1], CultureInfo.InvariantCulture),
                        args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 0);
                    break;
                case "gps": Phone.GpsOn = rest == "on"; break;
                case "network": Phone.NetworkOn = rest == "on"; break;
                case "permission": Phone.LocationPermissionGranted = rest == "on"; break;
                case "sleep": activity.PerformPause(); activity.PerformStop(); break;
                case "resume": activity.PerformRestart(); activity.PerformStart(); activity.PerformResume(); break;
                default: Phone.Print("unknown command: " + command); return;
            }

            if (!done) Phone.Print("nothing to " + command + ": " + rest);
        }

        static void PrintScreen()
        {
            lock (OutputGate)
            {
                Console.WriteLine("+------------------------------------------");
                foreach (var line in Screen.Draw()) Console.WriteLine("| " + line);
                Console.WriteLine("+------------------------------------------");
            }
        }

        // Runs the action on the main thread and waits for it.
        static void OnMain(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    try { action(); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }
    }
}
