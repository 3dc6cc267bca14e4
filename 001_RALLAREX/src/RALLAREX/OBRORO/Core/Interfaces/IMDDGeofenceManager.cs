/*
 * Contract for geofences around trip stops: monitoring starts for a VehicleTrip with a radius in
 * feet and ends with StopMonitoringGeofences, enter and exit events carry the provider that
 * detected them, and raw location updates can be checked against regions.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Models;
using Shiny.Locations;

namespace RALLAREX.OBRORO.Core.Interfaces
{
    public interface IMDDGeofenceManager
    {
        List<VehicleTripStopGeofence> Geofences { get; }

        void GeofenceEntered(GeofenceRegion geofenceRegion, GeofenceProviderType geofenceProviderType);

        void GeofenceExited(GeofenceRegion geofenceRegion, GeofenceProviderType geofenceProviderType);
        Task StartMonitoringGeofences(VehicleTrip vehicleTrip, double radiusInFeet);

        Task StopMonitoringGeofences();

        void TrackLocationUpdate(double latitude, double longitude);

        bool IsCurrentlyInGeofence(int vehicleTripStopId);

        GeofenceRegion GetEnteredRegionForVTSID(int vehicleTripStopId);

        bool LocationIsInRegion(double latitude, double longitude, GeofenceRegion region);
    }
}
