/*
 * Supplies the shared side-menu behaviour for the screens that derive from it: an open/closed
 * flag, commands for logout, messages, request-to-talk, incident reporting, home and privacy
 * policy, and a flag that a messaging-service message toggles. Logout stops packet polling, asks
 * the state service to move to signed-out, then waits on a background loop until the send queue is
 * empty, updating the loading text as it goes. Only after that does it log out and return to the
 * root view. Request-to-talk and incident reports both build a dispatch message packet, send it,
 * and report the outcome through the common error-message list with numeric category codes. Most
 * commands are created once and cached in backing fields.
 */
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Models.Packets;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.AppCenter.Analytics;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Interfaces;

namespace RALLAREX.OBRORO.Core.ViewModels
{
	public abstract class MenuViewModelBase : ViewModelBase
	{
		private bool _IsMenuOpen;
		/// <summary>
		/// Registers for SetNotPostedEnabledMessage so that any sender can toggle
		/// SetToNotPostedEnabled on every menu view model that is alive.
		/// </summary>
		public MenuViewModelBase() : base(true, true)
		{
			MessagingService.Register<SetNotPostedEnabledMessage>(this, (msg) =>
			{
				SetToNotPostedEnabled = msg.SetNotPostedEnabled;
			});
		}

		public bool IsMenuOpen
		{
			get { return _IsMenuOpen; }
			set
			{
				if (_IsMenuOpen == value) return;
				_IsMenuOpen = value; RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Starts as true, so the option is enabled until a SetNotPostedEnabledMessage says
		/// otherwise.
		/// </summary>
		private bool _SetToNotPostedEnabled = true;
		public bool SetToNotPostedEnabled
		{
			get { return _SetToNotPostedEnabled; }
			set
			{
				if (_SetToNotPostedEnabled == value) return;
				_SetToNotPostedEnabled = value; RaisePropertyChanged();
			}
		}

		public string ObroroCode => AppSettings.CurrentOBROROCode;

		private RelayCommand _MenuLogoutClickedCommand;
		public RelayCommand MenuLogoutClickedCommand
		{
			get
			{
				return _MenuLogoutClickedCommand
					?? (_MenuLogoutClickedCommand = new RelayCommand(async () =>
					{
						await MenuLogoutHandler();
					}));
			}
		}

		/// <summary>
		/// Public so other code can run the same logout sequence. The order matters: packet polling
		/// stops first, the signed-out state change is attempted, and the send queue is drained
		/// before LogoutFromSystem runs.
		/// </summary>
		public async Task MenuLogoutHandler(bool force = false)
		{
			Analytics.Checkpoint("MenuLogoutClickedCommand");
			LoadingText = GetCommonResourceString("attemptToSignOut");
			IsLoading = true;

			CheckForPacketService.StopCheckForPacketThread();
			LogManager.Trace("Changing state to signedOut");
			var success = await StateChangeService.ChangeToState(StateChangeType.SignedOut);
			// A null result from ChangeToState is logged but does not stop the logout, and any
			// non-null result is treated as success.
			if (success == null)
			{
				LogManager.Trace("Unable to change state to signed out, continuing logout)");
			}
			else
			{
				LogManager.Trace("Successfully changed state to signed out");
			}
			// The finally clears the loading overlay even if waiting throws. In that case the
			// exception propagates, and the logout, menu close and navigation below are skipped.
			try
			{
				await WaitTillPacketsAreSent();
			}
			finally
			{
				IsLoading = false;
			}

			LogoutFromSystem(true);
			IsMenuOpen = false;
			NavigationService.GotoRootView();
		}

		private RelayCommand _MenuMessageItemClickedCommand;
		public RelayCommand MenuMessageItemClickedCommand
		{
			get
			{
				return _MenuMessageItemClickedCommand
					?? (_MenuMessageItemClickedCommand = new RelayCommand(() =>
					{
						Analytics.Checkpoint("MenuMessageItemClickedCommand");
						NavigationService.NavigateTo("MessagesView");
						IsMenuOpen = false;
					}));
			}
		}

		private RelayCommand _MenuRequestToTalkCommand;

		public RelayCommand MenuRequestToTalkCommand
		{
			get
			{
				return _MenuRequestToTalkCommand
					?? (_MenuRequestToTalkCommand = new RelayCommand(async () =>
					{
						Analytics.Checkpoint("MenuRequestToTalkCommand");
						// The request-to-talk packet carries an empty message body, so only its
						// type identifies it.
						var mtd = new MessageToDispatch();
						mtd.Body.Message = "";
						mtd.Body.MessageType = MessageToDispatchType.RTT;
						var response = await PostPacketService.SendPacket(mtd);
						// Success means no API exception was recorded and the response is empty.
						// Otherwise the failure code is reported, unless
						// CheckAndHandleConnectionError treats it as a connection problem. The
						// menu stays open on failure.
						if ((PostPacketService.LastApiException == null) && string.IsNullOrEmpty(response))
						{
							AddToErrorMessageListCommon(null, 1); // 1 and 2 is RTT, 3 and 4 is incident
							IsMenuOpen = false;
						}
						else if (!CheckAndHandleConnectionError(PostPacketService.LastApiException))
						{
							AddToErrorMessageListCommon(PostPacketService.LastApiException, 2); // 1 and 2 is RTT, 3 and 4 is incident
						}
					}));
			}
		}

		private RelayCommand _MenuReportIncidentCommand;

		public RelayCommand MenuReportIncidentCommand
		{
			get
			{
				return _MenuReportIncidentCommand
					?? (_MenuReportIncidentCommand = new RelayCommand(async () =>
					{

						Analytics.Checkpoint("MenuReportIncidentCommand");
						// Answering Yes only opens a help page in the browser and submits nothing.
						// Answering No leads to a second confirmation, and only a Yes there sends
						// the incident.
						var response = await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowMessage("", "Would you like to learn more about what to do if there’s an incident?", "Yes", "No");
						if (response)
						{
							await SimpleIoc.Default.GetInstance<IMDDEssentials>().OpenUrlAsync("https://www.fleetvendor.example/driver_reporting/");
						}
						else
						{
							var response2 = await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowMessage("", "Are you sure you want to submit this incident?", "Yes", "No");
							if (!response2) return;
							await MenuIncidentHandlerAsync();
						}

					}));
			}
		}

		/// <summary>
		/// Follows the request-to-talk flow with the INCIDENT type and codes 3 and 4. It is public
		/// so it can be called without the confirmation dialogs.
		/// </summary>
		public async Task MenuIncidentHandlerAsync()
		{
			var mtd = new MessageToDispatch();
			mtd.Body.Message = "";
			mtd.Body.MessageType = MessageToDispatchType.INCIDENT;
			var response = await PostPacketService.SendPacket(mtd);
			if ((PostPacketService.LastApiException == null) && string.IsNullOrEmpty(response))
			{
				AddToErrorMessageListCommon(null, 3); // 3 and 4 is incident, 1 and 2 is RTT
				IsMenuOpen = false;
			}
			else if (!CheckAndHandleConnectionError(PostPacketService.LastApiException))
			{
				AddToErrorMessageListCommon(PostPacketService.LastApiException, 4); // 3 and 4 is incident, 1 and 2 is RTT
			}
		}

		private RelayCommand _MenuHomeClicked;

		public RelayCommand MenuHomeClicked
		{
			get
			{
				return _MenuHomeClicked
					?? (_MenuHomeClicked = new RelayCommand(() =>
				{
					Analytics.Checkpoint("MenuHomeClicked");
					// Does nothing when the current page is already MainView. Otherwise it goes
					// back to MainView instead of pushing a new page.
					if (NavigationService.CurrentPageKey != "MainView")
					{
						NavigationService.GoBack("MainView");
					}
				}));
			}
		}

		/// <summary>
		/// Unlike the other commands this one is not cached, so each read of the property creates a
		/// new RelayCommand.
		/// </summary>
		public RelayCommand PrivacyPolicyCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					await SimpleIoc.Default.GetInstance<IMDDEssentials>().OpenUrlAsync("https://www.fleetvendor.example/privacy-policy/");
				});
			}
		}

		private Task WaitTillPacketsAreSent()
		{
			// Runs on a thread-pool thread so polling the queue does not block the UI, and the
			// loading text is marshalled back to the main thread on each pass. There is no
			// timeout: the loop ends only when the queue count reaches zero.
			return Task.Run(async () =>
			{
				var totalPackets = DatabaseService.SendQueueTable.TotalPacketsInQueue;
				// Elapsed time is measured from UTC ticks. For example, 75 seconds is rendered by
				// ToReadableString as "1 min 15 secs ".
				var startTS = new TimeSpan(DateTime.UtcNow.Ticks);
				LogManager.Trace($"Total packets in queue {totalPackets}, waiting till all sent");
				while (totalPackets > 0)
				{
					// Restarts the posting thread on every pass so the queue keeps draining.
					PostPacketService.StartPostPacketThread(); //In case it was stopped, restart it
					var currentTS = new TimeSpan(DateTime.UtcNow.Ticks);
					var elapsedTS = currentTS.Subtract(startTS);
					var readableString = ToReadableString(elapsedTS);
					// The format resource receives is/are, the count, packet/packets and the
					// elapsed text, so a count of 1 reads with singular words.
					var waitingText = string.Format(GetCommonResourceString("packetCheckForLogout"), totalPackets == 1 ? "is" : "are", totalPackets, totalPackets == 1 ? "packet" : "packets", readableString);
					Dispatcher.BeginInvokeOnMainThread(()=>
					{
						LoadingText = waitingText;
					});

					await Task.Delay(250);
					totalPackets = DatabaseService.SendQueueTable.TotalPacketsInQueue;
				}
				LogManager.Trace("Completed waiting to send all packets in queue");
			});
		}

		private string ToReadableString(TimeSpan span)
		{
			// Each unit appears only when its component is above zero, and gets an "s" unless it
			// equals 1. For example, 3,661 seconds gives "1 hr 1 min 1 sec ", and a span under one
			// second gives "0s".
			string formatDays = $"day{(span.Duration().Days != 1 ? "s" : string.Empty)}";
			var days = span.Duration().Days > 0 ? string.Format("{0:0} {1} ", span.Days, formatDays) : string.Empty;

			string formatHours = $"hr{(span.Duration().Hours != 1 ? "s" : string.Empty)}";
			var hours = span.Duration().Hours > 0 ? string.Format("{0:0} {1} ", span.Hours, formatHours) : string.Empty;

			string formatMinutes = $"min{(span.Duration().Minutes != 1 ? "s" : string.Empty)}";
			var minutes = span.Duration().Minutes > 0 ? string.Format("{0:0} {1} ", span.Minutes, formatMinutes) : string.Empty;

			string formatSeconds = $"sec{(span.Duration().Seconds != 1 ? "s" : string.Empty)}";
			var seconds = span.Duration().Seconds > 0 ? string.Format("{0:0} {1} ", span.Seconds, formatSeconds) : string.Empty;
			var result = $"{days}{hours}{minutes}{seconds}";
			if (result.EndsWith(", "))
				result = result.Substring(0, result.Length - 2);

			if (string.IsNullOrEmpty(result))
				result = "0s";

			return result;
		}

		private RelayCommand<bool> _NavigationMenuButtonClickedCommand;

		public RelayCommand<bool> NavigationMenuButtonClickedCommand
		{
			get
			{
				return _NavigationMenuButtonClickedCommand
					?? (_NavigationMenuButtonClickedCommand = new RelayCommand<bool>((val) =>
					{
						Analytics.Checkpoint("MenuButtonClickedCommand");
						// Sets the menu state directly from the command parameter, so the view
						// passes true to open the menu and false to close it.
						IsMenuOpen = val;

					}));
			}
		}
	}
}
