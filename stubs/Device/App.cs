// Stands in for Android.App: Application, Activity, Service, the manifest attributes, NotificationManager (the phone's
// notification shade), Notification, PendingIntent and AlarmManager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application()
        {
            Context = this;
        }

        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
            Context = this;
        }

        public static Context Context { get; private set; }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextWrapper
    {
        bool started, resumed;

        public Activity()
        {
            if (Application.Context == null) new Application();
            Current = this;
        }

        public static Activity Current { get; private set; }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart()
        {
            started = true;
            OnStart();
        }

        public void PerformResume()
        {
            resumed = true;
            OnResume();
        }

        public void PerformPause()
        {
            resumed = false;
            OnPause();
        }

        public void PerformStop()
        {
            started = false;
            OnStop();
        }

        public void PerformRestart() => OnRestart();

        public void PerformDestroy()
        {
            if (Current == this) Current = null;
            OnDestroy();
        }

        public virtual void OnBackPressed()
        {
            if (Phone.BackPressedHandler != null) Phone.BackPressedHandler();
            else Finish();
        }

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            if (resumed) PerformPause();
            if (started) PerformStop();
            PerformDestroy();
        }

        // No activity is ever started for a result here, so there is none to finish.
        public virtual void FinishActivity(int requestCode)
        {
        }
    }

    public abstract class Service : ContextWrapper
    {
        internal int LastStartId;

        protected Service() : base(Application.Context)
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification) => NotificationManager.Show(id, notification, this);
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public int Priority { get; set; }
    }

    public class Notification : Java.Lang.Object, IParcelable
    {
        internal string ChannelId, Title, Text;
        internal bool Ongoing, AutoCancel;
        internal PendingIntent ContentIntent;
    }

    public enum NotificationImportance
    {
        Low = 2,
        High = 4
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    // The phone's notification shade, shared by every context. A service's foreground notification stays until
    // the service stops (CancelAll leaves it, as on a phone).
    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        internal NotificationManager()
        {
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Phone.Gate) channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification) => Show(id, notification, null);

        public void CancelAll()
        {
            if (Remove(n => n.Owner == null)) Phone.Print("[notifications cleared]");
        }

        internal static void Show(int id, Notification notification, Service owner)
        {
            var line = $"[notification {id}] {notification.Title}: {notification.Text}";
            lock (Phone.Gate)
            {
                var i = Phone.Shown.FindIndex(n => n.Id == id);
                if (i < 0) Phone.Shown.Add((id, line, owner));
                else Phone.Shown[i] = (id, line, owner ?? Phone.Shown[i].Owner);
            }
            Phone.Print(line);
        }

        internal static bool Remove(Predicate<(int Id, string Line, Service Owner)> match)
        {
            lock (Phone.Gate) return Phone.Shown.RemoveAll(match) > 0;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> Existing = new List<PendingIntent>();

        readonly bool broadcast;
        readonly int requestCode;
        internal readonly Intent Intent;
        internal int Alarm;

        PendingIntent(bool broadcast, int requestCode, Intent intent)
        {
            this.broadcast = broadcast;
            this.requestCode = requestCode;
            Intent = intent;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        // An equal request (same kind, request code and filter-equal intent) gives back the same PendingIntent;
        // UpdateCurrent puts the new extras into it.
        static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Phone.Gate)
            {
                var existing = Existing.FirstOrDefault(p => p.broadcast == broadcast && p.requestCode == requestCode && p.Intent.FilterEquals(intent));
                if (existing == null) Existing.Add(existing = new PendingIntent(broadcast, requestCode, intent));
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent)) existing.Intent.ReplaceExtras(intent);
                return existing;
            }
        }

        internal void Send()
        {
            if (broadcast) BroadcastReceiver.Send(Intent);
            else Context.Show(Intent);
        }
    }

    public enum AlarmType
    {
        ElapsedRealtimeWakeup = 2
    }

    // Alarms run on the main looper; setting one for a PendingIntent replaces the one it had.
    public class AlarmManager : Java.Lang.Object
    {
        internal AlarmManager()
        {
        }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var alarm = ++operation.Alarm;
            Phone.Post(() =>
            {
                if (alarm == operation.Alarm) operation.Send();
            }, triggerAtMillis - SystemClock.ElapsedRealtime());
        }
    }
}
