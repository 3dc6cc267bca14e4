/*
 * Shows one vehicle trip stop and its passengers, and turns the driver's taps into event packets
 * sent through PostPacketService. Assigning VehicleTripStop runs OnVehicleTripStopItemUpdated.
 * That method copies stop fields into bindable properties, then refreshes or rebuilds the
 * PassengerViewModel list, and finally recomputes button visibility and the indicator state. The
 * arrive, pick-up, drop-off, drop-off-all and no-show commands update the underlying model objects
 * and send packets. After passenger events, AutoNavigate sends a Depart packet once all pick-ups
 * and drop-offs are complete, and it always broadcasts CallInformationUpdatedMessage. An approved
 * no-show arrives as a NoShowApprovedMessage, which triggers the NoLoad packet; Cleanup
 * unregisters that subscription.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Helpers;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using SymeFen.Core;
using Shiny.Locations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class TripStopViewModel : ViewModelBase
    {
        /// <summary>
        /// Subscribes this instance to NoShowApprovedMessage for its whole life; Cleanup removes
        /// the subscription, so Cleanup must run before the view model is dropped.
        /// </summary>
        public TripStopViewModel() : base(false, false)
        {
            MessagingService.Register<NoShowApprovedMessage>(this,
                msg => NoShowApprovedHandler(msg.PassengerTripStop));
        }

        private VehicleTripStop _VehicleTripStop;
        /// <summary>
        /// The setter returns early when Equals reports the same stop. Otherwise it stores the
        /// value and rebuilds all derived state through OnVehicleTripStopItemUpdated. CanAutoArrive
        /// and the address command are re-raised because both read VehicleTripStop.
        /// </summary>
        public VehicleTripStop VehicleTripStop
        {
            get { return _VehicleTripStop; }
            set
            {
                if (Equals(_VehicleTripStop, value))
                {
                    return;
                }
                Set(() => VehicleTripStop, ref _VehicleTripStop, value);
                OnVehicleTripStopItemUpdated();

                RaisePropertyChanged(nameof(CanAutoArrive));
                RaisePropertyChanged(nameof(VehicleTripStopAddressCommand));
                RaisePropertyChanged(nameof(VehicleTripStop));
            }
        }

        /// <summary>
        /// Reads VehicleTripStop directly, so a stop must be assigned first. It is true only while
        /// the stop allows arriving and its status is still Incomplete; once arrival moves the
        /// status to InProgress, it turns false.
        /// </summary>
        public bool CanAutoArrive
        {
            get
            {
                return VehicleTripStop.CanArrive && VehicleTripStop.VtsStatus == StopStatusType.Incomplete;
            }
        }

        /// <summary>
        /// The arrive, disabled and complete flags are set together by UpdateButtonVisibility, and
        /// after each refresh exactly one of the three is true.
        /// </summary>
        private bool _IsArriveButtonVisible;
        public bool IsArriveButtonVisible
        {
            get { return _IsArriveButtonVisible; }
            set
            {
                if (_IsArriveButtonVisible == value)
                {
                    return;
                }
                _IsArriveButtonVisible = value;

                RaisePropertyChanged(nameof(IsArriveButtonVisible));
            }
        }

        private bool _IsDisabledButtonVisible;
        public bool IsDisabledButtonVisible
        {
            get { return _IsDisabledButtonVisible; }
            set
            {
                if (_IsDisabledButtonVisible == value)
                {
                    return;
                }
                _IsDisabledButtonVisible = value;

                RaisePropertyChanged(nameof(IsDisabledButtonVisible));
            }
        }

        private bool _IsCompleteButtonVisible;
        public bool IsCompleteButtonVisible
        {
            get { return _IsCompleteButtonVisible; }
            set
            {
                if (_IsCompleteButtonVisible == value)
                {
                    return;
                }
                _IsCompleteButtonVisible = value;

                RaisePropertyChanged(nameof(IsCompleteButtonVisible));
            }
        }

        /// <summary>
        /// Drop-off and dropped-off apply only to stops where IsAllDropOffs holds.
        /// DropOffAllTappedCommand flips them at once, and UpdateButtonVisibility recomputes them
        /// from PassengerDropOffsComplete.
        /// </summary>
        private bool _IsDropOffButtonVisible;
        public bool IsDropOffButtonVisible
        {
            get { return _IsDropOffButtonVisible; }
            set
            {
                if (_IsDropOffButtonVisible == value)
                {
                    return;
                }
                _IsDropOffButtonVisible = value;

                RaisePropertyChanged(nameof(IsDropOffButtonVisible));
            }
        }

        private bool _IsDroppedOffButtonVisible;
        public bool IsDroppedOffButtonVisible
        {
            get { return _IsDroppedOffButtonVisible; }
            set
            {
                if (_IsDroppedOffButtonVisible == value)
                {
                    return;
                }
                _IsDroppedOffButtonVisible = value;
                RaisePropertyChanged(nameof(IsDroppedOffButtonVisible));
            }
        }

        /// <summary>
        /// Mirrors VtsStatus == InProgress and is set in OnVehicleTripStopItemUpdated.
        /// </summary>
        private bool _isStopInProgress;
        public bool IsStopInProgress
        {
            get { return _isStopInProgress; }
            set
            {
                if (_isStopInProgress == value)
                {
                    return;
                }
                _isStopInProgress = value;

                RaisePropertyChanged(nameof(IsStopInProgress));
            }
        }

        private string _HeaderText;
        public string HeaderText
        {
            get { return _HeaderText; }
            set
            {
                // Ordinal comparison means only an exact text change raises a notification; a null
                // to empty change still counts as a change.
                if (string.Equals(_HeaderText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _HeaderText = value;

                RaisePropertyChanged(nameof(HeaderText));
            }
        }

        private int _VehicleTripId;
        public int VehicleTripId
        {
            get { return _VehicleTripId; }
            set
            {
                if (_VehicleTripId == value)
                {
                    return;
                }
                _VehicleTripId = value;

                RaisePropertyChanged(nameof(VehicleTripId));
            }
        }

        private int _NumOfPickUps;
        /// <summary>
        /// Holds the count of the stop's pick-up list, or 0 when that list is null.
        /// </summary>
        public int NumOfPickUps
        {
            get { return _NumOfPickUps; }
            set
            {
                if (_NumOfPickUps == value)
                {
                    return;
                }
                _NumOfPickUps = value;

                RaisePropertyChanged(nameof(NumOfPickUps));
            }
        }

        private int _NumOfDropOffs;
        public int NumOfDropOffs
        {
            get { return _NumOfDropOffs; }
            set
            {
                if (_NumOfDropOffs == value)
                {
                    return;
                }
                _NumOfDropOffs = value;

                RaisePropertyChanged(nameof(NumOfDropOffs));
            }
        }

        private string _Address;
        public string Address
        {
            get { return _Address; }
            set
            {
                if (string.Equals(_Address, value, StringComparison.Ordinal))
                {
                    return;
                }
                _Address = value;

                RaisePropertyChanged(nameof(Address));
            }
        }

        private string _ArrivalTime;
        public string ArrivalTime
        {
            get { return _ArrivalTime; }
            set
            {
                if (string.Equals(_ArrivalTime, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ArrivalTime = value;

                RaisePropertyChanged(nameof(ArrivalTime));
            }
        }

        private string _ClientTerms;
        /// <summary>
        /// The setter also re-raises ShowClientTermsCommand, so bindings re-read the command when
        /// the terms change. The command does nothing while the text is null or empty.
        /// </summary>
        public string ClientTerms
        {
            get { return _ClientTerms; }
            set
            {
                if (string.Equals(_ClientTerms, value, StringComparison.Ordinal))
                {
                    return;
                }
                _ClientTerms = value;

                RaisePropertyChanged(nameof(ShowClientTermsCommand));
                RaisePropertyChanged(nameof(ClientTerms));
            }
        }

        private bool _IsSelected;
        /// <summary>
        /// A selection change recomputes TripIndicatorStateEnum, which combines selection with
        /// completion.
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected == value)
                {
                    return;
                }
                Set(() => IsSelected, ref _IsSelected, value);

                UpdateTripIndicatorStateEnum();

                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        private TripIndicatorStateEnum _TripIndicatorStateEnum;
        /// <summary>
        /// Only UpdateTripIndicatorStateEnum computes this value, from IsSelected and
        /// IsTripStopComplete.
        /// </summary>
        public TripIndicatorStateEnum TripIndicatorStateEnum
        {
            get { return _TripIndicatorStateEnum; }
            set
            {
                if (_TripIndicatorStateEnum == value)
                {
                    return;
                }
                Set(() => TripIndicatorStateEnum, ref _TripIndicatorStateEnum, value);
                RaisePropertyChanged(nameof(TripIndicatorStateEnum));
            }
        }

        //this may correspond to a different VTS, so it shouldn't be sourcegenerated.
        private int _TripStopNumber;
        /// <summary>
        /// Both this setter and IsCurrentStop rebuild TripStopInfo from the current number and flag
        /// pair, so TripStopInfo follows whichever changed last.
        /// </summary>
        public int TripStopNumber
        {
            get { return _TripStopNumber; }
            set
            {
                if (_TripStopNumber == value)
                {
                    return;
                }
                Set(() => TripStopNumber, ref _TripStopNumber, value);
                TripStopInfo = new TripStopInfo(TripStopNumber, IsCurrentStop);

                RaisePropertyChanged(nameof(TripStopNumber));
            }
        }

        private bool _IsCurrentStop;
        public bool IsCurrentStop
        {
            get { return _IsCurrentStop; }
            set
            {
                if (_IsCurrentStop == value)
                {
                    return;
                }
                Set(() => IsCurrentStop, ref _IsCurrentStop, value);

                TripStopInfo = new TripStopInfo(TripStopNumber, IsCurrentStop);

                RaisePropertyChanged(nameof(IsCurrentStop));
            }
        }

        private bool _IsTripStopComplete;
        /// <summary>
        /// Set from VtsStatus == Completed. It drives the complete button and the COMPLETED_*
        /// indicator states.
        /// </summary>
        public bool IsTripStopComplete
        {
            get { return _IsTripStopComplete; }
            set
            {
                if (_IsTripStopComplete == value)
                {
                    return;
                }

                Set(() => IsTripStopComplete, ref _IsTripStopComplete, value);
                UpdateTripIndicatorStateEnum();
                RaisePropertyChanged(nameof(IsTripStopComplete));
            }
        }

        private TripStopInfo _TripStopInfo;
        public TripStopInfo TripStopInfo
        {
            get { return _TripStopInfo; }
            set
            {
                if (Equals(_TripStopInfo, value))
                {
                    return;
                }
                Set(() => TripStopInfo, ref _TripStopInfo, value);
                RaisePropertyChanged(nameof(TripStopInfo));
            }
        }

        private List<PassengerViewModel> _Passengers = new List<PassengerViewModel>();
        /// <summary>
        /// List&lt;T&gt; raises no collection events, so bindings see a change only when the whole
        /// list is replaced. OnVehicleTripStopItemUpdated replaces it whenever the passenger count
        /// differs.
        /// </summary>
        public List<PassengerViewModel> Passengers
        {
            get { return _Passengers; }
            set
            {
                if (Equals(_Passengers, value))
                {
                    return;
                }
                Set(() => Passengers, ref _Passengers, value);
                RaisePropertyChanged(nameof(Passengers));
            }
        }

        private RelayCommand _ShowClientTermsCommand;

        public RelayCommand ShowClientTermsCommand
        {
            get
            {
                // Created once and cached. It shows the "ClientTermsView" dialog with the terms
                // text as its argument, and skips the dialog when ClientTerms is null or empty.
                return _ShowClientTermsCommand ?? (_ShowClientTermsCommand = new RelayCommand(() =>
                {
                    if (!string.IsNullOrEmpty(ClientTerms))
                    {
                        Analytics.Checkpoint("ShowClientTermsCommand");

                        SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowNamedDialog("ClientTermsView", ClientTerms);
                    }
                }));
            }
        }

        private RelayCommand _VehicleTripStopArriveCommand;
        public RelayCommand VehicleTripStopArriveCommand
        {
            get
            {
                // Cached. It asks the driver to confirm being near the location; "No" ends the
                // command. "Yes" calls VehicleTripStopArriveAsync with isAutoArrive false, which
                // skips the geofence check.
                return _VehicleTripStopArriveCommand ?? (_VehicleTripStopArriveCommand = new RelayCommand(async () =>
                {
                    Analytics.Checkpoint("VehicleTripStopArriveCommand");

                    if (!await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowMessage("", "Are you sure you are close to the designated location?", "Yes", "No", null))
                    {
                        return;
                    }

                    await VehicleTripStopArriveAsync();
                }));
            }
        }

        /// <summary>
        /// Marks the stop arrived and sends an Arrive packet, or Auto_Arrive when isAutoArrive is
        /// true. Auto arrival first needs a geofence region entered for this stop's ID, and the
        /// packet envelope's coordinates, converted by LocationHelper.ConvertFromRhapsody, must lie
        /// inside it. Otherwise the method returns with nothing changed. The method acts only while
        /// the status is Incomplete: a first call moves it to InProgress, and any later call does
        /// nothing.
        /// </summary>
        public async Task VehicleTripStopArriveAsync(bool isAutoArrive = false)
        {
            var geofenceArrivePacket = new VehicleTripStopEventPacket();

            if (isAutoArrive)
            {
                var geofenceManager = SimpleIoc.Default.GetInstance<IMDDGeofenceManager>();
                // A null result means no region has been entered for this stop, which ends auto
                // arrival below.
                var radius = geofenceManager.GetEnteredRegionForVTSID(VehicleTripStop.VehicleTripStopID);
                var lat = LocationHelper.ConvertFromRhapsody(geofenceArrivePacket.Envelope.Latitude);
                var lon = LocationHelper.ConvertFromRhapsody(geofenceArrivePacket.Envelope.Longitude);

                if (radius == null || !geofenceManager.LocationIsInRegion(lat, lon, radius))
                {
                    return;
                }
            }

            var item = VehicleTripStop;
            if (item.VtsStatus == StopStatusType.Incomplete)
            {
                item.VtsStatus = StopStatusType.InProgress;
                // The arrival time is recorded in UTC and set before the packet is sent, so the
                // model shows InProgress even while the send is still running.
                item.ActualArrivalTime = DateTime.UtcNow;

                if (isAutoArrive)
                {
                    Analytics.Checkpoint("Auto-Arriving", new Dictionary<string, string>
                    {
                        { "VehicleTripStopID", VehicleTripStop.VehicleTripStopID.ToString() },
                    });
                }

                // The packet is built and sent on a thread-pool task. Because the task is awaited,
                // the CallInformationUpdatedMessage below goes out only after the send finishes.
                await Task.Run(async () =>
                {
                    geofenceArrivePacket.Body.VehicleTripStopID = item.VehicleTripStopID;
                    geofenceArrivePacket.Body.Event = isAutoArrive ? VehichleTripStopEvent.Auto_Arrive : VehichleTripStopEvent.Arrive;
                    await PostPacketService.SendPacket(geofenceArrivePacket);
                });
                MessengerInstance.Send(new CallInformationUpdatedMessage());
            }
        }

        private RelayCommand _VehicleTripStopAddressCommand;

        public RelayCommand VehicleTripStopAddressCommand
        {
            get
            {
                // Cached. It opens the map service at the stop address's fixed coordinates, so
                // VehicleTripStop and its Address must be non-null when it runs.
                return _VehicleTripStopAddressCommand ??
                    (_VehicleTripStopAddressCommand = new RelayCommand(() =>
                    {
                        Analytics.Checkpoint("VehicleTripStopAddressCommand");
                        var mapService = SimpleIoc.Default.GetInstance<IMapService>();
                        mapService.OpenCoordinates(VehicleTripStop.Address.LatitudeFixed, VehicleTripStop.Address.LongitudeFixed);
                    }));
            }
        }

        //This is used to fire the Load REST endpoint for passengers
        //It doesn't exactly remove the passengers in anyway
        public RelayCommand<PassengerViewModel> PickUpTappedCommand
        {
            get
            {
                // Each read of this property builds a new command instance. The UI flags are
                // flipped before the status check, so tapping an already completed pick-up still
                // shows "picked up" but sends nothing. Otherwise the Load packet is sent on a
                // background task, the pick-up is marked Completed only after the send returns,
                // and AutoNavigate runs. If SendPacket throws, the status stays unchanged and
                // AutoNavigate is not reached.
                return new RelayCommand<PassengerViewModel>(async (passenger) =>
                {
                    var item = passenger.PassengerTripStopPU;
                    passenger.IsPickUpVisible = false;
                    passenger.IsPickedUpVisible = true;

                    if (item.StopStatus == StopStatusType.Completed)
                    {
                        return;
                    }

                    await Task.Run(async () =>
                    {
                        Analytics.Checkpoint("PickUpTappedCommand", new Dictionary<string, string>
                        {
                            { "passengerTripStopPU_ID", item.PassengerTripStopID.ToString() },
                        });

                        var packet = new PassengerTripStopEventPacket();
                        packet.Body.PassengerTripStopID = item.PassengerTripStopID;
                        packet.Body.Event = PassengerTripStopEvent.Load;

                        await PostPacketService.SendPacket(packet);

                        item.StopStatus = StopStatusType.Completed;

                        await AutoNavigate();
                    });
                });
            }
        }

        //This is used to fire the UnLoad REST endpoint for passengers
        //It doesn't exactly remove the passengers in anyway
        public RelayCommand<PassengerViewModel> DropOffTappedCommand
        {
            get
            {
                // Mirrors PickUpTappedCommand for the passenger's drop-off entry, sending UnLoad
                // instead of Load. The flags flip first, and the status is marked Completed only
                // after the send returns.
                return new RelayCommand<PassengerViewModel>(async (passenger) =>
                {
                    var item = passenger.PassengerTripStopDO;
                    passenger.IsDropOffVisible = false;
                    passenger.IsDroppedOffVisible = true;

                    if (item.StopStatus == StopStatusType.Completed)
                    {
                        return;
                    }

                    await Task.Run(async () =>
                    {
                        Analytics.Checkpoint("DropOffTappedCommand", new Dictionary<string, string>
                        {
                            { "passengerTripStopDO_ID", item.PassengerTripStopID.ToString() },
                        });

                        var packet = new PassengerTripStopEventPacket();
                        packet.Body.PassengerTripStopID = item.PassengerTripStopID;
                        packet.Body.Event = PassengerTripStopEvent.UnLoad;

                        await PostPacketService.SendPacket(packet);

                        item.StopStatus = StopStatusType.Completed;

                        await AutoNavigate();
                    });
                });
            }
        }

        //This is used to fire the UnLoad REST endpoint for all remaining passengers on the that TripStop
        public RelayCommand DropOffAllTappedCommand
        {
            get
            {
                // The IsDropOffButtonVisible guard turns a second tap into a no-op, because the
                // first tap hides that button right away. The command sends an UnLoad for every
                // entry in PassengerTripStopDOs, one after another with no status check, marking
                // each Completed after its send. AutoNavigate then runs once, after the loop.
                return new RelayCommand(async () =>
                {
                    if (!IsDropOffButtonVisible)
                    {
                        return;
                    }
                    IsDropOffButtonVisible = false;
                    IsDroppedOffButtonVisible = true;

                    await Task.Run(async () =>
                    {
                        foreach (var passenger in VehicleTripStop.PassengerTripStopDOs)
                        {
                            var packet = new PassengerTripStopEventPacket();
                            packet.Body.PassengerTripStopID = passenger.PassengerTripStopID;
                            packet.Body.Event = PassengerTripStopEvent.UnLoad;

                            await PostPacketService.SendPacket(packet);

                            passenger.StopStatus = StopStatusType.Completed;
                        }

                        await AutoNavigate();
                    });
                });
            }
        }

        /// <summary>
        /// Sends Depart only when both the drop-off and pick-up completion flags on the stop are
        /// true. It always posts CallInformationUpdatedMessage through the Dispatcher on the main
        /// thread, because its callers run inside Task.Run.
        /// </summary>
        private async Task AutoNavigate()
        {
            if (VehicleTripStop.PassengerDropOffsComplete && VehicleTripStop.PassengerPickUpsComplete)
            {
                var packet = new VehicleTripStopEventPacket();
                packet.Body.VehicleTripStopID = VehicleTripStop.VehicleTripStopID;
                packet.Body.Event = VehichleTripStopEvent.Depart;

                await PostPacketService.SendPacket(packet);
            }

            Dispatcher.InvokeOnMainThread(() =>
            {
                MessagingService.Send(new CallInformationUpdatedMessage());
            });
        }

        /// <summary>
        /// Copies the stop into the bindable properties and keeps the passenger view models aligned
        /// with PassengerTripStopsCombined. With no stop assigned it returns and changes nothing.
        /// IsTripStopComplete is set first because UpdateButtonVisibility and
        /// UpdateTripIndicatorStateEnum, called at the end, both read it.
        /// </summary>
        public void OnVehicleTripStopItemUpdated()
        {
            if (VehicleTripStop == null)
            {
                return;
            }

            IsTripStopComplete = VehicleTripStop?.VtsStatus == StopStatusType.Completed;
            NumOfPickUps = VehicleTripStop.PassengerTripStopPUs?.Count ?? 0;
            NumOfDropOffs = VehicleTripStop.PassengerTripStopDOs?.Count ?? 0;
            // VehicleTripStop.Address must be non-null here.
            Address = VehicleTripStop.Address.DescriptionForUI;
            ArrivalTime = VehicleTripStop.ScheduledArrivalTltFriendly;
            IsCurrentStop = VehicleTripStop.IsCurrentStop;
            IsStopInProgress = VehicleTripStop.VtsStatus == StopStatusType.InProgress;

            // Passengers are matched by count only. Take a stop whose combined list holds 2
            // pick-ups and 1 drop-off: the first call sees 0 passengers against 3 entries and
            // rebuilds 3 view models. A later call with the same 3 entries refreshes them in
            // place. If one pick-up is removed, 2 no longer equals 3 and the list is rebuilt. A
            // different set of entries with the same count keeps the old view models.
            if (VehicleTripStop.PassengerTripStopsCombined.Count == Passengers.Count)
            {
                foreach (var passenger in Passengers)
                {
                    // Per-passenger buttons appear only while the stop is InProgress and it is not
                    // an all-drop-off stop.
                    passenger.IsPassengerButtonsVisible =
                        !VehicleTripStop.IsAllDropOffs &&
                        VehicleTripStop.VtsStatus == StopStatusType.InProgress;

                    passenger.PassengerTripStopUpdated();

                    passenger.ShouldShowRequirements = VehicleTripStop.PassengerTripStopPUs.Contains(passenger.PassengerTripStopPU);

                    if (VehicleTripStop.VtsStatus == StopStatusType.InProgress)
                    {
                        // The no-show start time is calculated only while the stop is InProgress;
                        // NoShowTappedCommand's can-execute check compares against it.
                        passenger.CalculateAndSetNoShowStartTime();
                    }
                 }
            }
            else
            {
                List<PassengerViewModel> newPassengers = new List<PassengerViewModel>();
                foreach (var passenger in VehicleTripStop.PassengerTripStopsCombined)
                {
                    // An entry whose type is PassengerTripStopPU becomes a pick-up view model; any
                    // other entry goes through "as PassengerTripStopDO", which yields null if the
                    // entry is neither type.
                    var isPassengerPU = passenger is PassengerTripStopPU;

                    var passengerVM = new PassengerViewModel
                    {
                        IsPassengerButtonsVisible =
                             !VehicleTripStop.IsAllDropOffs &&
                             VehicleTripStop.VtsStatus == StopStatusType.InProgress,
                        PassengerTripStopPU = isPassengerPU ? (passenger as PassengerTripStopPU) : null,
                        PassengerTripStopDO = isPassengerPU ? null : (passenger as PassengerTripStopDO),
                        PickUpTappedCommand = PickUpTappedCommand,
                        DropOffTappedCommand = DropOffTappedCommand,
                        NoShowTappedCommand = NoShowTappedCommand,
                        ShouldShowRequirements = isPassengerPU
                    };

                    if (VehicleTripStop.VtsStatus == StopStatusType.InProgress)
                    {
                        passengerVM.CalculateAndSetNoShowStartTime();
                    }

                    newPassengers.Add(passengerVM);
                 }
                // Replacing the whole list is what raises the Passengers change for bindings.
                Passengers = newPassengers;
            }

            UpdateButtonVisibility();

            UpdateTripIndicatorStateEnum();
        }

        /// <summary>
        /// Complete takes priority over arrive; a stop that is not complete shows arrive when
        /// CanArrive is true and the disabled button otherwise.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            if (IsTripStopComplete)
            {
                IsArriveButtonVisible = false;
                IsDisabledButtonVisible = false;
                IsCompleteButtonVisible = true;
            }
            else
            {
                if (VehicleTripStop.CanArrive)
                {
                    IsArriveButtonVisible = true;
                    IsDisabledButtonVisible = false;
                    IsCompleteButtonVisible = false;
                }
                else
                {
                    IsArriveButtonVisible = false;
                    IsDisabledButtonVisible = true;
                    IsCompleteButtonVisible = false;
                }
            }

            IsDropOffButtonVisible = VehicleTripStop.IsAllDropOffs && !VehicleTripStop.PassengerDropOffsComplete;
            IsDroppedOffButtonVisible = VehicleTripStop.IsAllDropOffs && VehicleTripStop.PassengerDropOffsComplete;
        }

        /// <summary>
        /// Maps the selection and completion pair to a state: selected and complete gives
        /// COMPLETED_SELECTED, selected only gives SELECTED, complete only gives
        /// COMPLETED_NOT_SELECTED, and neither gives NOT_SELECTED.
        /// </summary>
        private void UpdateTripIndicatorStateEnum()
        {
            if (IsSelected)
            {
                TripIndicatorStateEnum = IsTripStopComplete ? TripIndicatorStateEnum.COMPLETED_SELECTED : TripIndicatorStateEnum.SELECTED;
                return;
            }

            TripIndicatorStateEnum = IsTripStopComplete ? TripIndicatorStateEnum.COMPLETED_NOT_SELECTED : TripIndicatorStateEnum.NOT_SELECTED;
        }

        private RelayCommand<PassengerViewModel> _NoShowTappedCommand;
        public RelayCommand<PassengerViewModel> NoShowTappedCommand
        {
            get
            {
                // Cached. It can execute only for a view model with a pick-up entry, and only once
                // local time (DateTime.Now) is past that pick-up's NoShowStartTime.
                return _NoShowTappedCommand ?? (_NoShowTappedCommand =
                    new RelayCommand<PassengerViewModel>(async (pvm) =>
                    {
                        var item = pvm.PassengerTripStopPU;

                        Analytics.Checkpoint("NoShowTappedCommand", new Dictionary<string, string>
                        {
                            { "passengerTripStopPU_ID", item.PassengerTripStopID.ToString() },
                        });

                        // Completed pick-ups are ignored. NoShowSent is set only after a send
                        // returns a null or empty response, so after that, repeat taps send
                        // nothing.
                        if (item.StopStatus == StopStatusType.Completed)
                        {
                            return;
                        }
                        if (!item.NoShowSent)
                        {
                            var noLoadPacket = new NoLoadRequestPacket();
                            noLoadPacket.Body.PassengerTripStopID = item.PassengerTripStopID;
                            var response = await PostPacketService.SendPacket(noLoadPacket);
                            // A non-empty response makes the command run itself again for the same
                            // passenger, so the request is resent until SendPacket returns null or
                            // empty.
                            if (!string.IsNullOrEmpty(response))
                            {
                                NoShowTappedCommand.Execute(pvm);
                            }
                            else
                            {
                                // NoShowResponseReceived is reset to false. NoShowApprovedHandler
                                // needs it true again, together with NoShowApproved, before the
                                // NoLoad is sent.
                                item.NoShowResponseReceived = false;
                                item.NoShowSent = true;
                                MessagingService.Send(new CallInformationUpdatedMessage());
                                await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowMessage(
                                $"Your No Show request\nhas been submitted.\n\nPlease wait for confirmation",
                                $"Name: {item.Passenger.ToString()}",
                                   "Dismiss This Message"
                                   );
                            }
                        }

                    }, (pvm) =>
                    {
                        return pvm?.PassengerTripStopPU != null && DateTime.Now > pvm.PassengerTripStopPU.NoShowStartTime;
                    }));
            }
        }
        /// <summary>
        /// Every registered instance receives the message, and the ID check limits the work to the
        /// stop that owns this pick-up. It acts only when the no-show is approved and the response
        /// was received. It sends NoLoad and resends on any non-empty response by calling itself
        /// again. On a null or empty response, it marks the pick-up completed and no-showed,
        /// removes the related drop-offs through the main view model's current call information
        /// when present, and then runs AutoNavigate.
        /// </summary>
        private async void NoShowApprovedHandler(PassengerTripStopPU item)
        {
            if (item.NoShowApproved && item.NoShowResponseReceived)
            {
                if (VehicleTripStop.PassengerTripStopPUs.Exists(x => x.PassengerTripStopID == item.PassengerTripStopID))
                {
                    var packet = new PassengerTripStopEventPacket();
                    packet.Body.PassengerTripStopID = item.PassengerTripStopID;
                    packet.Body.Event = PassengerTripStopEvent.NoLoad;
                    var response = await PostPacketService.SendPacket(packet);
                    if (!string.IsNullOrEmpty(response))
                    {
                        NoShowApprovedHandler(item);
                    }
                    else
                    {
                        item.StopStatus = StopStatusType.Completed;

                        item.IsNoShowed = true;

                        var mainVM = SimpleIoc.Default.GetInstance<MainViewModel>();
                        var info = mainVM.CurrentCallInformation;
                        if (info != null)
                        {
                            // RemoveDropoffsAfterNoload is skipped when MainViewModel has no
                            // current call information.
                            info.RemoveDropoffsAfterNoload(item);
                        }

                        item.StopStatus = StopStatusType.Completed;

                        await AutoNavigate();
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters this instance from both message types after the base cleanup, ending the
        /// subscription made in the constructor.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            MessagingService.Unregister<NoShowApprovedMessage>(this);
            MessagingService.Unregister<Services.Messaging.Messages.GeofenceEnteredMessage>(this);
        }
    }
}
