/*
 * Shows the cleaning confirmation layout, binds it to a new view model, and ignores the hardware
 * back button.
 */
using RALLAREX.OBRORO.Core.ViewModels;
using RALLAREX.OBRORO.Forms.Views.SubViews;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CovidCleaningPage : ContentPage
    {
        public CovidCleaningPage()
        {
            // The layout's Confirm button takes its command from this view model.
            BindingContext = new CovidCleaningViewModel();

            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it never leaves the page.
            return true;
        }
    }
}
