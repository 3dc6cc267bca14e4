/*
 * The single Forms activity that hosts the app. OnCreate follows a fixed start-up order: layout
 * resources and the static Instance, then the base activity, then library setup (popups,
 * Xamarin.Essentials, Forms, material, carousel), then service registration, all before
 * LoadApplication, so the App can resolve its services from SimpleIoc. The other overrides forward
 * permission results and new intents to Xamarin.Essentials and Shiny, clear notifications on
 * resume, send back presses through the popup stack, and log out on destroy.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.ViewModels;
using RALLAREX.OBRORO.Droid.Platform;
using GalaSoft.MvvmLight.Ioc;
using Symefen.Mobile.Analytics;
using Rg.Plugins.Popup;
using Shiny;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace RALLAREX.OBRORO.Forms.Droid
{
    [Activity(Icon = "@mipmap/ic_launcher_round", Theme = "@style/MainTheme", MainLauncher = false,
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize
        | global::Android.Content.PM.ConfigChanges.Orientation
        | global::Android.Content.PM.ConfigChanges.ScreenLayout
        , ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait,
        WindowSoftInputMode = Android.Views.SoftInput.AdjustResize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Static handle that other Android classes use to reach a live activity for dialogs,
        /// toasts and starting intents. It is set in OnCreate, and several callers check it for
        /// null first.
        /// </summary>
        internal static MainActivity Instance { get; private set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These must be set before base.OnCreate, which inflates the toolbar and tab layouts
            // from them.
            TabLayoutResource = Resource.Layout.rgtab_layout;
            ToolbarResource = Resource.Layout.rgtoolbar;


            Instance = this;

            base.OnCreate(savedInstanceState);

            SymeFen.Platform.Initializer.InitCalendarCrashFixes();


            Popup.Init(this);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            global::Xamarin.Forms.FormsMaterial.Init(this, savedInstanceState);

            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();


            // RBServiceHelper guards registration with IsInitialized, so if a service already ran
            // it, nothing is registered twice.
            RBServiceHelper.EnsureEverythingsRegistered();


            // The cached image renderer has to be initialized before LoadApplication creates any
            // page that uses it.
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            LoadApplication(new App());

            // Matches the activity attribute's AdjustResize on the Forms side, so the layout
            // shrinks above the keyboard.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

            this.ShinyOnCreate();

        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Permission results go to both Xamarin.Essentials and Shiny, so the requests either
            // library has pending can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            this.ShinyRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Each destroy records an analytics checkpoint and then logs out through
            // LoginViewModel; both are resolved from SimpleIoc at that moment.
            SimpleIoc.Default.GetInstance<IAnalyticsService>().Checkpoint("OnDestroy", null);
                SimpleIoc.Default.GetInstance<LoginViewModel>().LogoutFromSystem(false);
            }

        protected override void OnResume()
        {
            base.OnResume();

            // Coming back to the foreground clears the alerts the app has posted.
            NotificationManager notificationManager = (NotificationManager)ApplicationContext.GetSystemService(Context.NotificationService);
            notificationManager.CancelAll();
        }

        protected override void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);

			this.ShinyOnNewIntent(intent);
		}

		public override void OnBackPressed()
		{
			// Open popups get the back press first, and base.OnBackPressed is passed as the
			// fallback when no popup consumes it.
			Popup.SendBackPressed(base.OnBackPressed);
			return;
		}
	}
}
