/*
 * Displays the service offer screen, bound to a call offer view model from the MvvmLight default
 * container.
 */
using RALLAREX.OBRORO.Core.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceOfferPage : ContentPage
    {
        public ServiceOfferPage()
        {
            // Set before InitializeComponent, so bindings find the view model as the XAML is
            // built.
            BindingContext = SimpleIoc.Default.GetInstance<CallOfferViewModel>();
            InitializeComponent();
        }
    }
}
