/*
 * Presents one passenger's stop in a trip list as either a pick-up or a drop-off, and turns that
 * stop into button-visibility flags plus a Rider record for display. Assigning either stop
 * property clears the other and then calls PassengerTripStopUpdated, which recomputes every flag
 * and rebuilds Rider from whichever stop remains. For pick-ups, CalculateAndSetNoShowStartTime
 * stamps a no-show start time onto the stop the first time it is called. The three tap commands
 * are not built here; they are assigned from outside through setters that raise change
 * notifications.
 */
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets.Common;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Messaging;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class PassengerViewModel : RiderViewModel
    {
        #region Fields

        private bool _isPassengerPickUp;
		private bool _isPickUpVisible;
		private bool _isPickedUpVisible;
		private bool _isDroppedOffVisible;
		private bool _isDropOffVisible;
		private bool _isPassengerButtonsVisible;
        /// <summary>
        /// Holds at most one non-null stop together with _PassengerTripStopDO; each stop setter
        /// nulls the other field before storing its own value.
        /// </summary>
        PassengerTripStopPU _PassengerTripStopPU;
		PassengerTripStopDO _PassengerTripStopDO; 

		private RelayCommand<PassengerViewModel> _PickUpTappedCommand;
        private RelayCommand<PassengerViewModel> _DropOffTappedCommand;
        private RelayCommand<PassengerViewModel> _NoShowTappedCommand;

        #endregion //Fields

        #region Properties

		public bool IsPassengerPickUp
		{
			get { return _isPassengerPickUp; }
			set
			{
				if (_isPassengerPickUp == value) return;

				_isPassengerPickUp = value;
				RaisePropertyChanged(() => IsPassengerPickUp);
			}
		}

		public bool IsPickUpVisible
		{
			get { return _isPickUpVisible; }
			set
			{
				if (_isPickUpVisible == value) return;

				_isPickUpVisible = value;
				RaisePropertyChanged(() => IsPickUpVisible);
			}
		}

		public bool IsPickedUpVisible
		{
			get { return _isPickedUpVisible; }
			set
			{
				if (_isPickedUpVisible == value) return;

				_isPickedUpVisible = value;
				RaisePropertyChanged(() => IsPickedUpVisible);
			}
		}

		public bool IsDroppedOffVisible
		{
			get { return _isDroppedOffVisible; }
			set
			{
				if (_isDroppedOffVisible == value) return;

				_isDroppedOffVisible = value;
				RaisePropertyChanged(() => IsDroppedOffVisible);
			}
		}

		public bool IsDropOffVisible
		{
			get { return _isDropOffVisible; }
			set
			{
				if (_isDropOffVisible == value) return;

				_isDropOffVisible = value;
				RaisePropertyChanged(() => IsDropOffVisible);
			}
		}

        public bool IsPassengerButtonsVisible
		{
			get { return _isPassengerButtonsVisible; }
			set
			{
				if (_isPassengerButtonsVisible == value) return;

				_isPassengerButtonsVisible = value;
				RaisePropertyChanged(() => IsPassengerButtonsVisible);
                
			}
		}


		/// <summary>
		/// Setting a non-null pick-up discards any drop-off, so PassengerTripStopUpdated takes the
		/// pick-up branch. Setting null leaves the drop-off untouched, and with both null the
		/// update changes nothing.
		/// </summary>
		public PassengerTripStopPU PassengerTripStopPU
		{
			get { return _PassengerTripStopPU; }
			set
			{
				if (Equals(_PassengerTripStopPU, value)) return;

				if (value != null)
					_PassengerTripStopDO = null;

				Set(() => PassengerTripStopPU, ref _PassengerTripStopPU, value);

				PassengerTripStopUpdated();
				RaisePropertyChanged(() => PassengerTripStopPU);
			}
		}

		/// <summary>
		/// Mirror of PassengerTripStopPU: a non-null drop-off clears the pick-up stop so the
		/// drop-off branch runs.
		/// </summary>
		public PassengerTripStopDO PassengerTripStopDO
		{
			get { return _PassengerTripStopDO; }
			set
			{
				if (Equals(_PassengerTripStopDO, value)) return;

				if (value != null)
					_PassengerTripStopPU = null;

				Set(() => PassengerTripStopDO, ref _PassengerTripStopDO, value);

				PassengerTripStopUpdated();
				RaisePropertyChanged(() => PassengerTripStopDO);
			}
		}

        #endregion Properties

        #region Constructor

        public PassengerViewModel() : base()
        {
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// The drop-off is checked first, so it wins if both stops were ever set. With neither set,
        /// no flags change and Rider keeps its previous value.
        /// </summary>
        public void PassengerTripStopUpdated()
        {
            if (PassengerTripStopDO != null)
            {
                IsPassengerPickUp = false;
                IsPickUpVisible = false;
                IsPickedUpVisible = false;
                // Exactly one of the two drop-off flags is true: drop-off while the stop is
                // pending, dropped-off once it is Completed.
                IsDropOffVisible = PassengerTripStopDO.StopStatus != StopStatusType.Completed;
                IsDroppedOffVisible = (PassengerTripStopDO.StopStatus == StopStatusType.Completed);


				var comment = PassengerTripStopDO.Comment;
				// A drop-off rider has an empty capacity and no vehicle attributes. An empty
				// comment yields a null DropOffComments list rather than a list holding an empty
				// string.
				Rider = new Models.Packets.Common.Rider
                {
                    Name = PassengerTripStopDO.Passenger.ToString(),
                    Capacity = string.Empty,
                    VehicleAttributes = new List<string>(),
					DropOffComments = (comment == string.Empty) ? null : new List<string>()
                    {
                        comment
                    }
                };
			}
            else if (PassengerTripStopPU != null)
            {
                IsPassengerPickUp = true;
                IsDropOffVisible = false;
                IsDroppedOffVisible = false;
                // A no-showed stop keeps the pick-up button visible even when Completed. For
                // example, Completed with IsNoShowed true gives IsPickUpVisible true and
                // IsPickedUpVisible false.
                IsPickUpVisible = PassengerTripStopPU.StopStatus != StopStatusType.Completed || PassengerTripStopPU.IsNoShowed;
                IsPickedUpVisible = PassengerTripStopPU.StopStatus == StopStatusType.Completed && !PassengerTripStopPU.IsNoShowed;
                
                var comment = PassengerTripStopPU.Comment;
                Rider = new Models.Packets.Common.Rider
                {
                    Name = PassengerTripStopPU.Passenger.ToString(),
                    Capacity = PassengerTripStopPU.CEPCapacity,
                    VehicleAttributes = PassengerTripStopPU.CEPVehicleAttributes ?? new List<string>(),
                    PickUpComments = (comment == string.Empty) ? null : new List<string>()
                    {
                        comment
                    }
                };
			}
        }

        /// <summary>
        /// Runs only for pick-ups and only while NoShowStartTime is unset, so repeated calls keep
        /// the first computed time.
        /// </summary>
        public void CalculateAndSetNoShowStartTime()
        {
            if (IsPassengerPickUp)
            {
                if (!PassengerTripStopPU.NoShowStartTime.HasValue)
                {
                    // if no no show time is set, use the current no show wait time
                    var arrivalWindowStart = PassengerTripStopPU.ArrivalWindowStartTimeUTC;
                    var secondsToNoShow = PassengerTripStopPU.NoShowWaitSeconds;

                    if (DateTime.UtcNow < arrivalWindowStart)
                    {
                        // if we are not yet to the arrival window, add the differenz to the no show wait time
                        secondsToNoShow += (int)(arrivalWindowStart - DateTime.UtcNow).TotalSeconds;
                    }

                    PassengerTripStopPU.NoShowStartTime = DateTime.Now.AddSeconds(secondsToNoShow);
                }
            }
        }

		#endregion //Methods

		#region Commands

		public RelayCommand<PassengerViewModel> PickUpTappedCommand
		{
			get { return _PickUpTappedCommand; }
			set
			{
				if (Equals(_PickUpTappedCommand, value)) return;

				_PickUpTappedCommand = value;
				RaisePropertyChanged(() => PickUpTappedCommand);

			}
		}

		public RelayCommand<PassengerViewModel> DropOffTappedCommand
		{
			get { return _DropOffTappedCommand; }
			set
			{
				if (Equals(_DropOffTappedCommand, value)) return;

				_DropOffTappedCommand = value;
				RaisePropertyChanged(() => DropOffTappedCommand);

			}
		}

        public RelayCommand<PassengerViewModel> NoShowTappedCommand
        {
            get { return _NoShowTappedCommand; }
            set
            {
                if (Equals(_NoShowTappedCommand, value))
                {
                    return;
                }

                _NoShowTappedCommand = value;
                RaisePropertyChanged(() => NoShowTappedCommand);
            }
        }
		#endregion //Commands
	}
}
