/*
 * Builds the install-new-version page, binding it to an UpdateNewAppViewModel and swallowing back
 * presses.
 */
using RALLAREX.OBRORO.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    /// <summary>
    /// The update new app page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateNewAppPage : ContentPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:RALLAREX.OBRORO.Forms.Views.UpdateNewAppPage"/> class.
        /// </summary>
        public UpdateNewAppPage()
        {
            // Set first so the subviews that InitializeComponent creates inherit this context.
            BindingContext = new UpdateNewAppViewModel();

            InitializeComponent();
        }

        /// <summary>
        /// Returning true marks the press as handled, so the back button never closes the page.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}
