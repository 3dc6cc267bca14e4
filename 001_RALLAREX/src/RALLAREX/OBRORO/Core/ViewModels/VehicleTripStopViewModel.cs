/*
 * Drives the screen for one vehicle trip stop: the arrive button, which passenger pickups and
 * drop-offs are enabled, automatic departure back to the main view, and no-show timers. Tapping
 * arrive sends an Arrive event packet and, when the send returns an empty message, marks the stop
 * InProgress and records the arrival time; enable states are then recomputed from VtsStatus. The
 * base class calls the overridden hooks after item changes, call-information messages and
 * successful pickup or drop-off packets, and those hooks reuse UpdatePassengerItemsEnabled,
 * UpdateArriveButton and AutoNavigateBack. No-show timers run on background tasks and end by
 * raising a change on VehicleTripStopItem.
 */
using System;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Messaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class VehicleTripStopViewModel : VehicleTripStopViewModelBase
    {
        /// <summary>
        /// Localized captions loaded once in the constructor; UpdateArriveButton chooses between
        /// them.
        /// </summary>
        private string _btnArrive;
        private string _btnArriveRecorded;
        private bool _ArriveButtonEnabled;
        public bool ArriveButtonEnabled
        {
            get { return _ArriveButtonEnabled; }
            set
            {
                if (_ArriveButtonEnabled == value) return;

                Set(() => ArriveButtonEnabled, ref _ArriveButtonEnabled, value);
                RaisePropertyChanged("ArriveButtonEnabled");
            }
        }


        private string _ArriveButtonText;
        public string ArriveButtonText
        {
            get { return _ArriveButtonText; }
            set
            {
                if (string.Equals(_ArriveButtonText, value, StringComparison.Ordinal)) return;

                Set(() => ArriveButtonText, ref _ArriveButtonText, value);
                RaisePropertyChanged("ArriveButtonText");
            }
        }

        private RelayCommand<PassengerTripStopPU> _AttemptToNavigateBackAfterNoLoadResponse;
        /// <summary>
        /// Runs the same depart-and-return check used after a successful pickup packet, for the
        /// pickup passed as the command parameter.
        /// </summary>
        public RelayCommand<PassengerTripStopPU> AttemptToNavigateBackAfterNoLoadResponse
        {
            get
            {
                return _AttemptToNavigateBackAfterNoLoadResponse ??
                    (_AttemptToNavigateBackAfterNoLoadResponse = new RelayCommand<PassengerTripStopPU>(item =>
                    {
                        Analytics.Checkpoint("AttemptToAutoNavigateBackCommand");
                        AutoNavigateBack(item);
                    }));
            }
        }


        private RelayCommand _VehicleTripStopArriveCommand;
        public RelayCommand VehicleTripStopArriveCommand
        {
            get
            {
                return _VehicleTripStopArriveCommand ??
                    (_VehicleTripStopArriveCommand = new RelayCommand(
                    async () =>
                    {
                        Analytics.Checkpoint("VehicleTripStopArriveCommand");
                        // Clearing the flag before the await stops a second tap from sending
                        // another Arrive packet while the first is in flight; UpdateArriveButton
                        // at the end sets it again from the stop status.
                        if (!ArriveButtonEnabled) return;
                        ArriveButtonEnabled = false;

                        // Held in a local so the updates after the await land on the stop that was
                        // current at the tap, even if VehicleTripStopItem is replaced meanwhile.
                        var vehicleTripStopItem = VehicleTripStopItem;

                        // Only an Incomplete stop sends the event; for any other status the
                        // command just refreshes the enable states.
                        if (vehicleTripStopItem.VtsStatus == StopStatusType.Incomplete)
                        {
                            var request = new VehicleTripStopEventPacket();
                            request.Body.VehicleTripStopID = vehicleTripStopItem.VehicleTripStopID;
                            request.Body.Event = VehichleTripStopEvent.Arrive;
                            var uploadMessage = await PostPacketService.SendPacket<VehicleTripStopEventPacket, VehicleTripStopEventBody>(request);
                            // An empty or null result is treated as success; any other string
                            // takes the error branch and leaves the status Incomplete, so
                            // UpdateArriveButton enables the button again.
                            if (string.IsNullOrEmpty(uploadMessage))
                            {
                                vehicleTripStopItem.VtsStatus = StopStatusType.InProgress;
                                vehicleTripStopItem.ActualArrivalTime = DateTime.UtcNow;
                                MessengerInstance.Send(new CallInformationUpdatedMessage());
                            }
                            else
                            {
                                AddToErrorMessageList(null, 1);
                            }
                        }
                        UpdatePassengerItemsEnabled();
                        UpdateArriveButton();
                    }));
            }
        }

        /// <summary>
        /// Enables each pickup and drop-off only while the stop is InProgress and that passenger
        /// stop is not Completed. Example: before arrival the stop is Incomplete, so every item is
        /// disabled; after a successful arrive, completed items stay disabled and the rest become
        /// enabled. Items of other types are left alone.
        /// </summary>
        public void UpdatePassengerItemsEnabled()
        {
            if (VehicleTripStopItem?.PassengerTripStopsCombined == null) { return; }
            foreach (var item in VehicleTripStopItem.PassengerTripStopsCombined)
            {
                if (item is PassengerTripStopPU)
                    ((PassengerTripStopPU)item).IsEnabled = VehicleTripStopItem.VtsStatus == StopStatusType.InProgress && ((PassengerTripStopPU)item).StopStatus != StopStatusType.Completed;
                else if (item is PassengerTripStopDO)
                    ((PassengerTripStopDO)item).IsEnabled = VehicleTripStopItem.VtsStatus == StopStatusType.InProgress && ((PassengerTripStopDO)item).StopStatus != StopStatusType.Completed;
            }
        }

        /// <summary>
        /// Enabled only while the stop is Incomplete; with no stop item the null-conditional
        /// comparison is false, so the button is disabled and shows the recorded caption.
        /// </summary>
        public void UpdateArriveButton()
        {
            ArriveButtonEnabled = VehicleTripStopItem?.VtsStatus == StopStatusType.Incomplete;
            ArriveButtonText = ArriveButtonEnabled ? _btnArrive : _btnArriveRecorded;
        }

        // Constructor
        public VehicleTripStopViewModel() : base()
        {
            _btnArrive = GetResourceString("btnArrive");
            _btnArriveRecorded = GetResourceString("btnArriveRecorded");
        }

        /// <summary>
        /// Recomputes the enable states before the base sets SignalListRefresh.
        /// </summary>
        internal override void CallInformationUpdatedHandler()
        {
            VehicleTripStopItemUpdated();
            base.CallInformationUpdatedHandler();
        }

        internal override void VehicleTripStopItemUpdated()
        {
            UpdatePassengerItemsEnabled();
            UpdateArriveButton();
        }

        /// <summary>
        /// The three completion hooks all lead to AutoNavigateBack; the drop-off hook resolves to
        /// the PassengerTripStopDO overload.
        /// </summary>
        internal override void NoLoadPacketSentComplete(PassengerTripStopPU item)
        {
            AutoNavigateBack(item);
        }

        internal override void DroppedOffPacketSentComplete(PassengerTripStopDO item)
        {
            AutoNavigateBack(item);
        }

        internal override void PickedUpPacketSentComplete(PassengerTripStopPU item)
        {
            AutoNavigateBack(item);
        }

        /// <summary>
        /// Finds the trip stop in the main view model's current call information that holds this
        /// pickup's ID. If that stop's PassengerPickUpsComplete is false it stops; otherwise it
        /// sends a Depart event for that stop and returns to MainView, navigating whatever the send
        /// returns. Only the first matching stop is examined, and nothing happens when there is no
        /// current call information.
        /// </summary>
        private async void AutoNavigateBack(PassengerTripStopPU item)
        {
            var callInformation = SimpleIoc.Default.GetInstance<MainViewModel>().CurrentCallInformation;
            if (callInformation != null)
            {
                foreach (var stop in callInformation.Body.VehicleTrip.VehicleTripStops)
                {
                    if (stop.PassengerTripStopPUs.Find(d => d.PassengerTripStopID == item.PassengerTripStopID) != null)
                    {
                        if (!stop.PassengerPickUpsComplete)
                            break;
                        var departPacket = new VehicleTripStopEventPacket();
                        departPacket.Body.VehicleTripStopID = stop.VehicleTripStopID;
                        departPacket.Body.Event = VehichleTripStopEvent.Depart;
                        await PostPacketService.SendPacket<VehicleTripStopEventPacket, VehicleTripStopEventBody>(departPacket);
                        NavigationService.GoBack("MainView");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the pickup overload, matching on drop-off IDs and gated on
        /// PassengerDropOffsComplete.
        /// </summary>
        private async void AutoNavigateBack(PassengerTripStopDO item)
        {
            var callInformation = SimpleIoc.Default.GetInstance<MainViewModel>().CurrentCallInformation;
            if (callInformation != null)
            {
                foreach (var stop in callInformation.Body.VehicleTrip.VehicleTripStops)
                {
                    if (stop.PassengerTripStopDOs.Find(d => d.PassengerTripStopID == item.PassengerTripStopID) != null)
                    {
                        if (!stop.PassengerDropOffsComplete)
                            break;
                        var departPacket = new VehicleTripStopEventPacket();
                        departPacket.Body.VehicleTripStopID = stop.VehicleTripStopID;
                        departPacket.Body.Event = VehichleTripStopEvent.Depart;
                        await PostPacketService.SendPacket<VehicleTripStopEventPacket, VehicleTripStopEventBody>(departPacket);
                        NavigationService.GoBack("MainView");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts one background wait per pickup whose no-show is not yet allowed; pickups already
        /// allowed and all drop-offs get no timer. The base setter calls this each time
        /// VehicleTripStopItem changes.
        /// </summary>
        internal override void SpinUpVtsNoShowTimers()
        {
            if (VehicleTripStopItem != null)
            {
                foreach (var pts in VehicleTripStopItem.PassengerTripStopPUs)
                {
                    if (!pts.NoShowAllowedYet)
                    {
                        Task.Run(() =>
                        {
                            VtsNoShowCallback(pts);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Raising the item's change lets bindings re-read it and pick up the NoShowAllowedYet flag
        /// the timer just set.
        /// </summary>
        internal override void VtsNoShowCallbackCompleteInternal()
        {
            RaisePropertyChanged(VehicleTripStopItemPropertyName);
        }
    }
}
