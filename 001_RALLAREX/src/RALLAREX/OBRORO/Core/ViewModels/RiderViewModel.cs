/*
 * Wraps one rider for a list entry. Changing Rider or ShouldShowRequirements raises a change
 * notice for that property and for the tap command. The command is built lazily and opens the
 * passenger details dialog with both values, but only for riders that allow linking.
 */
namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class RiderViewModel : ViewModelBase
    {
        public RiderViewModel() : base(false, false)
        {
        }

        private Models.Packets.Common.Rider _Rider;
        public Models.Packets.Common.Rider Rider
        {
            get => this._Rider;
            set
            {
                // Returns early when the value is unchanged. Set then stores the value and raises
                // its own notice, so Rider is announced twice on a real change.
                if (Equals(this._Rider, value)) return;

                this.Set(() => this.Rider, ref this._Rider, value);
                this.RaisePropertyChanged(() => this.RiderTappedCommand);
                this.RaisePropertyChanged(() => this.Rider);
            }
        }

        private bool _ShouldShowRequirements;
        public bool ShouldShowRequirements
        {
            get => this._ShouldShowRequirements;
            set
            {
                if (this._ShouldShowRequirements == value) return;

                this._ShouldShowRequirements = value;
                this.RaisePropertyChanged(() => this.RiderTappedCommand);
                this.RaisePropertyChanged(() => this.ShouldShowRequirements);
            }
        }

        private GalaSoft.MvvmLight.Command.RelayCommand _RiderTappedCommand;
        /// <summary>
        /// The command is created on first access and reused afterwards, so every notice raised for
        /// it refers to the same instance.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand RiderTappedCommand => this._RiderTappedCommand ?? (this._RiderTappedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
        {
            // A rider whose ShouldLink is false ignores taps, and no dialog opens.
            if (!this.Rider.ShouldLink) return;

            Analytics.Checkpoint("RiderTappedCommand");
            // The rider and the requirements flag are passed to the named dialog as arguments, in
            // that order.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<Core.Interfaces.IMDDDialogService>().ShowNamedDialog("PassengerDetailsView", this.Rider, this.ShouldShowRequirements);
        }));
    }
}
