/*
 * Wraps Android's LocationManager for one-off fixes and for continuous monitoring. Both go through
 * InitializeLocationManager, which picks the best enabled fine-accuracy provider, registers a new
 * LocationListener on the main looper and stores it in _listener, or passes null to the callback
 * when no provider is usable. GetLocation puts the monitoring listener back into _listener
 * afterwards, so StopMonitoringLocation still removes that one, and it waits up to 10 seconds
 * before removing its own listener. GPS enable and disable reports update IsGpsEnabled and raise
 * LocationEnabledChanged.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Locations;
using AndroidX.AppCompat.App;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using SymeFen.Core.Interfaces;

namespace SymeFen.Core.Location.Droid
{
    /// <summary>
    /// Implementing the location service for Android using its LocationManager.
    /// </summary>
    public class LocationService : IGpsService
    {
        /// <summary>
        /// Fetched from the application context by whichever member needs it first.
        /// </summary>
        private LocationManager _locationManager = null;
        private LocationListener _listener;
        private Action<Coordinate> _locationCallback;
        private bool _isUpdatingLocation;
        /// <summary>
        /// Any speed above zero counts as driving.
        /// </summary>
        private const float DRIVING_THRESHOLD = 0f;

        /// <summary>
        /// Checks the GPS provider specifically rather than the best provider, and reports false if
        /// the query throws.
        /// </summary>
        public bool IsLocationEnabledOnPlatform
        {
            get
            {
                if (_locationManager == null)
                {
                    _locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
                }

                string locationProvider = LocationManager.GpsProvider;
                bool bEnabled = false;

                try
                {
                    bEnabled = _locationManager.IsProviderEnabled(locationProvider);
                }
                catch (System.Exception)
                {

                }

                return bEnabled;
            }
        }

        public bool IsDriving { get; private set; }

        public event EventHandler LocationEnabledChanged;

        /// <summary>
        /// Bridges Java listener calls to delegates. Enable and disable are forwarded only for the
        /// GPS provider, and status changes are ignored.
        /// </summary>
        private class LocationListener : Java.Lang.Object, ILocationListener
        {
            public Action<Android.Locations.Location> LocationChangedCallback { get; set; }
            public Action<bool> GpsEnabledChangedCallback { get; set; }

            public void OnLocationChanged(Android.Locations.Location location)
            {
                if (LocationChangedCallback != null)
                    LocationChangedCallback(location);
            }

            public void OnProviderDisabled(string provider)
            {
                if (provider == LocationManager.GpsProvider)
                {
                    if (GpsEnabledChangedCallback != null)
                        GpsEnabledChangedCallback(false);
                }
            }

            public void OnProviderEnabled(string provider)
            {
                if (provider == LocationManager.GpsProvider)
                {
                    if (GpsEnabledChangedCallback != null)
                        GpsEnabledChangedCallback(true);
                }
            }

            public void OnStatusChanged(string provider, Availability status, Bundle extras) { }
        }

        /// <summary>
        /// Resolves to the first fix, or to null after about 10 seconds without one. It also
        /// resolves to null when no provider is usable, because the callback then receives null and
        /// sets locationFound right away.
        /// </summary>
        public Task<Coordinate> GetLocation()
        {
            bool locationFound = false;
            Coordinate ret = null;
            var monitoringListener = _listener;

            InitializeLocationManager((Android.Locations.Location loc) =>
            {
                if (loc != null)
                    ret = new Coordinate() { Latitude = loc.Latitude, Longitude = loc.Longitude };

                locationFound = true;
            });
            // Kept so that the one-off listener, not the monitoring one, is removed when the wait
            // ends.
            var listener = _listener;
            _listener = monitoringListener;

            // The start tick is compared on each 200 ms poll. A poll 10.2 seconds after the start
            // gives 10.2 > 10 and ends the wait with ret still null.
            var stTimeoutTime = TimeSpan.FromTicks(DateTime.Now.Ticks);
            return Task.Run(async () =>
            {
                while (!locationFound)
                {
                    await Task.Delay(200);

                    DateTime now = DateTime.Now;
                    TimeSpan timeoutExp = TimeSpan.FromTicks(now.Ticks);
                    timeoutExp = timeoutExp.Subtract(stTimeoutTime);

                    if (timeoutExp.TotalSeconds > 10) // Hard coded to 10 seconds, deal with it.
                        break;
                }

                _locationManager.RemoveUpdates(listener);
                return ret;
            });
        }

        /// <summary>
        /// Returns true only when updates were actually requested; MonitorLocation stores that
        /// result as _isUpdatingLocation.
        /// </summary>
        private bool InitializeLocationManager(Action<Android.Locations.Location> callback)
        {
            if (_locationManager == null)
            {
                _locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            }

            Criteria criteria = new Criteria() { Accuracy = Accuracy.Fine, PowerRequirement = Power.Medium };
            _listener = new LocationListener() { LocationChangedCallback = callback, GpsEnabledChangedCallback = OnGpsEnabledChanged };
            // With enabledOnly true, only enabled providers are considered, and null means none
            // qualified.
            string bestProvider = _locationManager.GetBestProvider(criteria, true);

            if (bestProvider == null)
            {
               _listener.LocationChangedCallback(null);
               return false;
            }

            if (_locationManager.IsProviderEnabled(bestProvider))
            {
                // minTime 0 and minDistance 0 ask for every update the provider produces.
                // Callbacks arrive on the main looper whatever thread made the call.
                _locationManager.RequestLocationUpdates(bestProvider, 0, 0, _listener, Looper.MainLooper);
                return true;
            }
            else
            {
                _listener.LocationChangedCallback(null);
            }

            return false;
        }

        public void MonitorLocation(Action<Coordinate> locationUpdatedHandler)
        {
            _locationCallback = locationUpdatedHandler;
            // The snapshot goes straight into the field and raises no LocationEnabledChanged; only
            // later listener reports go through the IsGpsEnabled setter.
            _IsGpsEnabled = IsLocationEnabledOnPlatform;

            // A second call while monitoring only swaps _locationCallback, which the existing
            // listener's closure reads on each fix, so no second listener is registered.
            if (!_isUpdatingLocation)
            {
                _isUpdatingLocation = InitializeLocationManager((Android.Locations.Location location) =>
                {
                    // Receives null when no provider was usable.
                    if (location == null) // no provider could be had: updates were not requested
                        return;

                    this.IsDriving = location.Speed > DRIVING_THRESHOLD; // My loosely tested method for finding if the driver is driving seems. may want to refine with more tests.

                    if (_locationCallback != null)
                    {
                        // Heading -1 marks a missing bearing, since real bearings lie between 0
                        // and 360.
                        var coords = new Coordinate()
                        {
                            Latitude = location.Latitude,
                            Longitude = location.Longitude,
                            AccuracyMeters = location.Accuracy,
                            Altitude = location.Altitude,
                            Speed = location.Speed,
                            Heading = location.HasBearing ? location.Bearing : -1,
                        };

                        _locationCallback(coords);
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing unless monitoring is active. Clearing the callback also makes any late fix
        /// skip the Coordinate step.
        /// </summary>
        public void StopMonitoringLocation()
        {
            if (_isUpdatingLocation)
            {
                if (_locationManager != null && _listener != null)
                    _locationManager.RemoveUpdates(_listener);

                _locationCallback = null;
                _isUpdatingLocation = false;
            }
        }

        /// <summary>
        /// Asks through a non-cancelable dialog on MainActivity whether to turn location on. "Yes"
        /// opens settings through the SimpleIoc ISettingsLauncher, and "No" only closes the dialog.
        /// The dialog is shown on the main thread, posted there when needed.
        /// </summary>
        public void RequestLocationAccess()
        {
            AndroidX.AppCompat.App.AlertDialog.Builder alertDialog = new AndroidX.AppCompat.App.AlertDialog.Builder(RALLAREX.OBRORO.Forms.Droid.MainActivity.Instance)
                .SetTitle("Location Not Enabled")
                .SetMessage("The OBRORO app will not function with location services turned off. Do you want to turn location services on?")
                .SetCancelable(false)
                .SetPositiveButton("Yes", (b, e) => { SimpleIoc.Default.GetInstance<ISettingsLauncher>().OpenLocationSettings(); })
                .SetNegativeButton("No", (o, e) => { });

            if (Looper.MyLooper() == Looper.MainLooper)
            {
                alertDialog.Create().Show();
            }
            else
            {
                using (var handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() =>
                    {
                        alertDialog.Create().Show();
                    });
                }
            }
        }

        private void OnGpsEnabledChanged(bool enabled)
        {
            IsGpsEnabled = enabled;
        }

        private bool _IsGpsEnabled = false;
        /// <summary>
        /// The event fires only on a real change: setting true when the value is already true
        /// raises nothing.
        /// </summary>
        public bool IsGpsEnabled
        {
            get { return _IsGpsEnabled; }
            set
            {
                if (value != _IsGpsEnabled)
                {
                    _IsGpsEnabled = value;

                    if (LocationEnabledChanged != null)
                        LocationEnabledChanged(this, new EventArgs());
                }
            }
        }
    }
}
