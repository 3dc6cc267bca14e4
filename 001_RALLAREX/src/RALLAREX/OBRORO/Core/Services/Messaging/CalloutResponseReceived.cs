/*
 * A processable message that pairs an incoming callout response with a PassengerTripStopPU, so one
 * send delivers both.
 */
using RALLAREX.OBRORO.Core.Models;
using RALLAREX.OBRORO.Core.Models.Packets;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class CalloutResponseReceived : ProcessableMessage
    {
        public IncomingCallout CalloutResponse { get; set; }
        public PassengerTripStopPU PassengerTripStop { get; set; }
    }
}
