/*
 * Builds the body of a no-show popup from a yes/no result and a passenger name, handing both to
 * the XAML through an anonymous binding object that picks the icon and wording per result. Confirm
 * passes the stored stop to the stored command, and every button then closes the topmost popup.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms.Xaml;
using RALLAREX.OBRORO.Core.Models;

namespace RALLAREX.OBRORO.Forms.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoShowView : Xamarin.Forms.ContentView
    {
        private ICommand confirmCommand;
        /// <summary>
        /// Stays null when the name-only constructor is used, so Confirm then only closes the
        /// popup.
        /// </summary>
        private PassengerTripStopPU passengerTripStop;

        public NoShowView(bool result, string name, ICommand command = null)
        {
            confirmCommand = command;

            InitializeComponent();

            // Result also decides which buttons the XAML shows: Confirm and Cancel when true, Go
            // Back when false.
            BindingContext = new
            {
                Result = result,
                Name = name,
                Icon = (result ? "icon_noshow_success.svg" : "icon_noshow_failure.svg"),
                TextLine1 = (result ? "Passenger can be" : "Passenger can't be"),
                TextLine3 = (result ? "All school district" : "Not all school district")
            };
        }

        /// <summary>
        /// passengerTripStop must not be null, because its Passenger is read in the chained call
        /// before this body runs.
        /// </summary>
        public NoShowView(bool result, PassengerTripStopPU passengerTripStop, ICommand command = null) : this(result, passengerTripStop.Passenger.ToString(), command)
        {
            this.passengerTripStop = passengerTripStop;
        }

        void GoBack_Clicked(object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }

        void Confirm_Clicked(object sender, System.EventArgs e)
        {
            // Both the command and the stop are needed, so nothing runs when either is null.
            if (confirmCommand != null && passengerTripStop != null)
            {
                confirmCommand.Execute(passengerTripStop);
            }

            // The popup closes whether or not the command ran.
            PopupNavigation.Instance.PopAsync(true);
        }

        void Cancel_Clicked(object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
