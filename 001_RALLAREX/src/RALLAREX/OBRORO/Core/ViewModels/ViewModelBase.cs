using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Messaging;
using Symefen.Mobile.Analytics;
using SymeFen;
using SymeFen.Core;
using SymeFen.Core.Interfaces;
using SymeFen.Core.Resources;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    /// <summary>
    /// Base of the view models: the services from SimpleIoc, the loading dialog, the error dialogs,
    /// the driver state and going on duty, off duty and logging out
    /// </summary>
    public abstract class ViewModelBase : GalaSoft.MvvmLight.ViewModelBase
    {
        private const HttpStatusCode NoResponseStatusCode = (HttpStatusCode)(-1);

        public const string CurrentDriverStatePropertyName = "CurrentDriverState";
        public const string SignalListRefreshPropertyName = "SignalListRefresh";

        /// <summary>
        /// One queue for the whole app, so the error dialogs show one after another
        /// </summary>
        private static readonly Queue<ErrorMessage> _ErrorMessages = new Queue<ErrorMessage>();
        private static bool _IsShowingErrorMessages;

        private bool _IsLoading;
        private string _LoadingText;
        private string _Title;
        private bool _SignalListRefresh;
        private RelayCommand _SetToPostedStateCommand;
        private RelayCommand _SetToNotPostedStateCommand;

        /// <param name="registerServices">Follow the driver state changes</param>
        /// <param name="autoTitle">Title from the class name</param>
        protected ViewModelBase(bool registerServices = true, bool autoTitle = true)
        {
            if (registerServices)
            {
                MessagingService.Register<StateChangeMessage>(this, StateChangeMessageHandler);
            }

            if (autoTitle)
            {
                Title = GetType().Name.Replace("ViewModel", string.Empty);
            }
        }

        #region Services

        public IAnalyticsService Analytics => SimpleIoc.Default.GetInstance<IAnalyticsService>();

        public RallarexAppSettingsManager AppSettings => SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();

        public CheckForPacketService CheckForPacketService => SimpleIoc.Default.GetInstance<CheckForPacketService>();

        public CoreDatabaseService DatabaseService => SimpleIoc.Default.GetInstance<CoreDatabaseService>();

        public DeviceInfo DeviceInfo => SimpleIoc.Default.GetInstance<DeviceInfo>();

        public IDispatcher Dispatcher => SimpleIoc.Default.GetInstance<IDispatcher>();

        public ILogManager LogManager => SimpleIoc.Default.GetInstance<ILogManager>();

        public MessagingService MessagingService => SimpleIoc.Default.GetInstance<MessagingService>();

        public IRBNavigationService NavigationService => SimpleIoc.Default.GetInstance<IRBNavigationService>();

        public PostPacketService PostPacketService => SimpleIoc.Default.GetInstance<PostPacketService>();

        public StateChangeService StateChangeService => SimpleIoc.Default.GetInstance<StateChangeService>();

        private IMDDDialogService DialogService => SimpleIoc.Default.GetInstance<IMDDDialogService>();

        private ILoadingDialogService LoadingDialogService => SimpleIoc.Default.GetInstance<ILoadingDialogService>();

        private IAppIsRunningServiceLauncher AppIsRunningServiceLauncher => SimpleIoc.Default.GetInstance<IAppIsRunningServiceLauncher>();

        #endregion

        #region Properties

        public string Title
        {
            get => _Title;
            set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _Title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Shows or hides the loading dialog
        /// </summary>
        public bool IsLoading
        {
            get => _IsLoading;
            set
            {
                if (_IsLoading == value)
                {
                    return;
                }

                _IsLoading = value;
                var loadingText = LoadingText;
                Dispatcher.InvokeOnMainThread(() =>
                {
                    if (value)
                    {
                        LoadingDialogService.ShowLoading(loadingText);
                    }
                    else
                    {
                        LoadingDialogService.HideLoading();
                    }
                });
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Text of the loading dialog
        /// </summary>
        public string LoadingText
        {
            get => _LoadingText;
            set
            {
                if (string.Equals(_LoadingText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _LoadingText = value;
                if (IsLoading)
                {
                    Dispatcher.InvokeOnMainThread(() => LoadingDialogService.SetLoadingText(value));
                }
                RaisePropertyChanged(nameof(LoadingText));
            }
        }

        public StateChangeType CurrentDriverState => StateChangeService.CurrentState;

        /// <summary>
        /// Setting it tells the views to refresh their lists
        /// </summary>
        public bool SignalListRefresh
        {
            get => _SignalListRefresh;
            set
            {
                _SignalListRefresh = value;
                RaisePropertyChanged(SignalListRefreshPropertyName);
            }
        }

        #endregion

        #region Lifecycle

        public virtual void ResetViewModel()
        {
        }

        public virtual void ViewWillAppear(string pageName)
        {
        }

        internal virtual void NavigationButtonBackClickedHandler()
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Called when the driver state turns Ineligible
        /// </summary>
        public virtual Task OnIneligibleAsync() => Task.CompletedTask;

        private void StateChangeMessageHandler(StateChangeMessage message)
        {
            Dispatcher.InvokeOnMainThread(() => RaisePropertyChanged(CurrentDriverStatePropertyName));

            if (message.NewState == StateChangeType.Ineligible && message.OldState != StateChangeType.Ineligible)
            {
                // after the code that changed the state has finished
                Dispatcher.BeginInvokeOnMainThread(async () => await OnIneligibleAsync());
            }
        }

        #endregion

        #region Resources

        public string GetCommonResourceString(string key)
        {
            return StringResources.ResourceManager.GetString(key);
        }

        public string GetResourceString(string key)
        {
            return StringResources.ResourceManager.GetString(key);
        }

        #endregion

        #region Error messages

        public ErrorMessage GetErrorMessage(long code)
        {
            return CreateErrorMessage($"Error{code}");
        }

        public ErrorMessage GetErrorMessage(ErrorMessageType type)
        {
            return CreateErrorMessage($"Error{type}");
        }

        private ErrorMessage CreateErrorMessage(string key)
        {
            return new ErrorMessage
            {
                Title = GetCommonResourceString(key + "Title"),
                Message = GetCommonResourceString(key + "Message")
            };
        }

        /// <summary>
        /// The driver ID or PIN was refused
        /// </summary>
        public void AddToErrorMessageList()
        {
            EnqueueErrorMessage(null, GetErrorMessage(ErrorMessageType.AccessDenied));
        }

        /// <summary>
        /// Shows the server's message of the failed request
        /// </summary>
        public void AddToErrorMessageList(ApiException exception)
        {
            AddToErrorMessageListCommon(exception, ErrorDialogButtonsType.OK);
        }

        /// <summary>
        /// Error codes of this view model
        /// </summary>
        public void AddToErrorMessageList(ApiException exception, long code)
        {
            EnqueueErrorMessage(exception, CreateErrorMessage($"{GetType().Name}Error{code}"));
        }

        public void AddToErrorMessageList(ApiException exception, ApiCustomStatusCode code)
        {
            EnqueueErrorMessage(exception, GetErrorMessage((long)code));
        }

        public void AddToErrorMessageList(ApiException exception, HiOpsMessageCode code)
        {
            EnqueueErrorMessage(exception, CreateErrorMessage($"Error{code}"));
        }

        /// <param name="extra">Filled into the text of the message</param>
        public void AddToErrorMessageList(ApiException exception, ErrorMessageType type, string extra = null)
        {
            var errorMessage = GetErrorMessage(type);
            if (extra != null)
            {
                errorMessage.Message = string.Format(errorMessage.Message, extra);
            }

            EnqueueErrorMessage(exception, errorMessage);
        }

        /// <summary>
        /// Error codes shared by the view models
        /// </summary>
        public void AddToErrorMessageListCommon(ApiException exception, long code)
        {
            EnqueueErrorMessage(exception, GetErrorMessage(code));
        }

        public void AddToErrorMessageListCommon(ApiException exception, ApiCustomStatusCode code)
        {
            EnqueueErrorMessage(exception, GetErrorMessage((long)code));
        }

        public void AddToErrorMessageListCommon(ApiException exception, ErrorMessageType type)
        {
            AddToErrorMessageList(exception, type);
        }

        public void AddToErrorMessageListCommon(ApiException exception, ErrorDialogButtonsType buttons)
        {
            var errorMessage = CreateErrorMessage($"Error{buttons}");
            if (buttons == ErrorDialogButtonsType.OK && !string.IsNullOrEmpty(exception?.ApiError?.Message))
            {
                errorMessage.Message = exception.ApiError.Message;
            }

            EnqueueErrorMessage(exception, errorMessage);
        }

        /// <summary>
        /// Shows the no-connection error when the request got no response or the device is offline
        /// </summary>
        /// <returns>True if it was a connection error</returns>
        public bool CheckAndHandleConnectionError(ApiException exception)
        {
            if (exception == null ||
                (exception.StatusCode != NoResponseStatusCode && SimpleIoc.Default.GetInstance<IConnection>().IsConnected))
            {
                return false;
            }

            EnqueueErrorMessage(exception, GetErrorMessage(ErrorMessageType.NoConnection));
            return true;
        }

        private void EnqueueErrorMessage(ApiException exception, ErrorMessage errorMessage)
        {
            LogManager.Trace("Error message '{0}' queued ({1})", errorMessage.Title, exception?.Message);

            lock (_ErrorMessages)
            {
                _ErrorMessages.Enqueue(errorMessage);
                if (_IsShowingErrorMessages)
                {
                    return;
                }

                _IsShowingErrorMessages = true;
            }

            Dispatcher.InvokeOnMainThread(async () => await ShowErrorMessagesAsync());
        }

        private async Task ShowErrorMessagesAsync()
        {
            while (true)
            {
                ErrorMessage errorMessage;
                lock (_ErrorMessages)
                {
                    if (_ErrorMessages.Count == 0)
                    {
                        _IsShowingErrorMessages = false;
                        return;
                    }

                    errorMessage = _ErrorMessages.Dequeue();
                }

                try
                {
                    await DialogService.ShowError(errorMessage.Message, errorMessage.Title, "OK", null);
                }
                catch (Exception e)
                {
                    Analytics.TrackException(nameof(ShowErrorMessagesAsync), e);
                }
            }
        }

        public async Task ShowIneligibleMessage()
        {
            var errorMessage = GetErrorMessage(ErrorMessageType.Ineligible);
            await DialogService.ShowError(errorMessage.Message, errorMessage.Title, "OK", null);
        }

        #endregion

        #region Driver state

        public RelayCommand SetToPostedStateCommand => _SetToPostedStateCommand ?? (_SetToPostedStateCommand = new RelayCommand(async () =>
        {
            if (IsLoading)
            {
                return;
            }

            Analytics.Checkpoint(nameof(SetToPostedStateCommand));
            await SetToPostedState();
        }));

        public RelayCommand SetToNotPostedStateCommand => _SetToNotPostedStateCommand ?? (_SetToNotPostedStateCommand = new RelayCommand(async () =>
        {
            if (IsLoading)
            {
                return;
            }

            Analytics.Checkpoint(nameof(SetToNotPostedStateCommand));
            await SetToNotPosted(false);
        }));

        /// <summary>
        /// Goes on duty: state Posted, the app-running service, location monitoring and the Posted page
        /// </summary>
        public async Task SetToPostedState()
        {
            if (CurrentDriverState == StateChangeType.Ineligible)
            {
                await ShowIneligibleMessage();
                return;
            }

            await ChangeDriverState(StateChangeType.Posted, false, () =>
            {
                AppIsRunningServiceLauncher.StartService();
                SimpleIoc.Default.GetInstance<LocationMonitorService>().StartMonitoringLocation();
                NavigationService.NavigateTo(App.PageKeys.PostedPageKey);

                if (SimpleIoc.Default.GetInstance<Core.Services.ConfigService>().MockServiceRun)
                {
                    Services.Api.Mocks.MockCheckPacketManager.Instance.ReceiveMockServiceOffer = true;
                }
            });
        }

        /// <summary>
        /// Goes off duty: state NotPosted, the app-running service stopped and the Not Posted page
        /// </summary>
        /// <param name="force">Force the state change on the server</param>
        public async Task SetToNotPosted(bool force)
        {
            await ChangeDriverState(StateChangeType.NotPosted, force, () =>
            {
                AppIsRunningServiceLauncher.StopService();
                NavigationService.NavigateTo(App.PageKeys.NotPostedPageKey);
            });
        }

        private async Task ChangeDriverState(StateChangeType newState, bool force, Action changedHandler)
        {
            LoadingText = GetCommonResourceString("chaingingStateLoading");
            IsLoading = true;
            try
            {
                var result = await StateChangeService.ChangeToState(newState, force);
                if (result != null)
                {
                    if (CurrentDriverState == newState)
                    {
                        changedHandler();
                    }
                }
                else if (!CheckAndHandleConnectionError(StateChangeService.LastApiException))
                {
                    AddToErrorMessageListCommon(StateChangeService.LastApiException, ErrorDialogButtonsType.OKCatastrophic);
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackException($"Failed to change state to {newState}", ex);
                AddToErrorMessageListCommon(StateChangeService.LastApiException, ErrorDialogButtonsType.OKCatastrophic);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Signs out on the device: stops the send and check threads, the app-running service and
        /// location monitoring, and sets the state SignedOut. The caller shows the login page
        /// </summary>
        /// <param name="force">Whether the state change was forced</param>
        public void LogoutFromSystem(bool force = false)
        {
            Analytics.Checkpoint(nameof(LogoutFromSystem), new Dictionary<string, string> { { "Force", force.ToString() } });

            App.Shutdown();
            AppIsRunningServiceLauncher.StopService();
            SimpleIoc.Default.GetInstance<LocationMonitorService>().StopMonitoringService();
            StateChangeService.SetLocalState(StateChangeType.SignedOut, force);
        }

        /// <summary>
        /// This app is replaced by a new one: show the page that links to it
        /// </summary>
        public void RedirectNewDriverApp()
        {
            NavigationService.NavigateTo(App.PageKeys.UpdateNewAppPageKey);
        }

        #endregion
    }
}
