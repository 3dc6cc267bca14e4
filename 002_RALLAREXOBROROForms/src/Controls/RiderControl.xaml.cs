/*
 * Holds the passenger in a bindable Rider property; the view's markup binds to it through a
 * reference to the view itself, which styles the name label and shows or hides each aid icon.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiderControl : ContentView
    {
       
        public RiderControl()
        {
            InitializeComponent();           
        }



        public Rider Rider
        {
            get { return (Rider)GetValue(RiderProperty); }
            set
            {               
                // Bindings call SetValue directly and skip this setter, so code added here would
                // not run for bound values.
                SetValue(RiderProperty, value);
            }
        }

        public static readonly BindableProperty RiderProperty =
            BindableProperty.Create(nameof(Rider), typeof(Rider), typeof(RiderControl), null,BindingMode.OneWay);
    }
}
