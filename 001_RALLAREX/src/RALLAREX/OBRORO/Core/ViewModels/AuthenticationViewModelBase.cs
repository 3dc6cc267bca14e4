/*
 * Shared base for view models that sign a driver in. A login first asks the admission control
 * service whether this driver ID may proceed, and only after a grant sends a sign-in packet with
 * the driver ID and PIN. LoginAsync runs the sequence and calls DoAdmissionRequest, which records
 * the outcome in AdmissionGranted and AdmissionControlResponse; LoginAsync then reads those
 * properties to decide whether to continue. Subclasses hook in through the virtual Before/On
 * methods and through LoginCommandHandlerAsync, which LoginCommand invokes. App-wide results such
 * as the admission token, API URL and context code are written to AppSettings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Helpers;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using GalaSoft.MvvmLight.Command;
using RALLAREX.OBRORO.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using RALLAREX.OBRORO.Core.Services.Helpers;
using SymeFen.Platform;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public abstract class AuthenticationViewModelBase : ViewModelBase
    {
        public AuthenticationViewModelBase(bool registerServices = true, bool autoTitle = true)
            : base(registerServices, autoTitle)
        {
        }

        /// <summary>
        /// Resolved from the default container on every read; nothing is cached in this class, so
        /// each use in DoAdmissionRequest asks the container again.
        /// </summary>
        public AdmissionControlService AdmissionControlService 
            => SimpleIoc.Default.GetInstance<AdmissionControlService>();

        string _DriverId;
        public string DriverId
        {
            get => _DriverId;
            set
            {
                // Ordinal comparison: an unchanged value returns early and raises no change
                // notification.
                if (string.Equals(_DriverId, value, StringComparison.Ordinal))
                    return;

                _DriverId = value;
                RaisePropertyChanged(nameof(DriverId));
            }
        }

        string _DriverPin;
        public string DriverPin
        {
            get => _DriverPin;
            set
            {
                if (string.Equals(_DriverPin, value, StringComparison.Ordinal))
                    return;

                _DriverPin = value;
                RaisePropertyChanged(nameof(DriverPin));
            }
        }
        
        /// <summary>
        /// Casts the registered DeviceInfo to RallarexDeviceInfo, so the container must hold that
        /// concrete type or every read throws InvalidCastException.
        /// </summary>
        public string DeviceIMEI => ((RallarexDeviceInfo)SimpleIoc.Default.GetInstance<SymeFen.DeviceInfo>()).IMEI;

        AdmissionControlResponse _admissionControlResponse;
        public AdmissionControlResponse AdmissionControlResponse
        {
            get => _admissionControlResponse;
            set
            {
                if (Equals(_admissionControlResponse, value))
                    return;

                _admissionControlResponse = value;
                RaisePropertyChanged(nameof(AdmissionControlResponse));
            }
        }

        /// <summary>
        /// Written by DoAdmissionRequest and read by LoginAsync right after it; LoginAsync resets
        /// it to false before each attempt so that a grant from an earlier attempt cannot carry
        /// over.
        /// </summary>
        bool _admissionGranted = false;
        public bool AdmissionGranted
        {
            get => _admissionGranted;
            set
            {
                if (_admissionGranted == value)
                    return;

                _admissionGranted = value;
                RaisePropertyChanged(nameof(AdmissionGranted));
            }
        }

        RelayCommand _LoginCommand;
        /// <summary>
        /// Created on first read and then reused; the body only records a checkpoint and delegates
        /// to LoginCommandHandlerAsync, which does nothing unless a subclass overrides it.
        /// </summary>
        public RelayCommand LoginCommand => _LoginCommand ?? (_LoginCommand = new RelayCommand(async () =>
        {
            Analytics.Checkpoint("LoginCommand");
            await LoginCommandHandlerAsync();
        }));

        /// <summary>
        /// Sets AdmissionGranted to true only for a granted response; denied, update-required and
        /// null responses set it to false, while DisableOBROROApp and any other status leave it as
        /// it was. Exceptions go to analytics and are swallowed, so a caller sees only the
        /// AdmissionGranted value that was set before the throw.
        /// </summary>
        protected async Task DoAdmissionRequest()
        {
            try
            {
                Analytics.Checkpoint("AdmissionRequestCommand");
                CheckAndHandleReservedDriverId();

                AdmissionControlResponse admResponse = await AdmissionControlService.Check(DriverId);
                // A granted response with no encryption key causes one retry after the packet ID
                // sequence is reset to its initial value; the second response is used as it is,
                // even if it again has no key.
                if (ACResponseIsSuccessfulAndEmpty(admResponse))
                {
                    AppSettings.CurrentPacketId = PacketIDHelper.GetInitialPacketID();
                    admResponse = await AdmissionControlService.Check(DriverId);
                }
                // A null response means the service call failed, and the details are read from the
                // service's LastApiException.
                if (admResponse != null)
                {
                    LogManager.TraceDebug("Adm control response is available with a value of {0}", admResponse.Body.Response);
                    switch (admResponse.Body.Response)
                    {
                        case AdmissionControlStatus.AdmissionDenied:
                            ErrorMessage errorMessage = GetErrorMessage(ErrorMessageType.AdmissionDenied);
                            // The support URL format receives DriverId, an empty string and the
                            // device IMEI as its three arguments, in that order.
                            var url = string.Format(PlatformOverrides.IMEITechnicalSupportUrl, DriverId, string.Empty, DeviceIMEI);
                            await SimpleIoc.Default.GetInstance<IMDDDialogService>()
                                .ShowNamedDialog("IemiAuthorizedView", errorMessage.Title, errorMessage.Message, DeviceIMEI, url);
                            AdmissionGranted = false;
                            break;
                        case AdmissionControlStatus.AdmissionGranted:
                            // The token and the server-supplied URI are stored before
                            // OnAdmissionGranted runs, so overrides already see the new API URL;
                            // AdmissionGranted is set last.
                            AppSettings.AdmissionToken = admResponse.Body.AdmissionToken;
                            Analytics.Checkpoint(
                                "Setting AppSettings.ApiUrl to AdmissionControlResponseBody.URI",
                                new Dictionary<string, string> { { "Url", admResponse.Body.URI }, { "IsUrlFromServer", true.ToString() }, { "Location", "LoginViewModel." + nameof(DoAdmissionRequest) + "." + nameof(AdmissionControlStatus.AdmissionGranted) } });
                            AppSettings.SetApiUrl(admResponse.Body.URI, true);
                            OnAdmissionGranted(admResponse.Body);
                            AdmissionControlResponse = admResponse;
                            AdmissionGranted = true;
                            break;
                        case AdmissionControlStatus.UpdateRequired:
                            AdmissionGranted = false;
                            // Loading is cleared before the update dialog is awaited; the finally
                            // block in LoginAsync clears it again.
                            IsLoading = false;
                            await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowNamedDialog("AppUpdateView", admResponse.Body.URI);
                            break;
                        case AdmissionControlStatus.DisableOBROROApp:
                            AppSettings.SetNewAppUrl(admResponse.Body.URI);
                            RedirectNewDriverApp();
                            break;
                    }
                }
                else {
                    LogManager.TraceDebug("Adm Control Response is null with a http status code of {0}", AdmissionControlService.LastApiException.StatusCode);
                    AdmissionGranted = false;
                    // Connection errors are handled by CheckAndHandleConnectionError; otherwise an
                    // error without a raw JSON body becomes UnableToAdmit, and one with a body
                    // becomes Internal and carries that JSON.
                    if (!this.CheckAndHandleConnectionError(AdmissionControlService.LastApiException))
                    {
                        if (string.IsNullOrEmpty(AdmissionControlService.LastApiException.ApiError.RawJson))
                        {
                            this.AddToErrorMessageList(AdmissionControlService.LastApiException, ErrorMessageType.UnableToAdmit);
                        }
                        else
                        {
                            this.AddToErrorMessageList(AdmissionControlService.LastApiException, ErrorMessageType.Internal, AdmissionControlService.LastApiException.ApiError.RawJson);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackException(nameof(DoAdmissionRequest), ex);
            }
        }

        /// <summary>
        /// Shows loading and runs admission, then stops with OnAdmissionFailed unless admission was
        /// granted; after a grant it posts the sign-in packet and dispatches to OnSignInSuccessful
        /// or OnSignInFailed. Exceptions are tracked and swallowed, and the finally block clears
        /// IsLoading on every path, including the early return.
        /// </summary>
        protected async Task LoginAsync()
        {
            try
            {
                LoadingText = GetCommonResourceString("admissionControlAttempt");
                IsLoading = true;

                Analytics.Checkpoint("LoginCommand");

                // BeforeAdmissionRequest runs before the reset on the next line, so any
                // AdmissionGranted value an override sets here is cleared.
                BeforeAdmissionRequest();
                AdmissionGranted = false;

                await DoAdmissionRequest();
                if (!AdmissionGranted)
                {
                    OnAdmissionFailed();
                    return;
                }

                LoadingText = GetCommonResourceString("loadingAttemptToSignIn");

                var packet = new SigninRequestPacket();
                packet.Body.DriverCode = DriverId;
                packet.Body.PIN = DriverPin;
                var postPacketService = SimpleIoc.Default.GetInstance<PostPacketService>();
                SigninResponse response = await postPacketService.SendPacket<SigninRequestPacket, SigninRequestBody, SigninResponse, SigninResponseBody>(packet);
                // A null response means the post failed; connection errors get their own handling,
                // and anything else is tracked and reported as SignInFailure.
                if (response == null)
                {
                    if (!CheckAndHandleConnectionError(postPacketService.LastApiException))
                    {
                        Analytics.TrackException("unable to log in",postPacketService.LastApiException);
                        AddToErrorMessageListCommon(postPacketService.LastApiException, ErrorMessageType.SignInFailure);
                    }
                }
                else if (response.Body.Response == SigninStatus.AccessGranted)
                {
                    LogManager.Trace("Access Granted for {0}", packet.Body.DriverCode);
                    LogManager.Trace("successfully logged in {0}.", packet.Body.DriverCode);
                    AppSettings.ContextCode = response.Body.ContextCode;
                    // AdmissionControlResponse is assigned only on a grant, so here it holds the
                    // response just granted; its maximum session length in hours starts the
                    // password-prompt session.
                    if (AdmissionControlResponse != null)
                    {
                        SimpleIoc.Default.GetInstance<PromptPasswordService>().StartSession(AdmissionControlResponse.Body.SecSessionMaxLengthHours);
                    }
                    // Awaited inside the try, so IsLoading stays true until the override finishes,
                    // and any exception it throws is tracked like the others.
                    await this.OnSignInSuccessful(response.Body);
                }
                else
                {
                    LogManager.Trace("Access not granted for {0}", packet.Body.DriverCode);
                    OnSignInFailed();
                    this.AddToErrorMessageList();
                }
            }
            catch (Exception ex)
            {
                Analytics.TrackException(nameof(LoginAsync), ex);
            }
            finally
            {
                LogManager.TraceDebug("completed logging in");
                IsLoading = false;
            }
        }

        /// <summary>
        /// Default returns a completed task, so LoginCommand has no effect until a subclass
        /// overrides this.
        /// </summary>
        protected virtual Task LoginCommandHandlerAsync() => Task.FromResult(0);

        #region Events

        protected virtual void OnAdmissionGranted(AdmissionControlResponseBody body)
        {
        }

        protected virtual void OnAdmissionFailed()
        {
        }

        protected virtual Task OnSignInSuccessful(SigninResponseBody body) => Task.FromResult(0);

        protected virtual void OnSignInFailed()
        {
        }

        protected virtual void BeforeAdmissionRequest()
        {
        }

        #endregion

        /// <summary>
        /// Starts the post-packet thread before the check-for-packet thread; fromArea only labels
        /// the trace messages.
        /// </summary>
        protected void StartBackgroundProcesses(string fromArea)
        {
            LogManager.Trace("Starting PostPacketThread {0}", fromArea);
            PostPacketService.StartPostPacketThread();

            LogManager.Trace("Starting CheckForPacketThread {0}", fromArea);
            CheckForPacketService.StartCheckForPacketThread();

        }

        /// <summary>
        /// True only for a non-null, granted response whose EncryptionKey is null or empty; this is
        /// the condition for the single retry in DoAdmissionRequest.
        /// </summary>
        bool ACResponseIsSuccessfulAndEmpty(AdmissionControlResponse resp)
        {
            return resp is object
                && resp.Body.Response is AdmissionControlStatus.AdmissionGranted
                && string.IsNullOrEmpty(resp.Body.EncryptionKey);
        }

        protected void CheckAndHandleCovid()
        {
            var covidHelper = new CovidHelper();

            // The screening dialog opens only when CovidHelper reports that the last check has
            // expired; otherwise nothing happens.
            if (covidHelper.CovidCheckIsExpired())
            {
                NavigationService.ShowModalDialog("CovidScreeningView");
            }
        }


        /// <summary>
        /// Switches reserved-driver mode on only when DriverId is non-empty and equals the
        /// configured reserved ID exactly (ordinal, case-sensitive). Every other case, including an
        /// empty configured ID, switches it off explicitly, so the mode is set again on each
        /// admission request.
        /// </summary>
        private void CheckAndHandleReservedDriverId()
	    {
		    if (!string.IsNullOrEmpty(DriverId) && !string.IsNullOrEmpty(PlatformOverrides.GoogleReservedDriverId)
                && DriverId.Equals(PlatformOverrides.GoogleReservedDriverId))
		    {
                SimpleIoc.Default.GetInstance<ReservedDriverService>().SetToReservedDriverMode(true);
		    }
		    else
		    {
                SimpleIoc.Default.GetInstance<ReservedDriverService>().SetToReservedDriverMode(false);
            }

        }
    }
}
