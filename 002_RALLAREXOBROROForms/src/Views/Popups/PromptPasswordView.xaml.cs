/*
 * Creates and initializes its own view model, then sets it as the binding context before loading
 * the XAML whose PIN entry and log-in button bind to it.
 */
using Rg.Plugins.Popup.Pages;
using RALLAREX.OBRORO.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptPasswordView : ContentView
    {
        private PromptPasswordViewModel _ViewModel;

        public PromptPasswordView()
        {
            // Every instance builds a fresh view model rather than receiving one.
            _ViewModel = new PromptPasswordViewModel();
            _ViewModel.Init();

            BindingContext = _ViewModel;

            InitializeComponent();
        }
    }
}
