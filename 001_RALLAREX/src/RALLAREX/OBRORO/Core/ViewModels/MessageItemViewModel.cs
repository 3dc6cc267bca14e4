/*
 * Wraps a stored message for display, exposing whether it still needs acknowledging and whether it
 * has been acknowledged in this view.
 */
using RALLAREX.OBRORO.Core.Models.DB;
using GalaSoft.MvvmLight;

namespace RALLAREX.OBRORO.Core.ViewModels
{
	public class MessageItemViewModel : ViewModelBase
	{
		public MessageItemViewModel()
		{

		}

		MessageItem _MessageItem;
		public MessageItem MessageItem
		{
			get { return _MessageItem; }
			set
			{
				// Assigning a different item recomputes RequiresAcknowledgement through
				// OnMessageItemChanged.
				if (Equals(_MessageItem, value)) return;
				Set(() => MessageItem, ref _MessageItem, value);
				OnMessageItemChanged();
                RaisePropertyChanged();
            }
		}

        bool _RequiresAcknowledgement;
        public bool RequiresAcknowledgement
        {
            get => _RequiresAcknowledgement;
            set
            {
                if (_RequiresAcknowledgement == value) return;
                Set(() => RequiresAcknowledgement, ref _RequiresAcknowledgement, value);
                RaisePropertyChanged();
            }
        }

		bool _IsAcknowledged;
		public bool IsAcknowledged
		{
			get => _IsAcknowledged;
			set
			{
				if (_IsAcknowledged == value) return;
				Set(() => IsAcknowledged, ref _IsAcknowledged, value);
				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// A message needs acknowledgement only when a signature is required and not yet sent. A
		/// null item leaves the previous value unchanged. The method is public so callers that
		/// change the item's flags in place can refresh the state.
		/// </summary>
		public void OnMessageItemChanged()
		{
			if (MessageItem != null)
			{
				RequiresAcknowledgement = MessageItem.SignRequiredFlag && !MessageItem.SignSentFlag;
			}
		}
    }
}
