using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SymeFen.Core;
using System;

namespace RALLAREX.OBRORO.Core
{
    public class RallarexAppSettingsManager : AppSettingsManager
    {
        #region Constants

        const string DATABASE_LAST_MAINTENENCE = "DatabaseLastMaintainedDate";
        const string CURRENT_PACKET_ID_KEY = "CurrentPacketId";
        const string FIRST_TICK_COUNT_KEY = "FirstTickCount";
        const string ADMISSION_TOKEN_KEY = "AdmissionToken";
        const string CONTEXT_CODE_KEY = "ContextCode";
        const string ASSIGNED_TRIP_COUNT_KEY = "AssignedTripCount";
        const string LAST_COMPLETED_VEHICLE_RUN_ID = "LastCompletedVehicleRunId";
        const string CURRENT_VEHICLE_RUN_ID = "CurrentVehicleRunId";
        const string LAST_COVID_CHECK = "LastCovidCheck";
        const string CURRENT_DRIVER_ID_KEY = "CurrentDriverID";
        const string OBRORO_CODE_KEY = "CurrentOBROROCode";
        const string OBRORO_STATE_KEY = "ObroroState";
        const string OBRORO_STATE_START_KEY = "ObroroStateStartUtc";
        const string DISPTACH_HOLD_FLAG_KEY = "DispatchHoldFlag";
        const string INELIGIBLE_FLAG_KEY = "IneligibleFlag";
        const string MIN_PIN_LENGTH = "MinPinLength";
        const string CHECK_FOR_MESSAGE_TIME_OUT_KEY = "CheckForMessageTimeOutSeconds";
        const string POST_PACKET_TIMEOUT_KEY = "PostPacketTimeoutSeconds";
        const string POST_PACKET_RETRY_COUNT_BEFORE_LOCK_KEY = "PostPacketRetryCountBeforeUILock";
        const string PACKET_VALIDATION_LEVEL_KEY = "PacketValidationLevel";
        const string VEHICLE_TRIP_INFORMATION_KEY = "VehicleTripInformation";
        const string BREAK_DURATION_MINUTES_KEY = "BreakDurationMinutes";
        const string FORBIDDEN_RESPONSE_FROM_SERVER_RETRY_COUNT_KEY = "ForbiddenResponseFromServerRetryCount";
        const string POST_PACKET_MANAGER_SLEEP_SECONDS = "PostPacketManagerSleepSeconds";
        const string CALL_OFFER_TIMEOUT_SECONDS = "CallOfferTimeOutSeconds";

        #endregion

        /// <summary>
        /// Create a new instance of AppSettingsManager
        /// </summary>
        /// <param name="settingsPath">The path to the JSON settings file</param>
        /// <param name="setDefaultValuesCallback">Callback to set default values when the file is missing/corrupt</param>
        public RallarexAppSettingsManager(string settingsPath, Action<AppSettingsManager> setDefaultValuesCallback)
            : base(settingsPath, setDefaultValuesCallback)
        {

        }

