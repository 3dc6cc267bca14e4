/*
 * Response packet whose body is a ChangePinResponseBody; it adds nothing to its base.
 */
using RALLAREX.OBRORO.Core.Models.Packets.Body.Responses;

namespace RALLAREX.OBRORO.Core.Models.Packets.Responses
{
    public class ChangePinResponse : ResponsePacketBase<ChangePinResponseBody>
    {
        public ChangePinResponse()
        {
        }
    }
}
