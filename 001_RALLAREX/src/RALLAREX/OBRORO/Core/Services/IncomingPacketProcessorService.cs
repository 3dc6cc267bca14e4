using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.ViewModels;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using SymeFen.Core.Interfaces;
using RALLAREX.OBRORO.Core.Services.Messaging;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;

namespace RALLAREX.OBRORO.Core.Services
{
    /// <summary>
    /// Takes incoming packets and reacts accordingly
    /// </summary>
    public class IncomingPacketProcessorService : ServiceBase
    {
        /// <summary>
        /// Constructor adds handlers to messages
        /// </summary>
        public IncomingPacketProcessorService()
        {
            MessagingService.Register<CallOfferReceivedMessage>(this, (msg) =>
            {
                CallOfferHandler(msg.CallOffer);
            });

            MessagingService.Register<CallInformationReceivedMessage>(this, (msg) =>
            {
                msg.Processed = CallInformationHandler(msg.CallInformation);
            });

            MessagingService.Register<CalloutResponseReceived>(this, (msg) =>
            {
                CalloutResponseHandler(msg);
            });

            MessagingService.Register<NoLoadResponseReceived>(this, (msg) =>
            {
                NoLoadResponseHandler(msg);
            });

            MessagingService.Register<StateChangeResponseReceived>(this, (msg) =>
            {
                StateChangeResponseReceivedHandler(msg);
            });
        }

        /// <summary>
        /// The navigation service from MVVMLight SimpleIoc
        /// </summary>
        internal IRBNavigationService NavigationService => SimpleIoc.Default.GetInstance<IRBNavigationService>();

        /// <summary>
        /// The notification service from MVVMLight SimpleIoc
        /// </summary>
        internal ILocalNotificationsService NotificationService => SimpleIoc.Default.GetInstance<ILocalNotificationsService>();

        /// <summary>
        /// The incoming call information model
        /// </summary>
        internal IncomingCallInformation CurrentCallInformation => SimpleIoc.Default.GetInstance<MainViewModel>().CurrentCallInformation;

        /// <summary>
        /// The dispatcher from MVVMLight SimpleIoc, used for direct UI changes
        /// </summary>
        internal Interfaces.IDispatcher Dispatcher => SimpleIoc.Default.GetInstance<Interfaces.IDispatcher>();

        /// <summary>
        /// The current OBRORO state (saved in AppSettings.ObroroState)
        /// </summary>
        internal StateChangeType CurrentDriverState => AppSettings.ObroroState;

        /// <summary>
        /// Handles a new incoming call offer
        /// </summary>
        /// <param name="callOffer">The call offer model sent from the server</param>
        private void CallOfferHandler(IncomingCallOffer callOffer)
        {
            LogManager.Trace("New call offer with VehicleTripID of {0} received", callOffer.Body.VehicleTripID);

            if (CurrentDriverState == StateChangeType.Posted)
            {
                // Make sure this runs on the UI thread
                Dispatcher.InvokeOnMainThread(() =>
                {
                    if (SimpleIoc.Default.GetInstance<CallOfferViewModel>().AcceptedWhileNotPosted)
                    {
                        SimpleIoc.Default.GetInstance<CallOfferViewModel>().AcceptedWhileNotPosted = false;
                        return;
                    }

                    if (SimpleIoc.Default.GetInstance<MainViewModel>().IsMenuOpen)
                        SimpleIoc.Default.GetInstance<MainViewModel>().IsMenuOpen = false;

                    SimpleIoc.Default.GetInstance<CallOfferViewModel>().CallOfferItem = callOffer;

                    DatabaseService.CallOfferTable.UpdateCurrentCallOffer(callOffer);

                    // determine whether Call Offer is active
                    MessagingService.Send(new CallOfferActiveMessage { IsActive = true });

                    NavigationService.NavigateTo("CallOfferView");

                    string body = $"New call offer for {callOffer.Body.TripDetails.Riders} riders to be picked up at {callOffer.Body.TripDetails.PickUpTime}.";
                    NotificationService.ShowLocalNotification("New Call Offer", body, 0, NotificationService.SoundService.ServiceOfferFileName);
                });
            }
        }

