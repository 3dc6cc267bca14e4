/*
 * Shared base for screens with a status bar that shows the packet-queue size, the assigned-trip
 * count, unread dispatch messages and whether a call offer is active. The constructor subscribes
 * to messaging-service messages whose handlers update these values; ViewWillAppear reloads the
 * trip and message counts from the database and app settings each time a view appears. The
 * status-bar commands are created lazily on first access and cached: one opens the messages view,
 * one broadcasts a car-clicked message, and one toggles the driver between posted and not posted.
 */
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Services;
using RALLAREX.OBRORO.Core.Services.Messaging;
using RALLAREX.OBRORO.Core.Services.Messaging.Messages;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

namespace RALLAREX.OBRORO.Core.ViewModels
{
  public abstract class StatusBarViewModelBase : MenuViewModelBase
    {
        #region Constructor

        public StatusBarViewModelBase() : base()
        {
            // A reset message zeroes the unread count directly without consulting the database.
            MessagingService.Register<MessageToDriverCountReset>(this, msg =>
            {
                UnreadMessageToDriverCount = 0;
            });
            MessagingService.Register<AssignedTripCountChangedMessage>(this, AssignedTripCountChangedHandler);
            MessagingService.Register<PacketInQueueMessage>(this, PacketInQueueHandler);
            MessagingService.Register<MessageFromDispatch>(this, MessageToDriverHandler);
            MessagingService.Register<CallOfferActiveMessage>(this, CallOfferActiveHandler);
        }

        #endregion Constructor

        #region BaseMethods

        /// <summary>
        /// Reloads the counts from persisted values rather than relying only on messages received
        /// while this instance was subscribed.
        /// </summary>
        public override void ViewWillAppear(string pageName)
        {
            base.ViewWillAppear(pageName);

            UnreadMessageToDriverCount = DatabaseService.MessageTable.UnReadMessageCount;
            AssignedTripCount = AppSettings.AssignedTripCount;

        }

        #endregion BaseMethods

        #region Fields

        private RelayCommand _StatusBarMessageIconClickedCommand;
        private RelayCommand _StatusBarCarIconClickedCommand;
        private RelayCommand _ToggleTappedCommand;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Size of PacketQueue
        /// </summary>
        public const string PacketQueueCountPropertyName = "PacketQueueCount";
        private int _PacketQueueCount;     
        
        /// <summary>
        /// Count of assigned trips
        /// </summary>
        public const string AssignedTripCountPropertyName = "AssignedTripCount";
        private int _AssignedTripCount;

        /// <summary>
        /// Count of unread messages from dispatch
        /// </summary>
        public const string UnreadMessageToDriverCountPropertyName = "UnreadMessageToDriverCount";
        private int _UnreadMessageToDriverCount;

        /// <summary>
        /// true if callOffer is active, false otherwise
        /// </summary>
        private bool _IsCallOfferActive;

        #endregion Properties

        #region Commands

        /// <summary>
        /// Each status-bar command is built on first read and reused afterwards, so bindings always
        /// see the same instance.
        /// </summary>
        public RelayCommand StatusBarMessageIconClickedCommand
        {
            get
            {
                return _StatusBarMessageIconClickedCommand
                    ?? (_StatusBarMessageIconClickedCommand = new RelayCommand(
                    () =>
                    {
                        Analytics.Checkpoint("StatusBarMessageIconClickedCommand");
                        NavigationService.NavigateTo("MessagesView");
                    }));
            }
        }

        public RelayCommand StatusBarCarIconClickedCommand
        {
            get
            {
                return _StatusBarCarIconClickedCommand
                    ?? (_StatusBarCarIconClickedCommand = new RelayCommand(
                        () =>
                        {
                            Analytics.Checkpoint("StatusBarCarIconClickedCommand");
                            MessengerInstance.Send(new CarClickedMessage());
                        }));
            }
        }

