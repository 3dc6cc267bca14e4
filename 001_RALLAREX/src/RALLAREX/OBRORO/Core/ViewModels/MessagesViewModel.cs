/*
 * Backs the messages screen. On construction it loads the stored messages from roughly the last
 * week, wraps each in a MessageItemViewModel, and later appends incoming and sent messages to that
 * list. Showing the screen, or receiving a message while it is the current page, marks all stored
 * messages read and broadcasts a count reset. Sending text posts a driver message packet and
 * stores it. Acknowledging a message updates its flags, sends an ACK packet that refers to the
 * original, and then saves it.
 */
using System;
using System.Runtime.CompilerServices;
using RALLAREX.OBRORO.Core.Models.DB;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services.Messaging;
using Microsoft.AppCenter.Analytics;

namespace RALLAREX.OBRORO.Core.ViewModels
{
    public class MessagesViewModel : StatusBarViewModelBase
    {
        public MessagesViewModel()
        {
            UpdateMessages();
        }

		internal override void MessageToDriverHandler(MessageFromDispatch msg)
        {
            // Runs on the main thread because it reads the current page key and changes the bound
            // collection.
            Dispatcher.InvokeOnMainThread(() =>
            {
                if (NavigationService.CurrentPageKey == "MessagesView")
                {
					DatabaseService.MessageTable.SetAllToReadStatus();
					MessagingService.Send(new MessageToDriverCountReset());
                }
                Messages.Add(new MessageItemViewModel() { MessageItem = msg.MessageItem });
                base.MessageToDriverHandler(msg);
            });
		}

		public override void ViewWillAppear(string pageName)
		{
			base.ViewWillAppear(pageName);

			DatabaseService.MessageTable.SetAllToReadStatus();
			MessagingService.Send(new MessageToDriverCountReset());
		}

		private string _TextMessage = string.Empty;
		public string TextMessage
		{
			get { return _TextMessage; }
			set
			{
				if (string.Equals(_TextMessage, value, StringComparison.Ordinal)) return;
				Set(() => TextMessage, ref _TextMessage, value);
				RaisePropertyChanged();
			}
		}

		private ObservableCollection<MessageItemViewModel> _Messages
			= new ObservableCollection<MessageItemViewModel>();
		public ObservableCollection<MessageItemViewModel> Messages
		{
			get { return _Messages; }
			set
			{
				if (Equals(_Messages, value)) return;
				Set(() => Messages, ref _Messages, value);
				RaisePropertyChanged();
			}
		}

		public List<MessageItem> MessageItems
		{
			get
			{
				// The filter compares local calendar dates. If today is the 10th, the cutoff is
				// the 2nd, so messages booked on the 3rd or later are kept and those from the 2nd
				// are dropped. The table is queried again on every read.
				return DatabaseService.MessageTable.GetMessages()
					.Where(x => x.MessageBookedTime.ToLocalTime().Date > DateTime.Now.AddDays(-8).Date)
					.ToList();
			}
		}

		public RelayCommand SendTextMessageCommand
		{
			get
			{
				return new RelayCommand(async () =>
				{
					// Input that is empty or only whitespace is cleared, and nothing is sent.
					if (string.IsNullOrEmpty(TextMessage) || string.IsNullOrWhiteSpace(TextMessage))
					{
						TextMessage = string.Empty;
						return;
					}
					Analytics.Checkpoint("SendTextMessageCommand");
					var packet = new MessageToDispatch();
					packet.Body.Message = TextMessage;
					packet.Body.MessageType = MessageToDispatchType.DRIVER;
					// The message is stored and shown once SendPacket returns, whatever its
					// result.
					await PostPacketService.SendPacket(packet);
					var messageItem = DatabaseService.MessageTable.AddMessageToDispatchToTable(packet);
					Messages.Add(new MessageItemViewModel() {MessageItem = messageItem});
					TextMessage = string.Empty;
				});
			}
		}

		private void UpdateMessages()
		{
			Messages = new ObservableCollection<MessageItemViewModel>(
				MessageItems.Select(x => new MessageItemViewModel() {MessageItem = x}).ToList()
			);
		}

		public RelayCommand<MessageItemViewModel> MessageItemAcknowledgedCommand
		{
			get
			{
				return new RelayCommand<MessageItemViewModel>(async (MessageItemViewModel item) =>
				{
					Analytics.Checkpoint("MessageItemAcknowledgedCommand");
					// Flags are set and the item refreshed before the packet goes out, so the view
					// updates at once. The database row is updated only after SendPacket
					// completes.
					item.MessageItem.SignSentFlag = true;
					item.MessageItem.ReadFlag = true;
					item.OnMessageItemChanged();
					item.IsAcknowledged = true;
					var ackPacket = new IncomingMessageToDriverResponsePacket();
					ackPacket.Body.Response = AckRequestResponseType.ACK;
					// The ACK refers back to the original message through its IRTID.
					ackPacket.SetIrtPacketId(item.MessageItem.IRTID);
					await PostPacketService.SendPacket(ackPacket);
					DatabaseService.MessageTable.Update(item.MessageItem);
				});
			}
		}
	}
}
