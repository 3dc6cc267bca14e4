/*
 * Binds the page to the MainViewModel from the SimpleIoc container and sends a
 * TripStopsPageLoadedMessage through the MessagingService whenever the page appears.
 */
using RALLAREX.OBRORO.Core.ViewModels;
using RALLAREX.OBRORO.Forms.Controls;
using RALLAREX.OBRORO.Forms.Converters;
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;
using RALLAREX.OBRORO.Core.Services.Messaging;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Forms.Views.SubViews;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripStopsPage : ContentPage
    {
        MainViewModel _ViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();
        public TripStopsPage()
        {       
            // The binding context is assigned before InitializeComponent, so controls built from
            // the XAML pick it up as they are created.
            BindingContext = _ViewModel;
            InitializeComponent();
        }       
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first.
            SimpleIoc.Default.GetInstance<MessagingService>().Send(new TripStopsPageLoadedMessage());
        }
    }
}
