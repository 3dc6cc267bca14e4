/*
 * Code-behind that exposes the label's text as Text and runs a caller-set command when the button
 * is clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GpsDisabledView : ContentView
    {
        public ICommand OpenSettingsClickedCommand { get; set; }

        public String Text
        {
            get { return GpsLabel.Text; }
            set
            {
                GpsLabel.Text = value;
            }
        }

        public GpsDisabledView()
        {
            // Creates GpsLabel, so Text works only after this call.
            InitializeComponent();
        }

        public void OK_Clicked(object sender, EventArgs e)
        {
            // If no command is set, the click does nothing; CanExecute is not checked.
            OpenSettingsClickedCommand?.Execute(null);
        }
    }
}
