using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageView : ContentView
    {
        /// <summary>Called when the OK button is clicked.</summary>
        public Action OkClicked { get; set; } = null;

        /// <summary>Initializes a new instance of the <see cref="T:MessageView"/> class.</summary>
        /// <param name="title">String used for the title.</param>
        /// <param name="body">String used for the body.</param>
        /// <param name="buttonText">String used for the button text.</param>
        /// <param name="showOk">Whether the OK button is shown.</param>
        public MessageView(string title, string body, string buttonText, bool showOk = true)
        {
            InitializeComponent();

            lblTitle.Text = title;
            lblBody.Text = body;
            btnOK.Text = buttonText;
            btnOK.IsVisible = showOk;
        }

        /// <summary>Handles the Clicked event of the OK button.</summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event parameter.</param>
        public void OK_Clicked(object sender, EventArgs e)
        {
            OkClicked?.Invoke();
        }
    }
}
