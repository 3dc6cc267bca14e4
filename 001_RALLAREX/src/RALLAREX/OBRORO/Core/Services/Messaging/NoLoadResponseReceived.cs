/*
 * A processable message that pairs an incoming no-load response with a PassengerTripStopPU, so
 * receivers get both together.
 */
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class NoLoadResponseReceived: ProcessableMessage
    {
        public IncomingNoLoad Response { get; set; }

        public PassengerTripStopPU PassengerTripStop { get; set; }
    }
}
