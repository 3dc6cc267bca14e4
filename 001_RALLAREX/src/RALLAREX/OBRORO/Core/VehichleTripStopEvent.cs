namespace RALLAREX.OBRORO.Core
{
    /// <summary>
    /// Types of events the driver can trigger for pickup and trip stops
    /// </summary>
    public enum VehichleTripStopEvent
    {
        /// <summary>
        /// Driver arrived at the stop
        /// </summary>
        Arrive,
        /// <summary>
        /// Driver departed from the stop
        /// </summary>
        Depart,
        /// <summary>
        /// Driver arrived at the stop automatically based on trigger radius
        /// </summary>
        Auto_Arrive
    }
}