        /// <summary>
        /// Handles a new incoming ride packet
        /// </summary>
        /// <param name="newCallInfo">The incoming model from the server</param>
        /// <returns>If any exceptions occur, it returns false and the packet is saved to send later, otherwise returns true.</returns>
        private bool CallInformationHandler(IncomingCallInformation newCallInfo)
        {
            LogManager.Trace("New call information with VehicleTripID of {0} received", newCallInfo.Body.VehicleTrip.VehicleTripID);

            bool result = false;

            // If already completed, ignore.
            if (AppSettings.LastCompletedVehicleRunId == newCallInfo.Body.VehicleTrip.VehicleTripID)
            {
                AnalyticsService.Checkpoint("Ignoring IncomingCallInformation for a vehicle run that was already completed");
                return true;
            }

            // If we have an active run and this doesn't match our active run, ignore it
            if (AppSettings.CurrentVehicleRunId != null && AppSettings.CurrentVehicleRunId != newCallInfo.Body.VehicleTrip.VehicleTripID)
            {
                AnalyticsService.Checkpoint("Ignoring IncomingCallInformation since it doesnt match CurrentVehicleRunId");
                return true;
            }

            // Otherwise, set the CurrentVehicleRunId if relevant
            if (AppSettings.CurrentVehicleRunId == null)
            {
                AppSettings.CurrentVehicleRunId = newCallInfo.Body.VehicleTrip.VehicleTripID;
            }

            // newCallInfo is just the payload
            IncomingCallInformation mergedCallInformation = null;
            IncomingCallInformation callInformationInDb = DatabaseService.CallInformationTable.GetCurrentCallInformation();

            // merge lists if needed
            if (callInformationInDb != null && callInformationInDb.Body.VehicleTrip.VehicleTripID == newCallInfo.Body.VehicleTrip.VehicleTripID)
            {
                mergedCallInformation = callInformationInDb.Merge(newCallInfo);
            }
            else
            {
                mergedCallInformation = newCallInfo;
            }

            // Once the main VehicleTripStop and all its sub-objects have been set, calculate the display variables
            // Need to do this right away as some display variables are used in logic (e.g. NavigationQueue)
            mergedCallInformation.Body.VehicleTrip.RefreshVehicleTripStopProperties();

            // Set the call offer back on the binding string
            IncomingCallOffer callOfferInDb = DatabaseService.CallOfferTable.GetCurrentCallOffer();

            if (callOfferInDb != null && callOfferInDb.Body.VehicleTripID == mergedCallInformation.Body.VehicleTrip.VehicleTripID)
            {
                SimpleIoc.Default.GetInstance<MainViewModel>().CurrentCallOffer = callOfferInDb;
            }
            else
            {
                SimpleIoc.Default.GetInstance<MainViewModel>().CurrentCallOffer = null;
            }

            // This will notifiy the menu bindings that the new property is here.
            // For some reason, RaisePropertyChanged doesn't work on this
            SimpleIoc.Default.GetInstance<MainViewModel>().CurrentCallInformation = mergedCallInformation;
            SimpleIoc.Default.GetInstance<MainViewModel>().VehicleTripCompleted = CurrentCallInformation.Body.VehicleTrip.Completed;

            bool wasInService = CurrentDriverState == StateChangeType.InService;
            
            // (re)start geofencing
            // Need to do this here to ensure UpdateCallInformation is called (sets the Called Offer, Current TripStop, etc.)
            // Server already has the state set actually, this is just to let device "know"
            if (CurrentDriverState != StateChangeType.InService)
            {
                // by making this synchronous, we prevent race conditions with the UWP's test processing stuff
                result = SimpleIoc.Default.GetInstance<StateChangeService>().ChangeToState(StateChangeType.InService, false).Result != null;
            }
            else
            {
                result = true;
            }

            if (result)
            {
                // Save the Merged CallInformation back into the Database (this completes the model with outgoing info)
                DatabaseService.CallInformationTable.AddIncomingCallInformation(mergedCallInformation);

                // Reset this just in case
                SimpleIoc.Default.GetInstance<CallOfferViewModel>().AcceptedWhileNotPosted = false;

                Dispatcher.InvokeOnMainThread(() =>
                {
                    if (!wasInService && CurrentDriverState == StateChangeType.InService)
                    {
                        NotificationService.SoundService.PlaySound(NotificationService.SoundService.ServiceInformationFileName, true);
                        NavigationService.NavigateTo("VehicleTripStopView");
                        
                    }
                });

                Task.Run(async () =>
                {
                    try
                    {
                        await SimpleIoc.Default.GetInstance<IMDDGeofenceManager>().StartMonitoringGeofences(newCallInfo.Body.VehicleTrip, newCallInfo.Body.AutoArriveRadiusFeet);
                    }
                    catch (System.Exception ex)
                    {
                        AnalyticsService.TrackException("Failed to refresh geofences", ex);
                    }
                });
            }

            return result;
        }

