/*
 * Binds the page to the container's MainViewModel, so the XAML Go Offline button runs that model's
 * SetToNotPostedStateCommand.
 */
using CarouselView.FormsPlugin.Abstractions;

using GalaSoft.MvvmLight.Ioc;


using RALLAREX.OBRORO.Core;
using RALLAREX.OBRORO.Core.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostedPage : ContentPage
    {
        /// <summary>
        /// SimpleIoc returns one shared instance by default, so this page sees the same state as
        /// other pages.
        /// </summary>
        MainViewModel _ViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();

        public PostedPage()
        {
            // Set before InitializeComponent so child views inherit this context as they are
            // created.
            BindingContext = _ViewModel;
            InitializeComponent();
        }
    }
}
