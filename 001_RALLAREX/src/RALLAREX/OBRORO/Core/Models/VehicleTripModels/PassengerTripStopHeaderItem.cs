/*
 * Holds one line of header text for a passenger trip stop.
 */
namespace RALLAREX.OBRORO.Core.Models.VehicleTripModels
{
    public class PassengerTripStopHeaderItem
    {
        public string Text { get; set; }
    }
}
