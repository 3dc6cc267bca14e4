/*
 * Makes the user reach the end of the scrollable content before the bottom button confirms. Once
 * the scroll view has a real size and its content overflows, the button reads "Read More" and
 * scrolls to the end before switching to "Confirm", which runs the view model's command. Scrolling
 * near the end by hand also switches it. The back button is swallowed.
 */
using System;
using RALLAREX.OBRORO.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RALLAREX.OBRORO.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyVehicleInspectionPage : ContentPage
    {
        DailyVehicleInspectionViewModel _ViewModel;
        const int SCROLL_BUFFER = 10;

        public DailyVehicleInspectionPage()
        {
            InitializeComponent();

            BindingContext = _ViewModel = new DailyVehicleInspectionViewModel();
            scrollView.SizeChanged += ScrollView_SizeChanged;
            scrollView.Scrolled += ScrollView_Scrolled;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page can't be left this way.
            return true;
        }

        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Example: content 1000 high and view 600 give 400, so any ScrollY of 390 or more
            // switches to Confirm.
            if (e.ScrollY >= TotalScrollableY - SCROLL_BUFFER)
            {
                SetButtonToConfirm();
            }
        }

        void ScrollView_SizeChanged(object sender, EventArgs e)
        {
            // Do this check to make sure things actually loaded and they have a size
            if (scrollView.ContentSize.Height <= 0 || scrollView.Height <= 0)
            {
                return;
            }

            // When the content fits, the button is left unchanged.
            if (TotalScrollableY > 0)
            {
                SetButtonToReadMore();
            }
        }

        void SetButtonToConfirm()
        {
            confirmButton.Text = "Confirm";
            confirmButton.Command = _ViewModel.ConfirmCommand;
        }

        void SetButtonToReadMore()
        {
            confirmButton.Text = "Read More";
            confirmButton.Command = new Command(async () =>
            {
                await scrollView.ScrollToAsync(0, TotalScrollableY, true);
                SetButtonToConfirm();
            });
        }

        /// <summary>
        /// A null scrollView makes this 0 through the null-conditional and the coalesce.
        /// </summary>
        double TotalScrollableY => (scrollView?.ContentSize.Height - scrollView?.Height) ?? 0;
    }
}
