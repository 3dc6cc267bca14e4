using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.SubViews
{
    /// <summary>
    /// Rallarex slim header view.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RALLAREXSlimHeaderView : ContentView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:RALLAREX.OBRORO.Forms.Views.SubViews.RALLAREXSlimHeaderView"/> class.
        /// </summary>
        public RALLAREXSlimHeaderView() => InitializeComponent();
    }
}
