/*
 * Holds the JSON payload types exchanged with the server: request bodies derive from RequestBody
 * and turn themselves into JSON through Newtonsoft, while response bodies derive from ResponseBody
 * and only carry data. Enum properties marked with StringEnumConverter are written and read by
 * member name rather than by number, so renaming an enum member changes the wire format. Most
 * response bodies report an AssignedTripCount alongside their own result fields. The admission
 * request body fills itself from the device info registered in the SimpleIoc container, so that
 * registration must exist before the body is built.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public abstract class BodyBase
    {
        protected BodyBase()
        {
        }
    }

    public class AckRequestBody : RequestBody
    {
        /// <summary>
        /// Accepted or Rejected
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public AckRequestResponseType Response { get; set; }
    }

    /// <summary>
    /// Sent with the admission check; its constructor copies device and app details so a new
    /// instance is ready to send without further setup.
    /// </summary>
    public class AdmissionControlRequestBody : RequestBody
    {
        public AdmissionControlRequestBody()
        {
            // The registered DeviceInfo must be a RallarexDeviceInfo, or this cast throws
            // InvalidCastException; the values are copied once here and are not refreshed if the
            // device info changes later.
            var deviceInfo = (RallarexDeviceInfo)GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<SymeFen.DeviceInfo>();
            AppVersion = deviceInfo.AppVersion;
            Carrier = deviceInfo.Carrier;
            IMEI = deviceInfo.IMEI;
            Platform = deviceInfo.Platform;
            OSVersion = deviceInfo.OSVersion;
            Make = deviceInfo.Make;
            Model = deviceInfo.Model;
        }

        public string AppVersion { get; set; }
        public string Carrier { get; set; }
        public string IMEI { get; set; }
        public string Platform { get; set; }
        public string OSVersion { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null and serializes as null unless a caller
        /// assigns it.
        /// </summary>
        public string Serial { get; set; }
    }

    public class CalloutRequestBody : RequestBody
    {
        public int PassengerTripStopID { get; set; }
    }

    public class ErrorReportBody : RequestBody
    {
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
        public string StackTrace { get; set; }
        public string ScreenName { get; set; }
        public string HostName { get; set; }
        public string ExceptionCode { get; set; }

        /// <summary>
        /// Serialized by member name like the other enum fields, so the JSON holds the state's name
        /// rather than its integer value.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public StateChangeType OBROROState { get; set; }
    }

    public class IncomingCallOfferResponseBody : RequestBody
    {
        /// <summary>
        /// OfferAccepted or OfferDeclined or OfferCanceled
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public CallOfferResponseType Response { get; set; }
        public int VehicleTripID { get; set; }
    }

    /// <summary>
    /// Has no fields of its own, so it serializes as an empty JSON object.
    /// </summary>
    public class IncomingPacketBody : RequestBody
    {
    }

    public class MessageToDispatchBody : RequestBody
    {
        /// <summary>
        /// General or Trip
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MessageToDispatchType MessageType { get; set; }
        public string Message { get; set; }
    }

    public class NoLoadRequestBody : RequestBody
    {
        public int PassengerTripStopID { get; set; }
    }

    public class PassengerTripStopEventBody : RequestBody
    {
        public PassengerTripStopEventBody()
        {
            // Starts with an empty list so callers can add fields directly and the body serializes
            // as [] instead of null.
            ClientCustomFields = new System.Collections.Generic.List<ClientCustomField>();
        }

        public int PassengerTripStopID { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public PassengerTripStopEvent Event { get; set; }
        public System.Collections.Generic.List<ClientCustomField> ClientCustomFields { get; set; }
    }

    /// <summary>
    /// Base for every outgoing body; serialization uses the runtime type, so fields declared in
    /// derived bodies are included in the JSON.
    /// </summary>
    public abstract class RequestBody : BodyBase
    {
        /// <summary>
        /// Virtual so a body can change its wire form; ToString and every other caller of this
        /// method then get the overridden output.
        /// </summary>
        internal virtual string SerializeToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns the JSON text, so logging or formatting a body as a string shows its full
        /// payload.
        /// </summary>
        public override string ToString()
        {
            return SerializeToString();
        }

        protected RequestBody() { }
    }


    public class SigninRequestBody : RequestBody
    {
        public string DriverCode { get; set; }
        public string PIN { get; set; }
    }

    public class StateChangeRequestBody : RequestBody
    {
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public StateChangeType CurrentState { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public StateChangeType NewState { get; set; }
    }

    public class VehicleTripStopEventBody : RequestBody
    {
        public int VehicleTripStopID { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VehichleTripStopEvent Event { get; set; }
    }


    /// <summary>
    /// Answer to the admission check; Response is read from a status name, so a name that is not an
    /// AdmissionControlStatus member fails deserialization.
    /// </summary>
    public class AdmissionControlResponseBody : ResponseBody
    {
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public AdmissionControlStatus Response { get; set; }
        public string AdmissionToken { get; set; }
        public string OBROROCode { get; set; }
        public string URI { get; set; }
        public string EncryptionKey { get; set; }
        /// <summary>
        /// A length in hours held as a double, so fractions of an hour are allowed, e.g. 0.5 for
        /// thirty minutes.
        /// </summary>
        public double SecSessionMaxLengthHours { get; set; }
    }

    public class ChangePinResponseBody : ResponseBody
    {
        public string Response { get; set; }
        public string FailReason { get; set; }
        public string AssignedTripCount { get; set; }
    }

    public class IncomingCallInformationBody : ResponseBody
    {
        public int AssignedTripCount { get; set; }
        public string RouteName { get; set; }
        public int AutoArriveRadiusFeet { get; set; }
		public VehicleTrip VehicleTrip { get; set; }
	}

    /// <summary>
    /// Call offer from the server; TripDetails is derived from Description and kept out of the
    /// JSON.
    /// </summary>
    public class IncomingCallOfferBody : ResponseBody
    {
        private string _Description;
        private TripDetails _TripDetails;

        public int AssignedTripCount { get; set; }
        public string ClientTerms { get; set; }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        public string RouteName { get; set; }
        public bool HidePDPricingFlag { get; set; }
        public System.Collections.Generic.List<Common.Rider> Riders { get; set; }
        public int VehicleTripID { get; set; }

        /// <summary>
        /// Built on first read from the Description held at that moment and then cached; setting
        /// Description afterwards leaves the cached TripDetails unchanged.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore()]
        public TripDetails TripDetails
        {
            get
            {
                return _TripDetails ?? (_TripDetails = new TripDetails(_Description));
            }
        }

		public SymeFen.Core.Coordinate Coordinates { get; set; }
	}

    public class IncomingCalloutBody : ResponseBody
    {
        public int AssignedTripCount { get; set; }
        public int PassengerTripStopId { get; set; }
        public string Response { get; set; }
    }

    public class IncomingMessageToDriverBody : ResponseBody
    {
        public string Message { get; set; }
        public bool AcknowledgementRequired { get; set; }
        public int AssignedTripCount { get; set; }
        public System.DateTime MsgBookedTimeUTC { get; set; }
    }

    public class IncomingNoLoadBody : ResponseBody
    {
        public int AssignedTripCount { get; set; }
        public int PassengerTripStopId { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public NoLoadResponseType Response { get; set; }
    }

    /// <summary>
    /// Base for incoming bodies; it has no members and only groups the response types.
    /// </summary>
    public abstract class ResponseBody : BodyBase
    {
        protected ResponseBody()
        {
        }
    }

    public class SigninResponseBody : ResponseBody
    {
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SigninStatus Response { get; set; }
        public string ContextCode { get; set; }
        public int AssignedTripCount { get; set; }
    }

    public class StateChangeResponseBody : ResponseBody
    {
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public StateChangeType NewState { get; set; }
        public bool Force { get; set; }
        public string AdditionalInformation { get; set; }
        public int AssignedTripCount { get; set; }
    }
}
