// Stands in for Android.Content (Context, ContextWrapper, Intent, IntentFilter, BroadcastReceiver), Android.Content.PM,
// Android.Content.Res, Android.Net.Uri and Android.Provider.Settings.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Locations;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Telephony;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";

        static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>
        {
            { AlarmService, new AlarmManager() },
            { AudioService, new AudioManager() },
            { LocationService, new LocationManager() },
            { NotificationService, new NotificationManager() },
            { TelephonyService, new TelephonyManager() },
        };

        static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();
        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();

        protected Context()
        {
        }

        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual Context ApplicationContext => Application.Context;
        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo();
        public virtual PackageManager PackageManager => new PackageManager();
        public virtual string PackageName => Phone.PackageName;

        public string GetString(int resId) => Phone.Strings[resId];

        public int GetColor(int id) => Phone.Colors[id];

        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.TryGetValue(name, out var service) ? service : null;

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Phone.Gate) Receivers.Add((receiver, filter));
            return null;
        }

        public virtual void StartActivity(Intent intent) => Show(intent);

        internal static void Show(Intent intent)
        {
            Phone.Print($"[intent] {intent.Action ?? intent.Component?.Name} {intent.Data}".TrimEnd());
        }

        public virtual ComponentName StartForegroundService(Intent service) => StartService(service);

        public virtual ComponentName StartService(Intent service)
        {
            var type = service.Component;
            Phone.OnMain(() =>
            {
                Service running;
                var created = false;
                lock (Phone.Gate)
                {
                    if (!RunningServices.TryGetValue(type, out running))
                    {
                        RunningServices[type] = running = (Service)Activator.CreateInstance(type);
                        created = true;
                    }
                }
                if (created)
                {
                    running.OnCreate();
                    Phone.Print($"[service started] {type.Name}");
                }
                running.OnStartCommand(service, 0, ++running.LastStartId);
            });
            return new ComponentName(PackageName, type.FullName);
        }

        public virtual bool StopService(Intent name)
        {
            var type = name.Component;
            bool wasRunning;
            lock (Phone.Gate) wasRunning = RunningServices.ContainsKey(type);
            Phone.OnMain(() =>
            {
                Service running;
                lock (Phone.Gate)
                {
                    if (!RunningServices.Remove(type, out running)) return;
                }
                running.OnDestroy();
                NotificationManager.Remove(n => n.Owner == running);
                Phone.Print($"[service stopped] {type.Name}");
            });
            return wasRunning;
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context @base)
        {
            BaseContext = @base;
        }

        protected ContextWrapper()
        {
        }

        protected ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public Context BaseContext { get; }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x4000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionView = "android.intent.action.VIEW";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; private set; }
        public Net.Uri Data { get; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

        internal void ReplaceExtras(Intent other)
        {
            extras.Clear();
            foreach (var extra in other.extras) extras[extra.Key] = extra.Value;
        }

        // Intent.filterEquals: same action, data and class; extras don't count.
        internal bool FilterEquals(Intent other) => Action == other.Action && Data?.ToString() == other.Data?.ToString() && Component == other.Component;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        internal List<string> Actions { get; } = new List<string>();
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        // Delivers a broadcast: an intent naming a class goes to one receiver of that class (a registered one, else
        // a new one as the manifest declares it); an intent with only an action goes to every receiver registered for it.
        internal static void Send(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (Phone.Gate)
            {
                targets = Context.Receivers.Where(r => intent.Component != null ? r.Receiver.GetType() == intent.Component : r.Filter.Actions.Contains(intent.Action))
                    .Select(r => r.Receiver).ToList();
            }
            if (intent.Component != null)
            {
                targets = new List<BroadcastReceiver> { targets.FirstOrDefault() ?? (BroadcastReceiver)Activator.CreateInstance(intent.Component) };
            }
            foreach (var receiver in targets) receiver.OnReceive(Application.Context, intent);
        }
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Positive = -1
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(DialogButtonType which)
        {
            Which = which;
        }

        public DialogButtonType Which { get; }
    }
}

namespace Android.Content.PM
{
    public class ApplicationInfo : Java.Lang.Object
    {
        public string LoadLabel(PackageManager pm) => Phone.AppName;
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { PackageName = packageName, VersionName = Phone.VersionString, VersionCode = int.Parse(Phone.BuildString) };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName;
        public string VersionName;
        public int VersionCode;
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 128
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum ForegroundService
    {
        TypeLocation = 8
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}
