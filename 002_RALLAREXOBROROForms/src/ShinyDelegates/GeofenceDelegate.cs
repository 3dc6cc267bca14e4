/*
 * Receives geofence state changes from Shiny and passes entries and exits to the geofence manager
 * taken from the MvvmLight container, tagged as coming from the geofence API. The work is
 * synchronous, so an already completed task is returned.
 */
using System.Threading.Tasks;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models;
using GalaSoft.MvvmLight.Ioc;
using Shiny.Locations;

namespace RALLAREX.OBRORO.Forms.ShinyDelegates
{
    public class GeofenceDelegate : IGeofenceDelegate
    {
        public Task OnStatusChanged(GeofenceState newStatus, GeofenceRegion region)
        {
            var geofenceManager = SimpleIoc.Default.GetInstance<IMDDGeofenceManager>();
            // Any other state is ignored and nothing is forwarded.
            switch (newStatus)
            {
                case GeofenceState.Entered:
                    geofenceManager.GeofenceEntered(region, GeofenceProviderType.GEOFENCE_API);
                    break;
                case GeofenceState.Exited:
                    geofenceManager.GeofenceExited(region, GeofenceProviderType.GEOFENCE_API);
                    break;
            }

            return Task.CompletedTask;
        }
    }
}
