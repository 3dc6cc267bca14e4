using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingView : ContentView
    {
        public string LoadingText 
        {
            get => LoadingLabel.Text;
            set
            {
                LoadingLabel.Text = value;

                LoadingLabel.IsVisible = !string.IsNullOrEmpty(LoadingLabel.Text);
            } 
        }

        public LoadingView()
        {
            InitializeComponent();
        }
    }
}
