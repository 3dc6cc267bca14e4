/*
 * Presents one incoming call offer and lets the driver accept or decline it before a one-shot
 * timer runs out. Assigning CallOfferItem drives the rest: a new non-null offer restarts the
 * timer, rebuilds Riders, clears IsHandled and notifies dependent properties, while null marks the
 * offer handled and broadcasts that no offer is active. Accept and decline first try to post a
 * driver who is not posted, then mark the offer handled, stop the timer, send a response packet
 * tied to the offer's packet ID and clear the offer. If there is no answer in time, the timer runs
 * CallOfferTimedOutCommand on the main thread, which clears the offer and leaves the offer screen.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Helpers;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Services.Messaging;
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;
using Newtonsoft.Json;
using SymeFen.Core;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class CallOfferViewModel : ViewModelBase
    {
        /// <summary>
        /// Used as the timer's due time in milliseconds; the period passed with it is -1, so the
        /// timer fires only once.
        /// </summary>
        int _timerTimeOut = 300000; // 60000*5 = 300000 ms or 5 minutes

        public CallOfferViewModel()
        : base() {

            // A car-clicked message opens the offer screen only while there is an offer to show.
            MessagingService.Register<CarClickedMessage>(this, msg =>
            {
                HandleCarClicked();
            });
        }

        RelayCommand _RouteNameClicked;
        public RelayCommand RouteNameClicked
        {
            get
            {
                return _RouteNameClicked ?? (_RouteNameClicked = new RelayCommand(() =>
                {
                    // The client-terms dialog opens only when the offer carries terms text;
                    // otherwise the tap does nothing.
                    if (!string.IsNullOrEmpty(CallOfferItem.Body.ClientTerms))
                    {
                        Analytics.Checkpoint("RouteNameClickedCommand");
                        SimpleIoc.Default.GetInstance<Core.Interfaces.IMDDDialogService>()
                            .ShowNamedDialog("ClientTermsView", CallOfferItem.Body.ClientTerms);
                    }
                }));
            }
        }

        bool isHandled;
        /// <summary>
        /// True once the current offer has been answered, and also whenever there is no offer; both
        /// answer commands report they can execute only while this is false.
        /// </summary>
        public bool IsHandled 
        {
            get => isHandled;
            set 
            {
                if (isHandled == value)
                    return;
                isHandled = value;
                RaisePropertyChanged(nameof(AcceptCallOfferCommand));
                RaisePropertyChanged(nameof(DeclineCallOfferCommand));
                RaisePropertyChanged(nameof(IsHandled));
            }
        }

        RelayCommand _CallOfferTimedOutCommand;
        public RelayCommand CallOfferTimedOutCommand
            => _CallOfferTimedOutCommand ?? (_CallOfferTimedOutCommand = new RelayCommand(() =>
               {
                   Analytics.Checkpoint("CallOfferTimedOutCommand");

                   // The setter broadcasts that the offer is inactive and sets IsHandled.
                   // Navigation happens only when the offer screen is the current page, so a
                   // timeout while the driver is on another page leaves that page in place.
                   CallOfferItem = null;
                   if (NavigationService.CurrentPageKey == "CallOfferView")
                   {
                       NavigationService.NavigateTo("PostedView");
                   }
               }));

        /// <summary>
        /// Set only by the accept command, when it had to post the driver first; nothing in this
        /// class clears it.
        /// </summary>
        public bool AcceptedWhileNotPosted;

        RelayCommand _AcceptCallOfferCommand;
        public RelayCommand AcceptCallOfferCommand
            => _AcceptCallOfferCommand ?? (_AcceptCallOfferCommand = new RelayCommand(async () =>
               {
                   // A driver who is not posted is posted first. If the state is still NotPosted
                   // afterwards, or the offer was cleared while waiting (for example by the
                   // timeout), the command stops without answering.
                   if (this.CurrentDriverState == StateChangeType.NotPosted)
                   {
                       await this.SetToPostedState();
                       if (CurrentDriverState == StateChangeType.NotPosted || CallOfferItem == null)
                       {
                           return;
                       }
                       AcceptedWhileNotPosted = true;
                   }

                   // The offer is marked handled and the timer stopped before the packet is sent,
                   // so the timeout does not fire while the response is in flight.
                   IsHandled = true;
                   KillTimer();
                   Analytics.Checkpoint("AcceptCallOfferCommand");

                   MessagingService.Send(new CallOfferAcceptedMessage());

                   var packet = new IncomingCallOfferResponsePacket();
                   packet.Body.Response = CallOfferResponseType.Accept;
                   packet.Body.VehicleTripID = this.CallOfferItem.Body.VehicleTripID;
                   packet.SetIrtPacketId(CallOfferItem.Envelope.PacketID);

                   await this.PostPacketService.SendPacket<IncomingCallOfferResponsePacket, IncomingCallOfferResponseBody>(packet);

                   // The trip ID is copied into the run settings before the offer is cleared
                   // below, because the offer is the only source of that ID here.
                   AppSettings.LastCompletedVehicleRunId = null;
                   AppSettings.CurrentVehicleRunId = CallOfferItem.Body.VehicleTripID;

                   CallOfferItem = null;

                   NavigationService.NavigateTo("PostedView");
                   NavigationService.ShowModalDialog("CovidCleaningView");
                   
                   // In a mock run, the mock packet manager is told to start delivering mock
                   // service information after an accept.
                   if (SimpleIoc.Default.GetInstance<Core.Services.ConfigService>().MockServiceRun)
                   {
                       Services.Api.Mocks.MockCheckPacketManager.Instance.ReceiveMockServiceInformation = true;
                   }

               }, 
               () => !IsHandled));

        RelayCommand _DeclineCallOfferCommand;

        public RelayCommand DeclineCallOfferCommand
            => _DeclineCallOfferCommand ?? (_DeclineCallOfferCommand = new RelayCommand(async () =>
               {
                   // Decline follows the same posting check as accept, but it does not set
                   // AcceptedWhileNotPosted, send CallOfferAcceptedMessage, update the run IDs or
                   // open the cleaning dialog.
                   if (this.CurrentDriverState == StateChangeType.NotPosted)
                   {
                       await this.SetToPostedState();
                       if (CurrentDriverState == StateChangeType.NotPosted || CallOfferItem == null)
                       {
                           return;
                       }
                   }
                   IsHandled = true;
                   KillTimer();

                   Analytics.Checkpoint("DeclineCallOfferCommand");

                   var packet = new IncomingCallOfferResponsePacket();
                   packet.Body.Response = CallOfferResponseType.Decline;
                   packet.Body.VehicleTripID = this.CallOfferItem.Body.VehicleTripID;
                   packet.SetIrtPacketId(CallOfferItem.Envelope.PacketID);

                   await this.PostPacketService.SendPacket<IncomingCallOfferResponsePacket, IncomingCallOfferResponseBody>(packet);

                   CallOfferItem = null;

                   NavigationService.NavigateTo("PostedView");
               }, 
               () => !IsHandled));

        public const string CallOfferItemPropertyName = "CallOfferItem";
        IncomingCallOffer _CallOfferItem = null;
        public IncomingCallOffer CallOfferItem
        {
            get => _CallOfferItem;
            set
            {
                // Assigning the same offer again does nothing, so the timer is not restarted.
                if (Equals(_CallOfferItem, value))
                {
                    return;
                }
                _callOfferShown = false;
                if (value != null)
                {
                    // StartTimer does nothing while a timer exists, so the old one is killed first
                    // and the new offer gets the full timeout. Setting null does not stop the
                    // timer; the commands that clear the offer stop it themselves.
                    this.KillTimer();
                    this.StartTimer();
                }

                Set(() => this.CallOfferItem, ref _CallOfferItem, value);

                // Rebuilt from the new offer; null produces an empty list.
                this.UpdateRiders();

                ServiceOfferHasCoordinates = this.CallOfferItem?.Body?.Coordinates != null;

                if (_CallOfferItem == null)
                {
                    MessagingService.Send(new CallOfferActiveMessage { IsActive = false });
                }
                IsHandled = this.CallOfferItem == null;
                
                RaisePropertyChanged(nameof(RouteNameClicked));
                RaisePropertyChanged(nameof(NewCallOfferAvailable));
                RaisePropertyChanged(nameof(RouteName));
                RaisePropertyChanged(nameof(ServiceOfferAddressCommand));
                RaisePropertyChanged(CallOfferItemPropertyName);
            }
        }

        
        bool _callOfferShown = false;
        /// <summary>
        /// CallOfferExpired is true whenever no timer is running, which covers an answered offer as
        /// well as a timed-out one.
        /// </summary>
        public bool NewCallOfferAvailable => CallOfferItem != null && _timer != null && !_callOfferShown;
        public bool CallOfferExpired => _timer == null;

        public string RouteName
        {
            get
            {
                // Falls back to the trip details' client when the route name is null or empty; the
                // result is null if both are missing.
                var routeName = CallOfferItem?.Body?.RouteName;
                if (!string.IsNullOrEmpty(routeName))
                {
                    return routeName;
                }
                return CallOfferItem?.Body?.TripDetails?.Client;
            }
        }

        List<RiderViewModel> _Riders;
        public List<RiderViewModel> Riders
        {
            get => _Riders;
            set
            {
                if (Equals(_Riders, value))
                {
                    return;
                }
                Set(() => this.Riders, ref _Riders, value);
                RaisePropertyChanged("Riders");
            }
        }

        private void HandleCarClicked()
        {
            if (this.CallOfferItem != null)
            {
                NavigationService.NavigateTo("CallOfferView");
            }
        }

        Timer _timer;

        /// <summary>
        /// The callback runs on a thread-pool thread, so it kills the timer there and marshals the
        /// timeout command to the main thread.
        /// </summary>
        private void StartTimer()
        {
            if (_timer == null)
            {
                _timer = new Timer((o) => {
                    KillTimer();
                    Dispatcher.InvokeOnMainThread(() => 
                    { 
                        CallOfferTimedOutCommand.Execute(null); 
                    });
                }); // change the timer to do something via the command if the user does not respond
                _timer.Change(_timerTimeOut, -1);
            }
        }

        /// <summary>
        /// Does nothing when there is no timer; otherwise it disables, disposes and clears the
        /// timer, which makes CallOfferExpired true.
        /// </summary>
        private void KillTimer()
        {
            if (_timer != null)
            {
                _timer?.Change(-1, -1);
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Wraps each rider of the offer with requirements shown. A fresh list is assigned every
        /// time, so Riders always reports a change.
        /// </summary>
        private void UpdateRiders()
        {
            var riders = new List<RiderViewModel>();
            if (this.CallOfferItem != null)
            {
                foreach (var rider in this.CallOfferItem.Body.Riders)
                {
                    riders.Add(new RiderViewModel
                    {
                        Rider = rider,
                        ShouldShowRequirements = true
                    });
                }
            }
            this.Riders = riders;
        }

        /// <summary>
        /// Writes the backing field directly, so no notifications, inactive-offer message or rider
        /// refresh occur; Riders and IsHandled keep their previous values.
        /// </summary>
        public override void ResetViewModel()
        {
            base.ResetViewModel();

            this.KillTimer();
            this._CallOfferItem = null;
        }

        RelayCommand _ServiceOfferAddressCommand;
        public RelayCommand ServiceOfferAddressCommand
            => _ServiceOfferAddressCommand ?? (_ServiceOfferAddressCommand = new RelayCommand(() =>
			   {
				   Analytics.Checkpoint("ServiceOfferAddressCommand");

				   // Opens the map at the offer's coordinates; ServiceOfferHasCoordinates tells
				   // the view whether the offer has any.
				   IMapService map = SimpleIoc.Default.GetInstance<IMapService>();
                   map.OpenCoordinates(this.CallOfferItem.Body.Coordinates.Latitude, this.CallOfferItem.Body.Coordinates.Longitude);
			
			   }));

        bool serviceOfferHasCoordinates;
        public bool ServiceOfferHasCoordinates 
        {
            get => serviceOfferHasCoordinates;
            set
            {
                if (serviceOfferHasCoordinates == value)
                    return;
                serviceOfferHasCoordinates = value;
                RaisePropertyChanged(nameof(ServiceOfferHasCoordinates));
            }
        }
    }
}
