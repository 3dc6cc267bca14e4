/*
 * Backs a stop view whose layout, bindings and triggers are all defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripStopCarouselView : ContentView
    {
        public TripStopCarouselView()
        {
            InitializeComponent();
        }
    }
}
