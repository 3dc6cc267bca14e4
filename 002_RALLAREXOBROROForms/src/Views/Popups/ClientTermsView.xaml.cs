/*
 * Shows a content view whose label displays the terms text passed in by the caller.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientTermsView : ContentView
    {
        public ClientTermsView(string clientTerms)
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates lblBody from the XAML.
            lblBody.Text = clientTerms;
        }
    }
}