        public RelayCommand ToggleTappedCommand
        {
            get
            {
                return _ToggleTappedCommand
                    ?? (_ToggleTappedCommand = new RelayCommand(
                        () =>
                        {
                            // The toggle is ignored while loading or while the shared
                            // CallOfferViewModel from the IoC container holds a call offer item.
                            if(IsLoading)
                                return;

                            if (SimpleIoc.Default.GetInstance<CallOfferViewModel>().CallOfferItem != null)
                                return;

                            // Only NotPosted and Posted are toggled; any other driver state leaves
                            // the tap without effect.
                            switch (CurrentDriverState)
                            {
                                case StateChangeType.NotPosted:
                                    SetToPostedStateCommand.Execute(null);
                                    break;
                                case StateChangeType.Posted:
                                    SetToNotPostedStateCommand.Execute(null);
                                    break;
                            }
                        }));
            }
        }

        #endregion Commands

        #region PropertySetter

        /// <summary>
        /// The early return skips Set and the named notification when the value is unchanged.
        /// </summary>
        public int PacketQueueCount
        {
            get { return _PacketQueueCount; }
            set
            {
                if(_PacketQueueCount == value)
                    return;

                Set(() => PacketQueueCount, ref _PacketQueueCount, value);
                RaisePropertyChanged(PacketQueueCountPropertyName);
            }
        }

        public int AssignedTripCount
        {
            get { return _AssignedTripCount; }
            set
            {
                if(_AssignedTripCount == value)
                    return;

                Set(() => AssignedTripCount, ref _AssignedTripCount, value);
                RaisePropertyChanged(AssignedTripCountPropertyName);
            }
        }

        public int UnreadMessageToDriverCount
        {
            get { return _UnreadMessageToDriverCount; }
            set
            {
                if (_UnreadMessageToDriverCount == value)
                    return;
     
                Set(() => UnreadMessageToDriverCount, ref _UnreadMessageToDriverCount, value);
                RaisePropertyChanged(UnreadMessageToDriverCountPropertyName);
            }
        }

        public bool IsCallOfferActive
        {
            get
            {
                return _IsCallOfferActive;
            }

            set
            {
                if (_IsCallOfferActive == value)
                {
                    return;
                }

                Set(() => IsCallOfferActive, ref _IsCallOfferActive, value);
                RaisePropertyChanged(() => IsCallOfferActive);
            }
        }

        #endregion PropertySetter

        #region MessageHandler

        /// <summary>
        /// Updates the assigned tripcount
        /// </summary>
        internal virtual void AssignedTripCountChangedHandler(AssignedTripCountChangedMessage message)
        {   
            // Equal counts are ignored, so nothing is logged or saved for repeated messages.
            if(AssignedTripCount != message.AssignedTripCount)
            {
                // update and save new tripcount                
                LogManager.Trace("assigned tripcount changed from {0} to {1} (type: {2})", AssignedTripCount, message.AssignedTripCount, this.GetType().Name);

                AssignedTripCount = message.AssignedTripCount;
                // Persists the count so ViewWillAppear in any status-bar screen can restore it
                // later.
                AppSettings.AssignedTripCount = message.AssignedTripCount;
            }
        }

        /// <summary>
        /// Updated the size of the packet queue
        /// </summary>
        /// <param name="message"></param>
        private void PacketInQueueHandler(PacketInQueueMessage message)
        {
            LogManager.Trace("New PacketInQueueMessage received with a total count of {0} for {1}", message.Count, this.GetType().Name);
            PacketQueueCount = message.Count;
        }

        /// <summary>
        /// Updates the amount of not read messages in status bar
        /// </summary>
        /// <param name="msg"></param>
        internal virtual void MessageToDriverHandler(MessageFromDispatch msg)
        {
            // Math.Min keeps Substring in range, so messages shorter than 10 characters are logged
            // whole.
            LogManager.Trace("New MessageToDriverMessage received with Message: \"{0}...\" AckRequired: {1} (type: {2})", msg.Message.Substring(0, System.Math.Min(msg.Message.Length, 10)), msg.AcknowledgementRequired, this.GetType().Name);
            // Reads the unread count from the message table instead of incrementing, so the value
            // matches what is stored.
            UnreadMessageToDriverCount = DatabaseService.MessageTable.UnReadMessageCount;
        }

        private void CallOfferActiveHandler(CallOfferActiveMessage message)
        {
            // Mirrors the message's flag; the setter ignores repeats of the current value.
            IsCallOfferActive = message.IsActive;
        }
        #endregion MessageHandler
    }
}
