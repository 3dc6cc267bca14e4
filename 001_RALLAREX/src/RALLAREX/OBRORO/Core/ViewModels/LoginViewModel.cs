/*
 * Handles driver login on top of AuthenticationViewModelBase by filling in the hooks that base
 * calls during admission and sign-in. A login press validates the ID and PIN, resets this and the
 * main view model, clears the modal queue and analytics properties, then runs LoginAsync.
 * Admission success opens or re-keys the local database with the server's key. Sign-in success
 * clears stored data for a new driver, moves the driver to NotPosted and picks the next view from
 * the resulting state. Failed steps reset stored settings, and unauthorized server responses log
 * out and return to the root view.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Helpers;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using SymeFen;
using SymeFen.Platform;
using ViewNames = RALLAREX.OBRORO.Core.Infrastructure.MVVM.ViewNames;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class LoginViewModel : AuthenticationViewModelBase
    {
    	/// <summary>
    	/// Set while the expired-login dialog is up, so repeated unauthorized messages show it only
    	/// once. It is cleared after the dialog closes and at the start of each login.
    	/// </summary>
    	private bool _isShowingUnauthorizedView;

        public LoginViewModel() : base(true, true)
        {
            Title = "Login";

			MessagingService.Register<UnauthorizedServerResponseMessage>(this, UnauthorizedServerResponseHandler);
        }

	    public RelayCommand OpenDriverSupportCommand
	    {
		    get
		    {
			    return new RelayCommand(async() =>
			    {
					await SimpleIoc.Default.GetInstance<IMDDEssentials>().OpenUrlAsync("https://driver-support.example/servicedesk/customer/portal/3/group/12/");
			    });
		    }
	    }

        public string Version
        {
			get
			{
				// The cast requires the registered DeviceInfo to be a RallarexDeviceInfo; any
				// other type throws InvalidCastException.
				return "v. " + ((RallarexDeviceInfo)SimpleIoc.Default.GetInstance<DeviceInfo>()).AppVersion;
			}
        }

	    public RelayCommand PrivacyPolicyCommand
	    {
		    get
		    {
			    return new RelayCommand(async () =>
			    {
                    await SimpleIoc.Default.GetInstance<IMDDEssentials>().OpenUrlAsync("https://www.school-transport.example/privacy-policy/");
			    });
		    }
	    }

	    public RelayCommand SafeRideGuidelinesCommand
	    {
		    get
		    {
			    return new RelayCommand(async () =>
			    {
                    await SimpleIoc.Default.GetInstance<IMDDEssentials>().OpenUrlAsync("https://www.ride-service.example/saferide-guidelines/");
			    });
		    }
	    }

    	public override void ResetViewModel()
    	{
    		base.ResetViewModel();

    		ClearAppSettings();
    	}

    	/// <summary>
    	/// Used on reset and after failed admission or sign-in, so the next attempt starts with no
    	/// token, the built-in base API URL marked as not from the server, and no context code.
    	/// </summary>
    	private void ClearAppSettings()
    	{
    		AdmissionGranted = false;
    		AppSettings.AdmissionToken = string.Empty;

            Analytics.Checkpoint("Resetting AppSettings.ApiUrl to BASE_URL", new Dictionary<string, string> { { "Url", Initializer.BASE_URL }, { "IsUrlFromServer", false.ToString() }, { "Location", $"{nameof(LoginViewModel)}.{nameof(ClearAppSettings)}"} });

            AppSettings.SetApiUrl(Initializer.BASE_URL, false);

            AppSettings.ContextCode = string.Empty;
    	}

	    protected override async Task LoginCommandHandlerAsync()
	    {

			// Presses while a login is already running are ignored.
			if (IsLoading)
            {
                return;
            }

            // A whitespace-only ID or PIN counts as missing and is reported as invalid credentials
            // without calling the server.
            if (string.IsNullOrWhiteSpace(DriverId) || string.IsNullOrWhiteSpace(DriverPin))
            {
                AddToErrorMessageList(null, ApiCustomStatusCode.InvalidLoginCredentials);
                return;
            }

		    try
		    {
                IsLoading = true;

				await LoginCommandHandlerAsyncInternal();

			    // IsLoading is cleared on both the normal and exception paths. An exception is
			    // only tracked, not shown to the driver.
			    IsLoading = false;
		    }
		    catch (Exception e)
		    {
			    Analytics.TrackException("Exception in LoginViewModel.LoginAfterLocationCheck", e);
			    IsLoading = false;
		    }
	    }

	    protected override void OnAdmissionFailed()
	    {
			base.OnAdmissionFailed();
		    ClearAppSettings();
	    }

		protected override void OnAdmissionGranted(AdmissionControlResponseBody body)
	    {
			base.OnAdmissionGranted(body);

            // True only when a database file exists and TryDecryptDatabase cannot open it with the
            // new key. With no file, the result is false.
            bool needsReEncryption = DatabaseService.DatabaseFileExists() && !DatabaseService.TryDecryptDatabase(body.EncryptionKey, 3);

		    DatabaseService.MaintainDatabase(needsReEncryption, body.EncryptionKey);

			AppSettings.CurrentOBROROCode = body.OBROROCode;

			// The key is stored on DatabaseService after maintenance, and InitializeDatabase runs
			// last with that key in place.
			DatabaseService.EncryptionKey = body.EncryptionKey;
		    DatabaseService.InitializeDatabase();
		}

	    protected override async Task OnSignInSuccessful(SigninResponseBody body)
		{
			// Post success
			await base.OnSignInSuccessful(body);

            // A driver ID different from the stored one deletes the message and call information
            // tables, so one driver's local records are not kept for the next.
            if (AppSettings.CurrentDriverID != DriverId)
			{
				LogManager.Trace("new driver ID detected clearing local storage");

                DatabaseService.MessageTable.DeleteAllRecords();
                DatabaseService.CallInformationTable.DeleteAllRecords();
			}

			AppSettings.CurrentDriverID = DriverId;

			MessagingService.Send(new AssignedTripCountChangedMessage{ AssignedTripCount = body.AssignedTripCount});

			// Set CurrentVehicleRunID to null, as this could be newly set later.
			AppSettings.CurrentVehicleRunId = null;

			// Clear local password
			DriverPin = "";

			Analytics.SetCustomEventProperty("ObroroCode", AppSettings.CurrentOBROROCode);

			LogManager.Trace("Change state to not posted since just logged in");

			var stateChangeService = SimpleIoc.Default.GetInstance<StateChangeService>();
			// The resulting CurrentDriverState and whether a result came back pick the branch
			// below.
			var result = await stateChangeService.ChangeToState(StateChangeType.NotPosted, false);

			// PIN change wins only when the state change returned a result. An ineligible account
			// stops here. Any other state is set locally to NotPosted before the NotPosted view,
			// background processes and the COVID check start.
			if (result != null && CurrentDriverState == StateChangeType.PINChange)
			{
			    SimpleIoc.Default.GetInstance<ChangePinViewModel>().ResetViewModel();
				NavigationService.ShowModalDialog(ViewNames.ChangePinView);
			}
			else if (CurrentDriverState == StateChangeType.Ineligible)
			{
				// Account is ineligible, do not proceed...
		    }
			else
			{
				if (CurrentDriverState != StateChangeType.NotPosted)
				{
					stateChangeService.SetLocalState(StateChangeType.NotPosted);
				}

				NavigationService.NavigateTo(ViewNames.NotPostedView);

                StartBackgroundProcesses("after successful login");

				CheckAndHandleCovid();
			}
		}

	    protected override void OnSignInFailed()
	    {
		    base.OnSignInFailed();
		    ClearAppSettings();
	    }

	    protected override void BeforeAdmissionRequest()
	    {
			base.BeforeAdmissionRequest();

			var stateChangeService = SimpleIoc.Default.GetInstance<StateChangeService>();

		    // We need to post SignedOut to the server, to restart the state in server (in case they terminated the application w/o SignOut
            // We need to do it before Admission request, because we need a different access token to post after the Admission is updated
		    if (CurrentDriverState != StateChangeType.Unknown)
            {
                stateChangeService.SetLocalState(StateChangeType.SignedOut);
            }
		}

	    public override async Task OnIneligibleAsync()
	    {
            // Logout and navigation to the root view happen before the ineligible message is
            // awaited.
            LogoutFromSystem();
            NavigationService.GotoRootView();

            await ShowIneligibleMessage();
	    }


	    private async Task LoginCommandHandlerAsyncInternal()
		{
			// Clearing the guard lets a new session show the expired-login dialog again.
			_isShowingUnauthorizedView = false;

			ResetViewModel();

			SimpleIoc.Default.GetInstance<MainViewModel>().ResetViewModel();
			NavigationService.ClearModalQueue();

			Analytics.ClearCustomEventProperties();
			// Resets the shared call offer view model's flag so a value from an earlier session is
			// not carried into this login.
			SimpleIoc.Default.GetInstance<CallOfferViewModel>().AcceptedWhileNotPosted = false;
			Analytics.SetCustomEventProperty("DeviceId", SimpleIoc.Default.GetInstance<DeviceInfo>().DeviceUniqueId);
			Analytics.SetCustomEventProperty("DriverId", DriverId);
			await LoginAsync();
		}

		private void UnauthorizedServerResponseHandler(UnauthorizedServerResponseMessage msg)
		{
            // The error text is looked up on the calling thread; only the dialog and navigation
            // run on the main thread.
            ErrorMessage errMsg = GetErrorMessage((long)ApiCustomStatusCode.ExpiredLogin);
			Dispatcher.InvokeOnMainThread(async () =>
			{
				// The flag is checked and set on the main thread before the first await, so a
				// second message arriving while the dialog is open returns here.
				if (_isShowingUnauthorizedView)
				{
					return;
				}

				_isShowingUnauthorizedView = true;

				Analytics.Checkpoint("UnauthorizedServerResponseHandler logging out from system");

				LogoutFromSystem();

				try
				{
					await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowError(errMsg.Message, errMsg.Title, "Ok");
				}
				catch (Exception e)
				{
					Analytics.TrackException("UnauthorizedServerResponseHandler", e);
				}

				// Reached whether or not the dialog showed, since a dialog failure is only
				// tracked.
				NavigationService.GotoRootView();

				_isShowingUnauthorizedView = false;
			});
		}
    }
}
