/*
 * Hosts a two-button row whose commands bind to NotifyRALLAREXCommand and CancelCommand on the
 * inherited binding context.
 */
namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CovidScreeningConfirmationButtonsView : ContentView
    {
        public CovidScreeningConfirmationButtonsView()
        {
            // Loads the compiled XAML; neither button works until a binding context supplies both
            // commands.
            InitializeComponent();
        }
    }
}
