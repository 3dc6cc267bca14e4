/*
 * Code-behind for the login screen, which binds to a LoginViewModel taken from SimpleIoc, marks
 * the ATOM local state as set, hides the navigation bar and tightens spacing on short screens.
 * While the page is visible it watches the view model's property changes. It stops watching once
 * the driver state turns OFFLINE, and it preloads the menu SVGs the first time loading starts.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.ViewModels;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Forms.Helpers;

namespace RALLAREX.OBRORO.Forms.Views
{
    [DesignTimeVisible(true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private LoginViewModel _loginViewModel = SimpleIoc.Default.GetInstance<LoginViewModel>();
        /// <summary>
        /// Makes sure the SVG preload runs at most once for each page instance, even if IsLoading
        /// goes on and off several times.
        /// </summary>
        private bool _hasPreloadedSvgs = false;

        public LoginPage()
        {
            SimpleIoc.Default.GetInstance<StateChangeService>().SetLocalState(StateChangeType.ATOM, true);

            BindingContext = _loginViewModel;

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // We need to adjust the padding on small devices so everything fits nicely
            if (DeviceDisplayHelper.ScreenHeight < 621)
            {
                mainStack.Padding = new Thickness(30, 15);
                loginButton.Margin = new Thickness(0, 15);
                privacyPolicyLabel.Margin = new Thickness(0);
            }
        }

        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentDriverState")
            {
                if (_loginViewModel.CurrentDriverState == StateChangeType.OFFLINE)
                {
                    // Once the state is OFFLINE the page stops listening. The later removal in
                    // OnDisappearing then does nothing, and OnAppearing adds the handler again.
                    _loginViewModel.PropertyChanged -= viewModel_PropertyChanged;
                }
            }
            else if (e.PropertyName == "IsLoading" && _loginViewModel.IsLoading)
            {
                if (!_hasPreloadedSvgs)
                {
                    _hasPreloadedSvgs = true;
                    SvgHelper.PreloadMenuSvgs();
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Adding here and removing in OnDisappearing keeps the handler attached only while the
            // page is visible.
            _loginViewModel.PropertyChanged += viewModel_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _loginViewModel.PropertyChanged -= viewModel_PropertyChanged;
        }

        private void OBROROEntry_Completed(object sender, EventArgs e)
        {
            // Completing the entry runs the login command with a null parameter.
            _loginViewModel.LoginCommand.Execute(null);
        }
    }
}
