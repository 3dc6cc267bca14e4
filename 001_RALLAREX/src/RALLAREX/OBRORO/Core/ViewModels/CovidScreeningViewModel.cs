/*
 * Runs a COVID screening modal. Agreeing closes it and opens the daily vehicle inspection.
 * Reporting contact takes two taps: the first notify tap only sets ShowConfirmation, which the
 * cancel command clears again. The second tap sends a driver message to dispatch and, on success,
 * logs out and returns to the root view. Each command getter builds a new RelayCommand on every
 * read.
 */
using System;
using RALLAREX.OBRORO.Core.Infrastructure.MVVM;
using RALLAREX.OBRORO.Core.Models.Packets;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using RALLAREX.OBRORO.Core.Core.Interfaces;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class CovidScreeningViewModel : ViewModelBase
    {
        private bool showConfirmation;

		public bool ShowConfirmation
		{
			get { return showConfirmation; }
			set
			{
				if (showConfirmation == value)
                {
                    return;
                }

				showConfirmation = value;
				RaisePropertyChanged("ShowConfirmation");
			}
		}

		public RelayCommand NotifyRALLAREXCommand
		{
			get
			{
				return new RelayCommand(async () =>
                {
                    Analytics.Checkpoint(nameof(NotifyRALLAREXCommand));
                    // A press while the confirmation is hidden only reveals it. Example: tap once
                    // and ShowConfirmation becomes true with nothing sent; tap again and the
                    // message is posted.
                    if (!ShowConfirmation)
                    {
						ShowConfirmation = true;
						return;
                    }
                    try
                    {
                        IsLoading = true;
                        var notification = new MessageToDispatchSynchronous();
                        notification.Body.Message = "**WARNING** Driver has indicated that they have had contact with COVID-19. Please follow up with them immediately!";
                        notification.Body.MessageType = MessageToDispatchType.DRIVER;
						var response = await PostPacketService.SendPacket<MessageToDispatch, MessageToDispatchBody>(notification);
                        // A null or empty response string counts as success. Any other value takes
                        // the error path below, using the service's LastApiException.
                        if (string.IsNullOrEmpty(response))
                        {
							await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowMessage("LanvaTo has been notified and will be following up shortly", "LanvaTo Notified", "OK");
							LogoutFromSystem();
							NavigationService.GotoRootView();
							await NavigationService.DismissModalDialog();
							return;
						}
						// Connection errors are handled inside CheckAndHandleConnectionError. Only
						// when it returns false is the exception added to the common error list
						// under NotifyRALLAREX.
						if(!CheckAndHandleConnectionError(PostPacketService.LastApiException))
						{
							AddToErrorMessageListCommon(PostPacketService.LastApiException, RALLAREX.OBRORO.Core.Models.Packets.ApiCustomStatusCode.NotifyRALLAREX); 
						}
                    }
                    catch (Exception e)
                    {
                        Analytics.TrackException("NotifyRALLAREXCommand Exception", e);
						AddToErrorMessageListCommon(PostPacketService.LastApiException, RALLAREX.OBRORO.Core.Models.Packets.ApiCustomStatusCode.NotifyRALLAREX); 
                    }
					finally 
					{
						// Runs on the success return, the error path and after an exception, so
						// IsLoading is cleared after every attempt.
						IsLoading = false;
					}
				});
			}
		}

		public RelayCommand CancelCommand
		{
			get
			{
				return new RelayCommand(() =>
                {
	                Analytics.Checkpoint(nameof(CancelCommand));
                    ShowConfirmation = false;
				});
			}
		}

		public RelayCommand AgreeCommand
		{
			get
			{
				return new RelayCommand(async () =>
                {
	                Analytics.Checkpoint(nameof(AgreeCommand));
					// The screening modal is dismissed and awaited before the inspection view is
					// requested as the next modal.
					await NavigationService.DismissModalDialog();
					NavigationService.ShowModalDialog(ViewNames.DailyVehicleInspectionView);
				});
			}
		}

		public CovidScreeningViewModel() : base(true, true)
		{

		}
	}
}