        internal override void LoadSerializedSettings()
        {
            base.LoadSerializedSettings();

            using (var stream = FileStore.OpenRead(SettingsPath))
            using (var jsonReader = new System.IO.StreamReader(stream))
            {
                var jo = JsonConvert.DeserializeObject<JObject>(jsonReader.ReadToEnd());
                Items.Add(CURRENT_PACKET_ID_KEY, jo[CURRENT_PACKET_ID_KEY].Value<int>());
                Items.Add(FIRST_TICK_COUNT_KEY, jo[FIRST_TICK_COUNT_KEY].Value<long>());
                Items.Add(ADMISSION_TOKEN_KEY, jo[ADMISSION_TOKEN_KEY].Value<string>());
                Items.Add(CONTEXT_CODE_KEY, jo[CONTEXT_CODE_KEY].Value<string>());
                Items.Add(CURRENT_DRIVER_ID_KEY, jo[CURRENT_DRIVER_ID_KEY].Value<string>());

                var stateValue = (Models.Packets.StateChangeType)jo[OBRORO_STATE_KEY].Value<int>();

                Items.Add(OBRORO_STATE_KEY, stateValue);
                Items.Add(OBRORO_STATE_START_KEY, jo[OBRORO_STATE_START_KEY].Value<DateTime>());
                Items.Add(DISPTACH_HOLD_FLAG_KEY, jo[DISPTACH_HOLD_FLAG_KEY].Value<bool>());
                Items.Add(INELIGIBLE_FLAG_KEY, jo[INELIGIBLE_FLAG_KEY].Value<bool>());
                Items.Add(MIN_PIN_LENGTH, jo[MIN_PIN_LENGTH].Value<int>());
                Items.Add(CHECK_FOR_MESSAGE_TIME_OUT_KEY, jo[CHECK_FOR_MESSAGE_TIME_OUT_KEY].Value<int>());
                Items.Add(POST_PACKET_TIMEOUT_KEY, jo[POST_PACKET_TIMEOUT_KEY].Value<int>());
                Items.Add(POST_PACKET_RETRY_COUNT_BEFORE_LOCK_KEY, jo[POST_PACKET_RETRY_COUNT_BEFORE_LOCK_KEY].Value<int>());
                Items.Add(PACKET_VALIDATION_LEVEL_KEY, jo[PACKET_VALIDATION_LEVEL_KEY].Value<string>());
                Items.Add(VEHICLE_TRIP_INFORMATION_KEY, jo[VEHICLE_TRIP_INFORMATION_KEY].Value<string>());
                Items.Add(BREAK_DURATION_MINUTES_KEY, jo[BREAK_DURATION_MINUTES_KEY].Value<int>());
                Items.Add(FORBIDDEN_RESPONSE_FROM_SERVER_RETRY_COUNT_KEY, jo[FORBIDDEN_RESPONSE_FROM_SERVER_RETRY_COUNT_KEY].Value<int>());
                Items.Add(POST_PACKET_MANAGER_SLEEP_SECONDS, jo[POST_PACKET_MANAGER_SLEEP_SECONDS].Value<int>());
                Items.Add(CALL_OFFER_TIMEOUT_SECONDS, jo[CALL_OFFER_TIMEOUT_SECONDS].Value<int>());

                //obroro code may be null
                if (jo[OBRORO_CODE_KEY] != null)
                {
                    Items.Add(OBRORO_CODE_KEY, jo[OBRORO_CODE_KEY].Value<string>());
                }

                //trip count may be null
                if (jo[ASSIGNED_TRIP_COUNT_KEY] != null)
                {
                    this.Items.Add(ASSIGNED_TRIP_COUNT_KEY, jo[ASSIGNED_TRIP_COUNT_KEY].Value<int>());
                }

                //last maintained date may be null
                if (jo[DATABASE_LAST_MAINTENENCE] != null)
                {
                    this.Items.Add(DATABASE_LAST_MAINTENENCE, jo[DATABASE_LAST_MAINTENENCE].Value<DateTime>());
                }

                //current vehicle run id may be null
                if (jo[CURRENT_VEHICLE_RUN_ID] != null)
                {
                    this.Items.Add(CURRENT_VEHICLE_RUN_ID, jo[CURRENT_VEHICLE_RUN_ID].Value<int?>());
                }

                //last completed vehicle run id may be null
                if (jo[LAST_COMPLETED_VEHICLE_RUN_ID] != null)
                {
                    this.Items.Add(LAST_COMPLETED_VEHICLE_RUN_ID, jo[LAST_COMPLETED_VEHICLE_RUN_ID].Value<int?>());
                }

                //last covid check may be null
                if (jo[LAST_COVID_CHECK] != null)
                {
                    this.Items.Add(LAST_COVID_CHECK, jo[LAST_COVID_CHECK].Value<DateTime>());
                }
            }
        }

