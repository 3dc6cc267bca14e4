/*
 * Code-behind for a fixed view showing a bold heading and a note to download the driver app.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateNewAppStatementView : ContentView
    {
        public UpdateNewAppStatementView()
        {
            // The view has no bindings, so it needs no binding context.
            InitializeComponent();
        }
    }
}
