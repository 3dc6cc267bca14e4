/*
 * Shared base for trip-stop screens: it owns the current VehicleTripStop, the commands for
 * callout, pickup, drop-off and the two detail views, and the no-show wait logic. Callout, pickup
 * and drop-off commands send a packet through PostPacketService; a non-empty result makes the
 * command execute itself again with the same item, and an empty one updates the passenger stop,
 * broadcasts CallInformationUpdatedMessage and, for pickup and drop-off, calls a completion hook.
 * Setting VehicleTripStopItem calls VehicleTripStopItemUpdated and SpinUpVtsNoShowTimers, and the
 * constructor routes CallInformationUpdatedMessage on MessagingService to
 * CallInformationUpdatedHandler. The hooks are empty here and filled in by derived view models.
 */
using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Messaging;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class VehicleTripStopViewModelBase : StatusBarViewModelBase
    {
        /// <summary>
        /// Property name used when raising the stop item's change, here and in derived classes.
        /// </summary>
        public const string VehicleTripStopItemPropertyName = "VehicleTripStopItem";
        private VehicleTripStop _VehicleTripStopItem;
        public VehicleTripStop VehicleTripStopItem
        {
            get { return _VehicleTripStopItem; }
            set
            {
                // Equals short-circuits an unchanged assignment, so the hooks and timers below run
                // only for a different stop.
                if (Equals(_VehicleTripStopItem, value)) return;

                Set(() => VehicleTripStopItem, ref _VehicleTripStopItem, value);
                // Hooks run after the field is stored, so overrides read the new stop.
                VehicleTripStopItemUpdated();
                SpinUpVtsNoShowTimers();
                RaisePropertyChanged("MoreTappedCommand");
                RaisePropertyChanged("DropOffDetailsTappedCommand");
                RaisePropertyChanged(VehicleTripStopItemPropertyName);
            }
        }

        private RelayCommand<PassengerTripStopPU> _CalloutTappedCommand;
        public RelayCommand<PassengerTripStopPU> CalloutTappedCommand
        {
            get
            {
                return _CalloutTappedCommand ??
                    (_CalloutTappedCommand = new RelayCommand<PassengerTripStopPU>(
                    async item =>
                    {
                        // Completed pickups are ignored, and a callout already sent is not sent
                        // again.
                        if (item.StopStatus == StopStatusType.Completed) return;
                        Analytics.Checkpoint("CalloutTappedCommand", new Dictionary<string, string> { { "passengerTripStopPU_ID", item.PassengerTripStopID.ToString() } });

                        if (!item.CallOutSent)
                        {
                            var request = new CalloutRequestPacket();
                            request.Body.PassengerTripStopID = item.PassengerTripStopID;
                            var uploadMessage = await PostPacketService.SendPacket<CalloutRequestPacket, CalloutRequestBody>(request);
                            // A non-empty result means the send failed; the command runs again
                            // with the same item, repeating until a send returns empty.
                            if (!string.IsNullOrEmpty(uploadMessage))
                            {
                                CalloutTappedCommand.Execute(item);
                            }
                            else
                            {
                                // Marks the callout as sent and awaiting a reply, then broadcasts
                                // so handlers registered in the constructor refresh.
                                item.CallOutResponseReceived = false;
                                item.CallOutSent = true;
                                MessagingService.Send(new CallInformationUpdatedMessage());
                            }
                        }
                    }));
            }
        }

        private RelayCommand<PassengerTripStopPU> _PickedUpTappedCommand;
        public RelayCommand<PassengerTripStopPU> PickedUpTappedCommand
        {
            get
            {
                return _PickedUpTappedCommand ??
                    (_PickedUpTappedCommand = new RelayCommand<PassengerTripStopPU>(
                    async item =>
                    {
                        if (item.StopStatus == StopStatusType.Completed) return;
                        Analytics.Checkpoint("PickedUpTappedCommand", new Dictionary<string, string> { { "passengerTripStopPU_ID", item.PassengerTripStopID.ToString() } });

                        var request = new PassengerTripStopEventPacket();
                        request.Body.PassengerTripStopID = item.PassengerTripStopID;
                        request.Body.Event = PassengerTripStopEvent.Load;
                        var uploadMessage = await PostPacketService.SendPacket<PassengerTripStopEventPacket, PassengerTripStopEventBody>(request);
                        // Same retry by re-execution as the callout command.
                        if (!string.IsNullOrEmpty(uploadMessage))
                        {
                            PickedUpTappedCommand.Execute(item);
                        }
                        else
                        {
                            // Only after a successful Load event is the pickup Completed; the hook
                            // then lets a derived class react, for example by departing once all
                            // pickups at the stop are done.
                            item.StopStatus = StopStatusType.Completed;
                            MessagingService.Send(new CallInformationUpdatedMessage());
                            PickedUpPacketSentComplete(item);
                        }
                    }));
            }
        }

        private RelayCommand<PassengerTripStopPU> _MoreTappedCommand;
        public RelayCommand<PassengerTripStopPU> MoreTappedCommand
        {
            get
            {
                return _MoreTappedCommand ??
                    (_MoreTappedCommand = new RelayCommand<PassengerTripStopPU>(
                    item =>
                    {
                        Analytics.Checkpoint("MoreTappedCommand", new Dictionary<string, string> { { "passengerTripStopPU_ID", item.PassengerTripStopID.ToString() } });
                        // Checked after the analytics call, so taps on completed or disabled
                        // pickups are still recorded but open nothing.
                        if (item.StopStatus == StopStatusType.Completed || !item.IsEnabled) return;

                        // SimpleIoc's GetInstance without a key returns its cached instance, so
                        // the details view model is primed with the pickup and stop before
                        // navigation shows it.
                        var detailsViewModel = SimpleIoc.Default.GetInstance<PassengerTripStopDetailsViewModel>();
                        detailsViewModel.PassengerTripStopPU = item;
                        detailsViewModel.VehicleTripStopItem = VehicleTripStopItem;
                        NavigationService.NavigateTo("PassengerTripStopDetailsView");
                    }));
            }
        }

        private RelayCommand<PassengerTripStopDO> _DropOffDetailsTappedCommand;
        public RelayCommand<PassengerTripStopDO> DropOffDetailsTappedCommand
        {
            get
            {
                return _DropOffDetailsTappedCommand ??
                    (_DropOffDetailsTappedCommand = new RelayCommand<PassengerTripStopDO>(
                    item =>
                    {
                        Analytics.Checkpoint("DropOffDetailsTappedCommand", new Dictionary<string, string> { { "passengerTripStopDO_ID", item.PassengerTripStopID.ToString() } });
                        // Same flow as MoreTappedCommand for a drop-off; here too the analytics
                        // call precedes the guard.
                        if (item.StopStatus == StopStatusType.Completed || !item.IsEnabled) return;

                        var detailsViewModel = SimpleIoc.Default.GetInstance<PassengerTripStopDetailsViewModel>();
                        detailsViewModel.PassengerTripStopDO = item;
                        detailsViewModel.VehicleTripStopItem = VehicleTripStopItem;
                        NavigationService.NavigateTo("PassengerTripStopDetailsView");
                    }));
            }
        }

        private RelayCommand<PassengerTripStopDO> _DroppoffTappedCommand;
        public RelayCommand<PassengerTripStopDO> DroppoffTappedCommand
        {
            get
            {
                return _DroppoffTappedCommand ??
                    (_DroppoffTappedCommand = new RelayCommand<PassengerTripStopDO>(
                    async item =>
                    {
                        // Unlike the two detail commands, this guard runs before the analytics
                        // checkpoint, so ignored taps are not recorded.
                        if (item.StopStatus == StopStatusType.Completed || !item.IsEnabled) return;
                        Analytics.Checkpoint("DroppoffTappedCommand", new Dictionary<string, string> { { "passengerTripStopPU_ID", item.PassengerTripStopID.ToString() } });

                        var request = new PassengerTripStopEventPacket();
                        request.Body.PassengerTripStopID = item.PassengerTripStopID;
                        request.Body.Event = PassengerTripStopEvent.UnLoad;
                        var uploadMessage = await PostPacketService.SendPacket<PassengerTripStopEventPacket, PassengerTripStopEventBody>(request);
                        // Failure re-executes the command; success marks the drop-off Completed,
                        // broadcasts and calls DroppedOffPacketSentComplete.
                        if (!string.IsNullOrEmpty(uploadMessage))
                        {
                            DroppoffTappedCommand.Execute(item);
                        }
                        else
                        {
                            item.StopStatus = StopStatusType.Completed;
                            MessagingService.Send(new CallInformationUpdatedMessage());
                            DroppedOffPacketSentComplete(item);
                        }
                    }));
            }
        }

        // Constructor
        public VehicleTripStopViewModelBase()
        {
            // Each CallInformationUpdatedMessage sent through MessagingService reaches
            // CallInformationUpdatedHandler, which overrides can extend.
            MessagingService.Register<CallInformationUpdatedMessage>(this, msg =>
            {
                CallInformationUpdatedHandler();
            });
        }

        /// <summary>
        /// Empty hooks: derived view models override them to react to item changes, completed
        /// packets and finished timers.
        /// </summary>
        internal virtual void VehicleTripStopItemUpdated()

        {
        }

        internal virtual void CallInformationUpdatedHandler()
        {
            SignalListRefresh = true;
        }

        internal virtual void NoLoadPacketSentComplete(PassengerTripStopPU item)
        {
        }

        internal virtual void PickedUpPacketSentComplete(PassengerTripStopPU item)
        {
        }

        internal virtual void DroppedOffPacketSentComplete(PassengerTripStopDO item)
        {
        }

        internal virtual void SpinUpVtsNoShowTimers()
        {
        }

        /// <summary>
        /// Waits until the no-show window ends, then sets NoShowAllowedYet. The wait ends
        /// NoShowWaitSeconds after the later of the actual arrival and the pickup's arrival window
        /// start. Example: arrival 10:00:00 after a window start of 09:55:00, now 10:01:00 and 300
        /// seconds gives -60000 + 300000 = 240000 ms, a four-minute wait.
        /// </summary>
        internal async void VtsNoShowCallback(PassengerTripStopPU pts)
        {
            if (pts != null)
            {
                double milisecondsUntilTimerExpiration = 0;
                if (VehicleTripStopItem.ActualArrivalTime >= pts.ArrivalWindowStartTimeUTC)
                {
                    milisecondsUntilTimerExpiration = (VehicleTripStopItem.ActualArrivalTime.Subtract(DateTime.UtcNow).TotalMilliseconds + (pts.NoShowWaitSeconds * 1000));     // NoShowWaitSeconds stored in seconds, but we want milliseconds.
                }
                else
                {
                    milisecondsUntilTimerExpiration = (pts.ArrivalWindowStartTimeUTC.Subtract(DateTime.UtcNow).TotalMilliseconds + (pts.NoShowWaitSeconds * 1000));     // NoShowWaitSeconds stored in seconds, but we want milliseconds.
                }

                // A zero or negative remainder means the window has already passed, so the flag is
                // set without waiting.
                if (milisecondsUntilTimerExpiration > 0)
                {
                    await Task.Delay((int)milisecondsUntilTimerExpiration);
                }
                // Set whether or not a wait happened; the hook then lets the derived class raise a
                // change so the screen sees it.
                pts.NoShowAllowedYet = true;
                VtsNoShowCallbackCompleteInternal();
            }
        }
        internal virtual void VtsNoShowCallbackCompleteInternal()
        {
        }
    }
}
