/*
 * Pairs a NoLoadResponseType with the PassengerTripStopPU it refers to, both freely settable.
 */
using RALLAREX.OBRORO.Core.Models.Packets;

namespace RALLAREX.OBRORO.Core.Models
{
    public class NoLoadResponseData
    {
        public NoLoadResponseType NoLoadResponseType {get; set;}
        public PassengerTripStopPU PassengerTripStopPU { get; set; }
    }
}
