/*
 * Registers the app's global services in SimpleIoc at startup and supplies the file locations and
 * base URL they use. Initialize registers each service only when it is absent. It then reads the
 * settings manager, which forces it to be built, starts AppCenter, registers analytics, runs
 * Locator.RegisterAll, hooks the process-wide exception handlers, and finally runs the caller's
 * callback. The settings factory resolves IFilePath for the database folder, so that service must
 * be registered before Initialize runs. The path helpers create their folders as a side effect.
 * Both exception handlers report to IAnalyticsService, and the AppDomain handler also requests
 * App.Shutdown on the main thread.
 */
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Helpers;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Symefen.Mobile.Analytics;
using SymeFen.Core;
using SymeFen.Core.Interfaces;
using SymeFen.Core.Logging;
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using static SymeFen.App;

namespace SymeFen.Platform
{
    public static class Initializer
    {
        private static bool _isInitialized = false;

        /// <summary>
        /// Relative root for every path below. DatabasePath places it under the IFilePath database
        /// folder, and the other helpers place it inside the application's isolated store.
        /// </summary>
        private static string BASE_DIR = "RALLAREX/OBRORO";

        private static string SETTINGS_FILE_NAME = "settings.db";

        private static string LOG_FILE_NAME = "log.db";

        private static string DATABSE_FILE_NAME = "obroro.db";

        private static string TEMP_DIR_PATH = "tmp";
        private static string SOUND_DIR_PATH = "sound";

        /// <summary>
        /// Root URL of web services URL
        /// </summary>
        public static string BASE_URL = PlatformOverrides.BaseUrl;



        /// <summary>
        /// Initialize global services
        /// </summary>
        /// <param name="loadAppCallback"></param>
        public static void Initialize(Action loadAppCallback)
        {
            if (!SimpleIoc.Default.IsRegistered<IFileStore>())
            {
                SimpleIoc.Default.Register<IFileStore, FileStore>();
            }

            if (!SimpleIoc.Default.IsRegistered<RallarexAppSettingsManager>())
            {
                // The factory is lazy and runs on the first resolve, which the
                // PostPacketTimeoutSeconds assignment after this block forces.
                SimpleIoc.Default.Register(() =>
                {

                    // The lambda sets a default for each setting. The object initializer and the
                    // two calls after it then set DatabasePath, FirstTickCount, UseGzipCompression
                    // and the API URL again on the returned instance, and ApiVersion is set only
                    // there.
                    var settingsManager = new RallarexAppSettingsManager(SettingsPath(), s =>
                    {
                        s.LogPath = LogPath();
                        // 10 * 1024 * 1000 gives 10,240,000 bytes. The event log writer registered
                        // below reads this value.
                        s.MaxLogFileSize = (10 * 1024) * 1000; // 10 MBS
                        s.SetApiUrl(BASE_URL);
                        s.ApiKey = "";
                        s.RequiresApiKey = false;
                        s.TempPath = TemporaryPath();
                        s.SoundPath = SoundPath();

                        s.UseGzipCompression = true;

                        s.AllowLocationUse = true;
                        s.LocationSupportAsked = false;

                        s.DatabasePath = DatabasePath();

                        // The as-cast reaches the properties below on the same object s.
                        var rallarexSettings = s as RallarexAppSettingsManager;

                        rallarexSettings.FirstTickCount = 0;
                        rallarexSettings.CurrentPacketId = PacketIDHelper.GetInitialPacketID();
                        rallarexSettings.AdmissionToken = string.Empty;
                        rallarexSettings.ContextCode = string.Empty;
                        rallarexSettings.CurrentDriverID = string.Empty;

                        rallarexSettings.ObroroState = StateChangeType.SignedOut;
                        rallarexSettings.ObroroStateStartUtc = DateTime.MinValue;

                        rallarexSettings.DispatchHoldFlag = false;
                        rallarexSettings.IneligibleFlag = false;
                        rallarexSettings.MinPinLength = 6;

                        rallarexSettings.CheckForMessageTimeOutSeconds = 60;

                        rallarexSettings.PostPacketRetryCountBeforeUILock = 2;

                        rallarexSettings.PacketValidationLevel = string.Empty;

                        rallarexSettings.VehicleTripInformation = string.Empty;

                        rallarexSettings.BreakDurationMinutes = -1;

                        rallarexSettings.ForbiddenResponseFromServerRetryCount = 3;

                        rallarexSettings.PostPacketManagerSleepSeconds = 5;

                        rallarexSettings.CallOfferTimeOutSeconds = 300;

                        rallarexSettings.LastCompletedVehicleRunId = null;
                        rallarexSettings.CurrentVehicleRunId = null;
                    })
                    {
                        DatabasePath = DatabasePath(),
                        FirstTickCount = 0,
                        UseGzipCompression = true
                    };
                    settingsManager.SetApiUrl(BASE_URL);
                    settingsManager.ApiVersion = 1;
                    return settingsManager;
                });
            }

            // Resolving here builds the settings manager singleton now, which runs the path
            // helpers and creates their folders. The 10-second timeout is set on every call of
            // Initialize, not only on the first registration.
            SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>().PostPacketTimeoutSeconds = 10;

            // we need event log writer on all platforms
            if (!SimpleIoc.Default.IsRegistered<IEventLogWriter>())
            {
                // Built on first resolve. It takes MaxLogFileSize from the settings manager
                // already built above and writes to the isolated-storage LogPath.
                SimpleIoc.Default.Register<IEventLogWriter>(() =>
                {

                    var settings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
                    var logPath = LogPath();
                    var maxLogSize = settings.MaxLogFileSize;
                    return new TextEventLogWriter(logPath, maxLogSize);

                });
            }

            if (!SimpleIoc.Default.IsRegistered<ILogManager>())
            {
                // Created during registration, so anything its constructor resolves must already
                // be registered at this point.
                SimpleIoc.Default.Register<ILogManager, LogManager>(createInstanceImmediately: true);
            }

            if (!SimpleIoc.Default.IsRegistered<IApiClient>())
            {
                SimpleIoc.Default.Register<IApiClient, ApiClient>();
            }

            // before you set lotsa things below in services...
            AppCenter.Start(PlatformOverrides.AppCenterSecret, typeof(Analytics), typeof(Crashes));

            if (!SimpleIoc.Default.IsRegistered<IAnalyticsService>())
            {
                // Created immediately. RegisterDevice runs only when this registration happens, so
                // a repeated Initialize does not register the device again.
                SimpleIoc.Default.Register<IAnalyticsService, AppCenterAnalyticsService>(createInstanceImmediately: true);
                SimpleIoc.Default.GetInstance<IAnalyticsService>().RegisterDevice();
            }

            // setup our local core services
            Locator.RegisterAll();

            // Removing before adding keeps exactly one subscription of each handler when
            // Initialize runs more than once. Removing a handler that was never added does
            // nothing.
            AppDomain.CurrentDomain.UnhandledException -= AppDomain_CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException -= UnobservedTaskExceptionHandler;

            AppDomain.CurrentDomain.UnhandledException += AppDomain_CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += UnobservedTaskExceptionHandler;



            // call app callback
            loadAppCallback.Invoke();

            // Set only after the callback returns, so IsInitialized still reports false while the
            // callback runs.
            _isInitialized = true;
        }

