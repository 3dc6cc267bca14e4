/*
 * Shows a callout response from dispatch as a pop-up page; Close dismisses it through the navigation
 * service.
 */
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Models;
using SymeFen.Core.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalloutResponsePage : ContentPage
    {
        public CalloutResponsePage(CalloutResponseData calloutResponse)
        {
            BindingContext = calloutResponse;

            InitializeComponent();
        }

        async void Close_Clicked(object sender, System.EventArgs e)
        {
            await SimpleIoc.Default.GetInstance<IRBNavigationService>().DismissModalDialog();
        }
    }
}
