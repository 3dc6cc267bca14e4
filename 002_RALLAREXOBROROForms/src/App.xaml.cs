/*
 * Sets up the Xamarin.Forms application. The constructor shows a login page inside a navigation
 * page, maps page keys to page types for the navigation service, and fills the SimpleIoc container
 * with dialog, map, connection, location, geofence and packet API services. Some registrations are
 * always replaced, while others are added only if nothing is registered yet, so for those an
 * earlier registration wins. The lifecycle overrides keep SymeFen.App.IsAppInBackground in step
 * with the app state and log analytics checkpoints, and resume also broadcasts a message and may
 * hide the GPS dialog.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Core.Services;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Services.Api;
using RALLAREX.OBRORO.Core.Services.Api.Mocks;
using RALLAREX.OBRORO.Core.Services.Messaging;
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;
using RALLAREX.OBRORO.Forms.Extensions;
using RALLAREX.OBRORO.Forms.Managers;
using RALLAREX.OBRORO.Forms.Models;
using RALLAREX.OBRORO.Forms.Services;
using RALLAREX.OBRORO.Forms.Views;
using GalaSoft.MvvmLight.Ioc;
using Symefen.Mobile.Analytics;
using SymeFen;
using SymeFen.Core;
using SymeFen.Core.Interfaces;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // LoginPage is the root of the navigation stack, and the bar color is looked up
            // through GetColor with the key PrimaryColor, so that color has to be resolvable when
            // the constructor runs.
            MainPage = new NavigationPage(new LoginPage())
            {
                BarBackgroundColor = Current.GetColor("PrimaryColor"),
                BarTextColor = Color.White
            };

            // The factory below captures MainPage.Navigation of this App instance, so any earlier
            // registration is removed first and the new factory works against the current page
            // stack.
            if (SimpleIoc.Default.IsRegistered<IRBNavigationService>())
            {
                SimpleIoc.Default.Unregister<IRBNavigationService>();
            }

            SimpleIoc.Default.Register<IRBNavigationService>(() =>
                new NavigationService(MainPage.Navigation, new List<NavigationItem>()
                {
                    new NavigationItem()
                    {
                        // Each item ties a string key to a page type, with IsDetail as a per-page
                        // flag handed to NavigationService. Both PostedView and MainView lead to
                        // PostedPage.
                        PageKey = "LoginView",
                        IsDetail = false,
                        PageType = typeof(LoginPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "ChangePinView",
                        IsDetail = false,
                        PageType = typeof(ChangePinPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "PostedView",
                        IsDetail = true,
                        PageType = typeof(PostedPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "NotPostedView",
                        IsDetail = true,
                        PageType = typeof(NotPostedPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "MainView",
                        IsDetail = true,
                        PageType = typeof(PostedPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "MessagesView",
                        IsDetail = true,
                        PageType = typeof(MessagesPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "CallOfferView",
                        IsDetail = true,
                        PageType = typeof(ServiceOfferPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "TripCompleteView",
                        IsDetail = true,
                        PageType = typeof(TripCompletePage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "VehicleTripStopView",
                        IsDetail = true,
                        PageType = typeof(TripStopsPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "CovidCleaningView",
                        IsDetail = false,
                        PageType = typeof(CovidCleaningPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "CovidScreeningView",
                        IsDetail = false,
                        PageType = typeof(CovidScreeningPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "DailyVehicleInspectionView",
                        IsDetail = false,
                        PageType = typeof(DailyVehicleInspectionPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "LocationDisclosureView",
                        IsDetail = false,
                        PageType = typeof(LocationDisclosurePage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "UpdateNewAppView",
                        IsDetail = false,
                        PageType = typeof(UpdateNewAppPage)
                    },
                    new NavigationItem()
                    {
                        PageKey = "CalloutResponseView",
                        IsDetail = false,
                        PageType = typeof(CalloutResponsePage)
                    }
                }));

            // These four dialog services are unregistered without a check and then registered
            // again, so the implementations below replace whatever was bound before.
            SimpleIoc.Default.Unregister<IMDDDialogService>();
            SimpleIoc.Default.Unregister<ILoadingDialogService>();
            SimpleIoc.Default.Unregister<IGpsDialogService>();
            SimpleIoc.Default.Unregister<IPromptPasswordDialogService>();

            SimpleIoc.Default.Register<IMDDDialogService, DialogService>();
            SimpleIoc.Default.Register<ILoadingDialogService, LoadingDialogService>();
            SimpleIoc.Default.Register<IGpsDialogService, GpsDialogService>();
            SimpleIoc.Default.Register<IPromptPasswordDialogService, PromptPasswordDialogService>();

            // From here on, a service is registered only if its interface is still free, so an
            // implementation registered before App is constructed is kept.
            if (!SimpleIoc.Default.IsRegistered<IMapService>())
            {
                SimpleIoc.Default.Register<IMapService, MapService>();
            }

            if (!SimpleIoc.Default.IsRegistered<IConnection>())
            {
                SimpleIoc.Default.Register<IConnection, Connection>();
            }

            if (!SimpleIoc.Default.IsRegistered<ILocationPermissionService>())
            {
                SimpleIoc.Default.Register<ILocationPermissionService, LocationPermissionService>();
            }

            if (!SimpleIoc.Default.IsRegistered<IMDDGeofenceManager>())
            {
                SimpleIoc.Default.Register<IMDDGeofenceManager, OBROROGeofenceManager>();
            }

            if (!SimpleIoc.Default.IsRegistered<IMDDEssentials>())
            {
                SimpleIoc.Default.Register<IMDDEssentials, OBROROEssentials>();
            }

            if (!SimpleIoc.Default.IsRegistered<ICheckPacketApiService>())
            {
                // ConfigService is resolved from the container here, so it must be registered
                // before App is built. MockServiceRun set to true selects the mock packet API and
                // false selects the real one, and the flag is read only while the interface is
                // still unregistered.
                if (SimpleIoc.Default.GetInstance<ConfigService>().MockServiceRun)
                {
                    SimpleIoc.Default.Register<ICheckPacketApiService, MockCheckPacketApiService>();
                }
                else
                {
                    SimpleIoc.Default.Register<ICheckPacketApiService, CheckPacketApiService>();
                }
            }

            if (!SimpleIoc.Default.IsRegistered<IPostPacketApiService>())
            {
                // The flag is read again here rather than kept from the check above, so both
                // packet services follow its value at this moment.
                if (SimpleIoc.Default.GetInstance<ConfigService>().MockServiceRun)
                {
                    SimpleIoc.Default.Register<IPostPacketApiService, MockPostPacketApiService>();
                }
                else
                {
                    SimpleIoc.Default.Register<IPostPacketApiService, PostPacketApiService>();
                }
            }

            // ConnectivityChanged is a static Xamarin.Essentials event, and this class attaches
            // the handler in the constructor and never detaches it.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Both values become plain strings: NetworkAccess gives its enum name, such as
            // Internet, and the profiles are joined by commas, so WiFi and Cellular become
            // WiFi,Cellular. No profiles gives an empty string.
            Dictionary<string, string> eventProperties = new Dictionary<string, string>
            {
                { "Network Access", e.NetworkAccess.ToString() },
                { "Connection Profiles", string.Join(",", e.ConnectionProfiles) }
            };

            // IAnalyticsService is looked up on every event rather than held, so it must be
            // registered by the time connectivity first changes.
            SimpleIoc.Default.GetInstance<IAnalyticsService>().Checkpoint("Connection changed", eventProperties);
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            SymeFen.App.IsAppInBackground = false;
            // OnStart and OnResume log the same checkpoint name, so this entry alone does not tell
            // a cold start from a resume.
            SimpleIoc.Default.GetInstance<IAnalyticsService>().Checkpoint("App in foreground", null);
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            SymeFen.App.IsAppInBackground = true;
            // The flag is set before the checkpoint, the same order as in start and resume.
            SimpleIoc.Default.GetInstance<IAnalyticsService>().Checkpoint("App in background", null);
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            SymeFen.App.IsAppInBackground = false;
            SimpleIoc.Default.GetInstance<IAnalyticsService>().Checkpoint("App in foreground", null);

            // Other parts of the app learn of the resume through this message. It is sent after
            // the background flag is cleared, so receivers see the app as being in the foreground.
            SimpleIoc.Default.GetInstance<MessagingService>().Send(new AppResumedMessage());

            // The GPS-disabled dialog is hidden only when location is enabled on the platform. If
            // location is still off, nothing happens here and any dialog already shown stays.
            if (SimpleIoc.Default.GetInstance<IGpsService>().IsLocationEnabledOnPlatform)
            {
                SimpleIoc.Default.GetInstance<IGpsDialogService>().HideGpsDisabled();
            }
        }
    }
}
