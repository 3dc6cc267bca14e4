/*
 * Builds a snapshot of device identity, session, stored credentials and the last GPS fix to send
 * along with outgoing packets. Instances come only from the implicit conversion from
 * SymeFen.DeviceInfo. The conversion reads its values from the device info, settings manager and
 * location monitor registered in SimpleIoc's default container, so all three must be registered
 * before any conversion. Coordinates are stored as microdegrees, and the tick count as
 * milliseconds since a stored first tick.
 */
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Platform;
using RALLAREX.OBRORO.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using SymeFen.Core;
using SymeFen.Core.Logging;
using System;

namespace RALLAREX.OBRORO.Core.Models
{
    public class RallarexDeviceInfo
    {
        /// <summary>
        /// Private so every instance is filled by the conversion below.
        /// </summary>
        private RallarexDeviceInfo()
        {

        }

        /// <summary>
        /// Holds whole microdegrees despite the double type, so 45.5 degrees is stored as 45500000.
        /// </summary>
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double Heading { get; set; }
        public bool GpsLock { get; private set; }
        public int GpsAccuracyMeters { get; private set; }
        public long TickCount { get; private set; }
        public string LocalTimeUtc { get; private set; }
        public string HostName { get; private set; }
        public string Module { get; private set; }
        public string SessionKey { get; private set; }
        public string User { get; private set; }
        public string AdmissionToken { get; private set; }
        public string ContextCode { get; private set; }
        public string AppVersion { get; set; }
        public string Carrier { get; set; }
        public string IMEI { get; set; }
        public string Platform { get; set; }
        public string OSVersion { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }




        public static implicit operator RallarexDeviceInfo(SymeFen.DeviceInfo deviceInfo)
        {
            RallarexDeviceInfo result = new RallarexDeviceInfo();
            SymeFen.DeviceInfo devInfo = SimpleIoc.Default.GetInstance<SymeFen.DeviceInfo>();
            RallarexAppSettingsManager settingsMgr = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
            result.AdmissionToken = settingsMgr.AdmissionToken;
            result.ContextCode = settingsMgr.ContextCode;

            Coordinate lastKnownCoordiante = SimpleIoc.Default.GetInstance<LocationMonitorService>().LastKnownCoordiante;
            // With no fix yet, coordinates and accuracy are zero, GpsLock is false and the heading
            // is set to -1.
            if (lastKnownCoordiante == null)
            {
                result.GpsAccuracyMeters = 0;
                result.GpsLock = false;
                result.Latitude = 0;
                result.Longitude = 0;
                result.Heading = -1;
            }
            else
            {
                result.GpsAccuracyMeters = (int)lastKnownCoordiante.AccuracyMeters;
                result.GpsLock = true;
                //Latitude is sent in microdegrees
                result.Latitude = (int)(lastKnownCoordiante.Latitude * 1000000);
                result.Longitude = (int)(lastKnownCoordiante.Longitude * 1000000);
                result.Heading = lastKnownCoordiante.Heading;
            }
            // The same device unique id fills HostName, User and IMEI.
            result.HostName = devInfo.DeviceUniqueId;
            result.User = devInfo.DeviceUniqueId;
            // The "o" format gives round-trip ISO 8601 text that carries the UTC marker.
            result.LocalTimeUtc = DateTime.UtcNow.ToString("o");
            result.Module = "5";
            result.SessionKey = LogManager.SessionId.ToString();
            result.TickCount = CalculatedTickCount;
            result.AppVersion = devInfo.ApplicationVersion;
            result.Carrier = devInfo.DeviceMobileOperator;
            result.IMEI = devInfo.DeviceUniqueId;
            result.Platform = devInfo.OS;
            result.OSVersion = devInfo.OSVersion;
            result.Make = devInfo.DeviceManufacturer;
            result.Model = devInfo.DeviceModel;

            return result;
        }

        public static long CalculatedTickCount
        {
            get
            {
                long firstTickCount = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>().FirstTickCount;
                // A stored first tick of zero yields 0. Otherwise the elapsed 100-nanosecond ticks
                // are divided by 10000 to give milliseconds, so a difference of 25000000 ticks
                // yields 2500.
                return (firstTickCount == 0 ? firstTickCount : DateTime.UtcNow.Ticks - firstTickCount) / 10000;
            }
        }
    }
}
