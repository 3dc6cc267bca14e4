namespace RALLAREX.OBRORO.Core
{
    /// <summary>
    /// Types of events that can be triggered by the driver at the passenger stop
    /// </summary>
    public enum PassengerTripStopEvent
    {
        /// <summary>
        /// Driver loaded the passenger on the vehicle
        /// </summary>
        Load,
        /// <summary>
        /// Driver could not load the passenger on the vehicle
        /// </summary>
        NoLoad,
        /// <summary>
        /// Driver unloaded the passenger off the vehicle
        /// </summary>
        UnLoad
    }
}
