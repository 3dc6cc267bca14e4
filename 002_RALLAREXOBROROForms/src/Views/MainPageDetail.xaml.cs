/*
 * Code-behind for a page whose layout is compiled from XAML; the constructor only loads that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageDetail : ContentPage
    {
        public MainPageDetail()
        {
            // Builds the page's controls from the compiled XAML, so they exist only after this
            // call.
            InitializeComponent();
        }
    }
}
