namespace RALLAREX.OBRORO.Core.Models
{
    public enum GeofenceProviderType
    {
        /// <summary>
        /// Enter/Exit event from the iOS or android geofence api
        /// </summary>
        GEOFENCE_API,

        /// <summary>
        /// Manually tracked enter/exit event
        /// </summary>
        MANUAL,

        /// <summary>
        /// Enter/Exit event worked out from the GPS location updates
        /// </summary>
        GPS
    }
}
