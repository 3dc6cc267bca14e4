/*
 * Shows an outdated-version popup whose button opens the update link given at construction, always
 * closes the top popup, and only then, if opening failed, shows an error dialog after logging the
 * exception to analytics.
 */
using System;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Symefen.Mobile.Analytics;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppUpdateView : ContentView
    {
        private readonly string _updateUrl;

        public AppUpdateView(string updateUrl)
        {
            InitializeComponent();
            _updateUrl = updateUrl;
        }

        private async void AppUpdateButton_Clicked(object sender, EventArgs e)
        {
            // The flag holds the error dialog until after PopAsync, so the popup closes on both
            // success and failure.
            bool hasError = false;

            try
            {
                // new Uri throws on a null or malformed link, and that is caught below like a
                // launch failure.
                await Launcher.OpenAsync(new Uri(_updateUrl));
            }
            catch (Exception ex)
            {
                hasError = true;
                SimpleIoc.Default.GetInstance<IAnalyticsService>().TrackException(nameof(AppUpdateButton_Clicked), ex, null);
            }

            await PopupNavigation.Instance.PopAsync(true);

            if (hasError)
            {
                await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowError("Unable to open update link, please call dispatch", "Error", "OK", null);
            }
        }
    }
}
