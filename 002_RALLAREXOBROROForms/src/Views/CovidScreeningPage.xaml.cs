/*
 * Gives the screening page its own view model and stops the hardware back button from leaving it.
 */
using RALLAREX.OBRORO.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CovidScreeningPage : ContentPage
    {
        public CovidScreeningPage()
        {
            BindingContext = new CovidScreeningViewModel();
            InitializeComponent();
        }
        /// <summary>
        /// Returning true marks the back press as handled, so the page stays open.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
