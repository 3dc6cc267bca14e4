/*
 * Body of an incoming change-PIN packet, with the response, the fail reason and the assigned trip
 * count.
 */
namespace RALLAREX.OBRORO.Core.Models.Packets.Body.Responses.IncomingPacket
{
    public class IncomingChangePinBody : ResponseBody
    {
        public string Response { get; set; }
        public string FailReason { get; set; }
        public string AssignedTripCount { get; set; }

        public IncomingChangePinBody()
        {
        }
    }
}
