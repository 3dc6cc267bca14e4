using System;

namespace SymeFen.Core.Interfaces
{
    /// <summary>
    /// Coordinate format is  Latitude/Longitude/Altitude/Direction/Speed/Time/UTC Time using very specific precision
    /// Lat:62.330704 Long:-150.02076 Alt:0 Dir:15 Speed:0 Time: 2017-08-30T23 UTC:1504134883775
    /// </summary>
    public interface IGpsService
    {
        void MonitorLocation(Action<Coordinate> locationUpdatedHandler);

        void StopMonitoringLocation();

        bool IsLocationEnabledOnPlatform { get; }

        bool IsDriving { get; }

        void RequestLocationAccess();

        event EventHandler LocationEnabledChanged;
    }
}
