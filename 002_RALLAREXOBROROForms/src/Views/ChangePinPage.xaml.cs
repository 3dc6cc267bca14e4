/*
 * Hosts the PIN change form, bound to a view model from the shared container, and runs that view
 * model's change command when the last PIN field completes, like the button does.
 */
using System;
using RALLAREX.OBRORO.Core.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePinPage : ContentPage
    {
        ChangePinViewModel _viewModel = SimpleIoc.Default.GetInstance<ChangePinViewModel>();

        public ChangePinPage()
        {
            // Set before the markup loads, so its bindings attach to this view model.
            BindingContext = _viewModel;
            InitializeComponent();
        }

        void OBROROEntry_Completed(object sender, System.EventArgs e)
        {
            _viewModel.ChangePinCommand.Execute(null);
        }
    }
}