        /// <summary>
        /// Date that the database was last maintained
        /// </summary>
        public DateTime DatabaseLastMaintainedDate
        {
            get { return Get<DateTime>(DATABASE_LAST_MAINTENENCE); }
            set { Add(DATABASE_LAST_MAINTENENCE, value); }
        }

        /// <summary>
        /// CurrentPacketId key
        /// </summary>
        public int CurrentPacketId
        {
            get { return Get<int>(CURRENT_PACKET_ID_KEY); }
            set { Add(CURRENT_PACKET_ID_KEY, value); }
        }

        /// <summary>
        /// FirstTickCount key
        /// </summary>
        public long FirstTickCount
        {
            get { return Get<long>(FIRST_TICK_COUNT_KEY); }
            set { Add(FIRST_TICK_COUNT_KEY, value); }
        }

        /// <summary>
        /// AdmissionToken Key
        /// </summary>
        public string AdmissionToken
        {
            get { return Get<string>(ADMISSION_TOKEN_KEY); }
            set { Add(ADMISSION_TOKEN_KEY, value); }
        }

        /// <summary>
        /// ContextCode Key
        /// </summary>
        public string ContextCode
        {
            get { return Get<string>(CONTEXT_CODE_KEY); }
            set { Add(CONTEXT_CODE_KEY, value); }
        }

        /// <summary>
        /// HOSP-AutoAssignmentLogic 
        /// Track the total number of trips assigned to the OBRORO
        /// </summary>
        public int AssignedTripCount
        {
            get { return Get<int>(ASSIGNED_TRIP_COUNT_KEY); }
            set { Add(ASSIGNED_TRIP_COUNT_KEY, value); }
        }

        /// <summary>
        /// The last completed Vehiclerunid
        /// </summary>
        public int? LastCompletedVehicleRunId
        {
            get { return Get<int?>(LAST_COMPLETED_VEHICLE_RUN_ID); }
            set { Add(LAST_COMPLETED_VEHICLE_RUN_ID, value); }
        }

        /// <summary>
        /// The current Vehiclerunid
        /// </summary>
        public int? CurrentVehicleRunId
        {
            get { return Get<int?>(CURRENT_VEHICLE_RUN_ID); }
            set { Add(CURRENT_VEHICLE_RUN_ID, value); }
        }

        /// <summary>
        /// The last timestamp of a covid or windoors check
        /// </summary>
        public DateTime LastCovidCheck
        {
            get { return Get<DateTime>(LAST_COVID_CHECK); }
            set { Add(LAST_COVID_CHECK, value); }
        }

        /// <summary>
        /// CurrentDriverID Key
        /// </summary>
        public string CurrentDriverID
        {
            get { return Get<string>(CURRENT_DRIVER_ID_KEY); }
            set { Add(CURRENT_DRIVER_ID_KEY, value); }
        }

        /// <summary>
        /// CurrentOBROROCode Key
        /// </summary>
        public string CurrentOBROROCode
        {
            get { return Get<string>(OBRORO_CODE_KEY); }
            set { Add(OBRORO_CODE_KEY, value); }
        }

        /// <summary>
        /// CurrentOBROROState Key
        /// </summary>
        public Models.Packets.StateChangeType ObroroState
        {
            get { return Get<Models.Packets.StateChangeType>(OBRORO_STATE_KEY); }
            set { Add(OBRORO_STATE_KEY, value); }
        }

        /// <summary>
        /// Obroro State Start
        /// </summary>
        public DateTime ObroroStateStartUtc
        {
            get { return Get<DateTime>(OBRORO_STATE_START_KEY); }
            set { Add(OBRORO_STATE_START_KEY, value); }
        }

        /// <summary>
        /// B-22046 System Changes
        /// </summary>
        public bool DispatchHoldFlag
        {
            get { return Get<bool>(DISPTACH_HOLD_FLAG_KEY); }
            set { Add(DISPTACH_HOLD_FLAG_KEY, value); }
        }

