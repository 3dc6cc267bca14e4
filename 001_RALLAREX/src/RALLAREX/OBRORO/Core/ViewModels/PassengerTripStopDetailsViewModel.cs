/*
 * Drives the detail screen for one passenger stop, which holds either a pickup record or a
 * drop-off record, never both, because setting one clears the other. It builds the grouped rider
 * list, trip id and rider count that the view binds to. After a pickup, no-load or drop-off packet
 * completes, it searches the current call's vehicle trip stops for the matching passenger stop. If
 * every pickup or drop-off at that vehicle stop is done, it sends a Depart event and returns to
 * the main view. If only this passenger stop is completed, it goes back one page. For a pickup
 * where no-show is not yet allowed, it runs the no-show callback on a background task.
 */
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;
using RALLAREX.OBRORO.Core.Models.VehicleTripModels;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

namespace RALLAREX.OBRORO.Core.ViewModels
{
	public class PassengerTripStopDetailsViewModel : VehicleTripStopViewModelBase
	{
		public const string PassengerTripStopPropertyName = nameof(PassengerTripStopPU);
		public PassengerTripStopDetailsViewModel()
		{
		}

		PassengerTripStopPU _PassengerTripStopPU;
		public PassengerTripStopPU PassengerTripStopPU
		{
			get { return _PassengerTripStopPU; }
			set
			{
				if (Equals(_PassengerTripStopPU, value)) return;
				// Setting a non-null pickup first clears the drop-off, whose own notifications
				// also fire, which keeps the two exclusive. Assigning null leaves the other record
				// as it is.
				if (value != null)
				{
					PassengerTripStopDO = null;
				}
				Set(() => PassengerTripStopPU, ref _PassengerTripStopPU, value);
				// The computed properties that depend on the stop are notified so the list, trip
				// id and rider count refresh.
				RaisePropertyChanged(nameof(PassengerTripStopPUListItems));
				RaisePropertyChanged(nameof(TripID));
				RaisePropertyChanged(nameof(RiderCount));
				RaisePropertyChanged(PassengerTripStopPropertyName);
			}
		}

		private PassengerTripStopDO _PassengerTripStopDO;
		public PassengerTripStopDO PassengerTripStopDO
		{
			get { return _PassengerTripStopDO; }
			set
			{
				if (Equals(_PassengerTripStopDO, value)) return;
				if (value != null)
				{
					PassengerTripStopPU = null;
				}
				Set(() => PassengerTripStopDO, ref _PassengerTripStopDO, value);
				RaisePropertyChanged(nameof(PassengerTripStopDOListItems));
				RaisePropertyChanged(nameof(TripID));
				RaisePropertyChanged(nameof(RiderCount));
				RaisePropertyChanged(nameof(PassengerTripStopDO));
			}
		}

		public List<object> PassengerTripStopPUListItems
		{
			get
			{
				// Produces a header, the stop itself as the eligible-passenger row, then a
				// "Co-riders" header followed by every rider whose type is not "CEP". For example,
				// three riders with one CEP give five rows. With no stop or no riders the list is
				// empty.
				if (PassengerTripStopPU == null || PassengerTripStopPU.Riders == null) return new List<object>();
				var result = new List<object>();
				result.Add(new PassengerTripStopHeaderItem() { Text = "Client Eligible Passenger" });
				result.Add(PassengerTripStopPU);
				var coriders = PassengerTripStopPU.Riders.Where(x => x.RiderType != "CEP");
				var count = coriders.Count();
				if (count > 0)
				{
					result.Add(new PassengerTripStopHeaderItem() { Text = "Co-riders" });
					result.AddRange(coriders);
				}
				return result;
			}
		}

		public List<object> PassengerTripStopDOListItems
		{
			get
			{
				if (PassengerTripStopDO == null || PassengerTripStopDO.Riders == null) return new List<object>();
				var result = new List<object>();
				result.Add(new PassengerTripStopHeaderItem() { Text = "Client Eligible Passenger" });
				result.Add(PassengerTripStopDO);
				var coriders = PassengerTripStopDO.Riders.Where(x => x.RiderType != "CEP");
				var count = coriders.Count();
				if (count > 0)
				{
					result.Add(new PassengerTripStopHeaderItem() { Text = "Co-riders" });
					result.AddRange(coriders);
				}
				return result;
			}
		}

		public string TripID
		{
			get
			{
				// The drop-off is checked first, and "N/A" is returned when neither record is set.
				if (PassengerTripStopDO != null)
					return PassengerTripStopDO.PassengerTripID.ToString();
				if (PassengerTripStopPU != null)
					return PassengerTripStopPU.PassengerTripID.ToString();
				return "N/A";
			}
		}

		public string RiderCount
		{
			get
			{
				// Returns null, not "N/A", when the stop is set but its Riders list is null.
				if (PassengerTripStopDO != null)
					return PassengerTripStopDO.Riders?.Count.ToString();
				if (PassengerTripStopPU != null)
					return PassengerTripStopPU.Riders?.Count.ToString();
				return "N/A";
			}
		}

