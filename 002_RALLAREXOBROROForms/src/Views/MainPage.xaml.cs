/*
 * Resolves MainViewModel from SimpleIoc as the binding context, hides the navigation bar, and
 * consumes back presses.
 */
using RALLAREX.OBRORO.Core.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        #region Fields
        MainViewModel _ViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();
        #endregion

        public MainPage()
        {
            InitializeComponent();

            // The XAML's two-way IsPresented binding to IsMenuOpen resolves against this context.
            this.BindingContext = SimpleIoc.Default.GetInstance<MainViewModel>();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // True marks the press handled, so no page is popped.
            return true;
        }
    }
}