        /// <summary>
        /// B-22055 Release 4.1 and 3.1 Changes
        /// </summary>
        public bool IneligibleFlag
        {
            get { return Get<bool>(INELIGIBLE_FLAG_KEY); }
            set { Add(INELIGIBLE_FLAG_KEY, value); }
        }

        /// <summary>
        /// B-22415 System Changes - base 64 encoded strings by default
        /// have a minimum length
        /// </summary>
        public int MinPinLength
        {
            get { return Get<int>(MIN_PIN_LENGTH); }
            set { Add(MIN_PIN_LENGTH, value); }
        }

        /// <summary>
        /// B-16941
        /// How long to wait before the application will stop 
        /// waiting on a message response from a send message request
        /// </summary>
        public int CheckForMessageTimeOutSeconds
        {
            get { return Get<int>(CHECK_FOR_MESSAGE_TIME_OUT_KEY); }
            set { Add(CHECK_FOR_MESSAGE_TIME_OUT_KEY, value); }
        }

        /// <summary>
        /// Amount of time to wait before considering a packet has timed out
        /// </summary>
        public int PostPacketTimeoutSeconds
        {
            get { return Get<int>(POST_PACKET_TIMEOUT_KEY); }
            set { Add(POST_PACKET_TIMEOUT_KEY, value); }
        }

        /// <summary>
        /// Generically speaking, this is the amount of time the application has been idle 
        /// and a network call has timed out after the maximum retry count. If the condition
        /// is met, the OBRORO needs to send a state change to Off Duty-Location ID (OOS).
        /// </summary>
        public int PostPacketRetryCountBeforeUILock
        {
            get { return Get<int>(POST_PACKET_RETRY_COUNT_BEFORE_LOCK_KEY); }
            set { Add(POST_PACKET_RETRY_COUNT_BEFORE_LOCK_KEY, value); }
        }

        /// <summary>
        /// The packet validation level
        /// </summary>
        public string PacketValidationLevel
        {
            get { return Get<string>(PACKET_VALIDATION_LEVEL_KEY); }
            set { Add(PACKET_VALIDATION_LEVEL_KEY, value); }
        }

        /// <summary>
        /// The serialized form of the Vehicle Trip Information
        /// </summary>
        public string VehicleTripInformation
        {
            get { return Get<string>(VEHICLE_TRIP_INFORMATION_KEY); }
            set { Add(VEHICLE_TRIP_INFORMATION_KEY, value); }
        }

        /// <summary>
        /// Amount of time a break is throught to last (before further
        /// state changes are allowed
        /// </summary>
        public int BreakDurationMinutes
        {
            get { return Get<int>(BREAK_DURATION_MINUTES_KEY); }
            set { Add(BREAK_DURATION_MINUTES_KEY, value); }
        }

        /// <summary>
        /// Generically speaking, this is the amount of time the application has been idle 
        /// and a 503 Forbidden response was received from the server. In this case retry a certain
        /// number of times before sending a Off Duty (OOS) packet.
        /// </summary>
        public int ForbiddenResponseFromServerRetryCount
        {
            get { return Get<int>(FORBIDDEN_RESPONSE_FROM_SERVER_RETRY_COUNT_KEY); }
            set { Add(FORBIDDEN_RESPONSE_FROM_SERVER_RETRY_COUNT_KEY, value); }
        }

        /// <summary>
        /// The amount of time to allow before polling the database for a packet to send.
        /// This is a background task sleep time.
        /// </summary>
        public int PostPacketManagerSleepSeconds
        {
            get { return Get<int>(POST_PACKET_MANAGER_SLEEP_SECONDS); }
            set { Add(POST_PACKET_MANAGER_SLEEP_SECONDS, value); }
        }

        /// <summary>
        /// How long to allow before a call offer override code has timed out
        /// </summary>
        public int CallOfferTimeOutSeconds
        {
            get { return Get<int>(CALL_OFFER_TIMEOUT_SECONDS); }
            set { Add(CALL_OFFER_TIMEOUT_SECONDS, value); }
        }
    }
}
