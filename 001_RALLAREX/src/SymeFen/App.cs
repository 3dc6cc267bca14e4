/*
 * Holds application-wide static state: a lazily created ViewModelLocator, a flag saying whether
 * the app is in the background, a shutdown routine that stops the two packet worker threads, and
 * the string keys that name each screen for navigation. Shutdown depends on ILogManager,
 * PostPacketService and CheckForPacketService being registered in SimpleIoc.
 */
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Services;
using SymeFen.Core.Interfaces;

namespace SymeFen
{
    public class App
    {
        private static ViewModelLocator _locator;
       
        public App()
        {
        }

        public static ViewModelLocator Locator
        {
            get
            {
                // The locator is created on first read unless the setter has already assigned one,
                // and the setter can replace it at any time.
                return _locator ?? (_locator = new ViewModelLocator());
            }
            set => _locator = value;
        }

        public static void Shutdown()
        {
            // Each GetInstance call fails if its service was never registered, and any later
            // service is then left unstopped.
            var logger = SimpleIoc.Default.GetInstance<ILogManager>();
            logger.Trace("Shutting down from SymeFen.App");

            var postService = SimpleIoc.Default.GetInstance<PostPacketService>();
            // The posting thread is stopped before the packet-checking thread.
            postService.StopPostPacketThread();

            var checkService = SimpleIoc.Default.GetInstance<CheckForPacketService>();
            checkService.StopCheckForPacketThread();
        }
        
        public static bool IsAppInBackground { get; set; }


        #region Pages

        /// <summary>
        /// Each constant is the string passed to navigation to pick a screen. The values must stay
        /// unique, because two keys with the same value would resolve to the same screen.
        /// </summary>
        public static class PageKeys
        {
            // Page keys
            public const string LoginPageKey = "LoginView";
            public const string MainPageKey = "MainView";
            public const string MessagesPageKey = "MessagesView";
            public const string MessageDetailPageKey = "MessageDetailView";
            public const string CallOfferDetailPageKey = "CallOfferView";
            public const string VehicleTripStopsPageKey = "VehicleTripStopView";
            public const string CalloutResponsePageKey = "CalloutResponseView";
            public const string NoLoadResponsePageKey = "NoLoadResponseView";
            public const string PassengerTripStopDetailsPageKey = "PassengerTripStopDetailsView";
            public const string ChangePinPageKey = "ChangePinView";
            public const string DriverDrivingPageKey = "DriverDrivingView";
            public const string GpsDisabledPageKey = "GpsDisabledView";
            public const string ClientTermsPageKey = "ClientTermsView";
            public const string PostedPageKey = "PostedView";
            public const string TripCompletePageKey = "TripCompleteView";
            public const string NotPostedPageKey = "NotPostedView";
            public const string CovidCleaningPageKey = "CovidCleaningView";
            public const string CovidScreeningPageKey = "CovidScreeningView";
            public const string DailyVehicleInspectionPageKey = "DailyVehicleInspectionView";
            public const string LocationDisclosurePageKey = "LocationDisclosureView";
            public const string UpdateNewAppPageKey = "UpdateNewAppView";
        }

        #endregion
    }
}