		internal override void PickedUpPacketSentComplete(PassengerTripStopPU item)
		{
			AutoNavigateBack(item);
		}

		internal override void NoLoadPacketSentComplete(PassengerTripStopPU item)
		{
			AutoNavigateBack(item);
		}

		private RelayCommand<PassengerTripStopPU> _AttemptToNavigateBackAfterNoLoadResponse;
		public RelayCommand<PassengerTripStopPU> AttemptToNavigateBackAfterNoLoadResponse
		{
			get
			{
				return _AttemptToNavigateBackAfterNoLoadResponse
					?? (_AttemptToNavigateBackAfterNoLoadResponse = new RelayCommand<PassengerTripStopPU>((item) =>
					{
						Analytics.Checkpoint("AttemptToAutoNavigateBackCommand");
						AutoNavigateBack(item);
					}));
			}
		}

		internal override void DroppedOffPacketSentComplete(PassengerTripStopDO item)
		{
			AutoNavigateBack(item);
		}

		/// <summary>
		/// Acts only while the details page is showing, so a packet completion that arrives later
		/// does not navigate away from another screen. Callers do not wait for the Depart packet.
		/// Only the first vehicle trip stop that contains this drop-off's id is handled.
		/// </summary>
		private async void AutoNavigateBack(PassengerTripStopDO item)
		{
			if(NavigationService.CurrentPageKey != "PassengerTripStopDetailsView")
				return;
			var call = SimpleIoc.Default.GetInstance<MainViewModel>().CurrentCallInformation;
			if (call == null) return;
			foreach (var vts in call.Body.VehicleTrip.VehicleTripStops)
			{
				var subTrip = vts.PassengerTripStopDOs.Find(d => d.PassengerTripStopID == item.PassengerTripStopID);
				if(subTrip == null) continue;
				// Depart is sent only when all drop-offs at the vehicle stop are complete, and
				// navigation then returns to MainView. If only this passenger's stop is completed,
				// navigation goes back one page. Otherwise the page stays open.
				if (vts.PassengerDropOffsComplete)
				{
					var packet = new VehicleTripStopEventPacket();
					packet.Body.VehicleTripStopID = vts.VehicleTripStopID;
					packet.Body.Event = VehichleTripStopEvent.Depart;
					await PostPacketService.SendPacket(packet);
					NavigationService.GoBack("MainView");
				}
				else if (subTrip.StopStatus == StopStatusType.Completed)
				{
					NavigationService.GoBack();
				}
				return;
			}
		}

		/// <summary>
		/// Same logic as the drop-off overload, using the pickup lists and
		/// PassengerPickUpsComplete.
		/// </summary>
		private async void AutoNavigateBack(PassengerTripStopPU item)
		{
			if(NavigationService.CurrentPageKey != "PassengerTripStopDetailsView")
				return;
			var call = SimpleIoc.Default.GetInstance<MainViewModel>().CurrentCallInformation;
			if (call == null) return;
			foreach (var vts in call.Body.VehicleTrip.VehicleTripStops)
			{
				var subTrip = vts.PassengerTripStopPUs.Find(x => x.PassengerTripStopID == item.PassengerTripStopID);
				if (subTrip == null) continue;
				if (vts.PassengerPickUpsComplete)
				{
					var packet = new VehicleTripStopEventPacket();
					packet.Body.VehicleTripStopID = vts.VehicleTripStopID;
					packet.Body.Event = VehichleTripStopEvent.Depart;
					await PostPacketService.SendPacket(packet);
					NavigationService.GoBack("MainView");
				}
				else if (subTrip.StopStatus == StopStatusType.Completed)
				{
					NavigationService.GoBack();
				}
				return;
			}
		}

		public override void ViewWillAppear(string pageName)
		{
			base.ViewWillAppear(pageName);
			// Reopening the page for a pickup that is already completed triggers the same
			// auto-navigation at once.
			if (PassengerTripStopPU!= null && PassengerTripStopPU.StopStatus == StopStatusType.Completed)
			{
				AutoNavigateBack(PassengerTripStopPU);
			}
		}

		internal override void SpinUpVtsNoShowTimers()
		{
			// Runs the callback off the UI thread only when both a vehicle trip stop and a pickup
			// are set and no-show is not yet allowed.
			if(VehicleTripStopItem != null
				&& PassengerTripStopPU != null
				&& !PassengerTripStopPU.NoShowAllowedYet)
				Task.Run(() => VtsNoShowCallback(PassengerTripStopPU));
		}

		internal override void VtsNoShowCallbackCompleteInternal()
		{
			// Signals the view to refresh its list once the no-show callback has finished.
			RaisePropertyChanged(SignalListRefreshPropertyName);
		}
	}
}
