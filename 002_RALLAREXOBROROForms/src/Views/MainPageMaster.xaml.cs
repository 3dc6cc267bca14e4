/*
 * Sets up the main page's master pane, binding it to the container's MainViewModel and reducing
 * the main stack's spacing on short screens.
 */
using RALLAREX.OBRORO.Core.ViewModels;
using RALLAREX.OBRORO.Forms.Helpers;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageMaster : ContentPage
    {
        public MainPageMaster()
        {
            // Must run before mainStack is used, because it creates the named elements.
            InitializeComponent();

            BindingContext = SimpleIoc.Default.GetInstance<MainViewModel>();

            // Screens under 620 high get spacing 20; taller ones keep the existing spacing.
            if (DeviceDisplayHelper.ScreenHeight < 620)
            {
                mainStack.Spacing = 20;
            }
        }
    }
}
