/*
 * Builds popup content with an optional title, an optional body and two labelled buttons, and
 * passes each tap to a callback the caller assigns after construction.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TwoButtonMessageView : ContentView
    {
        public Action LeftButtonClicked { get; set; }
        public Action RightButtonClicked { get; set; }

        /// <summary>
        /// The right button text comes before the left in the parameters. A null or empty title or
        /// body hides its label rather than leaving a blank gap.
        /// </summary>
        public TwoButtonMessageView(string title, string body, string rightButtonText, string leftButtonText)
        {
            InitializeComponent();
            lblTitle.Text = title;
            lblTitle.IsVisible = !string.IsNullOrEmpty(title);
            lblBody.Text = body;
            lblBody.IsVisible = !string.IsNullOrEmpty(body);
            btnLeft.Text = leftButtonText;
            btnRight.Text = rightButtonText;
        }

        public void Left_Button_Clicked(object sender, EventArgs e)
        {
            // A tap before a callback is assigned does nothing.
            LeftButtonClicked?.Invoke();
        }

        public void Right_Button_Clicked(object sender, EventArgs e)
        {
            RightButtonClicked?.Invoke();
        }
    }
}
