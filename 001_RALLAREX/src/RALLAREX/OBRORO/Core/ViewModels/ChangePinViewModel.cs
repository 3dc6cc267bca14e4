/*
 * Lets a signed-in driver change the PIN by sending the old PIN and the new PIN, typed twice, in a
 * change-PIN packet. A null response is treated as a connection or API error, a "Fail" response
 * shows either a generic invalid-PIN message or the server's reason, and any other response
 * returns the driver to the not-posted state, closes the dialog and restarts background work. It
 * relies on StartBackgroundProcesses and CheckAndHandleCovid from the authentication base class.
 */
using System;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Models.Packets.Body.Requests;
using RALLAREX.OBRORO.Core.Models.Packets.Requests;
using RALLAREX.OBRORO.Core.Models.Packets.Responses;
using RALLAREX.OBRORO.Core.Services;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using SymeFen.Core;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class ChangePinViewModel : AuthenticationViewModelBase
    {
        public ChangePinViewModel()
        : base()
        {
        }

        /// <summary>
        /// Closes the dialog without awaiting it; the returned task is discarded.
        /// </summary>
        internal override void NavigationButtonBackClickedHandler()
        {
            _ = NavigationService.DismissModalDialog();
        }

        public const string OldPinPropertyName = "OldPin";
        string _OldPin = string.Empty;
        public string OldPin
        {
            get => _OldPin;
            set
            {
                // string.Equals with two strings is ordinal, so a change in case counts as a
                // change.
                if (string.Equals(_OldPin, value))
                {
                    return;
                }
                Set(() => this.OldPin, ref _OldPin, value);
                RaisePropertyChanged(OldPinPropertyName);
            }
        }

        public const string NewPinPropertyName = "NewPin";
        string _NewPin = string.Empty;
        public string NewPin
        {
            get => _NewPin;
            set
            {
                if (string.Equals(_NewPin, value))
                {
                    return;
                }
                Set(() => this.NewPin, ref _NewPin, value);
                RaisePropertyChanged(NewPinPropertyName);
            }
        }

        public const string NewPin2PropertyName = "NewPin2";
        string _NewPin2 = string.Empty;
        public string NewPin2
        {
            get => _NewPin2;
            set
            {
                if (string.Equals(_NewPin2, value))
                {
                    return;
                }
                Set(() => this.NewPin2, ref _NewPin2, value);
                RaisePropertyChanged(NewPin2PropertyName);
            }
        }

        RelayCommand _ChangePinCommand;
        public RelayCommand ChangePinCommand => _ChangePinCommand ?? (_ChangePinCommand = new RelayCommand(ChangePinCommandHandler));

        /// <summary>
        /// async void because it is a command handler; every exception is caught inside, and the
        /// finally block always clears IsLoading.
        /// </summary>
        async void ChangePinCommandHandler()
        {
            Analytics.Checkpoint("ChangePinCommandHandler");

            LoadingText = "Changing PIN...";
            IsLoading = true;

            try
            {
                var packet = new ChangePinRequestPacket();
                // Int32.Parse throws when the stored driver ID is null or not numeric; the catch
                // only tracks that, and no message is shown.
                packet.Body.DriverCode = Int32.Parse(AppSettings.CurrentDriverID);
                packet.Body.PIN = OldPin;
                packet.Body.NewPIN = NewPin;
                // Both new-PIN entries are sent as typed; this class never compares them.
                packet.Body.NewPIN2 = NewPin2;

                var response = await this.PostPacketService.SendPacket<ChangePinRequestPacket, ChangePinRequestBody, ChangePinResponse, ChangePinResponseBody>(packet);

                if (response == null)
                {
                    if (!CheckAndHandleConnectionError(PostPacketService.LastApiException))
                    {
                        AddToErrorMessageList(PostPacketService.LastApiException);
                    }
                }
                else
                {
                    // Only the exact ordinal string "Fail" counts as failure; any other value,
                    // including null, takes the success path.
                    if (string.Equals(response.Body.Response, "Fail"))
                    {
                        if (string.IsNullOrEmpty(response.Body.FailReason))
                        {
                            AddToErrorMessageList(null, ErrorMessageType.ChangePinInvalid);
                        }
                        else
                        {
                            await SimpleIoc.Default.GetInstance<Core.Interfaces.IMDDDialogService>().ShowError(response.Body.FailReason, "Cannot Change PIN");
                        }
                    }
                    else
                    {
                        var stateChangeService = SimpleIoc.Default.GetInstance<StateChangeService>();

                        // if the changepin is successful we need to return to the NotPosted State
                        await stateChangeService.ChangeToState(StateChangeType.NotPosted);
                        // If the server-side change does not leave the driver NotPosted, the local
                        // state is forced to NotPosted, so the state matches the not-posted view
                        // opened next.
                        if (CurrentDriverState != StateChangeType.NotPosted)
                        {
                            stateChangeService.SetLocalState(StateChangeType.NotPosted);
                        }
                        // The dialog is dismissed and awaited before navigating, and the packet
                        // threads and location monitoring restart only after that.
                        await NavigationService.DismissModalDialog();
                        NavigationService.NavigateTo("NotPostedView");

                        StartBackgroundProcesses("after successful pin change");
                        SimpleIoc.Default.GetInstance<LocationMonitorService>().StartMonitoringLocation(); //resume location monitor
                        CheckAndHandleCovid();
                    }
                }
            }
            catch (Exception e)
            {
                Analytics.TrackException(nameof(ChangePinCommandHandler), e);
            }
            finally
            {
                IsLoading = false;
            }
        }

        RelayCommand _CancelChangePinCommand;
        public RelayCommand CancelChangePinCommand => _CancelChangePinCommand ?? (_CancelChangePinCommand = new RelayCommand(() =>
        {
            Analytics.Checkpoint("CancelChangePinCommand");

            if (DeviceInfo.OS == "Android")
            {
                //App is requesting the user to change their pin on signin, do not have them go back to change pin screen
                NavigationService.GotoRootView();
            }
            else
            {
                _ = NavigationService.DismissModalDialog();
            }
        }));

        /// <summary>
        /// Cleared through the setters, so bound PIN fields see the change.
        /// </summary>
        public override void ResetViewModel()
        {
            base.ResetViewModel();

            this.OldPin = "";
            this.NewPin = "";
            this.NewPin2 = "";
        }
    }
}
