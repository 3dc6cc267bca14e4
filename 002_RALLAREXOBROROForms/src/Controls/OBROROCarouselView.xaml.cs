/*
 * Hosts the markup-built carousel and exposes it through CarouselViewControl for outside code.
 */
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OBROROCarouselView : ContentView
    {
        public CarouselViewControl CarouselViewControl => Carousel;

        public OBROROCarouselView()
        {
            // This assigns Carousel from the markup, so CarouselViewControl returns null before it
            // runs.
            InitializeComponent();
        }
    }
}
