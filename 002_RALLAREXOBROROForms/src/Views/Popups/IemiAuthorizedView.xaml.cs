/*
 * Shows a title, body text and an IMEI in labels, then opens a stored URL in the system browser
 * when the OK handler runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IemiAuthorizedView : ContentView
    {
        private readonly string _url;

        public IemiAuthorizedView(string title, string body, string imei, string url)
        {
            // Must run first, since it creates the labels from the XAML that the next lines fill.
            InitializeComponent();
            
            lblTitle.Text = title;
            lblBody.Text = body;
            lblImei.Text = imei;
            // Kept until OK_Clicked passes it to the browser.
            _url = url;
        }

        public async void OK_Clicked(object sender, EventArgs e)
        {
            await Xamarin.Essentials.Browser.OpenAsync(_url);
        }
    }
}
