using RALLAREX.OBRORO.Core.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripCompletePage : ContentPage
    {

        MainViewModel _ViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();

        /// <summary>
        /// Initializes a new instance of the <c cref="TripCompletePage"/>.
        /// </summary>
        public TripCompletePage()
        {
            InitializeComponent();

            BindingContext = _ViewModel;
        }

        /// <summary>
        /// Method that gets called by the framework when the page is navigated to and appears.
        /// </summary>
        protected override void OnAppearing()
        {
            var random = new Random();
            int badgeNum = random.Next(1, 5);
            base.OnAppearing();

            Badge.Source = $"badge_trip_complete{badgeNum}.svg";      
        }

    }

}
