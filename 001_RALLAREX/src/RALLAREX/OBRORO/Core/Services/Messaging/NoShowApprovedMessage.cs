/*
 * A processable message that carries the PassengerTripStopPU whose no-show was approved.
 */
using RALLAREX.OBRORO.Core.Models;

namespace RALLAREX.OBRORO.Core.Services.Messaging
{
    public class NoShowApprovedMessage: ProcessableMessage
    {
        public PassengerTripStopPU PassengerTripStop { get; set; }
    }
}
