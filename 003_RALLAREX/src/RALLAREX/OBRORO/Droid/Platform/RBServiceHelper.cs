using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Forms.Droid.Platform;
using GalaSoft.MvvmLight.Ioc;
using SymeFen;
using SymeFen.Core;
using SymeFen.Core.Interfaces;
using SymeFen.Core.Location.Droid;
using SymeFen.Core.LocalNotifications.Droid;
using SymeFen.Platform;
using SQLitePCL;

namespace RALLAREX.OBRORO.Droid.Platform
{
    /// <summary>
    /// Handles app specific services such as notifications and IoC.
    /// </summary>
	public class RBServiceHelper
	{
        public static bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// This should always be called when a app service is created.
        /// It should create and register the environment if it has not
        /// already been done. If your primary entry point is a service, such as an alarm,
        /// this must be called in OnStartCommand.
        /// </summary>
        public static void EnsureEverythingsRegistered()
        {
            if (IsInitialized)
                return;

            IsInitialized = true;

            Batteries_V2.Init();

            SimpleIoc.Default.Register(() =>
            {
                return DeviceInfoBuilder.Build();
            });

            SimpleIoc.Default.Register<IFilePath, FilePath>();

            SimpleIoc.Default.Register<ILocalNotificationsService, LocalNotificationsServiceAndroid>();
            SimpleIoc.Default.Register<IAppIsRunningServiceLauncher, AppIsRunningServiceLauncher>();




            // A special initializer needed for forms.
            Initializer.Initialize(() => { });

            SimpleIoc.Default.Register<IGpsService, LocationService>();
            SimpleIoc.Default.Register<ISoundProvider, SoundProvider>();
            SimpleIoc.Default.Register<IPhoneDialer, RBPhoneDialer>();
            SimpleIoc.Default.Register<IDispatcher, Droid.Platform.Dispatcher>();
            SimpleIoc.Default.Register<ISettingsLauncher, SettingsLauncher>();
        }
    }
}
