// Stands in for the phone's device services in Android.Locations (the gps provider fed by the Host's fixes),
// Android.Media (ringer, MediaPlayer timed by the WAV's header, RingtoneManager), Android.Telephony, Android.Util,
// Android.Views, Android.Widget (Toast) and Android.Graphics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1
    }

    public enum Power
    {
        Medium = 2
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        internal Location(double latitude, double longitude, float speed)
        {
            Latitude = latitude;
            Longitude = longitude;
            Speed = speed;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public float Speed { get; }
        public float Accuracy => 0;
        public double Altitude => 0;
        public bool HasBearing => false;
        public float Bearing => 0;
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    // The phone has the gps provider (on or off as the Host sets it) and the passive one, which is always enabled
    // and hears the fixes gps makes.
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string PassiveProvider = "passive";

        static readonly List<(ILocationListener Listener, Handler Handler)> Listeners = new List<(ILocationListener, Handler)>();

        internal LocationManager()
        {
        }

        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            if (!Phone.LocationPermissionGranted) return null;
            return !enabledOnly || Phone.GpsOn ? GpsProvider : PassiveProvider;
        }

        public bool IsProviderEnabled(string provider) => provider == PassiveProvider || provider == GpsProvider && Phone.GpsOn;

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener, Looper looper)
        {
            lock (Phone.Gate)
            {
                Listeners.RemoveAll(l => l.Listener == listener);
                Listeners.Add((listener, new Handler(looper)));
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (Phone.Gate) Listeners.RemoveAll(l => l.Listener == listener);
        }

        static void Each(Action<ILocationListener> call)
        {
            lock (Phone.Gate)
            {
                foreach (var (listener, handler) in Listeners)
                {
                    handler.Post(() =>
                    {
                        bool stillListening;
                        lock (Phone.Gate) stillListening = Listeners.Any(l => l.Listener == listener);
                        if (stillListening) call(listener);
                    });
                }
            }
        }

        internal static void Deliver(Location location) => Each(l => l.OnLocationChanged(location));

        internal static void ProviderChanged(bool enabled) => Each(l =>
        {
            if (enabled) l.OnProviderEnabled(GpsProvider);
            else l.OnProviderDisabled(GpsProvider);
        });
    }
}

namespace Android.Media
{
    public enum RingerMode
    {
        Silent = 0,
        Vibrate = 1,
        Normal = 2
    }

    public class AudioManager : Java.Lang.Object
    {
        internal AudioManager()
        {
        }

        public RingerMode RingerMode { get; set; } = RingerMode.Normal;
    }

    public enum RingtoneType
    {
        Notification = 2
    }

    public static class RingtoneManager
    {
        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public class MediaPlayer : Java.Lang.Object
    {
        // The phone's own notification tone has no file to read; it lasts this long.
        const long RingtoneMillis = 1000;

        string source;
        long lengthMillis;
        int playing;

        public event EventHandler Completion;

        public bool IsPlaying { get; private set; }

        public static MediaPlayer Create(Context context, Net.Uri uri) => new MediaPlayer { source = uri.ToString(), lengthMillis = RingtoneMillis };

        public void SetDataSource(string path)
        {
            if (!File.Exists(path)) throw new IOException($"setDataSource failed: {path}");
            source = path;
        }

        // Reads the WAV header: the length is the data chunk's size over the format's bytes per second.
        public void Prepare()
        {
            using (var reader = new BinaryReader(File.OpenRead(source)))
            {
                if (new string(reader.ReadChars(4)) != "RIFF") throw new IOException($"Prepare failed: {source} is no WAV file");
                reader.ReadBytes(8);
                var byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    var id = new string(reader.ReadChars(4));
                    var size = reader.ReadInt32();
                    var next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        reader.ReadBytes(8);
                        byteRate = reader.ReadInt32();
                    }
                    else if (id == "data" && byteRate > 0)
                    {
                        lengthMillis = size * 1000L / byteRate;
                        return;
                    }
                    reader.BaseStream.Position = next;
                }
                throw new IOException($"Prepare failed: {source} has no sound data");
            }
        }

        public void Start()
        {
            Phone.Print($"[sound] {(File.Exists(source) ? Path.GetFileName(source) : source)}");
            IsPlaying = true;
            var play = ++playing;
            Phone.Post(() =>
            {
                if (play != playing) return;
                IsPlaying = false;
                Completion?.Invoke(this, EventArgs.Empty);
            }, lengthMillis);
        }

        public void Stop()
        {
            playing++;
            IsPlaying = false;
        }

        public void Reset()
        {
            Stop();
            source = null;
        }

        public void Release() => Reset();
    }
}

namespace Android.Telephony
{
    // The phone has no SIM card, so it names no network operator.
    public class TelephonyManager : Java.Lang.Object
    {
        internal TelephonyManager()
        {
        }

        public string NetworkOperatorName => "";
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels = 1080;
        public int HeightPixels = 2340;
        public float Density = 2.75f;
    }
}

namespace Android.Views
{
    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Phone.Print($"[toast] {text}");
    }
}

namespace Android.Graphics
{
    // Named by a using in the app; nothing from it is drawn here.
    internal static class Namespace
    {
    }
}