        public static bool IsInitialized()
        {
            return _isInitialized;
        }

        private static void UnobservedTaskExceptionHandler(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Any failure while reporting, for example IAnalyticsService not being registered, is
            // swallowed so the handler itself never throws.
            try
            {
                // Flatten collapses nested AggregateExceptions into one level before reporting.
                var ex = e.Exception.Flatten();

                SimpleIoc.Default.GetInstance<IAnalyticsService>().TrackException("UnobservedTaskExceptionHandler", ex, null);
            }
            catch
            {
            }
        }

        private static void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject need not be an Exception. In that case ex is null, and null is
                // what gets passed to TrackException.
                var ex = e.ExceptionObject as Exception;

                SimpleIoc.Default.GetInstance<IAnalyticsService>().TrackException("AppDomain_CurrentDomain_UnhandledException", ex, null);

                // Shutdown is marshalled to the main thread through IDispatcher. If resolving or
                // dispatching fails, the empty catch hides the failure and no shutdown is
                // requested.
                SimpleIoc.Default.GetInstance<IDispatcher>().InvokeOnMainThread(() =>
                {
                    App.Shutdown();
                });
            }
            catch
            {
            }
        }


        private static string DatabasePath()
        {
            // Unlike the other helpers, this builds a file-system path from IFilePath and creates
            // the folder with Directory when it is missing.
            var fileSystemPath = SimpleIoc.Default.GetInstance<IFilePath>().DatabaseFolderPath;
            var path = Path.Combine(fileSystemPath, BASE_DIR);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return Path.Combine(path, DATABSE_FILE_NAME);
        }


        /// <summary>
        /// Returns BASE_DIR combined with log.db, relative to the isolated store, after making sure
        /// its parent folder exists there.
        /// </summary>
        private static string LogPath()
        {
            var path = Path.Combine(BASE_DIR, LOG_FILE_NAME);
            using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isolatedStorage.DirectoryExists(Path.GetDirectoryName(path)))
                {
                    isolatedStorage.CreateDirectory(Path.GetDirectoryName(path));
                }
            }

            return path;
        }


        private static string SettingsPath()
        {
            // Same pattern as LogPath, applied to settings.db.
            var path = Path.Combine(BASE_DIR, SETTINGS_FILE_NAME);
            using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isolatedStorage.DirectoryExists(Path.GetDirectoryName(path)))
                {
                    isolatedStorage.CreateDirectory(Path.GetDirectoryName(path));
                }
            }

            return path;
        }

        private static string TemporaryPath()
        {
            // Here the returned path itself is the folder that gets created, not its parent as in
            // LogPath and SettingsPath.
            var path = Path.Combine(BASE_DIR, TEMP_DIR_PATH);
            using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isolatedStorage.DirectoryExists(path))
                {
                    isolatedStorage.CreateDirectory(path);
                }
            }

            return path;
        }

        private static string SoundPath()
        {
            // Same pattern as TemporaryPath, applied to the sound folder.
            var path = Path.Combine(BASE_DIR, SOUND_DIR_PATH);
            using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!isolatedStorage.DirectoryExists(path))
                {
                    isolatedStorage.CreateDirectory(path);
                }
            }

            return path;
        }

        public static void InitCalendarCrashFixes()
        {
            // Matches exact culture names only. ar-SA constructs an UmAlQuraCalendar and th-TH a
            // ThaiBuddhistCalendar, and both are discarded at once. Any other culture, for example
            // ar-EG, does nothing.
            var uiCulture = CultureInfo.CurrentUICulture.Name;
            switch (uiCulture)
            {
                case "ar-SA":
                    new UmAlQuraCalendar();
                    break;
                case "th-TH":
                    new ThaiBuddhistCalendar();
                    break;
            }
        }

        public static void SetBaseUrlToReservedUrl()
        {
            // Points the static BASE_URL at the reserved URL from PlatformOverrides. Only reads of
            // BASE_URL made after this call see the new value.
            BASE_URL = PlatformOverrides.GoogleACUrl;
        }

        public static void SetBaseUrlToDefault()
        {
            // Restores the value BASE_URL received at type initialization.
            BASE_URL = PlatformOverrides.BaseUrl;
        }
    }
}
