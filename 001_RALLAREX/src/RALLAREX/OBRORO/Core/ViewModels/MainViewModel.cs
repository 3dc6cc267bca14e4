/*
 * Keeps the driver's current trip on the main screen in step with incoming call information, and
 * lets the driver repost, unpost or open the menu. Messages registered in the constructor drive
 * most of the work: call-information updates rebuild or refresh the per-stop view models, a
 * completed trip clears the stored call records, and app resume or geofence entry checks whether
 * the current stop can be auto-arrived. CurrentCallInformation, SelectedIndex and VehicleTripStops
 * are shared state, and their setters depend on each other in a fixed order. The repost and unpost
 * commands both go through the state change service, then clear the stored call and offer records
 * and navigate on success.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using SymeFen;
using SymeFen.Core.Interfaces;
using RALLAREX.OBRORO.Core.Services;
using System.Linq;
using System.Collections.Generic;
using Messaging = RALLAREX.OBRORO.Core.Services.Messaging;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class MainViewModel : StatusBarViewModelBase
    {
        /// <summary>
        /// Each handler ignores the message payload, so a message only acts as a trigger, and the
        /// handler reads everything it needs from the view model's own state.
        /// </summary>
        public MainViewModel() : base()
        {
            MessagingService.Register<Messaging.CallInformationUpdatedMessage>(this, (_) => CallInformationUpdatedHandler());
            MessagingService.Register<Messaging.CarClickedMessage>(this, (_) => CarClickedMessageHandler());
            MessagingService.Register<CovidCleaningDismissedMessage>(this, (_) => CovidCleaningDismissedHandler());
            MessagingService.Register<TripStopsPageLoadedMessage>(this, (_) => OnTripStopsPageLoadedHandler());
            MessagingService.Register<CallOfferAcceptedMessage>(this, (_) => OnCallOfferAcceptedHandler());
            MessagingService.Register<AppResumedMessage>(this, (_) => HandleAppResumed());
            MessagingService.Register<GeofenceEnteredMessage>(this, (_) => HandleGeofenceEntered());
        }

        public override void ViewWillAppear(string pageName)
        {
            base.ViewWillAppear(pageName);
        }

        /// <summary>
        /// The <see cref="DriverId" /> property's name.
        /// </summary>
        public const string DriverIdPropertyName = "DriverId";
        private string _DriverId = string.Empty;

        /// <summary>
        /// Gets the DriverID.
        /// </summary>
        public string DriverId
        {
            get => _DriverId;
            set
            {
                // An ordinal comparison means values that differ only in case still count as a
                // change.
                if (string.Equals(_DriverId, value, StringComparison.Ordinal))
                {
                    return;
                }

                Set(() => DriverId, ref _DriverId, value);
                this.RaisePropertyChanged(DriverIdPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="CurrentCallInformation" /> property's name.
        /// </summary>
        public const string CurrentCallInformationPropertyName = "CurrentCallInformation";
        private IncomingCallInformation _CurrentCallInformation = default;

        /// <summary>
        /// Sets and gets the CurrentCallInformation property.
        /// </summary>
        public IncomingCallInformation CurrentCallInformation
        {
            get => _CurrentCallInformation;

            set
            {
                // Setting the same instance or an equal value returns early, so the stop list is
                // not rebuilt.
                if (object.Equals(_CurrentCallInformation, value))
                {
                    return;
                }

                // Order matters here. The new value is stored first, SelectedIndex is then worked
                // out from the new stops, and only then are the stop view models built, so each
                // one's IsSelected matches that index. Clearing the value to null empties the stop
                // collection in place.
                Set(() => CurrentCallInformation, ref _CurrentCallInformation, value);
                SetSelectedIndexToCurrentStop();
                CreateVehicleTripStops();
                RaisePropertyChanged("TripHeaderText");
                RaisePropertyChanged(CurrentCallInformationPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="CurrentCallOffer" /> property's name.
        /// </summary>
        public const string CurrentCallOfferPropertyName = "CurrentCallOffer";
        private IncomingCallOffer _CurrentCallOffer = default;

        /// <summary>
        /// Sets and gets the CurrentCallOffer property.
        /// </summary>
        public IncomingCallOffer CurrentCallOffer
        {
            get => _CurrentCallOffer;

            set
            {
                if (object.Equals(_CurrentCallOffer, value))
                {
                    return;
                }

                // TripHeaderText and both client-terms properties are computed from the offer, so
                // they are raised here as well as the offer itself.
                Set(() => CurrentCallOffer, ref _CurrentCallOffer, value);
                RaisePropertyChanged("TripHeaderText");
                RaisePropertyChanged("ClientTermsAreAvailable");
                RaisePropertyChanged("ClientTerms");
                RaisePropertyChanged(CurrentCallOfferPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="VehicleTripCompleted" /> property's name.
        /// </summary>
        public const string VehicleTripCompletedPropertyName = "VehicleTripCompleted";
        private bool _VehicleTripCompleted = default;

        /// <summary>
        /// Sets and gets the VehicleTripCompleted property.
        /// </summary>
        public bool VehicleTripCompleted
        {
            get => _VehicleTripCompleted;

            set
            {
                if (_VehicleTripCompleted == value)
                {
                    return;
                }

                // The old value is captured before the field changes. The second raise can then
                // pass both old and new values, with broadcast set to true, which in MvvmLight
                // also sends a property-changed message through the messenger.
                var oldValue = _VehicleTripCompleted;
                _VehicleTripCompleted = value;

                RaisePropertyChanged(VehicleTripCompletedPropertyName);
                RaisePropertyChanged(() => VehicleTripCompleted, oldValue, _VehicleTripCompleted, true);
            }
        }

        /// <summary>
        /// Gets the TripHeaderText.
        /// </summary>
        public string TripHeaderText
        {
            get
            {
                // A non-empty route name on the offer wins. Otherwise the client name from the
                // call information is used, and the result is null when there is no call
                // information.
                var offerTripName = CurrentCallOffer?.Body?.TripDetails?.RouteName;
                if (!string.IsNullOrEmpty(offerTripName))
                {
                    return offerTripName;
                }

                return CurrentCallInformation?.Body.VehicleTrip.TripDetails.Client;
            }
        }

        private ObservableCollection<TripStopViewModel> _VehicleTripStops = new ObservableCollection<TripStopViewModel>();

        /// <summary>
        /// Gets the TripStops .
        /// </summary>
        public ObservableCollection<TripStopViewModel> VehicleTripStops
        {
            get => _VehicleTripStops;
            set
            {
                if (object.Equals(_VehicleTripStops, value))
                {
                    return;
                }

                Set(() => VehicleTripStops, ref _VehicleTripStops, value);
                RaisePropertyChanged("VehicleTripStops");
            }
        }

        private int _SelectedIndex;

        /// <summary>
        /// Gets the SelectedIndex.
        /// </summary>
        public int SelectedIndex
        {
            get => _SelectedIndex; set
            {
                if (_SelectedIndex == value)
                {
                    return;
                }

                // After the index changes, the IsSelected flags on the existing stop view models
                // are updated in place, without rebuilding the collection.
                Set(() => SelectedIndex, ref _SelectedIndex, value);
                UpdateTripStopsIsSelected();
                RaisePropertyChanged(nameof(SelectedIndex));
            }
        }

        private RelayCommand _RepostCommandClicked;
        /// <summary>
        /// This counts repost failures that were neither a connection error nor an API error with a
        /// message. It goes back to 0 on success and on those two handled error kinds.
        /// </summary>
        private int _RepostAttemptedCount = 0;
        private const int MAX_REPOST_ATTEMPTS = 3;

        public RelayCommand RepostCommandClicked
        {
            // The command is created on first access and reused after that. Its async lambda runs
            // as a fire-and-forget handler, so all of its failures have to be handled inside the
            // try block below.
            get => _RepostCommandClicked ?? (_RepostCommandClicked = new RelayCommand(async () =>
            {
                // A state change that is already in progress makes a second click a no-op.
                if (IsLoading)
                {
                    return;
                }

                Analytics.Checkpoint(nameof(RepostCommandClicked));
                // An ineligible driver gets a message and never reaches the loading state or the
                // state change service.
                if (CurrentDriverState == StateChangeType.Ineligible)
                {
                    await ShowIneligibleMessage();
                    return;
                }

                IsLoading = true;
                LoadingText = GetCommonResourceString("chaingingStateLoading");
                Analytics.Checkpoint("Attempting to set state", new Dictionary<string, string> { { CurrentDriverStatePropertyName, CurrentDriverState.ToString() }, { "NewDriverState", StateChangeType.Posted.ToString() } });
                try
                {
                    var result = await StateChangeService.ChangeToState(StateChangeType.Posted, false);
                    // Success needs all three conditions: no stored API exception, a result, and a
                    // result body.
                    if (StateChangeService.LastApiException == null && result != null && result.Body != null)
                    {
                        if (result.Body.NewState == StateChangeType.Posted)
                        {
                            // The stored call and offer records are deleted before the in-memory
                            // call is cleared. Setting CurrentCallInformation to null also empties
                            // the stop list through its setter.
                            DatabaseService.CallInformationTable.DeleteCallInformation();
                            DatabaseService.CallOfferTable.DeleteCallOffer();
                            CurrentCallInformation = null;
                            VehicleTripCompleted = false;

                            SimpleIoc.Default.GetInstance<IRBNavigationService>().NavigateTo("PostedView");
                        }
                        else
                        {
                            Analytics.Checkpoint("Tried to unpost but got back", new Dictionary<string, string> { { "NewDriverState", result.Body.NewState.ToString() } });
                        }
                        _RepostAttemptedCount = 0;
                    }
                    else if (CheckAndHandleConnectionError(StateChangeService.LastApiException))
                    {
                        Analytics.Checkpoint("Failed to repost due to no internet connection");
                        _RepostAttemptedCount = 0;
                    }
                    else if (StateChangeService.LastApiException != null && StateChangeService.LastApiException.ApiError != null && StateChangeService.LastApiException.ApiError.Message != null)
                    {
                        Analytics.Checkpoint("Failed to repost due to LastApiException");
                        AddToErrorMessageListCommon(StateChangeService.LastApiException, ErrorDialogButtonsType.OK);
                        _RepostAttemptedCount = 0;
                    }
                    else
                    {
                        // Trace of the limit: the count starts at 0, and the first three such
                        // failures raise it to 1, 2 and 3, each showing an error dialog. A fourth
                        // failure finds 3 >= MAX_REPOST_ATTEMPTS and calls MenuLogoutHandler(true)
                        // instead.
                        if (_RepostAttemptedCount >= MAX_REPOST_ATTEMPTS)
                        {
                            Analytics.Checkpoint("Failed to repost logging out due to max attempts reached");
                            await MenuLogoutHandler(true);
                            return;
                        }
                        Analytics.Checkpoint("Failed to repost incrementing max attempts");
                        _RepostAttemptedCount++;
                        AddToErrorMessageListCommon(StateChangeService.LastApiException, ErrorDialogButtonsType.OKCatastrophic);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions share the same counter and limit as unhandled failures, so a mix
                    // of both still leads to MenuLogoutHandler after three counted failures.
                    if (_RepostAttemptedCount >= MAX_REPOST_ATTEMPTS)
                    {
                        Analytics.TrackException("Failed to repost logging out due to max attempts reached", ex);
                        await MenuLogoutHandler(true);
                        return;
                    }
                    Analytics.TrackException("Failed to repost incrementing max attempts", ex);
                    _RepostAttemptedCount++;
                    AddToErrorMessageListCommon(StateChangeService.LastApiException, ErrorDialogButtonsType.OKCatastrophic);
                }
                finally
                {
                    // The loading state is cleared on every exit from the try block, including the
                    // early return after MenuLogoutHandler.
                    IsLoading = false;
                }
            }));
        }

        private RelayCommand _UnpostCommandClicked;

        public RelayCommand UnpostCommandClicked
        {
            get => _UnpostCommandClicked ?? (_UnpostCommandClicked = new RelayCommand(async () =>
            {
                if (IsLoading)
                {
                    return;
                }

                Analytics.Checkpoint(nameof(UnpostCommandClicked));

                IsLoading = true;
                LoadingText = GetCommonResourceString("chaingingStateLoading");
                Analytics.Checkpoint("Attempting to set state", new Dictionary<string, string> { { CurrentDriverStatePropertyName, CurrentDriverState.ToString() }, { "NewDriverState", "NotPosted" } });
                try
                {
                    var result = await StateChangeService.ChangeToState(StateChangeType.NotPosted, false);
                    // Unlike repost, this branch does not check result.Body before reading
                    // NewState.
                    if (StateChangeService.LastApiException == null && result != null)
                    {
                        if (result.Body.NewState == StateChangeType.NotPosted)
                        {
                            DatabaseService.CallInformationTable.DeleteCallInformation();
                            DatabaseService.CallOfferTable.DeleteCallOffer();
                            CurrentCallInformation = null;
                            VehicleTripCompleted = false;

                            SimpleIoc.Default.GetInstance<IRBNavigationService>().NavigateTo("NotPostedView");
                            // Only the unpost path stops the app-running service after navigating
                            // to the not-posted view.
                            SimpleIoc.Default.GetInstance<IAppIsRunningServiceLauncher>().StopService();
                        }
                        else
                        {
                            Analytics.Checkpoint("Tried to unpost but got back", new Dictionary<string, string> { { "NewDriverState", result.Body.NewState.ToString() } });
                        }
                    }
                    else if (!CheckAndHandleConnectionError(StateChangeService.LastApiException))
                    {
                        Analytics.Checkpoint("Failed to unpost");
                        AddToErrorMessageListCommon(StateChangeService.LastApiException, ErrorDialogButtonsType.OKCatastrophic);
                    }
                }
                catch (Exception ex)
                {
                    Analytics.TrackException("Failed to unpost", ex);
                    AddToErrorMessageListCommon(StateChangeService.LastApiException, ErrorDialogButtonsType.OKCatastrophic);
                }
                finally
                {
                    IsLoading = false;
                }
            }));
        }

        private RelayCommand _BackButtonOnRootPageClickedCommand;

        public RelayCommand BackButtonOnRootPageClickedCommand
        {
            get => _BackButtonOnRootPageClickedCommand ?? (_BackButtonOnRootPageClickedCommand = new RelayCommand(() =>
            {
                Analytics.Checkpoint("HardwareBackButtonOnRootPageClickedCommand");
                // On the root page the hardware back button toggles the side menu instead of
                // navigating.
                IsMenuOpen = !IsMenuOpen;
            }));
        }

        public bool ClientTermsAreAvailable => !string.IsNullOrEmpty(CurrentCallOffer?.Body?.ClientTerms);
        public string ClientTerms => CurrentCallOffer?.Body?.ClientTerms;
        public string ConfirmLogoutTitle => GetResourceString("lblConfirmLogoutTitle");
        /// <summary>
        /// The application name from DeviceInfo fills the placeholder in the localized logout
        /// message.
        /// </summary>
        public string ConfirmLogoutMessage => string.Format(GetResourceString("lblConfirmLogoutMessage"), SimpleIoc.Default.GetInstance<DeviceInfo>().ApplicationName);

        /// <summary>
        /// This is the timeout, in seconds, for the loading overlay started in
        /// CovidCleaningDismissedHandler. It is multiplied by 1000 for Task.Delay, giving 20000 ms.
        /// </summary>
        private readonly int _serviceInformationWaitSeconds = 20;
        /// <summary>
        /// This holds the token source for the pending loading timeout, and is null when no timeout
        /// is pending. It is replaced on each new wait and set to null when the wait ends.
        /// </summary>
        private CancellationTokenSource _serviceInfoLoadingCts;


        private bool _TripStopsPageLoaded;
        /// <summary>
        /// Sets and gets the TripStopsPageLoaded property.
        /// </summary>
        public bool TripStopsPageLoaded
        {
            get => _TripStopsPageLoaded;

            // The setter is private because only the offer-accepted and page-loaded message
            // handlers change this flag.
            private set
            {
                if (_TripStopsPageLoaded == value)
                {
                    return;
                }

                _TripStopsPageLoaded = value;
                RaisePropertyChanged("TripStopsPageLoaded");
            }
        }

        private void CallInformationUpdatedHandler()
        {
            if (CurrentCallInformation != null)
            {
                // The stop properties are refreshed and saved to the database before being read,
                // so the completed check and the stop view models see the updated values.
                CurrentCallInformation.Body.VehicleTrip.RefreshVehicleTripStopProperties();
                DatabaseService.CallInformationTable.UpdateCurrentCallInformation(CurrentCallInformation);
                SignalListRefresh = true;

                VehicleTripCompleted = CurrentCallInformation.Body.VehicleTrip.Completed;
                if (VehicleTripCompleted)
                {
                    NavigationService.NavigateTo("TripCompleteView");
                    // The finished trip's ID has to be read here, before CurrentCallInformation is
                    // set to null a few lines below.
                    AppSettings.LastCompletedVehicleRunId = CurrentCallInformation.Body.VehicleTrip.VehicleTripID;
                    AppSettings.CurrentVehicleRunId = null;

                    DatabaseService.CallInformationTable.DeleteCallInformation();
                    DatabaseService.CallOfferTable.DeleteCallOffer();
                    // Clearing the call empties the stop list through the setter, and the
                    // collection is then dropped entirely. Resetting the index to 0 prepares for
                    // the next trip.
                    CurrentCallInformation = null;
                    VehicleTripStops = null;
                    SelectedIndex = 0;
                    // Geofence monitoring is stopped on a background task without awaiting it, so
                    // navigation and cleanup do not wait for it.
                    Task.Run(async () => await SimpleIoc.Default.GetInstance<IMDDGeofenceManager>().StopMonitoringGeofences());
                }
                else
                {
                    // Without an existing stop collection there is nothing to refresh, so neither
                    // the rebuild nor the auto-arrive check runs.
                    if (VehicleTripStops != null)
                    {
                        SetSelectedIndexToCurrentStop();
                        // Only a change in stop count forces a rebuild. With the same count, the
                        // existing view models are kept and updated with the new header and trip
                        // ID.
                        if (NeedToCreateNewVehicleTripStops())
                        {
                            CreateVehicleTripStops();
                        }
                        else
                        {
                            foreach (var item in VehicleTripStops)
                            {
                                item.HeaderText = TripHeaderText;
                                item.VehicleTripId = GetVehicleRunID();
                                item.OnVehicleTripStopItemUpdated();
                            }
                        }

                        // The auto-arrive check is queued on the main thread, so it runs after
                        // this handler has finished updating the stops.
                        Dispatcher.BeginInvokeOnMainThread(async () => await CheckForAutoArrive());
                    }
                }
            }
        }


        private void OnCallOfferAcceptedHandler()
        {
            // Accepting an offer marks the stop page as not loaded. The next
            // CovidCleaningDismissedHandler call will then show the loading overlay again.
            TripStopsPageLoaded = false;
        }

        private void OnTripStopsPageLoadedHandler()
        {
            TripStopsPageLoaded = true;
            // When the stop page finishes loading, the pending timeout is cancelled and the
            // loading overlay is hidden.
            CancelServiceInfoLoading();
        }

        private void CancelServiceInfoLoading()
        {
            // The method only acts while a timeout is pending. Setting the source to null makes a
            // second call, from either the page-loaded handler or the timeout task, a no-op.
            if (_serviceInfoLoadingCts != null)
            {
                _serviceInfoLoadingCts.Cancel();
                _serviceInfoLoadingCts = null;
                IsLoading = false;
            }
        }

        private void CovidCleaningDismissedHandler()
        {
            // The overlay is skipped only when both a call and a loaded stop page are present.
            if (CurrentCallInformation != null && TripStopsPageLoaded)
            {
                return;
            }

            LoadingText = "Loading trip information";
            IsLoading = true;
            // Any earlier timeout is cancelled first, so only the newest wait can hide the
            // overlay.
            _serviceInfoLoadingCts?.Cancel();
            _serviceInfoLoadingCts = new CancellationTokenSource();
            var token = _serviceInfoLoadingCts.Token;
            Task.Run(async () =>
            {
                // If the token is cancelled, the delay throws, so the CancelServiceInfoLoading
                // call below only runs when the full 20 seconds pass first.
                await Task.Delay(_serviceInformationWaitSeconds * 1000, token);
                CancelServiceInfoLoading();
            });
        }

        private void SetSelectedIndexToCurrentStop()
        {
            if (CurrentCallInformation != null)
            {
                // FindIndex returns -1 when no stop is current, and that falls back to 0. For
                // example, with stops [completed, current, pending] the index becomes 1.
                int newSelectedIndex = CurrentCallInformation.Body.VehicleTrip.VehicleTripStops.FindIndex(x => x.IsCurrentStop);
                SelectedIndex = newSelectedIndex >= 0 ? newSelectedIndex : 0;
            }
        }

        private bool NeedToCreateNewVehicleTripStops()
        {
            // This compares only the number of stops, so changes to the stops themselves do not
            // force a rebuild. Callers make sure both the collection and the call information are
            // non-null.
            if ((VehicleTripStops.Count == CurrentCallInformation.Body.VehicleTrip.VehicleTripStops.Count))
            {
                return false;
            }
            return true;
        }

        private void CreateVehicleTripStops()
        {
            if (VehicleTripStops == null)
            {
                VehicleTripStops = new ObservableCollection<TripStopViewModel>();
            }
            if (CurrentCallInformation == null)
            {
                // With no call, the existing collection is cleared in place.
                VehicleTripStops.Clear();
            }
            else
            {
                foreach (var vtsvm in VehicleTripStops)
                {
                    // The old view models are cleaned up before they are replaced, because the new
                    // collection holds fresh instances.
                    vtsvm.Cleanup();
                }

                var vehicleTripStops = new List<TripStopViewModel>();
                var source = CurrentCallInformation.Body.VehicleTrip.VehicleTripStops;
                if (source != null)
                {
                    for (int i = 0; i < source.Count; i++)
                    {
                        // IsSelected uses the SelectedIndex already set by the caller.
                        // TripStopNumber is 1-based, so the stop at index 0 is shown as 1.
                        vehicleTripStops.Add(new TripStopViewModel
                        {
                            VehicleTripStop = source[i],
                            HeaderText = TripHeaderText,
                            ClientTerms = ClientTerms,
                            VehicleTripId = GetVehicleRunID(),
                            IsSelected = SelectedIndex == i,
                            TripStopNumber = i + 1
                        });
                    }
                }

                // The full list is wrapped in a new collection and assigned once, so the view gets
                // a single property change instead of one event per added item. If the trip has no
                // stops, the collection is empty.
                VehicleTripStops = new ObservableCollection<TripStopViewModel>(vehicleTripStops);
            }
        }

        private int GetVehicleRunID()
        {
            // This needs CurrentCallInformation to be non-null. Both callers only run with a call
            // present.
            return CurrentCallInformation.Body.VehicleTrip.VehicleTripID;
        }

        private void UpdateTripStopsIsSelected()
        {
            if (VehicleTripStops != null)
            {
                for (int i = 0; i < VehicleTripStops.Count; i++)
                {
                    VehicleTripStops[i].IsSelected = SelectedIndex == i;
                }
            }
        }

        private void CarClickedMessageHandler()
        {
            var offerViewModel = SimpleIoc.Default.GetInstance<CallOfferViewModel>();
            // The car click is ignored while the offer view model holds a pending offer. Driver
            // states other than the three listed below cause no navigation.
            if (offerViewModel.CallOfferItem == null)
            {
                switch (CurrentDriverState)
                {
                    case StateChangeType.Posted:
                        NavigationService.NavigateTo("PostedView");
                        break;
                    case StateChangeType.InService:
                        NavigateToActiveStop();
                        break;
                    case StateChangeType.NotPosted:
                        NavigationService.NavigateTo("NotPostedView");
                        break;
                }
            }
        }

        private void NavigateToActiveStop()
        {
            // A completed trip goes to the completion view instead of a stop.
            if (VehicleTripCompleted)
            {
                NavigationService.NavigateTo("TripCompleteView");
                return;
            }
            SetSelectedIndexToCurrentStop();
            // Navigation is skipped when the stop view is already showing, so the same page is not
            // pushed twice.
            if (NavigationService.CurrentPageKey != "VehicleTripStopView")
            {
                NavigationService.NavigateTo("VehicleTripStopView");
            }
        }

        public override void ResetViewModel()
        {
            base.ResetViewModel();
            // The backing fields are written directly, so no change notifications fire and none of
            // the setters' side effects run, such as rebuilding stops.
            _CurrentCallInformation = default;
            _VehicleTripCompleted = default;
            _RepostAttemptedCount = 0;
            _VehicleTripStops = null;
            _SelectedIndex = default;

            IsLoading = false;
            _serviceInfoLoadingCts?.Cancel();
            _serviceInfoLoadingCts = null;
        }


        private void  HandleAppResumed()
        {
            // The whole check runs on the main thread, because it may show a modal dialog.
            Dispatcher.BeginInvokeOnMainThread(async () =>
            {
                if (CurrentDriverState != StateChangeType.InService && CurrentDriverState != StateChangeType.Posted)
                {
                    //state is likely to be not posted so no need to ensure locations permission is on
                    return;
                }

                // Without always-on location, the disclosure dialog decides the next step. Next
                // runs the auto-arrive check, and Cancel goes to UserRejectedLocationAsync.
                if (!await SimpleIoc.Default.GetInstance<ILocationPermissionService>().IsLocationAlwaysOnEnabled())
                {
                    NavigationService.ShowModalDialog("LocationDisclosureView", new LocationDisclosureData
                    {
                        NextCommand = new RelayCommand(async () => await CheckForAutoArrive()),
                        CancelCommand = new RelayCommand(async () => await UserRejectedLocationAsync())
                    });
                }
                else
                {
                    await CheckForAutoArrive();
                }
            });
        }

        private async Task UserRejectedLocationAsync()
        {
            await SetToNotPosted(true);
            // If the driver is still not in the NotPosted state after the attempt, the driver is
            // logged out and returned to the root view.
            if (CurrentDriverState != StateChangeType.NotPosted)
            {
                Analytics.Checkpoint($"Logging out due to SetToNotPosted failing after EnsureLocationAlwaysOn returned false", new Dictionary<string, string> { { CurrentDriverStatePropertyName, CurrentDriverState.ToString() } });
                LogoutFromSystem(true);
                NavigationService.GotoRootView();
            }            
        }

        private void HandleGeofenceEntered()
        {
            // The try block covers only queuing the work. The auto-arrive check itself runs later
            // on the main thread, outside this catch.
            try
            {
                Dispatcher.BeginInvokeOnMainThread(async () =>
                {
                    await CheckForAutoArrive();
                });
            }
            catch (Exception ex)
            {
                Analytics.TrackException("Exception with HandleGeofenceEntered", ex);
            }
        }

        /// <summary>
        /// For scenario where the geofence radius is really large and may avoid background geofence trigger on app resume, but driver already en route
        /// </summary>
        private async Task CheckForAutoArrive()
        {                     
            // The null-conditional operators make a missing collection or a missing current stop
            // end the check. Comparing with != true also stops when CanAutoArrive is false.
            TripStopViewModel current = VehicleTripStops?.FirstOrDefault(x => x.IsCurrentStop);
            if (current?.CanAutoArrive != true)
            {
                return;
            }

            // Arrival is triggered only when the geofence manager reports the device is inside the
            // current stop's geofence, looked up by that stop's VehicleTripStopID.
            if (SimpleIoc.Default.GetInstance<IMDDGeofenceManager>().IsCurrentlyInGeofence(current.VehicleTripStop.VehicleTripStopID))
            {
                await current.VehicleTripStopArriveAsync(true);
            }           
        }
    }
}
