/*
 * Incoming packet whose body is an IncomingChangePinBody; it adds nothing to its base.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses.IncomingPacket;

namespace RALLAREX.OBRORO.Core.Models.Packets.Responses.IncomingPacket
{
    public class IncomingChangePin : ResponsePacketBase<IncomingChangePinBody>
    {
        public IncomingChangePin()
        {
        }
    }
}
