using System;
using System.IO;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Api;
using SymeFen;
using SymeFen.Platform;
using Xunit;

// the core keeps its services in the one SimpleIoc container
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALLAREX.OBRORO.Tests.Core
{
    /// <summary>
    /// Starts the core once, as the phone does: the platform's services first, then Initializer.Initialize
    /// </summary>
    internal static class CoreTestApp
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "rallarex-core-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The run's own isolated storage, so runs don't share the settings file
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnStorage()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        }

        private static bool _started;

        private class FilePath : IFilePath
        {
            public string DatabaseFolderPath => DataFolder;
            public string ServiceOfferSoundFileFormat => "RALLAREX.OBRORO.Core.Resources.SO1_Android.wav";
            public string ServiceInformationSoundFileFormat => "RALLAREX.OBRORO.Core.Resources.SI2_Android.wav";
        }

        public static void Start()
        {
            if (_started)
            {
                return;
            }

            _started = true;
            Directory.CreateDirectory(DataFolder);
            Android.Runtime.Phone.DataDirectory = DataFolder;

            SimpleIoc.Default.Register<IFilePath>(() => new FilePath());
            SimpleIoc.Default.Register(() => new DeviceInfo { DeviceUniqueId = "test-device", OS = DeviceInfo.ANDROID, ApplicationName = "OBRORO", ApplicationVersion = "1.0" });
            SimpleIoc.Default.Register<IPostPacketApiService, PostPacketApiService>();
            Initializer.Initialize(() => { });
        }

        /// <summary>
        /// An empty database opened with the given key, as after admission
        /// </summary>
        public static CoreDatabaseService NewDatabase(string key)
        {
            Start();
            var database = SimpleIoc.Default.GetInstance<CoreDatabaseService>();
            database.MaintainDatabase(true, key);
            database.EncryptionKey = key;
            database.InitializeDatabase();
            return database;
        }
    }
}
