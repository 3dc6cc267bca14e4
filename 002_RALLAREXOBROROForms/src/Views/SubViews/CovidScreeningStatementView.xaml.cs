/*
 * Code-behind for a reusable view whose heading and numbered statements come entirely from its
 * compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CovidScreeningStatementView : ContentView
    {
        public CovidScreeningStatementView()
        {
            // Builds the labels from XAML, so their StaticResource style keys must be defined in
            // app resources.
            InitializeComponent();
        }
    }
}
