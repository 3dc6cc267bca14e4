/*
 * Moves the app between pages listed in NavigationItems, building each page by reflection from its
 * key and placing it on one of two stacks. Until a MainPage sits at the bottom of the main stack
 * and DetailNavigation is set, pages and pop-ups go on MainNavigation; after that they go on
 * DetailNavigation. Opening a detail page makes it the bottom of a stack, so the user cannot go
 * back past it. GotoRootView swaps the root page back in and drops the side-menu references. In
 * the side-menu layout, pop-ups requested while one is showing wait in a queue and appear one per
 * dismissal.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Symefen.Mobile.Analytics;
using GalaSoft.MvvmLight.Ioc;
using SymeFen.Core.Interfaces;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Forms.Models;
using RALLAREX.OBRORO.Forms.Views;
using RALLAREX.OBRORO.Forms.Extensions;
using RALLAREX.OBRORO.Core.Core.Interfaces;



namespace RALLAREX.OBRORO.Forms.Services
{
    public class NavigationService : IRBNavigationService
    {
        /// <summary>
        /// Holds pop-up requests made while a pop-up is already on the detail modal stack; first
        /// in, first out, drained one item per DismissModalDialog.
        /// </summary>
        Queue<NavigationQueueItem> _modalQueue = new Queue<NavigationQueueItem>();

        /// <summary>
        /// Worked out from the top of the active stack on every read, so the top page's type must
        /// appear in NavigationItems.
        /// </summary>
        public string CurrentPageKey => GetCurrentPageKey();

        public string RootPageKey { get; set; } = "LoginView";
        
        public bool IsOnRootPage => GetCurrentPageKey() == RootPageKey;
        
        /// <summary>
        /// A null navigation counts as no pop-up, because the null-propagated count compares as
        /// false.
        /// </summary>
        public bool IsModalVisible => DetailNavigation?.ModalStack?.Count > 0 || MainNavigation?.ModalStack?.Count > 0;
        
        public INavigation DetailNavigation { get; set; }
        
        public INavigation MainNavigation { get; set; }
        
        public MasterDetailPage MasterDetailPage { get; set; }
        
        public List<NavigationItem> NavigationItems { get; set; }

        /// <summary>
        /// DetailNavigation and MasterDetailPage stay null until NavigateTo opens the first detail
        /// page.
        /// </summary>
        public NavigationService(INavigation mainNavigation, List<NavigationItem> navigationItems)
        {
            MainNavigation = mainNavigation;
            NavigationItems = navigationItems;
        }

        public void ClearModalQueue()
        {
            _modalQueue.Clear();
        }

        /// <summary>
        /// Does nothing when the active stack has no pop-up; only the side-menu branch goes on to
        /// the queue.
        /// </summary>
        public async Task DismissModalDialog()
        {
            if(IsUsingMasterDetail)
            {
                if(DetailNavigation.ModalStack.Count > 0){
                await DetailNavigation.PopModalAsync();

                    if(_modalQueue.Count > 0)
                    {
                        // Dequeued before showing; if another pop-up is still on the stack,
                        // ShowModalDialog puts the item back at the end of the queue.
                        var modalQueueItem = _modalQueue.Dequeue();
                        ShowModalDialog(modalQueueItem.PageKey, modalQueueItem.Parameter);
                    }
                }
            }
            else if(MainNavigation.ModalStack.Count > 0)
            {
                await MainNavigation.PopModalAsync();
            }
        }

        public void GoBack()
        {
            // Keeps the bottom page, so a stack of [Home] is left alone; with no detail navigation
            // the check is false.
            if (DetailNavigation?.NavigationStack.Count > 1)
            {
                DetailNavigation.PopAsync();
            }
        }

        /// <summary>
        /// Builds the page anew through NavigateTo, placed by its IsDetail flag, rather than
        /// popping back to it.
        /// </summary>
        public void GoBack(string pageKey)
        {
            NavigateTo(pageKey);
        }

        public void GotoRootView()
        {
            SimpleIoc.Default.GetInstance<IAnalyticsService>()
                .NavigatinToPage(RootPageKey);
            if (!IsOnRootPage)
            {
                // Inserting under the current bottom and popping to root turns [MainPage] into
                // [root page], with no animation.
                MainNavigation.InsertPageBefore(CreatePage(RootPageKey), MainNavigation.NavigationStack[0]);
                MainNavigation.PopToRootAsync(false);
                // Clearing these makes IsUsingMasterDetail false, so the next detail page builds a
                // fresh MainPage.
                MasterDetailPage = null;
                DetailNavigation = null;
            }
            else
            {
                MainNavigation.PopToRootAsync();
            }

        }

        public void NavigateTo(string pageKey)
        {
            NavigateTo(pageKey, null);
        }

        /// <summary>
        /// An unknown key shows an error and returns before analytics or any stack change.
        /// </summary>
        public void NavigateTo(string pageKey, object parameter)
        {
            var navigationItem = NavigationItems.Find(x => x.PageKey == pageKey);
            if (navigationItem == null)
            {
                SimpleIoc.Default.GetInstance<IMDDDialogService>()
                    .ShowError($"Page {pageKey} has not been created yet", "Page not created", "OK", null);
                return;
            }
            SimpleIoc.Default.GetInstance<IAnalyticsService>()
                .NavigatinToPage(pageKey);
            
            if (navigationItem.IsDetail)
            {
                if (IsUsingMasterDetail)
                {
                    // On Android the existing detail NavigationPage is reused: [A, B] becomes
                    // [New] by inserting under A and popping to root.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        DetailNavigation.InsertPageBefore(CreatePage(pageKey, parameter), DetailNavigation.NavigationStack[0]);
                        DetailNavigation.PopToRootAsync(false);
                    }
                    else
                    {
                        // Elsewhere the whole Detail is replaced, so DetailNavigation must be
                        // re-read from the new NavigationPage.
                        MasterDetailPage.Detail = new NavigationPage(CreatePage(pageKey, parameter))
                        {
                            BarBackgroundColor = Xamarin.Forms.Application.Current.GetColor("PrimaryColor"),
                            BarTextColor = Xamarin.Forms.Application.Current.GetColor("White")
                        };
                        DetailNavigation = MasterDetailPage.Detail.Navigation;
                    }
                }
                else
                {
                    // First detail page: the main stack becomes [MainPage] by inserting it under
                    // the current bottom and popping to it.
                    MasterDetailPage = new MainPage();
                    MasterDetailPage.Detail = new NavigationPage(CreatePage(pageKey, parameter))
                    {
                        BarBackgroundColor = Xamarin.Forms.Application.Current.GetColor("PrimaryColor"),
                        BarTextColor = Xamarin.Forms.Application.Current.GetColor("White")
                    };
                    
                    MainNavigation.InsertPageBefore(MasterDetailPage, MainNavigation.NavigationStack[0]);
                    
                    MainNavigation.PopToRootAsync(false);
                    // Set last, this completes the condition that IsUsingMasterDetail checks.
                    DetailNavigation = MasterDetailPage.Detail.Navigation;
                }
            }
            else
            {
                if (IsUsingMasterDetail)
                {
                    DetailNavigation.PushAsync(CreatePage(pageKey, parameter));
                }
                else
                {
                    MainNavigation.PushAsync(CreatePage(pageKey, parameter));
                }
            }
        }

        /// <summary>
        /// Reported to analytics even when the pop-up is only queued; on MainNavigation pop-ups
        /// always push straight on top.
        /// </summary>
        public void ShowModalDialog(string pageKey, object parameter = null)
        {
            SimpleIoc.Default.GetInstance<IAnalyticsService>()
                .NavigatinToPage(pageKey);
            
            if (IsUsingMasterDetail)
            {
                if(DetailNavigation.ModalStack?.Count > 0)
                {
                    // The key must be in NavigationItems here, since the found item's key is what
                    // gets queued.
                    var itemToShow = NavigationItems.Find(x => x.PageKey == pageKey);
                    _modalQueue.Enqueue(new NavigationQueueItem()
                    {
                        PageKey = itemToShow.PageKey,
                        Parameter = parameter
                    });
                }
                else
                {
                    DetailNavigation.PushModalAsync(CreatePage(pageKey, parameter));
                }
            }
            else
            {
                MainNavigation.PushModalAsync(CreatePage(pageKey, parameter));
            }
        }

        /// <summary>
        /// A non-null parameter is passed as the only constructor argument, so the page type needs
        /// a matching one-argument constructor; otherwise a parameterless constructor is used.
        /// </summary>
        private Page CreatePage(string pageKey, object parameter = null)
        {
            var navigationItem = NavigationItems.Find(x => x.PageKey == pageKey);
            Page pageToReturn = null;

            if (parameter == null)
            {
                pageToReturn = (Page)Activator.CreateInstance(navigationItem.PageType);
            }
            else
            {
                pageToReturn = (Page)Activator.CreateInstance(navigationItem.PageType, parameter);
            }

            return pageToReturn;
        }

        /// <summary>
        /// A pop-up counts as the current page. For example, detail stack [Home, Details] with
        /// modal [Picker] gives Picker's key.
        /// </summary>
        private string GetCurrentPageKey()
        {
            if (IsUsingMasterDetail)
            {
                if (DetailNavigation.ModalStack?.Count > 0)
                {
                    var pageType = DetailNavigation.ModalStack[DetailNavigation.ModalStack.Count - 1].GetType();
                    return NavigationItems.Find(x => x.PageType == pageType).PageKey;
                }
                else
                {
                    var pageType = DetailNavigation.NavigationStack[DetailNavigation.NavigationStack.Count - 1].GetType();
                    return NavigationItems.Find(x => x.PageType == pageType).PageKey;
                }
            }
            else
            {
                if (MainNavigation.ModalStack?.Count > 0)
                {
                    var pageType = MainNavigation.ModalStack[MainNavigation.ModalStack.Count - 1].GetType();
                    return NavigationItems.Find(x => x.PageType == pageType).PageKey;
                }
                else
                {
                    var pageType = MainNavigation.NavigationStack[MainNavigation.NavigationStack.Count - 1].GetType();
                    return NavigationItems.Find(x => x.PageType == pageType).PageKey;
                }
            }
        }
        /// <summary>
        /// The count check guards index 0 on an empty stack, and needing DetailNavigation lets
        /// GotoRootView end the side-menu layout by clearing it.
        /// </summary>
        public bool IsUsingMasterDetail => MainNavigation.NavigationStack.Count > 0 && MainNavigation.NavigationStack[0].GetType() == typeof(MainPage) && DetailNavigation != null;

        /// <summary>
        /// Keeps the parameter with the key, so a queued pop-up is later built with the same
        /// constructor argument.
        /// </summary>
        private class NavigationQueueItem
        {
            public string PageKey { get; set; }

            public object Parameter { get; set; }
        }
    }
}
