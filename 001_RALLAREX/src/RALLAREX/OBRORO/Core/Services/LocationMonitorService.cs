using System;
using SymeFen.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Core.Interfaces;

namespace RALLAREX.OBRORO.Core.Services
{
    public class LocationMonitorService : ServiceBase
    {
        /// <summary>
        /// The IGpsService from MVVMLight SimpleIoc
        /// </summary>
        private IGpsService _GpsService => SimpleIoc.Default.GetInstance<IGpsService>();
        
        /// <summary>
        /// The IRBNavigationService from MVVMLight SimpleIoc
        /// </summary>
        private IRBNavigationService _NavService => SimpleIoc.Default.GetInstance<IRBNavigationService>();

        /// <summary>
        /// The DeviceInfo from MVVMLight SimpleIoc
        /// </summary>
        private SymeFen.DeviceInfo _DeviceInfo => SimpleIoc.Default.GetInstance<SymeFen.DeviceInfo>();

        private IGpsDialogService _GpsDialogService => SimpleIoc.Default.GetInstance<IGpsDialogService>();

        private bool _isMonitoringLocation = false;

        private SymeFen.Core.Coordinate _LastKnownCoordiante = null;

        /// <summary>
        /// Message handler when the location is changed with the GPS Service is monitoring
        /// </summary>
        /// <param name="loc">The gps coordinate</param>
        void LocationChangedHandler(SymeFen.Core.Coordinate loc)
        {
            // record the latest coordiante
            LastKnownCoordiante = loc;

            // Call geofencing stuff
            SimpleIoc.Default.GetInstance<IMDDGeofenceManager>().TrackLocationUpdate(loc.Latitude, loc.Longitude);
        }

        /// <summary>
        /// Shows or hides the GPS disabled dialog when location availability changes, unless on the root page.
        /// </summary>
        private void LocationEnabledChangedHandler(object o, EventArgs e)
        {
            SimpleIoc.Default.GetInstance<IDispatcher>().InvokeOnMainThread(() =>
            {
                if (!_NavService.IsOnRootPage)
                {
                    if (!_GpsService.IsLocationEnabledOnPlatform)
                    {
                        _GpsDialogService.ShowGpsDisabled();
                    }
                    else
                    {
                        _GpsDialogService.HideGpsDisabled();
                    }
                }
            });
        }

        /// <summary>
        /// References GpsService.IsLocationEnabledOnPlatform
        /// </summary>
        public bool IsLocationEnabled
        {
            get { return _GpsService.IsLocationEnabledOnPlatform; }
        }

        private object _syncRoot = new object();

        /// <summary>
        /// The last known location
        /// </summary>
        public SymeFen.Core.Coordinate LastKnownCoordiante
        {
            get
            {
                lock (_syncRoot)
                {
                    return _LastKnownCoordiante;
                }
            }
            private set
            {
                lock (_syncRoot)
                {
                    _LastKnownCoordiante = value;
                }
            }
        }

        public bool IsDriving
        {
            get
            {
                if (_GpsService == null)
                    return false;

                return _GpsService.IsDriving;
            }
        }

        /// <summary>
        /// Stops monitoring the location
        /// </summary>
        public void StopMonitoringService()
        {
            _GpsService.StopMonitoringLocation();
            _GpsService.LocationEnabledChanged -= LocationEnabledChangedHandler;

            _isMonitoringLocation = false;
        }

        /// <summary>
        /// Starts monitoring the location, or asks again for the updates that could not be had before
        /// </summary>
        public void StartMonitoringLocation()
        {
            if (!_isMonitoringLocation)
            {
                _GpsService.LocationEnabledChanged += LocationEnabledChangedHandler;

                _isMonitoringLocation = true;
            }

            _GpsService.MonitorLocation(LocationChangedHandler);
        }

        /// <summary>
        /// Requests location support
        /// </summary>
        public void RequestLocationSupport()
        {
            _GpsService.LocationEnabledChanged -= LocationEnabledChangedHandler;
            _isMonitoringLocation = false;
            _GpsService.RequestLocationAccess();
        }
    }
}
