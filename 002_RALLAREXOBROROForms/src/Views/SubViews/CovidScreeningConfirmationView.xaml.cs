/*
 * Shows the confirmation prompt as two labels with fixed text and no bindings.
 */
namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CovidScreeningConfirmationView : ContentView
    {
        public CovidScreeningConfirmationView()
        {
            // Builds the label tree from the compiled XAML; no state is set here.
            InitializeComponent();
        }
    }
}
