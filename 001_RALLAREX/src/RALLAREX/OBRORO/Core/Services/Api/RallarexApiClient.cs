/*
 * Extends the base ApiClient with a per-instance list of custom headers and stamps each outgoing
 * request with those headers plus device and session values read from the registered DeviceInfo.
 * The list holds at most one entry per key, because adding a header with an existing key replaces
 * its value in place. AddCustomHeadersToRequest writes the stored headers first, then the device
 * fields under fixed header names, and calls the base version last. The list persists across
 * requests, so headers added for one call stay for later ones.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;

namespace RALLAREX.OBRORO.Core.Services.Api
{
    using RALLAREX.OBRORO.Core.Interfaces;
    using RALLAREX.OBRORO.Core.Models;
    using GalaSoft.MvvmLight.Ioc;
    using SymeFen;
    using SymeFen.Core;

    internal class RallarexApiClient : ApiClient
    {
        /// <summary>
        /// Fixed header names under which the device and session fields are written on every
        /// request.
        /// </summary>
        private class RequestHeaders
        {
            public const string LATITUDE_KEY = "Latitude";
            public const string LONGITUDE_KEY = "Longitude";
            public const string GPS_LOCK_KEY = "GPSLock";
            public const string GPS_ACCURACY_METER_KEY = "GPSAccuracyMeters";
            public const string TICK_COUNT_KEY = "TickCount";
            public const string LOCAL_TIME_UTC_KEY = "LocalTimeUTC";
            public const string HOST_NAME_KEY = "HostName";
            public const string MODULE_KEY = "Module";
            public const string SESSION_KEY = "SessionKey";
            public const string USER_KEY = "User";
            public const string ADMISSION_TOKEN = "AdmissionToken";
            public const string CONTEXT_CODE = "ContextCode";
        }

        public RallarexApiClient()
        {
            // Starts empty so that AddCustomHeader and AddCustomHeadersToRequest can use it
            // straight away.
            CustomHeaders = new List<KeyValuePair<string, string>>();
        }

        public void AddCustomHeaders(List<KeyValuePair<string, string>> customHeaders)
        {
            // Each header goes through AddCustomHeader, so a key already in the list is replaced
            // instead of added twice.
            foreach (var header in customHeaders)
            {
                AddCustomHeader(header);
            }
        }

        public void AddCustomHeader(KeyValuePair<string, string> header)
        {
            // Keys are compared with ordinal, case-sensitive equality. Adding ("PacketID", "5")
            // and then ("PacketID", "6") leaves one entry with value "6", but "packetid" would
            // become a second entry.
            var index = CustomHeaders.FindIndex(i => i.Key == header.Key);
            if (index == -1)
            {
                CustomHeaders.Add(header);
            }
            else
            {
                CustomHeaders[index] = header;
            }
        }

        internal List<KeyValuePair<string, string>> CustomHeaders { get; set; }

        internal override void AddCustomHeadersToRequest(HttpRequestMessage request)
        {
            // The loop walks a copy, so changes to CustomHeaders during it do not invalidate the
            // enumerator.
            foreach (var header in CustomHeaders.ToList()) 
            {
                request.Headers.AddOrUpdate(header.Key, header.Value);
            }

            // The cast throws InvalidCastException if the registered DeviceInfo is not a
            // RallarexDeviceInfo.
            var info = (RallarexDeviceInfo)SimpleIoc.Default.GetInstance<DeviceInfo>();
            // The invariant culture keeps a decimal point regardless of device locale, so 51.5 is
            // sent as "51.5" and not "51,5".
            request.Headers.AddOrUpdate(RequestHeaders.LATITUDE_KEY, info.Latitude.ToString(CultureInfo.InvariantCulture));
            request.Headers.AddOrUpdate(RequestHeaders.LONGITUDE_KEY, info.Longitude.ToString(CultureInfo.InvariantCulture));
            request.Headers.AddOrUpdate(RequestHeaders.GPS_LOCK_KEY, info.GpsLock.ToString());
            request.Headers.AddOrUpdate(RequestHeaders.GPS_ACCURACY_METER_KEY, info.GpsAccuracyMeters.ToString(CultureInfo.InvariantCulture));
            request.Headers.AddOrUpdate(RequestHeaders.TICK_COUNT_KEY, info.TickCount.ToString());
            request.Headers.AddOrUpdate(RequestHeaders.LOCAL_TIME_UTC_KEY, info.LocalTimeUtc);
            request.Headers.AddOrUpdate(RequestHeaders.HOST_NAME_KEY, info.HostName);
            request.Headers.AddOrUpdate(RequestHeaders.MODULE_KEY, info.Module);
            request.Headers.AddOrUpdate(RequestHeaders.SESSION_KEY, info.SessionKey);
            request.Headers.AddOrUpdate(RequestHeaders.USER_KEY, info.User);
            request.Headers.AddOrUpdate(RequestHeaders.ADMISSION_TOKEN, info.AdmissionToken);
            request.Headers.AddOrUpdate(RequestHeaders.CONTEXT_CODE, info.ContextCode);
            
            // The base runs after the custom and device headers, so whatever it adds comes last.
            base.AddCustomHeadersToRequest(request);
        }
    }
}