        /// <summary>
        /// Handles a new incoming callout response packet
        /// </summary>
        /// <param name="msg">The incoming packet container</param>
        internal void CalloutResponseHandler(CalloutResponseReceived msg)
        {
            // This can happen if the driver is off line for a bit after we went Posted the app (or phone) is restarted
            if (CurrentCallInformation == null)
            {
                msg.Processed = true;
                return;
            }

            // Its possible a late response for an old ride is coming in - throw it away.
            if (CurrentCallInformation.Body.VehicleTrip.Completed)
            {
                msg.Processed = true;
                return;
            }

            // Find the stop in our call information
            foreach (VehicleTripStop vehicleTripStop in CurrentCallInformation.Body.VehicleTrip.VehicleTripStops)
            {
                PassengerTripStopPU pu = vehicleTripStop.PassengerTripStopPUs.Find(i => i.PassengerTripStopID == msg.CalloutResponse.Body.PassengerTripStopId);

                if (pu != null)
                {
                    pu.CallOutResponse = msg.CalloutResponse.Body.Response;
                    pu.CallOutResponseReceived = true;
                    pu.CallOutSent = false;

                    msg.Processed = true;
                    msg.PassengerTripStop = pu;

                    MessagingService.Send(new CallInformationUpdatedMessage());

                    break;
                }
            }

            if (msg.Processed)
            {
                Dispatcher.InvokeOnMainThread(() =>
                {
                    NavigationService.ShowModalDialog("CalloutResponseView", new CalloutResponseData
                    {
                        Text = msg.CalloutResponse.Body.Response,
                        DateTimeReceived = System.DateTime.Now
                    });
                });
            }
        }

        private RelayCommand<PassengerTripStopPU> NoShowConfirmedCommand => new RelayCommand<PassengerTripStopPU>(item =>
        {
            if (item.NoShowApproved)
            {
                MessagingService.Send(new NoShowApprovedMessage { PassengerTripStop = item });
            }
        });

