/*
 * Models one vehicle run as a list of stops kept sorted by Ordinal and derives progress from those
 * stops. Assigning the stops list sorts it into a new list and at once recomputes each stop's
 * status, arrival permission, total count and current-stop flag. Changes made to the stops in
 * place are not reflected until RefreshVehicleTripStopProperties is called. Trip details are
 * parsed from Description on first access and then cached.
 */
using System.Collections.Generic;
using System.Linq;

namespace RALLAREX.OBRORO.Core.Models
{
    public class VehicleTrip
    {
        private List<VehicleTripStop> _VehicleTripStops;
        private TripDetails _TripDetails;

        #region Properties

        public int VehicleTripID { get; set; }

        public string Description { get; set; }

        public List<VehicleTripStop> VehicleTripStops
        {
            get
            {
                return _VehicleTripStops;
            }
            set
            {
                // Sorting builds a new list, so later changes to the caller's list do not reach
                // this trip.
                _VehicleTripStops = value.OrderBy(x => x.Ordinal).ToList();
                RefreshVehicleTripStopProperties();
            }
        }

        public TripDetails TripDetails
        {
            // Parsed once; changing Description afterwards does not refresh the cached details.
            get => _TripDetails ?? (_TripDetails = new TripDetails(Description));
        }

        public int TotalVehicleTripStops
        {
            get
            {
                if (VehicleTripStops != null)
                    return VehicleTripStops.Count;
                else
                    return 0;
            }
        }

        public int TotalVehicleTripStopsCompleted
        {
            get
            {
                if (VehicleTripStops != null)
                {
                    return VehicleTripStops.FindAll(t => t.VtsStatus == StopStatusType.Completed).Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool Completed
        {
            get
            {
                var completed = VehicleTripStops.FindAll(t => t.VtsStatus == StopStatusType.Completed).Count;

                var total = VehicleTripStops.Count;

                return total == completed;
            }
        }

        /// <summary>
        /// Returns the first stop in ordinal order that is not Completed, or -1 once every stop is
        /// completed or when the list is empty.
        /// </summary>
        public int CurrentVehicleTripStopId => VehicleTripStops.FirstOrDefault(x => x.VtsStatus != StopStatusType.Completed)?.VehicleTripStopID ?? -1;


        public void RefreshVehicleTripStopProperties()
        {
            VehicleTripStop previousStop = null;

            foreach (var VehicleTripStop in VehicleTripStops)
            {
                // Starts true, so a stop with no passenger pickups or drop-offs is treated as
                // completed.
                bool stopStatus = true;

                foreach (var passenger in VehicleTripStop.PassengerTripStopPUs)
                {
                    stopStatus &= passenger.StopStatus == StopStatusType.Completed;
                }

                foreach (var passenger in VehicleTripStop.PassengerTripStopDOs)
                {
                    stopStatus &= passenger.StopStatus == StopStatusType.Completed;
                }

                // Only ever promotes a stop to Completed; a stop whose passengers are not all done
                // keeps its existing status.
                VehicleTripStop.VtsStatus = stopStatus ? StopStatusType.Completed : VehicleTripStop.VtsStatus;

                // The first stop can always be arrived at, and each later stop only after the stop
                // before it is Completed; statuses Completed, Incomplete, Incomplete give
                // CanArrive true, true, false.
                if (previousStop == null)
                {
                    VehicleTripStop.CanArrive = true;
                }
                else if (previousStop.VtsStatus == StopStatusType.Completed)
                {
                    VehicleTripStop.CanArrive = true;
                }
                else
                {
                    VehicleTripStop.CanArrive = false;
                }

                previousStop = VehicleTripStop;

                VehicleTripStop.TotalVehicleTripStops = TotalVehicleTripStops;
                // Runs after this stop and every earlier stop have had their status updated, which
                // is all the current-stop search needs to decide whether this stop is the first
                // unfinished one.
                VehicleTripStop.IsCurrentStop = CurrentVehicleTripStopId == VehicleTripStop.VehicleTripStopID;

            }
        }

        #endregion Properties
    }
}
