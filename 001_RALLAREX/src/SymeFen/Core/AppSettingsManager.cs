using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SymeFen.Core.Interfaces;

namespace SymeFen.Core
{
    /// <summary>
    /// Key/value settings kept as a JSON file in the file store. Every Add is written to the file
    /// </summary>
    public class AppSettingsManager
    {
        #region Constants

        const string LOG_PATH_KEY = "LogPath";
        const string MAX_LOG_FILE_SIZE_KEY = "MaxLogFileSize";
        const string API_URL_KEY = "ApiUrl";
        const string IS_API_URL_FROM_SERVER_KEY = "IsApiUrlFromServer";
        const string NEW_APP_URL_KEY = "NewAppUrl";
        const string API_KEY_KEY = "ApiKey";
        const string REQUIRES_API_KEY_KEY = "RequiresApiKey";
        const string API_VERSION_KEY = "ApiVersion";
        const string TEMP_PATH_KEY = "TempPath";
        const string SOUND_PATH_KEY = "SoundPath";
        const string DATABASE_PATH_KEY = "DatabasePath";
        const string USE_GZIP_COMPRESSION_KEY = "UseGzipCompression";
        const string ALLOW_LOCATION_USE_KEY = "AllowLocationUse";
        const string LOCATION_SUPPORT_ASKED_KEY = "LocationSupportAsked";

        static readonly string[] KEYS =
        {
            LOG_PATH_KEY, MAX_LOG_FILE_SIZE_KEY, API_URL_KEY, IS_API_URL_FROM_SERVER_KEY, NEW_APP_URL_KEY, API_KEY_KEY,
            REQUIRES_API_KEY_KEY, API_VERSION_KEY, TEMP_PATH_KEY, SOUND_PATH_KEY, DATABASE_PATH_KEY, USE_GZIP_COMPRESSION_KEY,
            ALLOW_LOCATION_USE_KEY, LOCATION_SUPPORT_ASKED_KEY
        };

        #endregion

        private readonly object _syncRoot = new object();

        /// <summary>
        /// Create a new instance of AppSettingsManager
        /// </summary>
        /// <param name="settingsPath">The path to the JSON settings file</param>
        /// <param name="setDefaultValuesCallback">Callback to set default values when the file is missing/corrupt</param>
        public AppSettingsManager(string settingsPath, Action<AppSettingsManager> setDefaultValuesCallback)
        {
            SettingsPath = settingsPath;
            Items = new Dictionary<string, object>();

            if (FileStore.Exists(settingsPath))
            {
                try
                {
                    LoadSerializedSettings();
                    return;
                }
                catch (Exception)
                {
                    // corrupt file, start again from the defaults
                    Items.Clear();
                }
            }

            setDefaultValuesCallback(this);
            Save();
        }

        public string SettingsPath { get; }

        public Dictionary<string, object> Items { get; }

        public IFileStore FileStore => SimpleIoc.Default.GetInstance<IFileStore>();

        /// <summary>
        /// Reads the settings file into Items
        /// </summary>
        internal virtual void LoadSerializedSettings()
        {
            Items.Clear();
            using (var stream = FileStore.OpenRead(SettingsPath))
            using (var jsonReader = new System.IO.StreamReader(stream))
            {
                var jo = JsonConvert.DeserializeObject<JObject>(jsonReader.ReadToEnd());
                foreach (var key in KEYS)
                {
                    if (jo[key] is JValue value)
                    {
                        Items.Add(key, value.Value);
                    }
                }
            }
        }

        public T Get<T>(string key)
        {
            object value;
            lock (_syncRoot)
            {
                if (!Items.TryGetValue(key, out value) || value == null)
                {
                    return default(T);
                }
            }

            return value is T typed ? typed : JToken.FromObject(value).ToObject<T>();
        }

        public void Add(string key, object value)
        {
            lock (_syncRoot)
            {
                Items[key] = value;
                Save();
            }
        }

        private void Save()
        {
            lock (_syncRoot)
            {
                FileStore.WriteFile(SettingsPath, JsonConvert.SerializeObject(Items));
            }
        }

        /// <summary>
        /// Sets the base URL of the API
        /// </summary>
        /// <param name="url">The URL</param>
        /// <param name="isUrlFromServer">If the server handed out this URL</param>
        public void SetApiUrl(string url, bool isUrlFromServer = false)
        {
            Add(API_URL_KEY, url);
            Add(IS_API_URL_FROM_SERVER_KEY, isUrlFromServer);
        }

        public string ApiUrl => Get<string>(API_URL_KEY);

        public bool IsApiUrlFromServer => Get<bool>(IS_API_URL_FROM_SERVER_KEY);

        /// <summary>
        /// Link to the app that replaces this one
        /// </summary>
        public void SetNewAppUrl(string url)
        {
            Add(NEW_APP_URL_KEY, url);
        }

        public string NewAppUrl => Get<string>(NEW_APP_URL_KEY);

        public string LogPath
        {
            get { return Get<string>(LOG_PATH_KEY); }
            set { Add(LOG_PATH_KEY, value); }
        }

        public long MaxLogFileSize
        {
            get { return Get<long>(MAX_LOG_FILE_SIZE_KEY); }
            set { Add(MAX_LOG_FILE_SIZE_KEY, value); }
        }

        public string ApiKey
        {
            get { return Get<string>(API_KEY_KEY); }
            set { Add(API_KEY_KEY, value); }
        }

        public bool RequiresApiKey
        {
            get { return Get<bool>(REQUIRES_API_KEY_KEY); }
            set { Add(REQUIRES_API_KEY_KEY, value); }
        }

        public int ApiVersion
        {
            get { return Get<int>(API_VERSION_KEY); }
            set { Add(API_VERSION_KEY, value); }
        }

        public string TempPath
        {
            get { return Get<string>(TEMP_PATH_KEY); }
            set { Add(TEMP_PATH_KEY, value); }
        }

        public string SoundPath
        {
            get { return Get<string>(SOUND_PATH_KEY); }
            set { Add(SOUND_PATH_KEY, value); }
        }

        public string DatabasePath
        {
            get { return Get<string>(DATABASE_PATH_KEY); }
            set { Add(DATABASE_PATH_KEY, value); }
        }

        public bool UseGzipCompression
        {
            get { return Get<bool>(USE_GZIP_COMPRESSION_KEY); }
            set { Add(USE_GZIP_COMPRESSION_KEY, value); }
        }

        public bool AllowLocationUse
        {
            get { return Get<bool>(ALLOW_LOCATION_USE_KEY); }
            set { Add(ALLOW_LOCATION_USE_KEY, value); }
        }

        public bool LocationSupportAsked
        {
            get { return Get<bool>(LOCATION_SUPPORT_ASKED_KEY); }
            set { Add(LOCATION_SUPPORT_ASKED_KEY, value); }
        }
    }
}
