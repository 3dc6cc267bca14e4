/*
 * Reads the embedded JSON resource named by OVERRIDE_FILE_PATH once, in the constructor, into a
 * flat string-to-string map and copies five keys into read-only properties. A missing key leaves a
 * text property as an empty string and MockServiceRun as false.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace RALLAREX.OBRORO.Core.Core.Services
{
    public class ConfigService
    {
        /// <summary>
        /// This is a manifest resource name, not a disk path, so it must match the
        /// namespace-qualified name under which the build embeds the file.
        /// </summary>
        static string OVERRIDE_FILE_PATH = "RALLAREX.OBRORO.Core.Core.Services.configOverrides.json";
        public string DriverSupportNumber { get; private set; }
        public string SQLCipherKey { get; private set; }
        public string DriverID { get; private set; }
        public string IMEI { get; private set; }

        public bool MockServiceRun { get; private set; }
        public ConfigService()
        {
            LoadOverrides();
        }

        private void LoadOverrides()
        {
            var assembly = typeof(ConfigService).GetTypeInfo().Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(OVERRIDE_FILE_PATH))
            using (var reader = new StreamReader(stream))
            {
                var jsonContent = reader.ReadToEnd();
                var overrides = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonContent);
                DriverSupportNumber = GetDictionaryValue(overrides, "DriverSupportNumber");
                SQLCipherKey = GetDictionaryValue(overrides, "SQLCipherKey");
                DriverID = GetDictionaryValue(overrides, "DriverID");
                IMEI = GetDictionaryValue(overrides, "IMEI");
                MockServiceRun = GetDictionaryValueAsBoolean(overrides, "MockServiceRun");
            }
        }

        /// <summary>
        /// A missing key yields string.Empty instead of a KeyNotFoundException, so every lookup in
        /// LoadOverrides succeeds.
        /// </summary>
        private string GetDictionaryValue(Dictionary<string, string> dic, string key)
        {
            if (!dic.ContainsKey(key))
                return string.Empty;
            return dic[key];
        }

        /// <summary>
        /// Uses bool.TryParse, which ignores case, so "True" or "true" gives true, while "yes" or
        /// an absent key falls back to defaultValue.
        /// </summary>
        public bool GetDictionaryValueAsBoolean(Dictionary<string, string> dic, string key, bool defaultValue = false)
        {
            if (bool.TryParse(GetDictionaryValue(dic, key), out bool result))
                return result;
            return defaultValue;
        }
    }
}
