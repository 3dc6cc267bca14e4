/*
 * Response packet whose body is a StateChangeResponseBody; it adds nothing to its base.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;

namespace RALLAREX.OBRORO.Core.Models.Packets
{
    public class StateChangeResponse : ResponsePacketBase<StateChangeResponseBody>
    {
        public StateChangeResponse()
        {
        }
    }
}