        /// <summary>
        /// Handles a new incoming No Show response packet
        /// </summary>
        /// <param name="msg">The incoming packet container</param>
        internal void NoLoadResponseHandler(NoLoadResponseReceived msg)
        {
            // This can happen if the driver is off line for a bit after we went Posted the app (or phone) is restarted
            if (CurrentCallInformation != null)
            {
                // Its possible a late response for an old ride is coming in - throw it away.
                if (CurrentCallInformation.Body.VehicleTrip.Completed)
                {
                    msg.Processed = true;
                    return;
                }

                foreach (VehicleTripStop vehicleTripStop in CurrentCallInformation.Body.VehicleTrip.VehicleTripStops)
                {
                    PassengerTripStopPU pu = vehicleTripStop.PassengerTripStopPUs.Find(i => i.PassengerTripStopID == msg.Response.Body.PassengerTripStopId);
                    if (pu != null)
                    {
                        // This store has already been completed - toss it
                        if (pu.StopStatus == StopStatusType.Completed)
                        {
                            msg.Processed = true;
                            return;
                        }

                        pu.NoShowResponseReceived = true;
                        pu.NoShowSent = false;
                        pu.NoShowApproved = (msg.Response.Body.Response == NoLoadResponseType.Approved);

                        msg.Processed = true;
                        msg.PassengerTripStop = pu;

                        MessagingService.Send(new CallInformationUpdatedMessage());

                        break;
                    }
                }

                if (msg.Processed)
                {
                    Dispatcher.InvokeOnMainThread(() =>
                    {
                        NotificationService.ShowLocalNotification("No Show Request", "Your No Show request is now ready.");

                        if (msg.Response.Body.Response == NoLoadResponseType.Approved)
                        {
                            SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowNamedDialog("NoShowSuccessView", msg.PassengerTripStop, NoShowConfirmedCommand);
                        }
                        else
                        {
                            SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowNamedDialog("NoShowFailedView", msg.PassengerTripStop.Passenger.ToString());
                        }
                    });
                }
            }
            else
            {
                // CurrentCallInformation was null - most likely a driver restarted the app away from dispatch.
                // We should read from the DB and setup the NoShow stuff just in case they went back to dispatch...
                IncomingCallInformation callInformation = DatabaseService.CallInformationTable.GetCurrentCallInformation();

                if (callInformation != null)
                {
                    // Its possible a late response for an old ride is coming in - throw it away.
                    if (callInformation.Body.VehicleTrip.Completed)
                    {
                        msg.Processed = true;
                        return;
                    }

                    // Find the stop in our call information
                    foreach (VehicleTripStop vehicleTripStop in callInformation.Body.VehicleTrip.VehicleTripStops)
                    {
                        PassengerTripStopPU pu = vehicleTripStop.PassengerTripStopPUs.Find(i => i.PassengerTripStopID == msg.Response.Body.PassengerTripStopId);

                        if (pu != null)
                        {
                            pu.NoShowResponseReceived = true;
                            pu.NoShowSent = false;
                            pu.NoShowApproved = (msg.Response.Body.Response == NoLoadResponseType.Approved);

                            msg.Processed = true;
                            msg.PassengerTripStop = pu;

                            // Save the Merged CallInformation back into the Database
                            DatabaseService.CallInformationTable.UpdateCurrentCallInformation(callInformation);

                            break;
                        }
                    }
                }

                msg.Processed = true;
            }
        }

        /// <summary>
        /// Handles a straight StateChangeRequest sent from the server (without a call offer or info first)
        /// </summary>
        /// <param name="msg">The incoming packet container</param>
        internal void StateChangeResponseReceivedHandler(StateChangeResponseReceived msg)
        {
            var stateRequest = msg?.StateChangeResponse?.Body;

            // Currently only supporting the server sending us a NotPosted state change request
            if (stateRequest?.NewState == StateChangeType.NotPosted)
            {
                Dispatcher.InvokeOnMainThread(async () =>
                {
                    AnalyticsService.Checkpoint("Setting to NotPosted from StateChangeResponseReceivedHandler");
                    await SimpleIoc.Default.GetInstance<MainViewModel>().SetToNotPosted(stateRequest.Force);
                });
            }
            else if (stateRequest == null)
            {
                AnalyticsService.Checkpoint("Ignoring state change request because body was null");
            }
            else
            {
                AnalyticsService.Checkpoint("Ignoring state request from StateChangeResponseReceivedHandler", new System.Collections.Generic.Dictionary<string, string>{{ "NewDriverState", stateRequest.NewState.ToString() }});
            }
        }
    }
}
