/*
 * Defines the envelopes that wrap packets: each new RequestEnvelope takes the next packet ID from
 * the app settings and snapshots time, position and session values from the registered device
 * info, then can be turned into a list of header name/value pairs. Subclasses add fields such as
 * the ID of the packet being answered, and a hook lets them append extra headers after the
 * standard ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GalaSoft.MvvmLight.Ioc;
using SymeFen;
using SymeFen.Core;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public abstract class EnvelopeBase
    {
        public int PacketID { get; set; }

        protected EnvelopeBase()
        {
        }
    }

    public class AckRequestEnvelope : RequestEnvelope
    {
        public int IRTPacketID { get; set; }
    }

    public class RequestEnvelope : EnvelopeBase
    {
        public RequestEnvelope()
        {
            var appSettingsManager = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();

			// Pre-increments the stored counter and keeps the new value, so each envelope built
			// uses up one ID; if CurrentPacketId is 41, this envelope gets 42 and the counter
			// stays at 42.
			PacketID = ++appSettingsManager.CurrentPacketId;

            TickCount = RallarexDeviceInfo.CalculatedTickCount;
            LocalTimeUTC = DateTime.UtcNow;

            // Values are copied once here; later GPS or token changes only reach envelopes created
            // afterwards.
            var deviceInfo = (RallarexDeviceInfo)SimpleIoc.Default.GetInstance<DeviceInfo>();
            Latitude = deviceInfo.Latitude;
            Longitude = deviceInfo.Longitude;
            GPSLock = deviceInfo.GpsLock;
            GPSAccuracyMeters = deviceInfo.GpsAccuracyMeters;
            AdmissionToken = deviceInfo.AdmissionToken;
            ContextCode = deviceInfo.ContextCode;
            Heading = deviceInfo.Heading;
        }

        public DateTime LocalTimeUTC { get; set; }
        public long TickCount { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool GPSLock { get; set; }
        public double GPSAccuracyMeters { get; set; }
        public string AdmissionToken { get; set; }
        public string ContextCode { get; set; }
        public int RetryCount { get; set; }
        public double Heading { get; set; }

        /// <summary>
        /// Numbers use the invariant culture, so a latitude of 47.25 is sent as "47.25" even where
        /// the local decimal separator is a comma; null tokens become empty strings, and PacketID
        /// and RetryCount are not sent as headers.
        /// </summary>
        public static implicit operator List<KeyValuePair<string, string>>(RequestEnvelope e)
        {
            var headers = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("LocalTimeUTC", e.LocalTimeUTC.ToString("o")),
                new KeyValuePair<string, string>("TickCount", e.TickCount.ToString()),
                new KeyValuePair<string, string>("Latitude", e.Latitude.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("Longitude", e.Longitude.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("GPSLock", e.GPSLock.ToString()),
                new KeyValuePair<string, string>("GPSAccuracyMeters", e.GPSAccuracyMeters.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("AdmissionToken", e.AdmissionToken == null ? "" : e.AdmissionToken.ToString()),
                new KeyValuePair<string, string>("ContextCode", e.ContextCode == null ? "" : e.ContextCode.ToString()),
                new KeyValuePair<string, string>("Heading", e.Heading.ToString(CultureInfo.InvariantCulture))
            };

            e.AddHeadersToRequestInternal(headers);

            return headers;
        }

        /// <summary>
        /// Runs after the standard headers are in the list, so overrides append to it rather than
        /// replace it.
        /// </summary>
        internal virtual void AddHeadersToRequestInternal(List<KeyValuePair<string, string>> headers)
        {
        }
    }

    public class ResponseEnvelope : EnvelopeBase
    {
        public int IRTPacketID { get; set; }
    }
}
