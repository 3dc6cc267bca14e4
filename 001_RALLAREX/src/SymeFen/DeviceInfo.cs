/*
 * A property bag describing the device and the installed app, round-tripped through Json.NET with
 * default settings. RegisterDevice in the analytics service serializes it into a trace and takes
 * DeviceUniqueId as the global "DeviceId" property.
 */
using Newtonsoft.Json;

namespace SymeFen
{
    public class DeviceInfo
    {
        public const string IOS = "iOS";
        public const string ANDROID = "Android";

        #region Properties

        public string DeviceUniqueId { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceMobileOperator { get; set; }
        public long DeviceTotalMemory { get; set; }
        public int DeviceTotalCPUs { get; set; }
        /// <summary>
        /// Serializes as a nested JSON object, and stays null if never set.
        /// </summary>
        public DeviceResolution DeviceResolution { get; set; }
        public string DeviceLocale { get; set; }
        public string OSVersion { get; set; }
        public string OS { get; set; }
        public string CLRVersion { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }

        #endregion

        #region Instance methods

        public string Serialize()
        {
            // All public properties are written, including null ones.
            return JsonConvert.SerializeObject(this);
        }

        #endregion

        #region Static methods

        public static DeviceInfo Deserialize(string data)
        {
            // Malformed JSON throws a Json.NET exception, and properties missing from the JSON
            // keep their defaults.
            return JsonConvert.DeserializeObject<DeviceInfo>(data);
        }

        #endregion
    }
}
