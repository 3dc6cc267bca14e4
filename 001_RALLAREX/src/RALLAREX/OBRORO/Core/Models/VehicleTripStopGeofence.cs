/*
 * Pairs a Shiny geofence region, identified by the vehicle trip stop ID as text, with its last
 * known state and the UTC times the stop was entered and exited.
 */
using System;
using Shiny;
using Shiny.Locations;

namespace RALLAREX.OBRORO.Core.Models
{
	public class VehicleTripStopGeofence
    {
        public VehicleTripStopGeofence(Position position, Distance radius, int vehicleTripStopId)
        {
			State = GeofenceState.Unknown;
			Region = new GeofenceRegion(vehicleTripStopId.ToString(), position, radius);
            VehicleTripStopId = vehicleTripStopId;
        }

        public GeofenceState State { get; private set; }
        public GeofenceRegion Region { get; set; }
        public int VehicleTripStopId { get; set; }
        public DateTime? EnteredDateUtc { get; set; }
        public DateTime? ExitedDateUtc { get; set; }

        /// <summary>
        /// Only Entered and Exited record a time, and each new event overwrites the earlier one;
        /// other states leave both times unchanged.
        /// </summary>
        public void UpdateState(GeofenceState state)
        {
            State = state;
            switch (State)
            {
                case GeofenceState.Entered:
                    EnteredDateUtc = DateTime.UtcNow;
                    break;
                case GeofenceState.Exited:
                    ExitedDateUtc = DateTime.UtcNow;
                    break;
            }
        }
    }
}
