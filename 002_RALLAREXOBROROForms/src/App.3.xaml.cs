/*
 * Builds the app's navigation service by pairing each screen key with the page type it opens and a
 * flag marking it as a detail page. The service is built on the navigation stack of the page
 * currently set as the main page, so later navigation by key goes through that stack. Keys not in
 * this table have no page.
 */
using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Forms.Models;
using RALLAREX.OBRORO.Forms.ReverseDI;
using RALLAREX.OBRORO.Forms.Services;
using RALLAREX.OBRORO.Forms.Services.ReverseDi;
using RALLAREX.OBRORO.Forms.ShinyDelegates;
using RALLAREX.OBRORO.Forms.Views;
using Microsoft.Extensions.DependencyInjection;
using SymeFen.Core;
using SymeFen.Core.Interfaces;
using Shiny;
using Shiny.Locations;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Creates a new service on each call, and its route table is fixed at construction, so a
        /// new screen must be added here before any key can reach it.
        /// </summary>
        private IRBNavigationService ConfigNavigationService()
        {
            // Reads MainPage.Navigation at the time of the call, so MainPage must already be
            // assigned or this line throws a null reference exception.
            IRBNavigationService _nav = new NavigationService(MainPage.Navigation, new List<NavigationItem>
                        {
                            new NavigationItem { PageKey = "LoginView", IsDetail = false, PageType = typeof(LoginPage) },
                            new NavigationItem { PageKey = "ChangePinView", IsDetail = false, PageType = typeof(ChangePinPage) },
                            new NavigationItem { PageKey = "PostedView", IsDetail = true, PageType = typeof(PostedPage) },
                            new NavigationItem { PageKey = "NotPostedView", IsDetail = true, PageType = typeof(NotPostedPage) },
                            new NavigationItem { PageKey = "MainView", IsDetail = true, PageType = typeof(PostedPage) },
                            new NavigationItem { PageKey = "MessagesView", IsDetail = true, PageType = typeof(MessagesPage) },
                            new NavigationItem { PageKey = "CallOfferView", IsDetail = true, PageType = typeof(ServiceOfferPage) },
                            new NavigationItem { PageKey = "TripCompleteView", IsDetail = true, PageType = typeof(TripCompletePage) },
                            new NavigationItem { PageKey = "VehicleTripStopView", IsDetail = true, PageType = typeof(TripStopsPage) },
                            new NavigationItem { PageKey = "CovidCleaningView", IsDetail = false, PageType = typeof(CovidCleaningPage) },
                            new NavigationItem { PageKey = "CovidScreeningView", IsDetail = false, PageType = typeof(CovidScreeningPage) },
                            new NavigationItem { PageKey = "DailyVehicleInspectionView", IsDetail = false, PageType = typeof(DailyVehicleInspectionPage) },
                            new NavigationItem { PageKey = "LocationDisclosureView", IsDetail = false, PageType = typeof(LocationDisclosurePage) },
                            new NavigationItem { PageKey = "UpdateNewAppView", IsDetail = false, PageType = typeof(UpdateNewAppPage) },
                        });

            return _nav;
        }
    }
}
