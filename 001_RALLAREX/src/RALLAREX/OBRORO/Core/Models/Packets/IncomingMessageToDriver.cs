/*
 * Response packet whose body is an IncomingMessageToDriverBody; it adds nothing to its base.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class IncomingMessageToDriver : ResponsePacketBase<IncomingMessageToDriverBody>
    {
        public IncomingMessageToDriver()
        {
        }
    }
}
