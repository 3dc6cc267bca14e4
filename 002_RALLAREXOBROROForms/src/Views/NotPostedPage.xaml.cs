/*
 * Resolves the container's MainViewModel and makes it the page's binding context, so the XAML
 * button binds to its command.
 */
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotPostedPage : ContentPage
    {        
        MainViewModel _ViewModel = SimpleIoc.Default.GetInstance<MainViewModel>();
        public NotPostedPage()
        {
            // The context is assigned before InitializeComponent, so each XAML binding finds the
            // view model as soon as it is created.
            BindingContext = _ViewModel;
            InitializeComponent();
        }
    }
}
