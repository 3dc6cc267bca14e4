/*
 * Code-behind for a view holding one full-width "Get the App" button bound to a RedirectAppStore
 * command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateNewAppButtonsView : ContentView
    {
        public UpdateNewAppButtonsView()
        {
            // The button does nothing until a binding context supplies RedirectAppStore.
            InitializeComponent();
        }
    }
}
