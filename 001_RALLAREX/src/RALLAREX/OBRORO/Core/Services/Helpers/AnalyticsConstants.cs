/*
 * Key names for analytics and log metadata, kept as constants so each key is spelled in one place.
 * The casing of the string values differs: most are PascalCase, but PAGE_NAME is "pageName" and
 * CHECKPOINT_NAME is "name". For that reason keys should be taken from these constants and not
 * retyped from the field names.
 */
namespace RALLAREX.OBRORO.Core.Services.Helpers
{
    public static class AnalyticsConstants
    {
        /// <summary>
        /// These keys describe a packet; the ones below cover trip, device, retry, timing, location
        /// and geofence context.
        /// </summary>
        public const string PACKET_TYPE = "PacketType";
        public const string PACKET_ID = "PacketID";
        public const string PROCESSED = "IsProcessed";

        public const string PASSENGER_TRIP_ID = "PassengerTripID";
        public const string VEHICLE_TRIP_ID = "VehicleTripID";
        public const string DEVICE_ID = "DeviceId";
        public const string DRIVER_ID = "DriverId";
        public const string OBRORO_CODE = "ObroroCode";
        public const string RETRY_COUNT = "RetryCount";
        public const string MESSAGE_TYPE = "MessageType";
        public const string EXCEPTION_MESSAGE = "ExceptionMessage";
        public const string DEVICE_LOCAL_RETRY_COUNT = "DeviceLocalRetryCount";
        public const string PAGE_NAME = "pageName";
        public const string CUSTOM_MESSAGE = "CustomMessage";
        public const string CHECKPOINT_NAME = "name";
        public const string API_TIMING = "Timing";
        public const string IS_URL_FROM_SERVER = "IsUrlFromServer";
        public const string URL = "Url";
        public const string LOCATION = "Location";
        public const string VEHICLE_TRIP_STOP_ID = "VehicleTripStopID";
        public const string GEOFENCE_EVENT_PROVIDER = "GeofenceEventProvider";
        public const string USER_REJECTED_LOCATION_PERMISSIONS = "UserRejectedLocationPermissions";
        public const string REASON = "Reason";
        public const string WAIT_TIME_IN_MS = "WaitTimeInMs";
        public const string DATETIME_UTC = "DateTimeUtc";
        public const string CURRENT_DRIVER_STATE = "CurrentDriverState";
        public const string NEW_DRIVER_STATE = "NewDriverState";
        public const string LATITUDE = "Latitude";
        public const string LONGITUDE = "Longitude";
        /// <summary>
        /// The value is in feet, matching the radiusInFeet parameter of StartMonitoringGeofences.
        /// </summary>
        public const string RADIUS_IN_FEET = "RadiusInFeet";
        public const string GEOFENCE_ACCESS_STATE = "GeofenceAccessState";
    }
}
